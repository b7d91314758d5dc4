using System;

namespace Selmevex.Core.Framework
{
    /// <summary>
    /// A failure whose message is meant for the user as it is.
    /// </summary>
    public class CoreException : Exception
    {
        public CoreException(string message) : base(message)
        {
        }
    }
}
