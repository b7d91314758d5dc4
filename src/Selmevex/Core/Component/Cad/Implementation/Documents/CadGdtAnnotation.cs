using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class CadGdtAnnotation : CadEntity, ICadGdtAnnotation
    {
        public CadGdtAnnotation(CadProduct product, ICadDagComponent owner, string persistentId, GdtType gdtType)
            : base(product, StandardDynamicObjectTypes.GdtType)
        {
            OwnerComponent = owner;
            PersistentId = persistentId;
            GdtType = gdtType;
            ActionId = owner.ActionId;
        }

        public override EntityType TypeOfEntity => EntityType.Gdt;

        public string PersistentId { get; }

        public GdtType GdtType { get; }

        public string Name { get; set; }

        public string PublishedName { get; set; }

        public Primitives VisualRepresentation { get; set; } = new Primitives();

        public bool IsClippable { get; set; } = true;

        public ICadDagComponent OwnerComponent { get; }

        public List<CoreEntityId> Associations { get; } = new List<CoreEntityId>();

        public IEnumerable<CoreEntityId> GdtAssociations => Associations;

        public void AddGdtAssociation(CoreEntityId association) => Associations.Add(association);

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }

    public class CadSupplementalGeometry : CadEntity, ICadSupplementalGeometry
    {
        public CadSupplementalGeometry(CadProduct product, ICadDagComponent owner, string persistentId, SupplementalGeometryType type)
            : base(product, StandardDynamicObjectTypes.SupplementalGeometryType)
        {
            OwnerComponent = owner;
            PersistentId = persistentId;
            SupplementalGeometryType = type;
            ActionId = owner?.ActionId ?? 0;
        }

        public override EntityType TypeOfEntity => EntityType.SupplementalGeometry;

        public string PersistentId { get; }

        public SupplementalGeometryType SupplementalGeometryType { get; }

        public string Name { get; set; }

        public string PublishedName { get; set; }

        public Primitives VisualRepresentation { get; set; } = new Primitives();

        public bool IsGeneratedCap => SupplementalGeometryType == SupplementalGeometryType.SupplementalGeometrySectionCap;

        public int SectionCapPartOccurrenceId { get; set; }

        public ICadDagComponent OwnerComponent { get; }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }
}
