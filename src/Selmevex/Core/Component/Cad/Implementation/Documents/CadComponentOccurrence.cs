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
            ActionId = instance?.ActionId ?? component.ActionId;
        }

        public CadComponentOccurrence Parent { get; }

        ICadComponentOccurrence ICadComponentOccurrence.Parent => Parent;

        public ICadInstance Instance { get; }

        public ICadDagComponent DagComponent { get; }

        public string Name => Instance?.PublishedName ?? DagComponent.PublishedName;

        public Color4f OverrideColor { get; set; }

        public Matrix4x4 InstanceTransform => Instance?.InstanceTransform ?? new Matrix4x4();

        public List<ICadGdtOccurrence> GdtOccurrences { get; } = new List<ICadGdtOccurrence>();

        public List<ICadSupplementalGeometryOccurrence> SupplementalGeometryOccurrences { get; } = new List<ICadSupplementalGeometryOccurrence>();

        public IEnumerable<ICadGdtOccurrence> GdtNodes => GdtOccurrences;

        public IEnumerable<ICadSupplementalGeometryOccurrence> SupplementalGeometryNodes => SupplementalGeometryOccurrences;

        /// <summary>
        /// No import makes overlay text boxes, so there are none.
        /// </summary>
        public IEnumerable<ICadOverlayTextBoxOccurrence> OverlayTextBoxNodes => Enumerable.Empty<ICadOverlayTextBoxOccurrence>();

        public string SourceCadIdTrail => string.Join("/", Chain().Where(o => o.Instance != null).Select(o => o.Instance.Id));

        public CadDocBreadCrumbPath BreadCrumbPath =>
            new CadDocBreadCrumbPath(new[] { Product.Workspace.Id }.Concat(Chain().Where(o => o.Parent != null).Select(o => o.DagComponent.Id)));

        public Matrix4x4 GetFullyResolvedTransform()
        {
            return Parent == null ? new Matrix4x4() : Instance.InstanceTransform * Parent.GetFullyResolvedTransform();
        }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            if (attributeId == StandardAttributeIds.OccurrenceName)
            {
                return Name;
            }
            if (attributeId == StandardAttributeIds.IsNew)
            {
                return false;
            }
            if (attributeId == StandardAttributeIds.SourceImport)
            {
                return ActionId;
            }
            return base.GetAttributeValue(attributeId);
        }

        /// <summary>
        /// The occurrences from the root down to this one.
        /// </summary>
        private IEnumerable<CadComponentOccurrence> Chain()
        {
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
    }

    public class CadPartOccurrence : CadComponentOccurrence, ICadPartOccurrence
    {
        public CadPartOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadPart part)
            : base(product, parent, instance, part)
        {
        }

        public override EntityType TypeOfEntity => EntityType.PartOccurrence;

        public ICadPart ReferencedPart => (ICadPart)DagComponent;

        public List<ICadBodyOccurrence> BodyOccurrences { get; } = new List<ICadBodyOccurrence>();

        public IEnumerable<ICadBodyOccurrence> BodyNodes => BodyOccurrences;

        public int BodyNodesCount => BodyOccurrences.Count;
    }

    /// <summary>
    /// An entity of a component as seen in one of the component's occurrences.
    /// </summary>
    public abstract class CadChildOccurrence : CadEntity, ICadChildOccurrence
    {
        protected CadChildOccurrence(CadProduct product, ICadComponentOccurrence ownerOccurrence, ICadEntity referencedEntity)
            : base(product, StandardDynamicObjectTypes.OccurrenceType)
        {
            OwnerOccurrence = ownerOccurrence;
            ReferencedEntity = referencedEntity;
            ActionId = referencedEntity.ActionId;
        }

        public ICadEntity ReferencedEntity { get; }

        public ICadComponentOccurrence OwnerOccurrence { get; }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.OccurrenceName ? ReferencedEntity.GetAttributeValue(StandardAttributeIds.Name) : base.GetAttributeValue(attributeId);
        }
    }

    public class CadGdtOccurrence : CadChildOccurrence, ICadGdtOccurrence
    {
        public CadGdtOccurrence(CadProduct product, ICadComponentOccurrence ownerOccurrence, ICadGdtAnnotation gdt)
            : base(product, ownerOccurrence, gdt)
        {
        }

        public override EntityType TypeOfEntity => EntityType.GdtOccurrence;

        public ICadGdtAnnotation Gdt => (ICadGdtAnnotation)ReferencedEntity;
    }

    public class CadSupplementalGeometryOccurrence : CadChildOccurrence, ICadSupplementalGeometryOccurrence
    {
        public CadSupplementalGeometryOccurrence(CadProduct product, ICadComponentOccurrence ownerOccurrence, ICadSupplementalGeometry geometry)
            : base(product, ownerOccurrence, geometry)
        {
        }

        public override EntityType TypeOfEntity => EntityType.SupplementalGeometryOccurrence;

        public ICadSupplementalGeometry SupplementalGeometry => (ICadSupplementalGeometry)ReferencedEntity;
    }

    public class CadBodyOccurrence : CadChildOccurrence, ICadBodyOccurrence
    {
        public CadBodyOccurrence(CadProduct product, ICadComponentOccurrence ownerOccurrence, ICadBody body)
            : base(product, ownerOccurrence, body)
        {
        }

        public override EntityType TypeOfEntity => EntityType.BodyOccurrence;

        public ICadBody Body => (ICadBody)ReferencedEntity;
    }
}
