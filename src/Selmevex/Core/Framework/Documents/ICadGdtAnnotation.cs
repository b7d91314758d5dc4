using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A GD&amp;T annotation of a component, drawn by its visual representation.
    /// </summary>
    public interface ICadGdtAnnotation : ICadEntity
    {
        string PersistentId { get; }

        GdtType GdtType { get; }

        new string Name { get; set; }

        string PublishedName { get; set; }

        Primitives.Primitives VisualRepresentation { get; set; }

        /// <summary>
        /// Whether a section cut clips it.
        /// </summary>
        bool IsClippable { get; set; }

        ICadDagComponent OwnerComponent { get; }

        /// <summary>
        /// The entities the annotation refers to.
        /// </summary>
        System.Collections.Generic.IEnumerable<CoreEntityId> GdtAssociations { get; }

        void AddGdtAssociation(CoreEntityId association);
    }

    /// <summary>
    /// Supplemental geometry of a component (datum planes, axes, points, sketches) or a section
    /// cap.
    /// </summary>
    public interface ICadSupplementalGeometry : ICadEntity
    {
        string PersistentId { get; }

        SupplementalGeometryType SupplementalGeometryType { get; }

        new string Name { get; set; }

        string PublishedName { get; set; }

        Primitives.Primitives VisualRepresentation { get; set; }

        bool IsGeneratedCap { get; }

        /// <summary>
        /// Draws a datum axis from one point to another.
        /// </summary>
        void CreateDatumAxis(Vector3d start, Vector3d end);

        /// <summary>
        /// Draws a datum plane as its outline.
        /// </summary>
        void CreateDatumPlane(Vector3d[] outline);

        void CreateDatumPoint(Vector3d point);

        /// <summary>
        /// Starts a reference geometry (sketch) drawing, which the caller fills.
        /// </summary>
        void CreateReferenceGeometry();

        /// <summary>
        /// The part occurrence a generated cap closes.
        /// </summary>
        int SectionCapPartOccurrenceId { get; }

        ICadDagComponent OwnerComponent { get; }
    }
}
