/*
 * Models the component graph: assemblies and parts, the instances that place a component inside an
 * assembly, and the bodies that carry a part's meshes. CadDagBase gives named entities a published
 * name that falls back to Name. CadDagComponent keeps a component's GD&T, supplemental geometry
 * and views. Its Create methods only build and register those entities, and the matching Add
 * method must be called to attach them. Assemblies compute bounds through their instances'
 * transforms. Parts merge their bodies' meshes again on every call and create face entities
 * lazily.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public abstract class CadDagBase : CadEntity, ICadDagBase
    {
        /// <summary>
        /// Null means no published name was set, and PublishedName then returns Name.
        /// </summary>
        private string publishedName;

        protected CadDagBase(CadProduct product, DynamicObjectType objectType) : base(product, objectType)
        {
        }

        public string Name { get; set; }

        public string PublishedName
        {
            get => publishedName ?? Name;
            set => publishedName = value;
        }

        /// <summary>
        /// Passing null reverts PublishedName to Name.
        /// </summary>
        public void ResetPublishedName(string name) => publishedName = name;

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            // The Name attribute resolves to the published name, not Name.
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }

    /// <summary>
    /// An assembly or part with its GD&amp;T and supplemental geometry.
    /// </summary>
    public abstract class CadDagComponent : CadDagBase, ICadDagComponent
    {
        private readonly List<ICadGdtAnnotation> gdtAnnotations = new List<ICadGdtAnnotation>();
        private readonly List<ICadSupplementalGeometry> supplementalGeometry = new List<ICadSupplementalGeometry>();

        protected CadDagComponent(CadProduct product) : base(product, StandardDynamicObjectTypes.ComponentType)
        {
        }

        public IEnumerable<ICadGdtAnnotation> GdtAnnotations => gdtAnnotations;

        /// <summary>
        /// Scans all of the product's occurrences on each call and counts those on this component
        /// that are not deleted.
        /// </summary>
        public int PostDeleteUseCount => Product.Occurrences.OfType<ICadComponentOccurrence>().Count(o => o.DagComponent == this && !o.IsDeleted);

        /// <summary>
        /// ToList returns a snapshot, so later changes to the product's occurrences do not show in
        /// an earlier result.
        /// </summary>
        public IEnumerable<ICadComponentOccurrence> Occurrences => Product.Occurrences.OfType<ICadComponentOccurrence>().Where(o => o.DagComponent == this).ToList();

        private readonly List<INamedView> views = new List<INamedView>();

        public IEnumerable<INamedView> Views => views;

        public void AddView(INamedView view)
        {
            // A view already in the list is not added again.
            if (!views.Contains(view))
            {
                views.Add(view);
            }
        }

        public abstract BBox CalculateBoundingBox(bool includeInstances);

        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometry => supplementalGeometry;

        /// <summary>
        /// The annotation is registered with the product by the CadEntity constructor, but it stays
        /// out of GdtAnnotations until AddGdt is called.
        /// </summary>
        public ICadGdtAnnotation CreateCadGdtAnnotation(string persistentId, GdtType gdtType) => new CadGdtAnnotation(Product, this, persistentId, gdtType);

        public void AddGdt(ICadGdtAnnotation gdt) => gdtAnnotations.Add(gdt);

        public ICadSupplementalGeometry CreateCadGeometry(string persistentId, SupplementalGeometryType supplementalGeometryType)
        {
            // As with GD&T, the caller must still call AddGeometry to attach the result to this
            // component.
            return new CadSupplementalGeometry(Product, this, persistentId, supplementalGeometryType);
        }

        public void AddGeometry(ICadSupplementalGeometry geometry) => supplementalGeometry.Add(geometry);
    }

    public class CadAssembly : CadDagComponent, ICadAssembly
    {
        private readonly List<ICadInstance> instances = new List<ICadInstance>();

        public CadAssembly(CadProduct product) : base(product)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Assembly;

        public IEnumerable<ICadInstance> Instances => instances;

        /// <summary>
        /// An assembly has no geometry of its own, so with includeInstances false the box stays
        /// empty. Each instance's component box is computed recursively and transformed corner by
        /// corner, so rotated boxes are still enclosed.
        /// </summary>
        public override BBox CalculateBoundingBox(bool includeInstances)
        {
            var box = new BBox();
            if (includeInstances)
            {
                foreach (var instance in instances)
                {
                    var inner = instance.ReferencedEntity.CalculateBoundingBox(true);
                    if (!inner.IsEmpty())
                    {
                        foreach (var corner in Corners(inner))
                        {
                            box.Add(instance.Transform.TransformPosition(corner));
                        }
                    }
                }
            }
            return box;
        }

        private static IEnumerable<Vector3d> Corners(BBox box)
        {
            for (int i = 0; i < 8; i++)
            {
                // The three low bits of i pick min or max per axis. For example, i = 5 (binary
                // 101) gives (Max.X, Min.Y, Max.Z), and i from 0 to 7 covers all eight corners.
                yield return new Vector3d((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
            }
        }

        public void AddInstance(ICadInstance instance) => instances.Add(instance);
    }

    public class CadPart : CadDagComponent, ICadPart
    {
        /// <summary>
        /// The colour of a part's faces that have none.
        /// </summary>
        public static readonly Color4f StandardColor = new Color4f(0.8f, 0.8f, 0.8f);

        private readonly List<ICadBody> bodies = new List<ICadBody>();

        public CadPart(CadProduct product) : base(product)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Part;

        public IEnumerable<ICadBody> Bodies => bodies;

        public int BodiesCount => bodies.Count;

        public BBox BBox { get; set; } = new BBox();

        public Color4f DefaultColor => StandardColor;

        public int ModifiableBodiesCount => bodies.Count;

        public string PartSignature { get; private set; }

        /// <summary>
        /// A part's box comes from its merged mesh, so includeInstances has no effect.
        /// </summary>
        public override BBox CalculateBoundingBox(bool includeInstances) => GetMesh().GetBBox();

        public ICadBody BodyByName(string name) => bodies.FirstOrDefault(b => b.Name == name);

        public ICadFace FindFaceByPid(int facePid)
        {
            // Returns the cached face for the pid, or else creates one only if some body's mesh
            // has a face with that pid. Otherwise it returns null. A created face is cached, so
            // later calls with that pid return the same entity.
            if (!faces.TryGetValue(facePid, out ICadFace face) && bodies.Any(b => b.GetMesh().TriStripFaceList.Any(f => f.FacePid == facePid)))
            {
                faces[facePid] = face = new CadFace(Product, this, facePid);
            }
            return face;
        }

        private readonly Dictionary<int, ICadFace> faces = new Dictionary<int, ICadFace>();

        /// <summary>
        /// The body names with their vertex and face counts, and the rounded bounding box.
        /// </summary>
        public void BuildPartSignatureFromBodies()
        {
            var box = GetMesh().GetBBox();
            // Each body contributes "name:vertexCount:faceCount", and bodies are joined by ";". A
            // body "B" with 8 vertices and 12 faces gives "B:8:12". A non-empty box appends ";"
            // and its min then max values, rounded to 3 decimals in invariant culture.
            PartSignature = string.Join(";", bodies.Select(b => b.Name + ":" + b.GetMesh().Vertex2PositionMap.Count + ":" + b.GetMesh().TriStripFaceList.Count))
                + (box.IsEmpty() ? "" : ";" + string.Join(",", box.Min.ToDoubles().Concat(box.Max.ToDoubles()).Select(v => System.Math.Round(v, 3).ToString(System.Globalization.CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Replaces any built signature with "dud:" and the id, for example "dud:17".
        /// </summary>
        public void QuarantineDudPart() => PartSignature = "dud:" + Id;

        public bool HasGeometry => bodies.Any(b => b.GetMesh().TriStripFaceList.Count > 0 || b.GetMesh().EdgeList.Count > 0);

        /// <summary>
        /// Builds a new merged mesh on each call, which callers such as DominantColor,
        /// CalculateBoundingBox and HasGeometry repeat. PartMeshType is copied only when every body
        /// agrees on it.
        /// </summary>
        public PartMesh GetMesh()
        {
            var mesh = new PartMesh();
            foreach (var body in bodies)
            {
                mesh.Append(body.GetMesh());
            }
            if (bodies.Count > 0 && bodies.All(b => b.GetMesh().PartMeshType == bodies[0].GetMesh().PartMeshType))
            {
                mesh.PartMeshType = bodies[0].GetMesh().PartMeshType;
            }
            return mesh;
        }

        public PartMesh GetSharableMesh() => GetMesh();

        public Color4f DominantColor => GetMesh().DominantFaceColor ?? DefaultColor;

        public ICadBody AddNamedBodyWithoutFacePidOffsets(PartMesh mesh, string name)
        {
            // The body takes the part's current ActionId, so the part's action id must be set
            // before bodies are added.
            var body = new CadBody(Product, this, mesh) { Name = name, ActionId = ActionId };
            bodies.Add(body);
            return body;
        }
    }

    public class CadBody : CadEntity, ICadBody
    {
        private readonly PartMesh mesh;

        public CadBody(CadProduct product, ICadPart ownerPart, PartMesh mesh) : base(product, StandardDynamicObjectTypes.BodyType)
        {
            OwnerPart = ownerPart;
            this.mesh = mesh;
        }

        public override EntityType TypeOfEntity => EntityType.Body;

        public string Name { get; set; }

        public string PublishedName => Name;

        public ICadPart OwnerPart { get; }

        public PartMesh GetMesh() => mesh;

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }

    public class CadInstance : CadDagBase, ICadInstance
    {
        public CadInstance(CadProduct product) : base(product, StandardDynamicObjectTypes.InstanceType)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Instance;

        /// <summary>
        /// Set after construction, so it is null until the importer assigns the component.
        /// </summary>
        public ICadDagComponent ReferencedEntity { get; set; }

        /// <summary>
        /// Starts as a default Matrix4x4, and only SetTransform can change it.
        /// </summary>
        public Matrix4x4 Transform { get; private set; } = new Matrix4x4();

        public void SetTransform(Matrix4x4 transform) => Transform = transform;
    }
}
