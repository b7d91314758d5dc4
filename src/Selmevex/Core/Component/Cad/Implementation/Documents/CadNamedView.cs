using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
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

        public IList<ICadEntity> EntitiesToShow { get; } = new List<ICadEntity>();

        public IDictionary<ICadEntity, Color4f> ColorOverrides { get; } = new Dictionary<ICadEntity, Color4f>();

        public Vector3d Position { get; set; } = new Vector3d(0, 0, 100);

        public Vector3d ViewDirection { get; set; } = new Vector3d(0, 0, -1);

        public Vector3d UpVector { get; set; } = new Vector3d(0, 1, 0);

        public double FieldOfView { get; set; } = 45;

        public CameraProjection Projection { get; set; }

        public double TargetDistance { get; set; } = 100;

        public double WindowSize { get; set; } = 100;

        public double ClipX { get; set; }

        public double ClipY { get; set; }

        public void ResetPublishedName(string name) => publishedName = name;

        public void AddClippingPlane(Plane3d plane)
        {
            clippingPlanes.Add(plane);
            ClippingPlaneInfo = ClippingPlaneInfo ?? new ClippingPlaneInfo();
        }

        public void AddEntityToShow(ICadEntity entity) => EntitiesToShow.Add(entity);

        public void AddColorOverride(ICadEntity entity, Color4f color) => ColorOverrides[entity] = color;

        public INamedView TransformWithRespectToOwnerOccurrence(ICadComponentOccurrence parent, ICadProduct product)
        {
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
                return PublishedName;
            }
            string name = PublishedName;
            for (int n = 2; existingViewNames.ContainsKey(name); n++)
            {
                name = PublishedName + " (" + n + ")";
            }
            existingViewNames[name] = true;
            return name;
        }

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name || attributeId == StandardAttributeIds.ViewName ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }
}
