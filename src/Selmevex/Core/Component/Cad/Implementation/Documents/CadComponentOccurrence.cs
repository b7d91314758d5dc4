/*
 * Builds the occurrence tree over the component graph. Each occurrence links a parent occurrence,
 * the instance it was reached through (none for the root) and the component that instance points
 * to. Assembly occurrences hold child component occurrences and part occurrences hold body
 * occurrences. Every component occurrence also holds GD&T, supplemental-geometry and view
 * occurrences, and each of those wraps one entity of the component. Name, action id, full
 * transform, id trail and breadcrumb are derived by walking up the parent chain. The child lists
 * are public and mutable, and code outside these classes fills them.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    /// <summary>
    /// One use of a component: the root assembly, or a component reached from its parent
    /// occurrence through an instance. Its name is the instance's published name.
    /// </summary>
    public abstract class CadComponentOccurrence : CadEntity, ICadComponentOccurrence
    {
        protected CadComponentOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadDagComponent component)
            : base(product, StandardDynamicObjectTypes.ComponentOccurrenceType)
        {
            Parent = parent;
            Instance = instance;
            DagComponent = component;
            // The root has no instance, so it takes its action id from the component. Every other
            // occurrence takes it from its instance.
            ActionId = instance?.ActionId ?? component.ActionId;
        }

        public CadComponentOccurrence Parent { get; }

        ICadComponentOccurrence ICadComponentOccurrence.Parent => Parent;

        public ICadInstance Instance { get; }

        public ICadDagComponent DagComponent { get; }

        /// <summary>
        /// The same fallback applies here: the root is named after its component, and every other
        /// occurrence after its instance.
        /// </summary>
        public string Name => Instance?.PublishedName ?? DagComponent.PublishedName;

        public Color4f OverrideColor { get; set; }

        /// <summary>
        /// Without an instance this is a default-constructed Matrix4x4.
        /// </summary>
        public Matrix4x4 InstanceTransform => Instance?.Transform ?? new Matrix4x4();

        public List<ICadGdtOccurrence> GdtOccurrences { get; } = new List<ICadGdtOccurrence>();

        public List<ICadSupplementalGeometryOccurrence> SupplementalGeometryOccurrences { get; } = new List<ICadSupplementalGeometryOccurrence>();

        public IEnumerable<ICadGdtOccurrence> GdtNodes => GdtOccurrences;

        public IEnumerable<ICadSupplementalGeometryOccurrence> SupplementalGeometryNodes => SupplementalGeometryOccurrences;

        public List<ICadViewOccurrence> ViewOccurrences { get; } = new List<ICadViewOccurrence>();

        public IEnumerable<ICadViewOccurrence> ViewNodes => ViewOccurrences;

        public virtual IEnumerable<ICadOccurrence> GetSubtreeOccurrences()
        {
            // Only this occurrence's own GD&T, supplemental-geometry and view occurrences, in that
            // order. The assembly override adds the child subtrees.
            return GdtOccurrences.Cast<ICadOccurrence>().Concat(SupplementalGeometryOccurrences).Concat(ViewOccurrences);
        }

        /// <summary>
        /// No import makes overlay text boxes, so there are none.
        /// </summary>
        public IEnumerable<ICadOverlayTextBoxOccurrence> OverlayTextBoxNodes => Enumerable.Empty<ICadOverlayTextBoxOccurrence>();

        /// <summary>
        /// Instance ids from the root down, joined by "/". The root is skipped because it has no
        /// instance. For example, root → A (instance id 7) → B (instance id 9) gives "7/9" for B.
        /// </summary>
        public string SourceCadIdTrail => string.Join("/", Chain().Where(o => o.Instance != null).Select(o => o.Instance.Id));

        /// <summary>
        /// The workspace id comes first, followed by the component id of every non-root occurrence
        /// on the chain, from the top down.
        /// </summary>
        public CadDocBreadCrumbPath BreadCrumbPath =>
            new CadDocBreadCrumbPath(new[] { Product.Workspace.Id }.Concat(Chain().Where(o => o.Parent != null).Select(o => o.DagComponent.Id)));

        public Matrix4x4 GetFullyResolvedTransform()
        {
            // Recursive: this instance's transform times the parent's resolved transform, ending
            // at the root's default matrix. Every non-root occurrence must therefore have an
            // instance.
            return Parent == null ? new Matrix4x4() : Instance.Transform * Parent.GetFullyResolvedTransform();
        }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            // Computed attributes are checked before the stored values in the base class. For
            // these ids, a stored value is never seen.
            if (attributeId == StandardAttributeIds.OccurrenceName)
            {
                return Name;
            }
            if (attributeId == StandardAttributeIds.IsNew)
            {
                // A component occurrence always reports IsNew as false.
                return false;
            }
            if (attributeId == StandardAttributeIds.SourceImport)
            {
                // SourceImport is the action id chosen in the constructor.
                return ActionId;
            }
            return base.GetAttributeValue(attributeId);
        }

        /// <summary>
        /// The occurrences from the root down to this one.
        /// </summary>
        private IEnumerable<CadComponentOccurrence> Chain()
        {
            // Rebuilt recursively on each call, so the cost grows with the depth of the tree.
            return Parent == null ? new[] { this } : Parent.Chain().Concat(new[] { this });
        }
    }

    public class CadAssemblyOccurrence : CadComponentOccurrence, ICadAssemblyOccurrence
    {
        public CadAssemblyOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadAssembly assembly)
            : base(product, parent, instance, assembly)
        {
        }

        public override EntityType TypeOfEntity => EntityType.AssemblyOccurrence;

        public List<ICadComponentOccurrence> ChildOccurrences { get; } = new List<ICadComponentOccurrence>();

        public IEnumerable<ICadComponentOccurrence> Nodes => ChildOccurrences;

        public override IEnumerable<ICadOccurrence> GetSubtreeOccurrences()
        {
            // Pre-order: own GD&T, supplemental-geometry and view occurrences first, then each
            // child followed by that child's whole subtree.
            return base.GetSubtreeOccurrences().Concat(ChildOccurrences.SelectMany(c => new ICadOccurrence[] { c }.Concat(c.GetSubtreeOccurrences())));
        }
    }

    public class CadPartOccurrence : CadComponentOccurrence, ICadPartOccurrence
    {
        public CadPartOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadPart part)
            : base(product, parent, instance, part)
        {
        }

        public override EntityType TypeOfEntity => EntityType.PartOccurrence;

        /// <summary>
        /// The cast holds because the constructor only accepts an ICadPart.
        /// </summary>
        public ICadPart ReferencedPart => (ICadPart)DagComponent;

        public List<ICadBodyOccurrence> BodyOccurrences { get; } = new List<ICadBodyOccurrence>();

        public IEnumerable<ICadBodyOccurrence> BodyNodes => BodyOccurrences;

        public int BodyNodesCount => BodyOccurrences.Count;

        /// <summary>
        /// Nonzero only when the occurrence has no body occurrences. For example, Id 42 gives
        /// 100000042, and any body occurrence makes it 0.
        /// </summary>
        public int BodyOccurrenceIdToSupportLegacyStylePartOccurrence => BodyOccurrences.Count == 0 ? Id + 100000000 : 0;
    }

    /// <summary>
    /// An entity of a component as seen in one of the component's occurrences.
    /// </summary>
    public abstract class CadChildOccurrence : CadEntity, ICadChildOccurrence
    {
        /// <summary>
        /// A child occurrence takes its action id from the entity it wraps, not from its parent
        /// occurrence.
        /// </summary>
        protected CadChildOccurrence(CadProduct product, ICadComponentOccurrence parent, ICadEntity referencedEntity)
            : base(product, StandardDynamicObjectTypes.OccurrenceType)
        {
            Parent = parent;
            ReferencedEntity = referencedEntity;
            ActionId = referencedEntity.ActionId;
        }

        public ICadEntity ReferencedEntity { get; }

        public ICadComponentOccurrence Parent { get; }

        public string Name => ReferencedEntity.Name;

        /// <summary>
        /// Child occurrences are leaves, so their subtree is empty.
        /// </summary>
        public IEnumerable<ICadOccurrence> GetSubtreeOccurrences() => Enumerable.Empty<ICadOccurrence>();

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            // OccurrenceName reads the wrapped entity's Name attribute, which several entity types
            // resolve to their published name.
            return attributeId == StandardAttributeIds.OccurrenceName ? ReferencedEntity.GetAttributeValue(StandardAttributeIds.Name) : base.GetAttributeValue(attributeId);
        }
    }

    public class CadGdtOccurrence : CadChildOccurrence, ICadGdtOccurrence
    {
        public CadGdtOccurrence(CadProduct product, ICadComponentOccurrence parent, ICadGdtAnnotation gdt)
            : base(product, parent, gdt)
        {
        }

        public override EntityType TypeOfEntity => EntityType.GdtOccurrence;

        public ICadGdtAnnotation Gdt => (ICadGdtAnnotation)ReferencedEntity;

        /// <summary>
        /// Reads the type of the wrapped annotation on every call.
        /// </summary>
        public bool IsBalloon => Gdt.GdtType == GdtType.GdtTypeBalloon;
    }

    public class CadSupplementalGeometryOccurrence : CadChildOccurrence, ICadSupplementalGeometryOccurrence
    {
        public CadSupplementalGeometryOccurrence(CadProduct product, ICadComponentOccurrence parent, ICadSupplementalGeometry geometry)
            : base(product, parent, geometry)
        {
        }

        public override EntityType TypeOfEntity => EntityType.SupplementalGeometryOccurrence;

        public ICadSupplementalGeometry SupplementalGeometry => (ICadSupplementalGeometry)ReferencedEntity;
    }

    public class CadBodyOccurrence : CadChildOccurrence, ICadBodyOccurrence
    {
        public CadBodyOccurrence(CadProduct product, ICadComponentOccurrence parent, ICadBody body)
            : base(product, parent, body)
        {
        }

        public override EntityType TypeOfEntity => EntityType.BodyOccurrence;

        public ICadBody Body => (ICadBody)ReferencedEntity;
    }

    public class CadViewOccurrence : CadChildOccurrence, ICadViewOccurrence
    {
        public CadViewOccurrence(CadProduct product, ICadComponentOccurrence parent, INamedView view)
            : base(product, parent, view)
        {
        }

        public override EntityType TypeOfEntity => EntityType.ViewOccurrence;

        public INamedView View => (INamedView)ReferencedEntity;
    }
}
