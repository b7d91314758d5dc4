using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility.Math;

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

        /// <summary>
        /// The occurrence an export starts from: the root occurrence.
        /// </summary>
        ICadComponentOccurrence RootOccurrenceForExport { get; }

        /// <summary>
        /// The component an export starts from: the root assembly.
        /// </summary>
        ICadDagComponent RootComponentForExport { get; }

        IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot { get; }

        IList<QueryInfo> Queries { get; }

        IList<INamedView> Views { get; }

        /// <summary>
        /// Makes a named view of the component and adds it to the product's views.
        /// </summary>
        INamedView CreateNamedView(string name, RenderMode renderMode, int actionId, ICadDagComponent component);

        IList<IEvaluatedAnimationSequence> Animations { get; }

        int AnimationCount { get; }

        /// <summary>
        /// Gives each occurrence whose path is in the map that override colour.
        /// </summary>
        void ApplyOccurrenceOverrideColorMap(Dictionary<CadDocBreadCrumbPath, Color4f> colorMap);

        /// <summary>
        /// The objects of a type that an export writes: occurrences (the root left out), the
        /// components and instances they use, views, or the workspace.
        /// </summary>
        IEnumerable<IDynamicObject> GetDynamicObjectCollectionForExport(DynamicObjectTypeId objectTypeId);

        /// <summary>
        /// The entity of that id, or null.
        /// </summary>
        ICadEntity EntityById(int id);
    }
}
