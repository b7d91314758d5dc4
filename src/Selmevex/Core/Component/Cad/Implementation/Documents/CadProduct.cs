/*
 * Holds the entities of one CAD document in a dictionary keyed by id, along with its named views,
 * queries and animations, and builds a flat list of occurrences from the root assembly. The
 * document supplies the allocator that gives each id. RebuildOccurrenceTree removes every
 * occurrence and its id, then walks the assembly recursively through AddOccurrence. That walk
 * creates component occurrences and, under them, GD&T, supplemental geometry, view and body
 * occurrences. It then reapplies the attribute values that PreserveOccurrenceAttributesIfNeeded
 * saved by breadcrumb path, so values only survive a rebuild if that call ran first. Lookups by
 * id, fingerprint or breadcrumb, and the export collections, are all computed from these
 * collections on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class CadProduct : ICadProduct
    {
        /// <summary>
        /// Register calls this for each new entity, and the allocator alone decides the id;
        /// Register does no duplicate check, so a repeated id replaces the earlier entity.
        /// </summary>
        private readonly Func<int> allocateId;
        /// <summary>
        /// Holds every registered entity by id: components, instances, annotations and occurrences
        /// alike. The NotDeleted properties filter it by type and by deletion flag.
        /// </summary>
        private readonly Dictionary<int, ICadEntity> entities = new Dictionary<int, ICadEntity>();
        /// <summary>
        /// Holds the occurrences in creation order. Each component occurrence comes before its own
        /// GD&amp;T, geometry and view occurrences and before every occurrence beneath it. Body
        /// occurrences are not included.
        /// </summary>
        private readonly List<ICadOccurrence> occurrences = new List<ICadOccurrence>();
        /// <summary>
        /// Holds the body occurrences of every part occurrence, kept apart from occurrences so they
        /// stay out of Occurrences and the lookups, while rebuild can still unregister their ids.
        /// </summary>
        private readonly List<ICadOccurrence> bodyOccurrences = new List<ICadOccurrence>();
        /// <summary>
        /// Saved attribute values of component occurrences, keyed by breadcrumb path. Entries are
        /// overwritten per path but never removed, so a saved value is reapplied on every later
        /// rebuild that has an occurrence at that path.
        /// </summary>
        private readonly Dictionary<CadDocBreadCrumbPath, Dictionary<DynamicAttributeId, object>> preservedOccurrenceAttributes =
            new Dictionary<CadDocBreadCrumbPath, Dictionary<DynamicAttributeId, object>>();

        /// <summary>
        /// Entity ids come from the document, so they are unique across it.
        /// </summary>
        public CadProduct(ICadDocument document, Func<int> allocateId)
        {
            Document = document;
            this.allocateId = allocateId;
            Workspace = new Workspace(this);
        }

        public ICadDocument Document { get; }

        public Workspace Workspace { get; }

        public ICadAssembly RootAssembly { get; private set; }

        public ICadAssemblyOccurrence RootOccurrence { get; private set; }

        public ICadComponentOccurrence RootOccurrenceForExport => RootOccurrence;

        public IEnumerable<ICadOccurrence> Occurrences => occurrences;

        /// <summary>
        /// Everything in occurrences that is not a component occurrence: the GD&amp;T, supplemental
        /// geometry and view occurrences that AddChild adds.
        /// </summary>
        public IEnumerable<ICadOccurrence> AllNonComponentOccurrences => occurrences.OfType<ICadChildOccurrence>();

        /// <summary>
        /// ToList takes a snapshot, so the result does not change as entities are later registered
        /// or deleted.
        /// </summary>
        public IEnumerable<ICadDagComponent> ComponentsNotDeleted => entities.Values.OfType<ICadDagComponent>().Where(e => !e.IsDeleted).ToList();

        public IEnumerable<ICadInstance> InstancesNotDeleted => entities.Values.OfType<ICadInstance>().Where(e => !e.IsDeleted).ToList();

        public IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted => entities.Values.OfType<ICadGdtAnnotation>().Where(e => !e.IsDeleted).ToList();

        /// <summary>
        /// Besides deleted geometry, this also leaves out generated caps.
        /// </summary>
        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted =>
            entities.Values.OfType<ICadSupplementalGeometry>().Where(e => !e.IsDeleted && !e.IsGeneratedCap).ToList();

        /// <summary>
        /// Only views without an owner component. A view owned by a component gets a view
        /// occurrence under each occurrence of that component during AddOccurrence.
        /// </summary>
        public IEnumerable<INamedView> UserDefinedViews => Views.Where(v => v.OwnerComponent == null);

        public INamedView GetDefaultView() => Views.FirstOrDefault(v => v.IsDefault);

        /// <summary>
        /// Gives an empty BBox while no root assembly has been created.
        /// </summary>
        public BBox BoundingBox => RootAssembly?.CalculateBoundingBox(true) ?? new BBox();

        public void AutoAssignDefaultView()
        {
            // Marks the first view only when no view is the default. An existing default is kept,
            // and with no views nothing happens.
            if (GetDefaultView() == null && Views.Count > 0)
            {
                Views[0].IsDefault = true;
            }
        }

        /// <summary>
        /// An entity-id fingerprint with an occurrence path stands for the occurrence at that path
        /// (or, for an entity of the occurrence's component, its child occurrence there); without
        /// a path, for the entity of that id.
        /// </summary>
        public ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint)
        {
            if (!(fingerprint is EntityIdFingerprint idFingerprint))
            {
                return null;
            }
            var id = idFingerprint.EntityId;
            // Without a breadcrumb, the id is looked up directly in the entity dictionary.
            if (id.OccurrenceBreadcrumb == null)
            {
                return EntityById(id.EntityId);
            }
            var occurrence = OccurrenceByBreadcrumb(id.OccurrenceBreadcrumb);
            // Returns the occurrence itself when the id names it or the type asks for an assembly
            // or part occurrence. A breadcrumb that matches no occurrence gives null, even if the
            // id exists.
            if (occurrence == null || occurrence.Id == id.EntityId || id.EntityType == EntityType.AssemblyOccurrence || id.EntityType == EntityType.PartOccurrence)
            {
                return occurrence;
            }
            // Otherwise the id names an entity of the occurrence's component. The result is the
            // child occurrence that references that entity and hangs under this occurrence, or,
            // for a part occurrence, the body node whose body has that id. For example, breadcrumb
            // [1,4] with the id of a GD&T annotation of that part gives the GD&T occurrence under
            // the part occurrence at [1,4].
            return GetChildOccurrencesForEntity(id.EntityId).Cast<ICadChildOccurrence>().FirstOrDefault(c => c.Parent == occurrence)
                ?? (occurrence as ICadPartOccurrence)?.BodyNodes.FirstOrDefault(b => b.Body.Id == id.EntityId);
        }

        /// <summary>
        /// No import here makes inspection plans.
        /// </summary>
        public InspectionPlanningInfo InspectionPlanning => null;

        public ProcessPlanningInfo ProcessPlanning { get; } = new ProcessPlanningInfo();

        public ICadComponentOccurrence OccurrenceByBreadcrumb(IList<int> breadcrumb)
        {
            // A linear search comparing each path element by element. Body occurrences are not in
            // the list, so they are never found here.
            return occurrences.OfType<ICadComponentOccurrence>().FirstOrDefault(o => o.BreadCrumbPath.Path.SequenceEqual(breadcrumb));
        }

        public ICadPart PartById(int id) => EntityById(id) as ICadPart;

        public ICadEntity FindEntityByCoreEntityId(CoreEntityId id) => EntityById(id.EntityId);

        public IEnumerable<ICadOccurrence> GetOccurrencesForEntity(int entityId)
        {
            // A component occurrence matches by its component's id, any other by the entity it
            // references. One part placed by three instances gives three occurrences.
            return occurrences.Where(o => o is ICadComponentOccurrence c ? c.DagComponent.Id == entityId : ((ICadChildOccurrence)o).ReferencedEntity.Id == entityId);
        }

        public IEnumerable<ICadOccurrence> GetChildOccurrencesForEntity(int entityId)
        {
            return occurrences.OfType<ICadChildOccurrence>().Where(o => o.ReferencedEntity.Id == entityId);
        }

        public ICadViewOccurrence CreateViewOccurrence(INamedView view, ICadComponentOccurrence parent) => new CadViewOccurrence(this, parent, view);

        public IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubtreeMap)
        {
            return new EvaluatedNamedView(this, view, occurrenceIdToSubtreeMap);
        }

        public ICadDagComponent RootComponentForExport => RootAssembly;

        public IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot => occurrences.Where(o => o != RootOccurrence);

        public IList<QueryInfo> Queries { get; } = new List<QueryInfo>();

        public IList<INamedView> Views { get; } = new List<INamedView>();

        public IList<IEvaluatedAnimationSequence> Animations { get; } = new List<IEvaluatedAnimationSequence>();

        public int AnimationCount => Animations.Count;

        public INamedView CreateNamedView(string name, RenderMode renderMode, int actionId, ICadDagComponent component)
        {
            // The view joins Views at once. AddOccurrence creates occurrences of component-owned
            // views only during the next RebuildOccurrenceTree.
            var view = new CadNamedView(this, name, renderMode, component) { ActionId = actionId };
            Views.Add(view);
            return view;
        }

        public int Register(ICadEntity entity)
        {
            // Uses the dictionary indexer, so a reused id silently replaces the previous entry.
            int id = allocateId();
            entities[id] = entity;
            return id;
        }

        public ICadEntity EntityById(int id) => entities.TryGetValue(id, out ICadEntity entity) ? entity : null;

        public ICadAssembly CreateRootAssembly()
        {
            // Replaces any earlier root. The occurrence tree still reflects the old root until
            // RebuildOccurrenceTree runs.
            RootAssembly = CreateCadAssembly();
            RootAssembly.Name = "My Assembly";
            return RootAssembly;
        }

        public ICadAssembly CreateCadAssembly() => new CadAssembly(this);

        public ICadPart CreateCadPart() => new CadPart(this);

        public ICadInstance CreateCadInstance() => new CadInstance(this);

        public void PreserveOccurrenceAttributesIfNeeded()
        {
            // Only CadComponentOccurrence objects with at least one stored value are saved. Each
            // gets a new dictionary, so the values outlive the occurrence when the list is
            // cleared.
            foreach (var occurrence in occurrences.OfType<CadComponentOccurrence>().Where(o => o.StoredValues.Count > 0))
            {
                preservedOccurrenceAttributes[occurrence.BreadCrumbPath] = occurrence.StoredValues.ToDictionary(p => p.Key, p => p.Value);
            }
        }

        public void RebuildOccurrenceTree()
        {
            // Every occurrence id, including body occurrences, leaves the entity dictionary before
            // the lists are cleared, so EntityById cannot return a discarded occurrence.
            foreach (var occurrence in occurrences.Concat(bodyOccurrences))
            {
                entities.Remove(occurrence.Id);
            }
            occurrences.Clear();
            bodyOccurrences.Clear();
            // Without a root assembly the tree stays empty and RootOccurrence is null. The cast
            // holds because AddOccurrence makes a CadAssemblyOccurrence for an assembly.
            RootOccurrence = RootAssembly == null ? null : (ICadAssemblyOccurrence)AddOccurrence(null, null, RootAssembly);
            // Saved values are restored only after the whole tree exists, by matching breadcrumb
            // paths.
            foreach (var occurrence in occurrences.OfType<CadComponentOccurrence>())
            {
                if (preservedOccurrenceAttributes.TryGetValue(occurrence.BreadCrumbPath, out var values))
                {
                    foreach (var value in values)
                    {
                        occurrence.SetAttributeValue(value.Key, value.Value);
                    }
                }
            }
        }

        public IEnumerable<IDynamicObject> GetDynamicObjectCollectionForExport(DynamicObjectTypeId objectTypeId)
        {
            // The root is left out of every export collection. Components and instances are those
            // reached through non-root component occurrences, each listed once via Distinct: one
            // part placed three times gives three component occurrences but one component.
            var used = AllOccurrencesExceptRoot.OfType<ICadComponentOccurrence>().ToList();
            if (objectTypeId == StandardDynamicObjectTypes.OccurrenceType.Id)
            {
                return AllOccurrencesExceptRoot.ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.ComponentOccurrenceType.Id)
            {
                return used;
            }
            if (objectTypeId == StandardDynamicObjectTypes.ComponentType.Id)
            {
                return used.Select(o => o.DagComponent).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.InstanceType.Id)
            {
                return used.Select(o => o.Instance).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.GdtType.Id)
            {
                return AllOccurrencesExceptRoot.OfType<ICadGdtOccurrence>().Select(o => o.Gdt).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.SupplementalGeometryType.Id)
            {
                return AllOccurrencesExceptRoot.OfType<ICadSupplementalGeometryOccurrence>().Select(o => o.SupplementalGeometry).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.ViewType.Id)
            {
                return Views.ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.WorkspaceType.Id)
            {
                return new IDynamicObject[] { Workspace };
            }
            // An object type id not handled above gives an empty collection.
            return new IDynamicObject[0];
        }

        public void ApplyOccurrenceOverrideColorMap(Dictionary<CadDocBreadCrumbPath, Color4f> colorMap)
        {
            // Occurrences whose path is absent from the map keep their colour. Map entries for
            // paths without an occurrence are ignored.
            foreach (var occurrence in occurrences.OfType<ICadComponentOccurrence>())
            {
                if (colorMap.TryGetValue(occurrence.BreadCrumbPath, out Color4f colour))
                {
                    occurrence.OverrideColor = colour;
                }
            }
        }

        private CadComponentOccurrence AddOccurrence(CadAssemblyOccurrence parent, ICadInstance instance, ICadDagComponent component)
        {
            CadComponentOccurrence occurrence = component is ICadAssembly assembly
                ? new CadAssemblyOccurrence(this, parent, instance, assembly)
                : new CadPartOccurrence(this, parent, instance, (ICadPart)component);
            // The occurrence is added before its children, which gives occurrences its
            // parent-first order.
            occurrences.Add(occurrence);
            parent?.ChildOccurrences.Add(occurrence);
            foreach (var gdt in component.GdtAnnotations)
            {
                occurrence.GdtOccurrences.Add(AddChild(new CadGdtOccurrence(this, occurrence, gdt)));
            }
            foreach (var geometry in component.SupplementalGeometry)
            {
                occurrence.SupplementalGeometryOccurrences.Add(AddChild(new CadSupplementalGeometryOccurrence(this, occurrence, geometry)));
            }
            // Each view owned by this component gets one view occurrence under every occurrence of
            // the component.
            foreach (var view in Views.Where(v => v.OwnerComponent == component))
            {
                occurrence.ViewOccurrences.Add(AddChild(new CadViewOccurrence(this, occurrence, view)));
            }
            if (occurrence is CadPartOccurrence partOccurrence)
            {
                // Body occurrences are reached through their part occurrence only.
                partOccurrence.BodyOccurrences.AddRange(partOccurrence.ReferencedPart.Bodies.Select(b => new CadBodyOccurrence(this, occurrence, b)));
                // Also tracked in bodyOccurrences so the next rebuild can unregister their ids.
                bodyOccurrences.AddRange(partOccurrence.BodyOccurrences);
            }
            else
            {
                // Recurses once per instance of the assembly, using the instance's referenced
                // entity as the component. The recursion depth equals the assembly nesting depth.
                foreach (var child in ((ICadAssembly)component).Instances)
                {
                    AddOccurrence((CadAssemblyOccurrence)occurrence, child, child.ReferencedEntity);
                }
            }
            return occurrence;
        }

        private T AddChild<T>(T occurrence) where T : ICadOccurrence
        {
            // Adds a child occurrence to the flat list and hands it back with its own type, so the
            // caller can store it in the parent's typed collection.
            occurrences.Add(occurrence);
            return occurrence;
        }
    }
}
