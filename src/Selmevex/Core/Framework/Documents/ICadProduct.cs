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
        /// Unfolds the structure under the root assembly into a new occurrence tree; attribute
        /// values that were preserved come back on the occurrences at the same paths.
        /// </summary>
        void RebuildOccurrenceTree();

        /// <summary>
        /// Keeps the attribute values set on component occurrences, by occurrence path, so that
        /// a rebuilt occurrence tree has them again.
        /// </summary>
        void PreserveOccurrenceAttributesIfNeeded();

        ICadAssemblyOccurrence RootOccurrence { get; }

        /// <summary>
        /// Every occurrence, the root and child occurrences included.
        /// </summary>
        IEnumerable<ICadOccurrence> Occurrences { get; }

        /// <summary>
        /// The occurrences of GD&amp;T, supplemental geometry and views.
        /// </summary>
        IEnumerable<ICadOccurrence> AllNonComponentOccurrences { get; }

        IEnumerable<ICadDagComponent> ComponentsNotDeleted { get; }

        IEnumerable<ICadInstance> InstancesNotDeleted { get; }

        IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted { get; }

        IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted { get; }

        /// <summary>
        /// The views authored in Core (they belong to no component).
        /// </summary>
        IEnumerable<INamedView> UserDefinedViews { get; }

        /// <summary>
        /// The default view, or null.
        /// </summary>
        INamedView GetDefaultView();

        /// <summary>
        /// Makes the first view the default where none is.
        /// </summary>
        void AutoAssignDefaultView();

        /// <summary>
        /// The box around the whole product.
        /// </summary>
        BBox BoundingBox { get; }

        /// <summary>
        /// The entity the fingerprint stands for in the current occurrence tree, or null.
        /// </summary>
        ICadEntity FindEntityByFingerprint(Fingerprints.ICoreFingerprint fingerprint);

        /// <summary>
        /// The product's inspection plan, or null.
        /// </summary>
        InspectionPlanningInfo InspectionPlanning { get; }

        ProcessPlanningInfo ProcessPlanning { get; }

        /// <summary>
        /// The component occurrence whose breadcrumb path is the one given, or null.
        /// </summary>
        ICadComponentOccurrence OccurrenceByBreadcrumb(IList<int> breadcrumb);

        ICadPart PartById(int id);

        ICadEntity FindEntityByCoreEntityId(CoreEntityId id);

        /// <summary>
        /// The occurrences of the component (or entity) of that id.
        /// </summary>
        IEnumerable<ICadOccurrence> GetOccurrencesForEntity(int entityId);

        /// <summary>
        /// The child occurrences of the entity of that id (GD&amp;T, geometry, views).
        /// </summary>
        IEnumerable<ICadOccurrence> GetChildOccurrencesForEntity(int entityId);

        /// <summary>
        /// An occurrence of the view in the occurrence given.
        /// </summary>
        ICadViewOccurrence CreateViewOccurrence(INamedView view, ICadComponentOccurrence parent);

        IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubtreeMap);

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
