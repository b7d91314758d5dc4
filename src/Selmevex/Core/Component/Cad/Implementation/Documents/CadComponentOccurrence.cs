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
    public class CadComponentOccurrence : CadEntity, ICadComponentOccurrence
    {
        public CadComponentOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadDagComponent component)
            : base(product, StandardDynamicObjectTypes.ComponentOccurrenceType)
        {
            Parent = parent;
            Instance = instance;
            DagComponent = component;
            ActionId = instance?.ActionId ?? component.ActionId;
        }

        public CadComponentOccurrence Parent { get; }

        public ICadInstance Instance { get; }

        public ICadDagComponent DagComponent { get; }

        public string Name => Instance?.PublishedName ?? DagComponent.PublishedName;

        public Color4f OverrideColor { get; set; }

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
    }

    public class CadPartOccurrence : CadComponentOccurrence, ICadPartOccurrence
    {
        public CadPartOccurrence(CadProduct product, CadComponentOccurrence parent, ICadInstance instance, ICadPart part)
            : base(product, parent, instance, part)
        {
        }
    }
}
