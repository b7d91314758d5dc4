using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadPartOccurrence : ICadComponentOccurrence
    {
        ICadPart ReferencedPart { get; }

        IEnumerable<ICadBodyOccurrence> BodyNodes { get; }

        int BodyNodesCount { get; }
    }
}
