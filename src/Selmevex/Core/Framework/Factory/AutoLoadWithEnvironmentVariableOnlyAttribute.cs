using System;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// A handler class marked with this attribute is registered only while the named environment
    /// variable is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutoLoadWithEnvironmentVariableOnlyAttribute : Attribute
    {
        public AutoLoadWithEnvironmentVariableOnlyAttribute(string variableName)
        {
            VariableName = variableName;
        }

        public string VariableName { get; }
    }
}
