using System;

namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// A NaN value, which JSON cannot hold, was to be written.
    /// </summary>
    public class NaNInJsonException : Exception
    {
        public NaNInJsonException(string message) : base(message)
        {
        }
    }
}
