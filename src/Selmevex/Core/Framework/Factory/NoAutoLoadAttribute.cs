using System;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// A handler class marked with this attribute is not registered by the factory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class NoAutoLoadAttribute : Attribute
    {
    }
}
