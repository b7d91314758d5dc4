/*
 * Defines a named camera view of a component. It holds a render mode, clipping planes, entities to
 * show, colour overrides and camera values. The defaults place the camera at z = 100 looking down
 * −Z with a 45-degree field of view. CameraFitToBbox and AdjustCameraToAvoidClipping move the
 * camera along its view direction to frame or clear a box. TransformWithRespectToOwnerOccurrence
 * returns an unregistered copy under the same id with its camera moved into an occurrence's space.
 * GetEntityName can make names unique across calls that share one dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class CadNamedView : CadEntity, INamedView
    {
        private readonly List<Plane3d> clippingPlanes = new List<Plane3d>();
        private string publishedName;

        public CadNamedView(CadProduct product, string name, RenderMode renderMode, ICadDagComponent owner)
            : base(product, StandardDynamicObjectTypes.ViewType)
        {
            Name = name;
            RenderMode = renderMode;
            OwnerComponent = owner;
        }

        /// <summary>
        /// Clipping planes go into a new list. EntitiesToShow, ColorOverrides and
        /// SectionCapGeometry are the original's own objects, so changes made through either view
        /// appear in both. Position, direction and up vector keep their defaults here.
        /// </summary>
        private CadNamedView(CadNamedView original) : base(original)
        {
            Name = original.Name;
            publishedName = original.publishedName;
            RenderMode = original.RenderMode;
            OwnerComponent = original.OwnerComponent;
            IsDefault = original.IsDefault;
            clippingPlanes.AddRange(original.clippingPlanes);
            ClippingPlaneInfo = original.ClippingPlaneInfo;
            EntitiesToShow = original.EntitiesToShow;
            ColorOverrides = original.ColorOverrides;
            SectionCapGeometry = original.SectionCapGeometry;
            FieldOfView = original.FieldOfView;
            Projection = original.Projection;
            TargetDistance = original.TargetDistance;
            WindowSize = original.WindowSize;
            ClipX = original.ClipX;
            ClipY = original.ClipY;
        }

        public override EntityType TypeOfEntity => EntityType.View;

        public string Name { get; set; }

        public string PublishedName => publishedName ?? Name;

        public string NonUniqueName => Name;

        public NamedViewId ViewId => new NamedViewId(Id);

        public RenderMode RenderMode { get; }

        public ICadDagComponent OwnerComponent { get; }

        public bool IsDefault { get; set; }

        public IList<ICadSupplementalGeometry> SectionCapGeometry { get; } = new List<ICadSupplementalGeometry>();

        public IEnumerable<Plane3d> ClippingPlanes => clippingPlanes;

        public ClippingPlaneInfo ClippingPlaneInfo { get; private set; }

        public IList<ICoreFingerprint> EntitiesToShow { get; } = new List<ICoreFingerprint>();

        public IDictionary<ICoreFingerprint, Color4f> ColorOverrides { get; } = new Dictionary<ICoreFingerprint, Color4f>();

        public Vector3d Position { get; set; } = new Vector3d(0, 0, 100);

        public Vector3d ViewDirection { get; set; } = new Vector3d(0, 0, -1);

        public Vector3d UpVector { get; set; } = new Vector3d(0, 1, 0);

        public double FieldOfView { get; set; } = 45;

        public EViewProjectionMode Projection { get; set; }

        public double TargetDistance { get; set; } = 100;

        public double WindowSize { get; set; } = 100;

        public double ClipX { get; set; }

        public double ClipY { get; set; }

        public void ResetPublishedName(string name) => publishedName = name;

        public void AddClippingPlane(Plane3d plane)
        {
            clippingPlanes.Add(plane);
            // ClippingPlaneInfo stays null until the first plane is added, and later planes keep
            // that same object.
            ClippingPlaneInfo = ClippingPlaneInfo ?? new ClippingPlaneInfo();
        }

        public void AddEntityToShow(ICoreFingerprint entity) => EntitiesToShow.Add(entity);

        public void AddColorOverride(ICoreFingerprint entity, Color4f color) => ColorOverrides[entity] = color;

        public void CameraFitToBbox(BBox box)
        {
            if (box.IsEmpty())
            {
                return;
            }
            var center = new Vector3d((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, (box.Min.Z + box.Max.Z) / 2);
            // Radius is half the length of the vector built from Min and Max, with a floor of 1e-6
            // so the distance never becomes zero.
            double radius = System.Math.Max(new Vector3d(box.Min, box.Max).Length() / 2, 1e-6);
            // FieldOfView is in degrees, and fov·π/360 is the half-angle in radians. With radius
            // 1.5 and fov 45, tan(22.5°) ≈ 0.4142, so the distance is about 3.62 and WindowSize is
            // 3.
            double distance = radius / System.Math.Tan(FieldOfView * System.Math.PI / 360);
            var direction = ViewDirection.Normalize();
            // The camera is placed that distance behind the centre, against the normalized view
            // direction.
            Position = new Vector3d(center.X - direction.X * distance, center.Y - direction.Y * distance, center.Z - direction.Z * distance);
            TargetDistance = distance;
            WindowSize = 2 * radius;
        }

        public void AdjustCameraToAvoidClipping(BBox box)
        {
            if (box.IsEmpty())
            {
                return;
            }
            var center = new Vector3d((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, (box.Min.Z + box.Max.Z) / 2);
            double radius = new Vector3d(box.Min, box.Max).Length() / 2;
            var direction = ViewDirection.Normalize();
            // Dot product of (centre − position) with the view direction, which measures how far
            // ahead of the camera the centre lies.
            double along = (center.X - Position.X) * direction.X + (center.Y - Position.Y) * direction.Y + (center.Z - Position.Z) * direction.Z;
            if (along < radius)
            {
                // Moves the camera back just enough for the centre to lie one radius ahead. For
                // example, along = 2 with radius 5 moves it back 3 and adds 3 to TargetDistance.
                double back = radius - along;
                Position = new Vector3d(Position.X - direction.X * back, Position.Y - direction.Y * back, Position.Z - direction.Z * back);
                TargetDistance += back;
            }
        }

        public INamedView TransformWithRespectToOwnerOccurrence(ICadComponentOccurrence parent, ICadProduct product)
        {
            // The position is mapped as a point, and the direction and up vector as directions,
            // using the occurrence's full transform.
            var transform = parent.GetFullyResolvedTransform();
            return new CadNamedView(this)
            {
                Position = transform.TransformPosition(Position),
                ViewDirection = transform.TransformDirection(ViewDirection),
                UpVector = transform.TransformDirection(UpVector),
            };
        }

        /// <summary>
        /// While existingViewNames is given, a name already given to a view gets " (2)", " (3)", ...
        /// </summary>
        public override string GetEntityName(Dictionary<string, bool> existingViewNames)
        {
            if (existingViewNames == null)
            {
                // Without a dictionary the published name is returned unchanged, and nothing is
                // recorded.
                return PublishedName;
            }
            string name = PublishedName;
            // The suffix is always built from PublishedName and never added to a suffixed name.
            // With "Front" and "Front (2)" already taken, the result is "Front (3)", which is then
            // recorded.
            for (int n = 2; existingViewNames.ContainsKey(name); n++)
            {
                name = PublishedName + " (" + n + ")";
            }
            existingViewNames[name] = true;
            return name;
        }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            // Both Name and ViewName resolve to the published name.
            return attributeId == StandardAttributeIds.Name || attributeId == StandardAttributeIds.ViewName ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }
}
