/*
 * Builds small products in memory, exports them with the glTF writer into a folder, and checks the
 * JSON header against the binary buffer file it points to; the last two tests check the JSON
 * formatter on its own. JSON output is read back through the framework's JSON-to-XML reader, so
 * objects become elements named by key and arrays become runs of "item" elements. The tests pin
 * down accessor counts, buffer view offsets, node and mesh sharing, primitive modes, and the
 * exception text for values JSON cannot hold.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Cad.Interfaces.Writer;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class GltfAndJsonTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public GltfAndJsonTests(TestFiles files)
        {
            this.files = files;
        }

        /// <summary>
        /// JSON text as XML, the way the framework's JSON reader maps it.
        /// </summary>
        private static XElement Parse(string json)
        {
            // XmlDictionaryReaderQuotas.Max lifts the reader's size limits so that a large header
            // still loads.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>
        /// Root assembly with two occurrences of one part, at x = 10 and x = 20; the part's body
        /// is a cube with a red top.
        /// </summary>
        private static ICadDocument TwoCubes()
        {
            var document = ProductBuilder.NewDocument();
            var product = document.GetProduct();
            var root = product.CreateRootAssembly();
            var part = product.CreateCadPart();
            part.Name = "Cube";
            part.AddNamedBodyWithoutFacePidOffsets(ProductBuilder.Cube(), "Solid1");
            ProductBuilder.Place(product, root, part, "Left", ProductBuilder.Translation(10, 0, 0));
            ProductBuilder.Place(product, root, part, "Right", ProductBuilder.Translation(20, 0, 0));
            product.RebuildOccurrenceTree();
            return document;
        }

        /// <summary>
        /// Numbers may be written with a fractional part, so each item is parsed as an
        /// invariant-culture double and then truncated to int.
        /// </summary>
        private static int[] Ints(XElement array) => array.Elements("item").Select(e => (int)double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void GltfHoldsTheMeshOnceAndEachPlacement()
        {
            // Both exports write their buffer file into this folder, and the test reads it back
            // from disk using the URI in the header.
            string directory = files.Path("gltf");
            Directory.CreateDirectory(directory);
            var memory = new MemoryStream();

            // The second export into the same folder replaces the shared buffer file of the first.
            new GltfWriter(TwoCubes(), 1000.0).Write(new GltfFormatter(new MemoryStream(), false), directory, new MBEWebExportPreferences());
            // Only this second export's JSON is kept in memory, and it is compared with the buffer
            // file now on disk.
            new GltfWriter(TwoCubes(), 1000.0).Write(new GltfFormatter(memory, false), directory, new MBEWebExportPreferences());

            var gltf = Parse(Encoding.UTF8.GetString(memory.ToArray()));
            var nodes = gltf.Element("nodes").Elements("item").ToList();
            // The nodes tagged as Part are the two placements, in the order they were added to the
            // root.
            var placed = nodes.Where(n => n.Element("extras").Element("type").Value == "Part").ToList();
            Assert.Equal(new[] { "Left", "Right" }, placed.Select(n => n.Element("name").Value));
            // glTF matrices are column-major, so element 12 is the x translation: 10 and 20, as
            // placed.
            Assert.Equal(new[] { 10, 20 }, placed.Select(n => Ints(n.Element("matrix"))[12]));
            // Each placement's first child node points at mesh 0, and there is only one mesh, so
            // the cube geometry is written once and shared.
            Assert.All(placed, n => Assert.Equal("0", nodes[Ints(n.Element("children"))[0]].Element("mesh").Value));
            Assert.Single(gltf.Element("meshes").Elements("item"));

            var accessors = gltf.Element("accessors").Elements("item").ToList();
            // The 36 indices make 12 triangles; the three 24-entry accessors hold per-vertex data.
            Assert.Equal(new[] { 36, 24, 24, 24 }, accessors.Select(a => int.Parse(a.Element("count").Value)));
            Assert.Equal(new[] { 2, 2, 2 }, Ints(accessors[2].Element("max")));
            var views = gltf.Element("bufferViews").Elements("item").ToList();
            // The offsets trace the layout: 36 four-byte indices take 144 bytes, then each
            // 24-entry VEC3 of floats takes 288 bytes, giving offsets 432 and 720.
            Assert.Equal(new[] { 0, 144, 432, 720 }, views.Select(v => int.Parse(v.Element("byteOffset").Value)));
            var buffer = gltf.Element("buffers").Elements("item").Single();
            byte[] binary = File.ReadAllBytes(Path.Combine(directory, buffer.Element("uri").Value));
            Assert.Equal(int.Parse(buffer.Element("byteLength").Value), binary.Length);

            var cube = ProductBuilder.Cube();
            for (int vertex = 0; vertex < 24; vertex++)
            {
                // The positions start at byte 432: float k of vertex v sits at 432 + v * 12 + k *
                // 4 and must equal the cube position that vertex maps to.
                var position = cube.PositionList[cube.Vertex2PositionMap[vertex]];
                Assert.Equal(new[] { position.x, position.y, position.z },
                    Enumerable.Range(0, 3).Select(k => System.BitConverter.ToSingle(binary, 432 + vertex * 12 + k * 4)));
            }
            // The index data at offset 0 is 32-bit integers; the first two triangles share
            // vertices 1 and 2.
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, Enumerable.Range(0, 6).Select(k => System.BitConverter.ToInt32(binary, k * 4)));

            var materials = gltf.Element("materials").Elements("item").ToList();
            var faceMaterials = Ints(gltf.Element("meshes").Element("item").Element("primitives").Element("item").Element("extras").Element("faceMaterials"));
            // There is one entry per face: -1 marks a face without its own material, and the
            // second face points at material 1.
            Assert.Equal(new[] { -1, 1, -1, -1, -1, -1 }, faceMaterials);
            // Material 1's base colour factor is opaque red, written as RGBA 1 0 0 1.
            Assert.Equal("1 0 0 1", string.Join(" ", materials[1].Element("pbrMetallicRoughness").Element("baseColorFactor").Elements("item").Select(e => e.Value)));
        }

        /// <summary>
        /// A closed tetrahedron in one face (so no boundary edges), with a strip of two vertices
        /// beside its four triangles and two edge curves, and an annotation with two polylines
        /// and a triangle fan.
        /// </summary>
        [Fact]
        public void GltfAccessorsAndModesMatchWhatEachPrimitiveHolds()
        {
            var document = ProductBuilder.NewDocument();
            var product = document.GetProduct();
            var root = product.CreateRootAssembly();
            var part = product.CreateCadPart();
            part.Name = "Tetra";
            var mesh = new PartMesh { PartMeshType = PartMeshType.Solid };
            mesh.NormalList.Add(new Coords3f(0, 0, 1));
            // The four corners share one normal, and vertex i maps to position i.
            foreach (var corner in new[] { (0, 0, 0), (1, 0, 0), (0, 1, 0), (0, 0, 1) })
            {
                mesh.PositionList.Add(new Coords3f(corner.Item1, corner.Item2, corner.Item3));
                mesh.Vertex2NormalMap.Add(0);
                mesh.Vertex2PositionMap.Add(mesh.Vertex2PositionMap.Count);
            }
            var face = new TriStripFace { FacePid = 1 };
            // The four three-vertex strips are the tetrahedron's triangles; the last, two-vertex
            // strip makes no triangle.
            foreach (var corners in new[] { new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 1, 2, 3 }, new[] { 2, 0, 3 }, new[] { 0, 1 } })
            {
                var strip = new TriStrip();
                strip.vertexList.AddRange(corners);
                face.StripData.Add(strip);
            }
            mesh.AddFace(face);
            foreach (var points in new[] { new[] { 0, 1, 2 }, new[] { 2, 3 } })
            {
                // Edge ids count from 1, in the order the curves are added.
                var curve = new EdgeCurve { EdgePid = mesh.EdgeList.Count + 1 };
                curve.EdgePositionIndices.AddRange(points);
                mesh.EdgeList.Add(curve);
            }
            part.AddNamedBodyWithoutFacePidOffsets(mesh, "Solid1");
            var note = part.CreateCadGdtAnnotation("note-1", GdtType.GdtTypeDimension);
            note.Name = note.PublishedName = "Note";
            var primitives = note.VisualRepresentation;
            // There are five annotation vertices: the polylines use all five and the fan uses the
            // first four.
            foreach (var corner in new[] { (0, 0), (1, 0), (1, 1), (0, 1), (2, 2) })
            {
                primitives.AddVertex(corner.Item1, corner.Item2, 0);
            }
            var lines = new PrimitiveGroup(PrimitiveType.Polyline, new Color4f(1, 0, 0));
            primitives.AddPrimitiveGroup(lines);
            primitives.AddVertexIndexList(lines, new[] { 0, 1, 2 });
            primitives.AddVertexIndexList(lines, new[] { 3, 4 });
            var fan = new PrimitiveGroup(PrimitiveType.TriangleFan, new Color4f(0, 0, 1));
            primitives.AddPrimitiveGroup(fan);
            primitives.AddVertexIndexList(fan, new[] { 0, 1, 2, 3 });
            part.AddGdt(note);
            ProductBuilder.Place(product, root, part, "Tetra", ProductBuilder.Translation(0, 0, 0));
            product.RebuildOccurrenceTree();
            string directory = files.Path("gltf-tetra");
            Directory.CreateDirectory(directory);
            var memory = new MemoryStream();

            new GltfWriter(document, 1000.0).Write(new GltfFormatter(memory, false), directory, new MBEWebExportPreferences());

            var gltf = Parse(Encoding.UTF8.GetString(memory.ToArray()));
            var accessors = gltf.Element("accessors").Elements("item").ToList();
            var views = gltf.Element("bufferViews").Elements("item").ToList();
            // For every accessor, the view's byte length must equal the count times the element
            // size: 12 bytes for a VEC3 of floats, 4 otherwise.
            foreach (var accessor in accessors)
            {
                int view = int.Parse(accessor.Element("bufferView").Value);
                int size = accessor.Element("type").Value == "VEC3" ? 12 : 4;
                Assert.True(view < views.Count);
                Assert.Equal(int.Parse(accessor.Element("count").Value) * size, int.Parse(views[view].Element("byteLength").Value));
            }
            var meshes = gltf.Element("meshes").Elements("item").ToList();
            var body = meshes.Single(m => m.Element("name").Value == "Solid1").Element("primitives").Elements("item").ToList();
            // The 12 face indices are the four triangles times three; the two-vertex strip adds
            // none.
            Assert.Equal(new[] { 12 }, Ints(body[0].Element("extras").Element("faceIndicesStride")));
            var edgeCurves = body.Single(p => p.Element("extras")?.Element("edgeCurveIds") != null);
            var edgePositions = accessors[int.Parse(edgeCurves.Element("attributes").Element("POSITION").Value)];
            // The edge curves get their own POSITION accessor of four VEC3 entries.
            Assert.Equal("VEC3 4", edgePositions.Element("type").Value + " " + edgePositions.Element("count").Value);
            // The 6 indices are three line segments: 0-1 and 1-2 from the first curve, and 2-3
            // from the second.
            Assert.Equal("6", accessors[int.Parse(edgeCurves.Element("indices").Value)].Element("count").Value);
            var annotation = meshes.Single(m => m.Element("name").Value == "Note").Element("primitives").Elements("item").ToList();
            // The fan comes first: mode 6 is TRIANGLE_FAN with its 4 indices. The two polylines
            // come out as one mode 1 (LINES) primitive, whose 6 indices are the segments 0-1, 1-2
            // and 3-4.
            Assert.Equal(new[] { "TriangleFan 6 4", "WireframeMesh 1 6" }, annotation.Select(p =>
                p.Element("extras").Element("type").Value + " " + p.Element("mode").Value + " " + accessors[int.Parse(p.Element("indices").Value)].Element("count").Value));
        }

        [Fact]
        public void JsonFormatterWritesObjectsListsAndEscapedTextThatParsesBack()
        {
            // Both layouts must parse to the same content; only pretty printing adds newlines.
            foreach (bool prettyPrint in new[] { false, true })
            {
                var formatter = new JsonFormatter(prettyPrint);
                formatter.Start();
                // The quote marks and the é must survive escaping and come back unchanged.
                formatter.AddObjectProperty("name", "Bolt \"M8\" \u00e9", "Bolt \"M8\" \u00e9");
                formatter.StartObject("size");
                formatter.AddObjectProperty("length", 12.5);
                // The parsed key is objectValue2, not objectValue, and the boolean comes back as
                // JSON true.
                formatter.AddObjectProperty("objectValue", true, "True");
                formatter.EndObject("size");
                formatter.StartList("rows");
                formatter.StartObject("row");
                // A null value is written as a property named objectValue holding JSON null, which
                // the XML mapping marks with type="null".
                formatter.AddObjectValue(null, null);
                formatter.EndObject("row");
                formatter.AddBareListItem(3);
                formatter.EndList("rows");
                formatter.StartList("colors");
                // Each nested array is one list item; XElement.Value joins its children's text, so
                // the items read "12" and "3".
                formatter.WriteNestedArray(new[] { "1", "2" }, false);
                formatter.WriteNestedArray(new[] { "3" }, true);
                formatter.EndList("colors");
                formatter.StartList("empty");
                formatter.EndList("empty");
                string json = formatter.End();

                var parsed = Parse(json);
                Assert.Equal("Bolt \"M8\" \u00e9", parsed.Element("name").Value);
                Assert.Equal("12.5", parsed.Element("size").Element("length").Value);
                Assert.Equal("true", parsed.Element("size").Element("objectValue2").Value);
                var rows = parsed.Element("rows").Elements("item").ToList();
                Assert.Equal("null", rows[0].Element("objectValue").Attribute("type").Value);
                Assert.Equal("3", rows[1].Value);
                Assert.Equal(new[] { "12", "3" }, parsed.Element("colors").Elements("item").Select(e => e.Value));
                Assert.Empty(parsed.Element("empty").Elements());
                Assert.DoesNotContain("\u00e9", json.Replace("\\u00e9", ""));
                Assert.Equal(prettyPrint, json.Contains("\n"));
            }
        }

        [Fact]
        public void JsonFormatterRefusesNaNAndInfinityAndNamesWhereItStood()
        {
            var formatter = new JsonFormatter(false);
            formatter.Start();
            formatter.StartList("parts");
            formatter.StartObject("part");

            // The message names where the value stood, the object inside the list, as ".[1].part".
            var fault = Assert.Throws<Selmevex.Core.Framework.Writer.NaNInJsonException>(() => formatter.AddObjectProperty("length", double.NaN));

            Assert.Equal("Error when creating published data, could not write NaN value for identifier: \n.[1].part\n\n", fault.Message);
            // Infinities are refused the same way, with the value spelt -Infinity.
            fault = Assert.Throws<Selmevex.Core.Framework.Writer.NaNInJsonException>(() => formatter.AddObjectProperty("width", float.NegativeInfinity));
            Assert.Equal("Error when creating published data, could not write -Infinity value for identifier: \n.[1].part\n\n", fault.Message);
        }
    }
}
