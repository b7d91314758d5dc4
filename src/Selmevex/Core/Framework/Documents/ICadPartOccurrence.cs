using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadPartOccurrence : ICadComponentOccurrence
    {
        ICadPart ReferencedPart { get; }

        IEnumerable<ICadBodyOccurrence> BodyNodes { get; }

        int BodyNodesCount { get; }

        /// <summary>
        /// For a part without bodies, the id its one implied body occurrence is written under
        /// (the occurrence id plus 100000000); 0 otherwise.
        /// </summary>
        int BodyOccurrenceIdToSupportLegacyStylePartOccurrence { get; }
    }
}
