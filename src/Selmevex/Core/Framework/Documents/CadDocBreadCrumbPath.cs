using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The ids from the workspace down to an occurrence's component; equal paths are equal keys.
    /// </summary>
    public sealed class CadDocBreadCrumbPath
    {
        public CadDocBreadCrumbPath(IEnumerable<int> path)
        {
            Path = path.ToArray();
        }

        public IReadOnlyList<int> Path { get; }

        public override bool Equals(object obj) => obj is CadDocBreadCrumbPath other && other.Path.SequenceEqual(Path);

        public override int GetHashCode() => Path.Aggregate(17, (hash, id) => hash * 31 + id);
    }
}
