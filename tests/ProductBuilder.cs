using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Tests
{
    /// <summary>
    /// Builds documents through the model's own calls, as an import does.
    /// </summary>
    public static class ProductBuilder
    {
        /// <summary>
        /// A new, empty document, made by the factory as the start makes it.
        /// </summary>
        public static ICadDocument NewDocument() => (ICadDocument)CoreToolkitFactory.Instance.GetDocument(EFactoryTypes.CadDocument);

        /// <summary>
        /// Root: a "Frame" assembly holding two bolts (at x = 10 and x = 20, the frame itself at
        /// y = 5), and a nut at the root. The bolt part is on layer "Steel", the nut part on "Brass".
        /// </summary>
        public static ICadDocument FrameWithBoltsAndNut()
        {
            var document = NewDocument();
            var product = document.GetProduct();
            var root = product.CreateRootAssembly();
            var frame = product.CreateCadAssembly();
            frame.Name = "FrameAssembly";
            var bolt = Part(product, "BoltPart", "Steel");
            var nut = Part(product, "NutPart", "Brass");
            Place(product, root, frame, "Frame", Translation(0, 5, 0));
            Place(product, frame, bolt, "Bolt", Translation(10, 0, 0));
            Place(product, frame, bolt, "Bolt", Translation(20, 0, 0));
            Place(product, root, nut, "Nut, M8", Translation(0, 0, 1));
            product.RebuildOccurrenceTree();
            return document;
        }

        /// <summary>
        /// A 2 mm cube as a solid mesh: 8 positions, one normal per side, 4 vertices and one
        /// strip of two triangles per side (face ids 1 to 6); the top side (+z) is red.
        /// </summary>
        public static PartMesh Cube()
        {
            var mesh = new PartMesh { PartMeshType = PartMeshType.Solid };
            for (int i = 0; i < 8; i++)
            {
                mesh.PositionList.Add(new Coords3f((i & 1) * 2, (i >> 1 & 1) * 2, (i >> 2 & 1) * 2));
            }
            var sides = new[]
            {
                (Normal: new Coords3f(0, 0, -1), Corners: new[] { 0, 2, 1, 3 }),
                (Normal: new Coords3f(0, 0, 1), Corners: new[] { 4, 5, 6, 7 }),
                (Normal: new Coords3f(0, -1, 0), Corners: new[] { 0, 1, 4, 5 }),
                (Normal: new Coords3f(0, 1, 0), Corners: new[] { 2, 6, 3, 7 }),
                (Normal: new Coords3f(-1, 0, 0), Corners: new[] { 0, 4, 2, 6 }),
                (Normal: new Coords3f(1, 0, 0), Corners: new[] { 1, 3, 5, 7 }),
            };
            foreach (var side in sides)
            {
                mesh.NormalList.Add(side.Normal);
                var face = side.Normal.z > 0 ? new TriStripFace(new Color4f(1, 0, 0)) : new TriStripFace();
                face.FacePid = mesh.TriStripFaceList.Count + 1;
                var strip = new TriStrip();
                foreach (int corner in side.Corners)
                {
                    strip.vertexList.Add(mesh.Vertex2PositionMap.Count);
                    mesh.Vertex2PositionMap.Add(corner);
                    mesh.Vertex2NormalMap.Add(mesh.NormalList.Count - 1);
                }
                face.StripData.Add(strip);
                mesh.AddFace(face);
            }
            return mesh;
        }

        /// <summary>
        /// The table an import added to the workspace under that name.
        /// </summary>
        public static System.Data.DataTable WorkspaceTable(ICadDocument document, string name)
        {
            var attribute = Framework.DynamicObjectModel.StandardDynamicObjectTypes.WorkspaceType.Attributes.Single(a => a.DisplayName == name);
            return (System.Data.DataTable)document.Workspace.GetAttributeValue(attribute.Id);
        }

        public static ICadPart Part(ICadProduct product, string name, string layer)
        {
            var part = product.CreateCadPart();
            part.Name = name;
            ((CadEntity)part).AddImportedAttributeValue("Layer", layer, 1);
            return part;
        }

        public static ICadInstance Place(ICadProduct product, ICadAssembly owner, ICadDagComponent component, string name, Matrix4x4 transform)
        {
            var instance = product.CreateCadInstance();
            instance.ReferencedEntity = component;
            instance.Name = instance.PublishedName = name;
            instance.SetTransform(transform);
            owner.AddInstance(instance);
            return instance;
        }

        public static Matrix4x4 Translation(double x, double y, double z)
        {
            var matrix = new Matrix4x4();
            matrix.SetTranslate(x, y, z);
            return matrix;
        }
    }
}
