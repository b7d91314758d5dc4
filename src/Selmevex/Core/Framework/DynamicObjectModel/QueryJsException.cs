using System;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// An expression that does not parse or cannot be evaluated; SourceIndex is where in the
    /// expression text the fault lies.
    /// </summary>
    public class QueryJsException : Exception
    {
        public QueryJsException(string message, int sourceIndex) : base(message)
        {
            SourceIndex = sourceIndex;
        }

        public int SourceIndex { get; }
    }
}
