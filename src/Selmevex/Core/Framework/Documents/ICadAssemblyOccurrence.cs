using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadAssemblyOccurrence : ICadComponentOccurrence
    {
        /// <summary>
        /// The occurrences of the assembly's instances.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> Nodes { get; }
    }
}
