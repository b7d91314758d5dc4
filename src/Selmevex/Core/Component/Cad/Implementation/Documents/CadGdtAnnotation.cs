/*
 * Defines the GD&T annotations and supplemental geometry that belong to a component. Both take
 * their action id from the owning component and carry a Primitives object as their visual
 * representation. For both, the Name attribute resolves to PublishedName, which has no fallback to
 * Name and is null until set. Supplemental geometry draws datum axes, planes and points by
 * replacing its whole representation with one primitive group.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility.Math;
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
            // The owner must not be null here, unlike supplemental geometry, which gives a null
            // owner action id 0.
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
            // Returns PublishedName, which stays null until set, even when Name has a value.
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

        /// <summary>
        /// True only for the section-cap geometry type.
        /// </summary>
        public bool IsGeneratedCap => SupplementalGeometryType == SupplementalGeometryType.SupplementalGeometrySectionCap;

        public int SectionCapPartOccurrenceId { get; set; }

        /// <summary>
        /// Each Create call replaces the whole representation. For example, CreateDatumAxis
        /// followed by CreateDatumPoint leaves only the point.
        /// </summary>
        public void CreateDatumAxis(Vector3d start, Vector3d end) => Draw(PrimitiveType.Line, new[] { start, end });

        public void CreateDatumPlane(Vector3d[] outline) => Draw(PrimitiveType.Polygon, outline);

        public void CreateDatumPoint(Vector3d point) => Draw(PrimitiveType.Points, new[] { point });

        /// <summary>
        /// Resets the representation to an empty Primitives.
        /// </summary>
        public void CreateReferenceGeometry() => VisualRepresentation = new Primitives();

        /// <summary>
        /// The geometry as one index list of its points, in the datum colour.
        /// </summary>
        private void Draw(PrimitiveType type, Vector3d[] points)
        {
            var primitives = new Primitives();
            var group = new PrimitiveGroup(type, DatumColor);
            primitives.AddPrimitiveGroup(group);
            // Vertices are added in point order, and their returned indices form one index list.
            // An axis, for example, yields two indices drawn as one line.
            primitives.AddVertexIndexList(group, points.Select(p => primitives.AddVertex(p.X, p.Y, p.Z)).ToList());
            VisualRepresentation = primitives;
        }

        private static readonly Color4f DatumColor = new Color4f(1f, 0.65f, 0f);

        public ICadDagComponent OwnerComponent { get; }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }
}
