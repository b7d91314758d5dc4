using System.Collections.Generic;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A named view of the product: a camera, the section cuts and what it shows.
    /// </summary>
    public interface INamedView : ICadEntity, ICameraSettings
    {
        new string Name { get; set; }

        /// <summary>
        /// The name shown and exported; it starts as the name.
        /// </summary>
        string PublishedName { get; }

        /// <summary>
        /// The name as imported, which other views may share.
        /// </summary>
        string NonUniqueName { get; }

        NamedViewId ViewId { get; }

        RenderMode RenderMode { get; }

        /// <summary>
        /// The component the view belongs to; null for a view authored in Core.
        /// </summary>
        ICadDagComponent OwnerComponent { get; }

        bool IsDefault { get; set; }

        /// <summary>
        /// The caps that close the view's section cuts.
        /// </summary>
        IList<ICadSupplementalGeometry> SectionCapGeometry { get; }

        IEnumerable<Plane3d> ClippingPlanes { get; }

        ClippingPlaneInfo ClippingPlaneInfo { get; }

        void AddClippingPlane(Plane3d plane);

        /// <summary>
        /// The entities the view shows; empty shows everything.
        /// </summary>
        IList<ICoreFingerprint> EntitiesToShow { get; }

        void AddEntityToShow(ICoreFingerprint entity);

        IDictionary<ICoreFingerprint, Color4f> ColorOverrides { get; }

        void AddColorOverride(ICoreFingerprint entity, Color4f color);

        /// <summary>
        /// Places the camera to see all of the box, looking along its view direction.
        /// </summary>
        void CameraFitToBbox(BBox box);

        /// <summary>
        /// Moves the camera back along its view direction until it stands outside the box.
        /// </summary>
        void AdjustCameraToAvoidClipping(BBox box);

        /// <summary>
        /// The view as seen from the owner component's occurrence: its camera placed by the
        /// occurrence's transform.
        /// </summary>
        INamedView TransformWithRespectToOwnerOccurrence(ICadComponentOccurrence parent, ICadProduct product);
    }
}
