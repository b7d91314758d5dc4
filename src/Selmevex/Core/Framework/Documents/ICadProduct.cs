using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The 3D content of a document: the product structure (assemblies, parts, instances), the
    /// occurrence tree built from it, the workspace and the saved queries.
    /// </summary>
    public interface ICadProduct
    {
        Workspace Workspace { get; }

        ICadAssembly RootAssembly { get; }

        ICadAssembly CreateRootAssembly();

        ICadAssembly CreateCadAssembly();

        ICadPart CreateCadPart();

        ICadInstance CreateCadInstance();

        /// <summary>
        /// Unfolds the structure under the root assembly into a new occurrence tree.
        /// </summary>
        void RebuildOccurrenceTree();

        ICadAssemblyOccurrence RootOccurrence { get; }

        IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot { get; }

        IList<QueryInfo> Queries { get; }

        /// <summary>
        /// The entity of that id, or null.
        /// </summary>
        ICadEntity EntityById(int id);
    }
}
