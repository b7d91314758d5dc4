/*
 * Exports a CAD document as glTF 2.0: the JSON goes through an IGenericFormatter, and the vertex
 * and index bytes go into .bin files in the target folder. Write first walks the occurrence tree
 * to emit nodes and to register one mesh entry per referenced entity. It then writes the meshes,
 * and each mesh stages its bytes through a BufferDataView that records counts, min/max values and
 * where the bytes ended up. The materials gathered along the way come next, then the accessors and
 * buffer views, found by walking the staged buffers in the same order so the accessor indices the
 * meshes assumed line up. Streams above a size threshold get their own .bin file, and smaller ones
 * are appended at growing offsets to a shared file until it reaches that threshold.
 */
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Writer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace Selmevex.Core.Component.Cad.Interfaces.Writer
{
    /// <summary>
    /// A writer for Graphics Language Transmission Format (.gltf) files.
    /// </summary>
    /// <remarks>
    /// GLTF format ref: https://github.com/KhronosGroup/glTF
    /// </remarks>
    public class GltfWriter
    {
        /// <summary>
        /// Key for grouping index lists in AddPrimitivesWithNoNormals, so that groups of the same
        /// (normalized) primitive type and color end up in one index array.
        /// </summary>
        private struct PrimitiveGroupBucket
        {
            public PrimitiveGroupBucket(PrimitiveType primitiveType, Color4f color)
            {
                PrimitiveType = primitiveType;
                Color = color;
            }

            public PrimitiveType PrimitiveType { get; }

            public Color4f Color { get; }

            /// <summary>
            /// Two buckets match when the primitive type is equal and every RGBA channel differs by
            /// less than 0.0001. The argument is cast without a check, so passing anything but
            /// another bucket makes the cast throw.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = (PrimitiveGroupBucket)obj;
                var otherColor = other.Color;

                return (other.PrimitiveType == PrimitiveType) &&
                       Math.Abs(otherColor.R - Color.R) < 0.0001 &&
                       Math.Abs(otherColor.G - Color.G) < 0.0001 &&
                       Math.Abs(otherColor.B - Color.B) < 0.0001 &&
                       Math.Abs(otherColor.A - Color.A) < 0.0001;
            }

            /// <summary>
            /// Mixes the primitive type and the color's default hash into one value using fixed
            /// multipliers, so the struct can serve as a Dictionary key.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = -843224786;
                hashCode = (hashCode * -1521134295) + PrimitiveType.GetHashCode();
                hashCode = (hashCode * -1521134295) + EqualityComparer<Color4f>.Default.GetHashCode(Color);
                return hashCode;
            }
        }

        /// <summary>
        /// Maps each bucket to the flat index list that later becomes a single
        /// PrimitivesGroupBuffer.
        /// </summary>
        private class PrimitiveGroupBuckets
        {
            public Dictionary<PrimitiveGroupBucket, IList<int>> Buckets { get; } = new Dictionary<PrimitiveGroupBucket, IList<int>>();

            /// <summary>
            /// Returns the list already stored for an equal bucket, or creates, stores and returns
            /// an empty one. Callers can therefore append without checking; two red triangle
            /// groups, for example, add to the same list.
            /// </summary>
            public IList<int> GetBucketIndexList(PrimitiveGroupBucket bucket)
            {
                if (!Buckets.TryGetValue(bucket, out var indexList))
                {
                    indexList = new List<int>();
                    Buckets.Add(bucket, indexList);
                }

                return indexList;
            }
        }

        /// <summary>
        /// Holds a node's position in the glTF nodes list. Only assembly nodes get children, and
        /// the list stays null until the first child is added.
        /// </summary>
        private class GltfNode
        {
            public int index;
            public IList<GltfNode> children;

            /// <summary>
            /// The children list is created on the first child. A leaf keeps null, and
            /// BuildAssemblyNode tests for null to decide whether to write a children list.
            /// </summary>
            public void AddChild(GltfNode node)
            {
                if (children == null)
                {
                    children = new List<GltfNode>();
                }
                children.Add(node);
            }
        }

        /// <summary>
        /// One entry per exported entity Id. meshesIndex is the entry's position in the meshes
        /// list; type chooses the writer for supplemental geometry; isEmpty makes the mesh be
        /// written as a placeholder.
        /// </summary>
        private class MeshData
        {
            public int meshesIndex;
            public ICadEntity cadEntity;
            public string type;
            public bool isEmpty;
            /// <summary>
            /// isEmpty stays false here and is set afterwards by the node builders when the visual
            /// representation has no valid index list.
            /// </summary>
            public MeshData(int meshesIndex, ICadEntity cadEntity, string type)
            {
                this.meshesIndex = meshesIndex;
                this.cadEntity = cadEntity;
                this.type = type;
            }
        }

        /// <summary>
        /// Key of materialsDictionary. A color plus the double-sided flag decides which glTF
        /// material a primitive refers to.
        /// </summary>
        private class Material
        {
            public readonly Color4f color;
            public readonly bool doubleSided;

            public Material(Color4f color, bool doubleSided)
            {
                this.color = color;
                this.doubleSided = doubleSided;
            }

            /// <summary>
            /// Null or a non-Material gives false. Otherwise every channel must agree within 0.001
            /// and the flag must match, so two colors 0.0005 apart share one material.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as Material;
                if (other == null)
                {
                    return false;
                }
                return Math.Abs(color.R - other.color.R) < 0.001f &&
                       Math.Abs(color.G - other.color.G) < 0.001f &&
                       Math.Abs(color.B - other.color.B) < 0.001f &&
                       Math.Abs(color.A - other.color.A) < 0.001f &&
                       doubleSided == other.doubleSided;
            }

            public override int GetHashCode()
            {
                // Colors within the tolerance must hash alike, so only the flag is hashed.
                return doubleSided.GetHashCode();
            }
        }

        /// <summary>
        /// Where one mesh's bytes live: bufferIndex is the .bin file's key in bufferDictionary and
        /// its position in the buffers list, and byteOffset is where the mesh starts inside that
        /// file. BufferEnd sets both.
        /// </summary>
        private abstract class MeshBuffer
        {
            public int bufferIndex;
            public long byteOffset;
        }

        /// <summary>
        /// Bookkeeping for a part mesh, covering up to six arrays in the order AddPart writes them:
        /// triangle indices, normals, positions, boundary edge indices, edge curve positions and
        /// edge curve indices. The counts are in elements, not bytes.
        /// </summary>
        private class PartBuffer : MeshBuffer
        {
            public int elementArrayBufferCount;
            public int arrayBufferPositionCount;
            public int arrayBufferNormalCount;
            public int edgeElementArrayBufferCount;
            public int edgeCurvesArrayBufferPositionCount;
            public int edgeCurvesElementArrayBufferCount;

            /// <summary>
            /// Each min starts at the type's largest value and each max at its smallest, so the
            /// first recorded value replaces both. If no value is recorded, these sentinels remain
            /// and are what the accessor writes.
            /// </summary>
            public int elementArrayBufferMin = int.MaxValue;
            public int elementArrayBufferMax = int.MinValue;
            public float[] positionMin = { float.MaxValue, float.MaxValue, float.MaxValue };
            public float[] positionMax = { float.MinValue, float.MinValue, float.MinValue };
            public float[] normalMin = { float.MaxValue, float.MaxValue, float.MaxValue };
            public float[] normalMax = { float.MinValue, float.MinValue, float.MinValue };
            public int edgeElementArrayBufferMin = int.MaxValue;
            public int edgeElementArrayBufferMax = int.MinValue;
            public float[] edgeCurvesPositionMin = { float.MaxValue, float.MaxValue, float.MaxValue };
            public float[] edgeCurvesPositionMax = { float.MinValue, float.MinValue, float.MinValue };
            public int edgeCurvesElementArrayBufferMin = int.MaxValue;
            public int edgeCurvesElementArrayBufferMax = int.MinValue;

            /// <summary>
            /// The uint index and the int field are compared after both widen to long, so a first
            /// index of 0 does replace int.MaxValue. The cast back to int keeps the value for
            /// indices up to int.MaxValue.
            /// </summary>
            public void SetElementArrayBufferMinMax(uint index)
            {
                // ELEMENT_ARRAY_BUFFER
                if (index < elementArrayBufferMin)
                {
                    elementArrayBufferMin = (int)index;
                }
                if (index > elementArrayBufferMax)
                {
                    elementArrayBufferMax = (int)index;
                }
            }

            /// <summary>
            /// assign min and max values of the float params for each bounding direction of the part/mesh
            /// to be used specifically for ARRAY_BUFFER
            /// </summary>
            /// <param name="vectorMin">array of min x,y,z values to be updated</param>
            /// <param name="vectorMax">array of max x,y,z values to be updated</param>
            /// <param name="x">x value to be used to set min and max at the corresponding index</param>
            /// <param name="y">y value to be used to set min and max at the corresponding index</param>
            /// <param name="z">z value to be used to set min and max at the corresponding index</param>
            public void SetArrayBufferMinMax(float[] vectorMin, float[] vectorMax, float x, float y, float z)
            {
                // Each axis is tested on its own. After (1,5,2) and then (3,0,2), min is (1,0,2)
                // and max is (3,5,2).
                if (x < vectorMin[0]) { vectorMin[0] = x; }
                if (y < vectorMin[1]) { vectorMin[1] = y; }
                if (z < vectorMin[2]) { vectorMin[2] = z; }
                if (x > vectorMax[0]) { vectorMax[0] = x; }
                if (y > vectorMax[1]) { vectorMax[1] = y; }
                if (z > vectorMax[2]) { vectorMax[2] = z; }
            }

            /// <summary>
            /// Tracks the index range of the boundary edge array, which feeds that accessor's min
            /// and max.
            /// </summary>
            public void SetEdgeElementArrayBufferMinMax(int index)
            {
                // ELEMENT_ARRAY_BUFFER
                if (index < edgeElementArrayBufferMin)
                {
                    edgeElementArrayBufferMin = index;
                }
                if (index > edgeElementArrayBufferMax)
                {
                    edgeElementArrayBufferMax = index;
                }
            }

            /// <summary>
            /// Tracks the index range of the edge curve segment array, which feeds that accessor's
            /// min and max.
            /// </summary>
            public void SetEdgeCurvesElementArrayBufferMinMax(int index)
            {
                // ELEMENT_ARRAY_BUFFER
                if (index < edgeCurvesElementArrayBufferMin)
                {
                    edgeCurvesElementArrayBufferMin = index;
                }
                if (index > edgeCurvesElementArrayBufferMax)
                {
                    edgeCurvesElementArrayBufferMax = index;
                }
            }
        }

        /// <summary>
        /// Bookkeeping for a primitives mesh: one shared position array, normals only on the
        /// TriangleGroups path, and one index array per entry in primitivesGroupBuffer.
        /// </summary>
        private class PrimitivesBuffer : MeshBuffer
        {
            public int arrayBufferPositionCount;
            public int arrayBufferNormalCount;

            public float[] positionMin = { float.MaxValue, float.MaxValue, float.MaxValue };
            public float[] positionMax = { float.MinValue, float.MinValue, float.MinValue };
            public float[] normalMin = { float.MaxValue, float.MaxValue, float.MaxValue };
            public float[] normalMax = { float.MinValue, float.MinValue, float.MinValue };

            /// <summary>
            /// The order of this list is the order of the index arrays in the stream, of their
            /// buffer views and accessors, and of the glTF primitives written for the mesh.
            /// </summary>
            public List<PrimitivesGroupBuffer> primitivesGroupBuffer = new List<PrimitivesGroupBuffer>();

            /// <summary>
            /// assign min and max values of the float params for each bounding direction of the primitivesBuffer
            /// to be used specifically for ARRAY_BUFFER
            /// </summary>
            /// <param name="vectorMin">array of min x,y,z values to be updated</param>
            /// <param name="vectorMax">array of max x,y,z values to be updated</param>
            /// <param name="x">x value to be used to set min and max at the corresponding index</param>
            /// <param name="y">y value to be used to set min and max at the corresponding index</param>
            /// <param name="z">z value to be used to set min and max at the corresponding index</param>
            public void SetArrayBufferMinMax(float[] vectorMin, float[] vectorMax, float x, float y, float z)
            {
                if (x < vectorMin[0]) { vectorMin[0] = x; }
                if (y < vectorMin[1]) { vectorMin[1] = y; }
                if (z < vectorMin[2]) { vectorMin[2] = z; }
                if (x > vectorMax[0]) { vectorMax[0] = x; }
                if (y > vectorMax[1]) { vectorMax[1] = y; }
                if (z > vectorMax[2]) { vectorMax[2] = z; }
            }
        }

        /// <summary>
        /// One index array of a primitives mesh, together with the draw mode, the source type and
        /// the color its primitive is written with.
        /// </summary>
        private class PrimitivesGroupBuffer
        {
            public int elementArrayBufferCount;
            public int elementArrayBufferMin = int.MaxValue;
            public int elementArrayBufferMax = int.MinValue;
            public uint mode;
            public PrimitiveType primitiveGroupType;
            public LineFont lineFont;
            public float lineWidth;
            public Color4f color;

            public void SetElementArrayBufferMinMax(uint index)
            {
                // ELEMENT_ARRAY_BUFFER
                if (index < elementArrayBufferMin)
                {
                    elementArrayBufferMin = (int)index;
                }
                if (index > elementArrayBufferMax)
                {
                    elementArrayBufferMax = (int)index;
                }
            }

            /// <summary>
            /// Maps the source type to a glTF mode. Line and Polyline become LINE_STRIP, Polygon
            /// becomes LINE_LOOP, WireframeMesh becomes LINES, and Triangle, Quadrilateral,
            /// Triangles and TriangleGroups become TRIANGLES. Any type not listed keeps mode 0,
            /// which is the POINTS value.
            /// </summary>
            public void SetMode(PrimitiveType primitiveGroupType)
            {
                switch (primitiveGroupType)
                {
                    case PrimitiveType.Points:
                        mode = POINTS;
                        break;
                    case PrimitiveType.Line:
                        mode = LINE_STRIP;
                        break;
                    case PrimitiveType.Triangle:
                        mode = TRIANGLES;
                        break;
                    case PrimitiveType.TriangleFan:
                        mode = TRIANGLE_FAN;
                        break;
                    case PrimitiveType.WireframeMesh:
                        mode = LINES;
                        break;
                    case PrimitiveType.Polyline:
                        mode = LINE_STRIP;
                        break;
                    case PrimitiveType.Polygon:
                        mode = LINE_LOOP;
                        break;
                    case PrimitiveType.Quadrilateral:
                        mode = TRIANGLES;
                        break;
                    case PrimitiveType.Triangles:
                        mode = TRIANGLES;
                        break;
                    case PrimitiveType.TriangleGroups:
                        mode = TRIANGLES;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Per-export state for the binary side: the target folder, the running .bin number, the
        /// shared file that is still open, the registered files by index, and the staged views in
        /// creation order.
        /// </summary>
        private class BufferData
        {
            /// <summary>
            /// Static, so each new BufferData overwrites it for all instances. BufferDataView reads
            /// it to place every .bin file.
            /// </summary>
            public static string gltfTargetPath;
            /// <summary>
            /// Next .bin number and dictionary key. It grows by one when a mesh gets its own file
            /// and when a shared file is opened.
            /// </summary>
            public int bufferCount = 0;
            /// <summary>
            /// The shared file that small meshes are still appended to. It is null when none is
            /// open, and the next small mesh then opens a new one.
            /// </summary>
            public BufferDataView multiBufferDataView;

            public Dictionary<int, Buffer> bufferDictionary = new Dictionary<int, Buffer>();
            public List<BufferDataView> bufferDataViewList = new List<BufferDataView>();

            public BufferData(string gltfTargetPath)
            {
                GltfWriter.BufferData.gltfTargetPath = gltfTargetPath;
            }

            /// <summary>
            /// Closes the open shared file: its Buffer gets the running offset as its final
            /// byteLength. Clearing the reference makes the next small mesh start a new file. With
            /// nothing open the call does nothing, and Write calls it before WriteBuffers so the
            /// last shared file gets its length.
            /// </summary>
            public void Flush()
            {
                if (multiBufferDataView != null)
                {
                    bufferDictionary[multiBufferDataView.multiBufferDataViewIndex].byteLength = multiBufferDataView.multiBufferDataViewOffset;
                    multiBufferDataView = null;
                }
            }

            /// <summary>
            /// Each call makes a fresh view holding a single mesh buffer and appends it.
            /// WriteAccessors and WriteBufferViews therefore visit meshes in the order WriteMeshes
            /// added them, which is the order it assigned accessor indices in.
            /// </summary>
            public PartBuffer AddPart(Framework.Primitives.Mesh.PartMesh mesh)
            {
                BufferDataView bufferDataView = new BufferDataView(this);
                bufferDataViewList.Add(bufferDataView);
                return bufferDataView.AddPart(mesh);
            }

            /// <summary>
            /// Same pattern as AddPart, for the placeholder mesh written when an entity has nothing
            /// valid to draw.
            /// </summary>
            public PrimitivesBuffer AddEmptyPrimitives()
            {
                BufferDataView bufferDataView = new BufferDataView(this);
                bufferDataViewList.Add(bufferDataView);
                return bufferDataView.AddEmptyPrimitives();
            }

            /// <summary>
            /// Same pattern as AddPart. The view itself chooses between the paths with and without
            /// normals.
            /// </summary>
            public PrimitivesBuffer AddPrimitives(Framework.Primitives.Primitives primitives)
            {
                BufferDataView bufferDataView = new BufferDataView(this);
                bufferDataViewList.Add(bufferDataView);
                return bufferDataView.AddPrimitives(primitives);
            }

            /// <summary>
            /// Same pattern as AddPart, for section caps, which are staged with positions and
            /// triangle indices only.
            /// </summary>
            public PrimitivesBuffer AddSectionCap(Framework.Primitives.Primitives primitives)
            {
                BufferDataView bufferDataView = new BufferDataView(this);
                bufferDataViewList.Add(bufferDataView);
                return bufferDataView.AddSectionCap(primitives);
            }
        }

        /// <summary>
        /// One entry of the glTF buffers list: the file name, written as the uri relative to the
        /// .gltf file, and the file's length in bytes.
        /// </summary>
        private class Buffer
        {
            public string bufferName;
            public long byteLength;

            public Buffer(string bufferName, long byteLength)
            {
                this.bufferName = bufferName;
                this.byteLength = byteLength;
            }
        }

        /// <summary>
        /// Serves two roles. For each mesh it is a staging stream filled by one Add* method and
        /// emptied by BufferEnd; as BufferData.multiBufferDataView it tracks only the shared file's
        /// name, index and running offset.
        /// </summary>
        private class BufferDataView
        {
            BufferData bufferData;

            /// <summary>
            /// Wraps memoryStream; it exists only between BufferStart and BufferEnd.
            /// </summary>
            BinaryWriter bw;

            public string bufferName;
            /// <summary>
            /// Running count of the bytes the Add* methods add to this view. It becomes the file
            /// length when the mesh gets its own .bin.
            /// </summary>
            public long byteLength = 0;
            public MemoryStream memoryStream;
            /// <summary>
            /// Used on the shared-file tracker only: the number of bytes appended so far, which is
            /// also the offset where the next small mesh starts.
            /// </summary>
            public long multiBufferDataViewOffset;
            public int multiBufferDataViewIndex;

            public List<MeshBuffer> meshBufferList = new List<MeshBuffer>();

            public BufferDataView(BufferData bufferData)
            {
                this.bufferData = bufferData;
            }

            /// <summary>
            /// Must run before any write in an Add* method, because each mesh gets a new stream and
            /// writer.
            /// </summary>
            public void BufferStart()
            {
                memoryStream = new MemoryStream();
                bw = new BinaryWriter(memoryStream);
            }

            /// <summary>
            /// Moves the staged bytes to disk and tells meshBuffer where they went. With a
            /// threshold of 1000, a 1500-byte stream gets its own file at offset 0, and a 400-byte
            /// stream is appended to the shared file.
            /// </summary>
            public void BufferEnd(MeshBuffer meshBuffer)
            {
                bw.Flush();
                var streamLength = memoryStream.Length;
                // The test is strictly greater, so a stream of exactly the threshold size goes to
                // the shared file. It then pushes the offset to at least the threshold, and the
                // shared file is closed.
                if (streamLength > minimumBufferSizeInBytes)
                {
                    // The name comes from bufferCount, so the file number matches its key in
                    // bufferDictionary and its position in the sorted buffers list.
                    bufferName = "buffer_" + bufferData.bufferCount + ".bin";
                    var bufferFilePath = Path.Combine(BufferData.gltfTargetPath, bufferName);
                    if (File.Exists(bufferFilePath))
                    {
                        File.Delete(bufferFilePath);
                    }

                    WriteMemoryStreamToBinaryFile(memoryStream, bufferFilePath, FileMode.Create);
                    memoryStream.Close();
                    memoryStream.Dispose();
                    bw.Close();
                    bw.Dispose();

                    // A mesh in its own file starts at offset 0.
                    meshBuffer.bufferIndex = bufferData.bufferCount;
                    meshBuffer.byteOffset = 0;
                    var buffer = new Buffer(bufferName, this.byteLength);
                    bufferData.bufferDictionary.Add(bufferData.bufferCount, buffer);
                    bufferData.bufferCount++;
                    return;
                }

                // A shared file is opened lazily, by the first small mesh after the start of the
                // export or after a Flush.
                if (bufferData.multiBufferDataView == null)
                {
                    bufferData.multiBufferDataView = new BufferDataView(bufferData);
                    // The index is taken before bufferCount is incremented below, so the tracker,
                    // its file name and its dictionary key all use the same number.
                    bufferData.multiBufferDataView.multiBufferDataViewIndex = bufferData.bufferCount;
                    bufferData.multiBufferDataView.bufferName = "buffer_" + bufferData.multiBufferDataView.multiBufferDataViewIndex + ".bin";
                    // The streams are appended, so a file of the same name that a previous export
                    // left is deleted first.
                    var staleFilePath = Path.Combine(BufferData.gltfTargetPath, bufferData.multiBufferDataView.bufferName);
                    if (File.Exists(staleFilePath))
                    {
                        File.Delete(staleFilePath);
                    }
                    // Registered with the tracker's current offset, which is 0 for a new tracker.
                    // Flush later replaces it with the real total.
                    var buffer = new Buffer(bufferData.multiBufferDataView.bufferName, bufferData.multiBufferDataView.multiBufferDataViewOffset);
                    bufferData.bufferDictionary.Add(bufferData.bufferCount, buffer);
                    bufferData.bufferCount++;
                }

                var multiBufferFilePath = Path.Combine(BufferData.gltfTargetPath, bufferData.multiBufferDataView.bufferName);
                // Append mode places this mesh directly after the meshes appended before it.
                WriteMemoryStreamToBinaryFile(memoryStream, multiBufferFilePath, FileMode.Append);
                memoryStream.Close();
                memoryStream.Dispose();
                bw.Close();
                bw.Dispose();

                // The mesh's offset is recorded before the running offset advances, so it points
                // at the first byte of this mesh.
                meshBuffer.bufferIndex = bufferData.multiBufferDataView.multiBufferDataViewIndex;
                meshBuffer.byteOffset = bufferData.multiBufferDataView.multiBufferDataViewOffset;
                bufferData.multiBufferDataView.multiBufferDataViewOffset += streamLength;
                // Once the shared file reaches the threshold it is closed. With a threshold of
                // 1000, meshes of 400, 500 and 300 bytes land at offsets 0, 400 and 900; the total
                // becomes 1200 and the file's length is fixed at 1200.
                if (bufferData.multiBufferDataView.multiBufferDataViewOffset >= minimumBufferSizeInBytes)
                {
                    bufferData.Flush();
                }
            }

            /// <summary>
            /// Keeps retrying the write until it succeeds, so a file that is briefly locked does
            /// not end the export.
            /// </summary>
            private void WriteMemoryStreamToBinaryFile(MemoryStream memoryStream, string binFile, FileMode fileMode)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                bool success = false;
                while (!success)
                {
                    try
                    {
                        using (var fileStream = File.Open(binFile, fileMode))
                        using (BinaryWriter writer = new BinaryWriter(fileStream))
                        {
                            // GetBuffer returns the whole internal array, including unused
                            // capacity. Limiting the count to Length writes only the bytes that
                            // were staged.
                            writer.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                            writer.Flush();
                        }
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        // Waits 10 ms per failure and prints the message to the console. The
                        // stopwatch keeps the time across retries, and once its minutes part
                        // reaches 5 the method gives up and throws an exception naming the file.
                        Thread.Sleep(10);
                        Console.WriteLine("exception writing GLTF to file: " + ex.Message);
                        timer.Stop();
                        if (timer.Elapsed.Minutes >= 5)
                        {
                            throw new Exception("Could not open file '" + binFile + "' for writing.");
                        }
                        timer.Start();
                    }
                }
            }

            /// <summary>
            /// Writes the part mesh in the byte order WritePartBufferView expects: triangle
            /// indices, normals, positions, boundary edge indices, edge curve positions and edge
            /// curve indices. Changing that order means changing the view offsets too.
            /// </summary>
            public PartBuffer AddPart(Framework.Primitives.Mesh.PartMesh mesh)
            {
                BufferStart();

                PartBuffer partBuffer = new PartBuffer();
                meshBufferList.Add(partBuffer);

                // Three-slot ring of the current strip window; v0, v1 and v2 rotate over the slots
                // instead of shifting values.
                var verts = new uint[3];
                foreach (TriStripFace face in mesh.TriStripFaceList)
                {
                    foreach (TriStrip tristrip in face.StripData)
                    {
                        var indexes = tristrip.vertexList;
                        // A strip with fewer than 3 vertices makes no triangle and writes nothing,
                        // which matches TriStrip2TrianglesLength returning 0 for it.
                        if (indexes.Count > 2)
                        {
                            var v0 = 0;
                            var v1 = 1;
                            var v2 = 2;
                            verts[v0] = (uint)indexes[0];
                            verts[v1] = (uint)indexes[1];
                            partBuffer.SetElementArrayBufferMinMax(verts[v0]);
                            partBuffer.SetElementArrayBufferMinMax(verts[v1]);
                            // The first two vertices swap on every other triangle so that all
                            // triangles keep the same winding. Strip a,b,c,d,e gives (a,b,c),
                            // (c,b,d), (c,d,e): 9 indices for 5 vertices.
                            bool order = true;
                            for (int i = 2; i < indexes.Count; i++)
                            {
                                verts[v2] = (uint)indexes[i];
                                partBuffer.SetElementArrayBufferMinMax(verts[v2]);
                                int a, b;
                                if (order)
                                {
                                    a = v0;
                                    b = v1;
                                    order = false;
                                }
                                else
                                {
                                    a = v1;
                                    b = v0;
                                    order = true;
                                }
                                bw.Write(verts[a]);
                                bw.Write(verts[b]);
                                bw.Write(verts[v2]);
                                partBuffer.elementArrayBufferCount += 3;
                                // Each triangle adds three 4-byte indices to the byte count.
                                byteLength += 3 * INT_BYTE_SIZE;
                                // Advancing all three slots by one drops the oldest vertex, so the
                                // next index overwrites it.
                                v0 = (v0 + 1) % 3;
                                v1 = (v1 + 1) % 3;
                                v2 = (v2 + 1) % 3;
                            }
                        }
                    }
                }

                var tempVec = new Vector3d();

                // arrayBuffer for normals
                partBuffer.arrayBufferNormalCount = mesh.Vertex2NormalMap.Count;
                // There is one normal per mesh vertex, looked up through Vertex2NormalMap, so
                // vertex i has normal i in this array.
                byteLength += partBuffer.arrayBufferNormalCount * VECTOR_BYTE_SIZE;
                for (int i = 0; i < mesh.Vertex2NormalMap.Count; i++)
                {
                    int normalIndex = mesh.Vertex2NormalMap[i];
                    tempVec.Set(mesh.NormalList[normalIndex].x, mesh.NormalList[normalIndex].y, mesh.NormalList[normalIndex].z);
                    // Normalizing in double precision before narrowing to float keeps the NORMAL
                    // accessor at unit length, as glTF expects.
                    tempVec.NormalizeInPlace();
                    float x = (float)tempVec.X;
                    float y = (float)tempVec.Y;
                    float z = (float)tempVec.Z;
                    bw.Write(x);
                    bw.Write(y);
                    bw.Write(z);
                    partBuffer.SetArrayBufferMinMax(partBuffer.normalMin, partBuffer.normalMax, x, y, z);
                }

                // arrayBuffer for positions
                partBuffer.arrayBufferPositionCount = mesh.Vertex2PositionMap.Count;
                // Positions use the same per-vertex numbering as the normals, through
                // Vertex2PositionMap, so a triangle index addresses both arrays. Each vector
                // counts 12 bytes, the size of three 4-byte floats.
                byteLength += partBuffer.arrayBufferPositionCount * VECTOR_BYTE_SIZE;
                for (int i = 0; i < mesh.Vertex2PositionMap.Count; i++)
                {
                    int positionIndex = mesh.Vertex2PositionMap[i];
                    var x = mesh.PositionList[positionIndex].x;
                    var y = mesh.PositionList[positionIndex].y;
                    var z = mesh.PositionList[positionIndex].z;
                    bw.Write(x);
                    bw.Write(y);
                    bw.Write(z);
                    partBuffer.SetArrayBufferMinMax(partBuffer.positionMin, partBuffer.positionMax, x, y, z);
                }

                // edge elementArrayBuffer
                var faceEdgesList = mesh.FaceEdges().ToList();
                // Edges are collected from the face edge lines first. Only when there are none
                // does the single-curve case below supply the edge lines.
                if (faceEdgesList.Count > 0)
                {
                    var edgeIndexList = new List<int>();
                    foreach (Framework.Primitives.Mesh.FaceEdges faceEdges in faceEdgesList)
                    {
                        foreach (var kvPair in faceEdges.EdgeLines)
                        {
                            EdgeLineData edgeLineData = kvPair.Value;
                            // Only edge lines whose hasNeighbor is false add their i0/i1 pair.
                            if (edgeLineData.hasNeighbor == false)
                            {
                                edgeIndexList.Add(edgeLineData.i0);
                                edgeIndexList.Add(edgeLineData.i1);
                            }
                        }
                    }
                    // The list returned by GetConnectedFaceEdgeIndices replaces the collected
                    // pairs, and its length sets the edge count and the byte count.
                    var partMeshEdges = new PartMeshEdges(edgeIndexList, mesh.Vertex2PositionMap, mesh.PositionList);
                    edgeIndexList = partMeshEdges.GetConnectedFaceEdgeIndices();

                    partBuffer.edgeElementArrayBufferCount = edgeIndexList.Count;
                    byteLength += edgeIndexList.Count * INT_BYTE_SIZE;
                    foreach (int index in edgeIndexList)
                    {
                        bw.Write(index);
                        partBuffer.SetEdgeElementArrayBufferMinMax(index);
                    }
                }
                else if (mesh.EdgeList.Count() == 1) // if part has one edge, create edge manually
                {
                    // Used only when there are no face edges and exactly one edge curve: its
                    // consecutive indices become segment pairs, so [2,5,8] is written as 2,5,5,8.
                    // The break ends the loop after that single curve.
                    foreach (EdgeCurve edgeCurve in mesh.EdgeList)
                    {
                        for (int i = 1; i < edgeCurve.EdgePositionIndices.Count; i++)
                        {
                            bw.Write(edgeCurve.EdgePositionIndices[i - 1]);
                            bw.Write(edgeCurve.EdgePositionIndices[i]);
                            partBuffer.SetEdgeElementArrayBufferMinMax(edgeCurve.EdgePositionIndices[i - 1]);
                            partBuffer.SetEdgeElementArrayBufferMinMax(edgeCurve.EdgePositionIndices[i]);
                            partBuffer.edgeElementArrayBufferCount += 2;
                            byteLength += 2 * INT_BYTE_SIZE;
                        }
                        break;
                    }
                }

                // edge curves
                if (mesh.EdgeList.Any())
                {
                    // The whole PositionList is written again as its own array, so curve indices
                    // address PositionList directly and not the per-vertex array. These bytes come
                    // last, so if no curve writes a segment, leaving out their views does not move
                    // any earlier offset.
                    partBuffer.edgeCurvesArrayBufferPositionCount = mesh.PositionList.Count;
                    byteLength += partBuffer.edgeCurvesArrayBufferPositionCount * VECTOR_BYTE_SIZE;
                    for (int i = 0; i < mesh.PositionList.Count; i++)
                    {
                        var x = mesh.PositionList[i].x;
                        var y = mesh.PositionList[i].y;
                        var z = mesh.PositionList[i].z;
                        bw.Write(x);
                        bw.Write(y);
                        bw.Write(z);
                        partBuffer.SetArrayBufferMinMax(partBuffer.edgeCurvesPositionMin, partBuffer.edgeCurvesPositionMax, x, y, z);
                    }

                    foreach (EdgeCurve edgeCurve in mesh.EdgeList)
                    {
                        // A curve with fewer than two indices adds no segment. Curve [4,7,9] is
                        // written as 4,7,7,9, which is 2*(3-1) = 4 indices, the same value
                        // WritePartMesh writes for it in edgeCurveCounts.
                        if (edgeCurve.EdgePositionIndices.Count > 1)
                        {
                            var edgePositionIndices = edgeCurve.EdgePositionIndices.ToArray();
                            int index0 = edgePositionIndices[0];
                            for (int i = 1; i < edgePositionIndices.Length; i++)
                            {
                                var index1 = edgePositionIndices[i];
                                bw.Write(index0);
                                bw.Write(index1);
                                partBuffer.SetEdgeCurvesElementArrayBufferMinMax(index0);
                                partBuffer.SetEdgeCurvesElementArrayBufferMinMax(index1);
                                partBuffer.edgeCurvesElementArrayBufferCount += 2;
                                byteLength += 2 * INT_BYTE_SIZE;
                                index0 = index1;
                            }
                        }
                    }
                }

                // Must come last: it moves the staged bytes to disk and fills in partBuffer's file
                // index and offset.
                BufferEnd(partBuffer);
                return partBuffer;
            }

            /// <summary>
            /// The first group's type decides the path for the whole set. WritePrimitivesMesh calls
            /// this only when isEmpty is false, which means PrimitiveIsValid found a valid list and
            /// so at least one group exists for First().
            /// </summary>
            public PrimitivesBuffer AddPrimitives(Framework.Primitives.Primitives primitives)
            {
                if (primitives.PrimitiveGroups.First().GroupPrimitiveType == PrimitiveType.TriangleGroups)
                {
                    return AddPrimitivesWithNormals(primitives);
                }
                return AddPrimitivesWithNoNormals(primitives);
            }

            /// <summary>
            /// Get the number of indices that will be used for an opengl glDrawElement call and log a warning if an invalid number
            /// of indices was passed.
            /// </summary>
            /// <param name="primitiveGroupType">the primitive type of the primitive group</param>
            /// <param name="primitiveGroupIndexNum">the number of indices in the primitive group</param>
            /// <returns>the valid number of indices</returns>
            private int GetValidIndexNumber(PrimitiveType primitiveGroupType, int primitiveGroupIndexNum)
            {
                // For 7 indices in TRIANGLES mode the remainder is 1, so an error is logged and 6
                // is returned. For 5 indices in LINES mode, 4 is returned. Types not listed keep
                // their full count.
                int remainder;
                switch (primitiveGroupType)
                {
                    case PrimitiveType.WireframeMesh:
                        remainder = primitiveGroupIndexNum % 2;
                        if (remainder > 0)
                        {
                            var logMessage = "Number of indices (" + primitiveGroupIndexNum +
                                             ") is not compatible with drawing mode 'LINES'.  Dropping last " +
                                             remainder + " indices.";
                            LoggingDocument.Instance.Log(LoggingLevel.ERROR, "error", logMessage);
                        }
                        return primitiveGroupIndexNum - remainder;
                    case PrimitiveType.Triangle:
                    case PrimitiveType.Quadrilateral:
                    case PrimitiveType.TriangleGroups:
                    case PrimitiveType.Triangles:
                        remainder = primitiveGroupIndexNum % 3;
                        if (remainder > 0)
                        {
                            var logMessage = "Number of indices (" + primitiveGroupIndexNum +
                                             ") is not compatible with drawing mode 'TRIANGLES'.  Dropping last " +
                                             remainder + " indices.";
                            LoggingDocument.Instance.Log(LoggingLevel.ERROR, "error", logMessage);
                        }
                        return primitiveGroupIndexNum - remainder;
                    default:
                        return primitiveGroupIndexNum;
                }
            }

            /// <summary>
            /// Each index list alternates normal and vertex indices: even positions are normals and
            /// odd positions are vertices. Every pair becomes its own output vertex, and three
            /// passes in the same group order write all normals, then all positions, then the index
            /// arrays.
            /// </summary>
            public PrimitivesBuffer AddPrimitivesWithNormals(Framework.Primitives.Primitives primitives)
            {
                BufferStart();

                PrimitivesBuffer primitivesBuffer = new PrimitivesBuffer();
                meshBufferList.Add(primitivesBuffer);

                // The coordinates are converted once into lists so they can be looked up by index.
                var normals = primitives.Normals.Select(coord => coord.ToCoords3f()).ToList();
                var vertices = primitives.Vertices.Select(coord => coord.ToCoords3f()).ToList();

                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    foreach (var indexList in primitiveGroup.VertexIndexData)
                    {
                        // All three passes skip the same invalid lists, so the k-th normal, the
                        // k-th position and index k refer to the same pair.
                        if (!PrimitiveGroupVertexIndexDataIsValid(primitiveGroup, indexList))
                        {
                            continue;
                        }

                        for (int i = 0; i < indexList.Count; i += 2)
                        {
                            var normalCoord = normals[indexList[i]];
                            // The normal is scaled by its own length to unit length before being
                            // written and added to the min/max range.
                            float normalLength = (float)Math.Sqrt(normalCoord.x * normalCoord.x + normalCoord.y * normalCoord.y + normalCoord.z * normalCoord.z);
                            normalCoord.x = normalCoord.x / normalLength;
                            normalCoord.y = normalCoord.y / normalLength;
                            normalCoord.z = normalCoord.z / normalLength;
                            bw.Write(normalCoord.x);
                            bw.Write(normalCoord.y);
                            bw.Write(normalCoord.z);
                            primitivesBuffer.SetArrayBufferMinMax(primitivesBuffer.normalMin, primitivesBuffer.normalMax, normalCoord.x, normalCoord.y, normalCoord.z);
                            primitivesBuffer.arrayBufferNormalCount++;
                            // 12 bytes are three 4-byte floats.
                            byteLength += 12;
                        }
                    }
                }

                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    foreach (var indexList in primitiveGroup.VertexIndexData)
                    {
                        if (!PrimitiveGroupVertexIndexDataIsValid(primitiveGroup, indexList))
                        {
                            continue;
                        }

                        for (int i = 1; i < indexList.Count; i += 2)
                        {
                            var vertCoord = vertices[indexList[i]];
                            bw.Write(vertCoord.x);
                            bw.Write(vertCoord.y);
                            bw.Write(vertCoord.z);
                            primitivesBuffer.SetArrayBufferMinMax(primitivesBuffer.positionMin, primitivesBuffer.positionMax, vertCoord.x, vertCoord.y, vertCoord.z);
                            primitivesBuffer.arrayBufferPositionCount++;
                            byteLength += 12;
                        }
                    }
                }

                // Because no vertex is shared, output vertex k is simply index k, and the counter
                // runs across all groups. Two lists of 6 entries (3 pairs each) give indices 0,1,2
                // and then 3,4,5.
                var index = 0;
                PrimitivesGroupBuffer primitivesGroupBuffer = null;
                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    foreach (var indexList in primitiveGroup.VertexIndexData)
                    {
                        if (!PrimitiveGroupVertexIndexDataIsValid(primitiveGroup, indexList))
                        {
                            continue;
                        }

                        // A new group buffer starts when the type or the color (by Color4f.Equals)
                        // differs from the previous valid list, so consecutive lists that match
                        // merge. Lists colored red, red, blue give two group buffers.
                        if (primitivesGroupBuffer == null || primitiveGroup.GroupPrimitiveType != primitivesGroupBuffer.primitiveGroupType || !primitiveGroup.Color.Equals(primitivesGroupBuffer.color))
                        {
                            primitivesGroupBuffer = new PrimitivesGroupBuffer();
                            primitivesBuffer.primitivesGroupBuffer.Add(primitivesGroupBuffer);
                            primitivesGroupBuffer.SetMode(primitiveGroup.GroupPrimitiveType);
                            primitivesGroupBuffer.primitiveGroupType = primitiveGroup.GroupPrimitiveType;
                            primitivesGroupBuffer.color = primitiveGroup.Color;
                        }

                        // Count/2 is the number of pairs in the list, trimmed to a multiple of 3
                        // for triangle types.
                        int indexLength = GetValidIndexNumber(primitiveGroup.GroupPrimitiveType, indexList.Count / 2);
                        for (int i = 0; i < indexLength; i++)
                        {
                            bw.Write(index);
                            primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                            primitivesGroupBuffer.elementArrayBufferCount++;
                            byteLength += 4; // Length of int index being added to buffer
                            index++;
                        }
                    }
                }

                BufferEnd(primitivesBuffer);

                return primitivesBuffer;
            }

            /// <summary>
            /// Positions are written once and shared by all groups, and the index lists keep the
            /// vertex indices they were given. A first pass gives certain groups their own index
            /// arrays, and a second pass merges the rest into buckets.
            /// </summary>
            public PrimitivesBuffer AddPrimitivesWithNoNormals(Framework.Primitives.Primitives primitives)
            {
                BufferStart();

                PrimitivesBuffer primitivesBuffer = new PrimitivesBuffer();
                meshBufferList.Add(primitivesBuffer);

                var vertices = primitives.Vertices.Select(coord => coord.ToCoords3f());

                int vertexCount = vertices.Count();
                byteLength += vertexCount * VECTOR_BYTE_SIZE;
                primitivesBuffer.arrayBufferPositionCount = vertexCount;
                foreach (var vertex in vertices)
                {
                    bw.Write(vertex.x);
                    bw.Write(vertex.y);
                    bw.Write(vertex.z);
                    primitivesBuffer.SetArrayBufferMinMax(primitivesBuffer.positionMin, primitivesBuffer.positionMax, vertex.x, vertex.y, vertex.z);
                }

                // Write triangle fans, polygons and lines that are not solid or not of width 0.25f, one group buffer per index list
                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    // When OverrideLineFont is set it replaces every group's own line font.
                    var lineFont = primitives.OverrideLineFont ?? primitiveGroup.LineFont;
                    // Fans, loops and strips cannot be joined into one index array without
                    // connecting separate shapes, so each of their lists gets its own group
                    // buffer. A Line group comes here only if its font is not solid or its width
                    // is not 0.25, and it then keeps its own font and width.
                    if (((primitiveGroup.GroupPrimitiveType == PrimitiveType.TriangleFan || primitiveGroup.GroupPrimitiveType == PrimitiveType.Polygon) ||
                         primitiveGroup.GroupPrimitiveType == PrimitiveType.Line && (lineFont != LineFont.Solid || primitiveGroup.LineWidth != 0.25f)))
                    {
                        foreach (var indexList in primitiveGroup.VertexIndexData)
                        {
                            if (!PrimitiveGroupVertexIndexDataIsValid(primitiveGroup, indexList))
                            {
                                continue;
                            }

                            PrimitivesGroupBuffer primitivesGroupBuffer = new PrimitivesGroupBuffer();
                            primitivesGroupBuffer.primitiveGroupType = primitiveGroup.GroupPrimitiveType;
                            primitivesBuffer.primitivesGroupBuffer.Add(primitivesGroupBuffer);
                            primitivesGroupBuffer.SetMode(primitiveGroup.GroupPrimitiveType);
                            primitivesGroupBuffer.color = primitiveGroup.Color;
                            // Only Line groups carry a font and width, which
                            // WritePrimitivesWithNoNormalsMesh writes into the primitive's extras.
                            if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Line)
                            {
                                primitivesGroupBuffer.lineFont = lineFont;
                                primitivesGroupBuffer.lineWidth = primitiveGroup.LineWidth;
                            }

                            // TriangleFan, Polygon and Line all fall into the default case, so the
                            // full list is written.
                            int indexLength = GetValidIndexNumber(primitiveGroup.GroupPrimitiveType, indexList.Count);
                            for (var i = 0; i < indexLength; i++)
                            {
                                var index = indexList[i];
                                bw.Write(index);
                                primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                                primitivesGroupBuffer.elementArrayBufferCount++;
                                byteLength += INT_BYTE_SIZE;
                            }
                        }
                    }
                }

                // Collect the index lists of all other groups into buckets by primitive type and color
                var primitiveGroupBuckets = new PrimitiveGroupBuckets();
                // The test below is the exact negation of the first pass, so each group is written
                // by exactly one of the two passes.
                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    var lineFont = primitives.OverrideLineFont ?? primitiveGroup.LineFont;
                    if (!(primitiveGroup.GroupPrimitiveType == PrimitiveType.TriangleFan || primitiveGroup.GroupPrimitiveType == PrimitiveType.Polygon || primitiveGroup.GroupPrimitiveType == PrimitiveType.Line &&
                          (lineFont != LineFont.Solid || primitiveGroup.LineWidth != 0.25f)))
                    {
                        var primitiveType = primitiveGroup.GroupPrimitiveType;
                        // Triangles and quadrilaterals of the same color share one TRIANGLES
                        // bucket.
                        if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Triangle ||
                            primitiveGroup.GroupPrimitiveType == PrimitiveType.Quadrilateral)
                        {
                            primitiveType = PrimitiveType.Triangle;
                        }
                        // Lines, polylines and wireframe meshes all go into a WireframeMesh bucket,
                        // which is drawn as LINES.
                        if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Line ||
                            primitiveGroup.GroupPrimitiveType == PrimitiveType.Polyline ||
                            primitiveGroup.GroupPrimitiveType == PrimitiveType.WireframeMesh)
                        {
                            primitiveType = PrimitiveType.WireframeMesh;
                        }
                        var bucket = new PrimitiveGroupBucket(primitiveType, primitiveGroup.Color);
                        var indicesForBucket = primitiveGroupBuckets.GetBucketIndexList(bucket);

                        foreach (var indexList in primitiveGroup.VertexIndexData)
                        {
                            // The bucket is drawn as LINES, so a connected list turns into segment
                            // pairs: [a,b,c] becomes a,b,b,c. A list with fewer than two indices
                            // adds nothing.
                            if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Line || primitiveGroup.GroupPrimitiveType == PrimitiveType.Polyline)
                            {
                                if (indexList.Count > 1)
                                {
                                    int lastIndex = indexList[0];
                                    for (int i = 1; i < indexList.Count; i++)
                                    {
                                        var index = indexList[i];
                                        indicesForBucket.Add(lastIndex);
                                        indicesForBucket.Add(index);
                                        lastIndex = index;
                                    }
                                }
                            }
                            else
                            {
                                // The remaining types are copied as they are, trimmed by
                                // GetValidIndexNumber; a wireframe list of 5 indices adds 4.
                                var indexLength = GetValidIndexNumber(primitiveGroup.GroupPrimitiveType, indexList.Count);
                                for (var i = 0; i < indexLength; i++)
                                {
                                    var index = indexList[i];
                                    indicesForBucket.Add(index);
                                }
                            }
                        }
                    }
                }

                // Each bucket becomes one group buffer whose whole list is written as a single
                // index array.
                foreach (var entry in primitiveGroupBuckets.Buckets)
                {
                    var primitiveGroupBucket = entry.Key;
                    var indexList = entry.Value;

                    PrimitivesGroupBuffer primitivesGroupBuffer = new PrimitivesGroupBuffer();
                    primitivesGroupBuffer.primitiveGroupType = primitiveGroupBucket.PrimitiveType;
                    primitivesBuffer.primitivesGroupBuffer.Add(primitivesGroupBuffer);
                    primitivesGroupBuffer.SetMode(primitivesGroupBuffer.primitiveGroupType);
                    primitivesGroupBuffer.color = primitiveGroupBucket.Color;
                    // Line groups reach a bucket only when they are solid and 0.25 wide, so those
                    // values are set on every line bucket.
                    if (primitiveGroupBucket.PrimitiveType == PrimitiveType.WireframeMesh)
                    {
                        primitivesGroupBuffer.lineFont = LineFont.Solid;
                        primitivesGroupBuffer.lineWidth = 0.25f;
                    }

                    for (int i = 0; i < indexList.Count; ++i)
                    {
                        var index = indexList[i];
                        bw.Write(index);
                        primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                        primitivesGroupBuffer.elementArrayBufferCount++;
                        byteLength += INT_BYTE_SIZE;
                    }
                }

                BufferEnd(primitivesBuffer);

                return primitivesBuffer;
            }

            /// <summary>
            /// Placeholder for an entity with nothing valid to draw, so its mesh still has one
            /// primitive with an index array. It holds one vertex at the origin and a LINES group
            /// whose index 0 appears twice, a zero-length segment; that is 12 + 2×4 = 20 bytes.
            /// </summary>
            public PrimitivesBuffer AddEmptyPrimitives()
            {
                BufferStart();

                PrimitivesBuffer primitivesBuffer = new PrimitivesBuffer();
                meshBufferList.Add(primitivesBuffer);

                List<Coords3f> vertices = new List<Coords3f> { new Coords3f(0, 0, 0) };

                int vertexCount = vertices.Count();
                byteLength += vertexCount * VECTOR_BYTE_SIZE;
                primitivesBuffer.arrayBufferPositionCount = vertexCount;
                foreach (var vertex in vertices)
                {
                    bw.Write(vertex.x);
                    bw.Write(vertex.y);
                    bw.Write(vertex.z);
                    primitivesBuffer.SetArrayBufferMinMax(primitivesBuffer.positionMin, primitivesBuffer.positionMax, vertex.x, vertex.y, vertex.z);
                }

                var primitivesGroupBuffer = new PrimitivesGroupBuffer();
                primitivesBuffer.primitivesGroupBuffer.Add(primitivesGroupBuffer);
                primitivesGroupBuffer.SetMode(PrimitiveType.WireframeMesh);
                primitivesGroupBuffer.primitiveGroupType = PrimitiveType.WireframeMesh;
                primitivesGroupBuffer.color = new Color4f(0, 0, 0);

                var index = 0;
                bw.Write(index);
                primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                primitivesGroupBuffer.elementArrayBufferCount++;
                byteLength += INT_BYTE_SIZE;
                bw.Write(index);
                primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                primitivesGroupBuffer.elementArrayBufferCount++;
                byteLength += INT_BYTE_SIZE;

                BufferEnd(primitivesBuffer);

                return primitivesBuffer;
            }

            /// <summary>
            /// Writes positions once, then one TRIANGLES group buffer per index list with the
            /// group's color. Only odd positions are taken, because each list alternates normal and
            /// vertex indices. The normals are not stored here; WriteSectionCapMesh puts one normal
            /// in the extras. Lists are not validated or trimmed on this path.
            /// </summary>
            public PrimitivesBuffer AddSectionCap(Framework.Primitives.Primitives primitives)
            {
                BufferStart();

                PrimitivesBuffer primitivesBuffer = new PrimitivesBuffer();
                meshBufferList.Add(primitivesBuffer);

                var vertices = primitives.Vertices.Select(coord => coord.ToCoords3f());

                int vertexCount = vertices.Count();
                byteLength += vertexCount * VECTOR_BYTE_SIZE;
                primitivesBuffer.arrayBufferPositionCount = vertexCount;
                foreach (var vertex in vertices)
                {
                    bw.Write(vertex.x);
                    bw.Write(vertex.y);
                    bw.Write(vertex.z);
                    primitivesBuffer.SetArrayBufferMinMax(primitivesBuffer.positionMin, primitivesBuffer.positionMax, vertex.x, vertex.y, vertex.z);
                }

                foreach (var primitiveGroup in primitives.PrimitiveGroups)
                {
                    foreach (var indexList in primitiveGroup.VertexIndexData)
                    {
                        PrimitivesGroupBuffer primitivesGroupBuffer = new PrimitivesGroupBuffer();
                        primitivesBuffer.primitivesGroupBuffer.Add(primitivesGroupBuffer);
                        primitivesGroupBuffer.SetMode(PrimitiveType.Triangles);
                        primitivesGroupBuffer.primitiveGroupType = PrimitiveType.Triangles;
                        primitivesGroupBuffer.color = primitiveGroup.Color;

                        // Reading from position 1 in steps of 2 keeps only the vertex indices:
                        // [n,0,n,1,n,2] gives 0,1,2.
                        for (int i = 1; i < indexList.Count; i += 2)
                        {
                            var index = indexList[i];
                            bw.Write(index);
                            primitivesGroupBuffer.SetElementArrayBufferMinMax((uint)index);
                            primitivesGroupBuffer.elementArrayBufferCount++;
                            byteLength += INT_BYTE_SIZE;
                        }
                    }
                }
                BufferEnd(primitivesBuffer);

                return primitivesBuffer;
            }
        }

        /// <summary>
        /// OpenGL enum values that glTF uses for accessor componentType and for bufferView target.
        /// </summary>
        private const uint UNSIGNED_INT = 0x1405;
        private const uint FLOAT = 0x1406;
        private const uint ARRAY_BUFFER = 0x8892;
        private const uint ELEMENT_ARRAY_BUFFER = 0x8893;

        /// <summary>
        /// glTF primitive mode values; SetMode picks one per group buffer.
        /// </summary>
        private const uint POINTS = 0;
        private const uint LINES = 1;
        private const uint LINE_LOOP = 2;
        private const uint LINE_STRIP = 3;
        private const uint TRIANGLES = 4;
        private const uint TRIANGLE_STRIP = 5;
        private const uint TRIANGLE_FAN = 6;

        /// <summary>
        /// An index is a 4-byte integer; a position or normal is three 4-byte floats.
        /// </summary>
        private const int INT_BYTE_SIZE = 4;
        private const int VECTOR_BYTE_SIZE = 12;

        /// <summary>
        /// Keyed by entity Id, so an entity that several nodes use gets one mesh and every node
        /// refers to the same index. The node builders fill it and WriteMeshes reads it.
        /// </summary>
        private Dictionary<int, MeshData> meshesDictionary = new Dictionary<int, MeshData>();
        /// <summary>
        /// Maps each distinct material to a zero-based slot. Its glTF index is the slot plus one,
        /// because index 0 is the fixed edge material.
        /// </summary>
        private Dictionary<Material, int> materialsDictionary = new Dictionary<Material, int>();


        /// <summary>
        /// Static, so each constructor sets it for every writer. BufferEnd compares each staged
        /// stream with it, and the shared file closes once it reaches this size.
        /// </summary>
        public static double minimumBufferSizeInBytes;


        private ICadDocument cadDocument;
        private ICadProduct product;

        /// <summary>
        /// Next glTF node index. It starts at 0 by field default and only GetNextNodeIndex advances
        /// it.
        /// </summary>
        private int nodeIndexNum;
        private int meshesCount = 0;
        private int materialsCount = 0;
        
        public GltfWriter(ICadDocument cadDocument, double minimumBufferSizeInBytes)
        {
            this.cadDocument = cadDocument;
            this.product = cadDocument.GetProduct();
            GltfWriter.minimumBufferSizeInBytes = minimumBufferSizeInBytes;
        }

        /// <summary>
        /// outputs the mbe-web cad document to gltf format
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="gltfTargetPath"></param>
        /// <param name="preferences"></param>
        public void Write(IGenericFormatter formatter, string gltfTargetPath, ICoreApplicationSettings preferences)
        {
            // The order of the steps below matters: the nodes fill meshesDictionary, the meshes
            // fill the staged buffers and the materials, and the accessors and views must walk
            // those buffers in the same order.
            BufferData bufferData = new BufferData(gltfTargetPath);

            formatter.Start();

            formatter.StartObject("product");

            WriteAsset(formatter);

            // The nodes are written first because building them registers every mesh that
            // WriteMeshes will write.
            GltfNode rootNode = WriteNodes(formatter);
            WriteMeshes(formatter, bufferData, preferences);
            // Materials follow the meshes because the meshes register the colors they use while
            // being written.
            WriteMaterials(formatter);

            WriteAccessors(formatter, bufferData);
            WriteBufferViews(formatter, bufferData);
            // Flush comes after the views, which already hold their offsets, and before
            // WriteBuffers, so the last shared file gets its final length.
            bufferData.Flush();
            WriteBuffers(formatter, bufferData);

            WriteScenes(formatter, rootNode);
            WriteScene(formatter);

            WriteProductExtras(formatter);

            formatter.EndObject("product");

            formatter.End();
        }

        private void WriteAsset(IGenericFormatter formatter)
        {
            formatter.StartObject("asset");

            // "2.0" is the glTF version value.
            var versionString = "2.0";
            formatter.AddObjectProperty("version", versionString, versionString);

            var generatorString = "Selmevex Core 4";
            formatter.AddObjectProperty("generator", generatorString, generatorString);

            formatter.EndObject("asset");
        }

        /// <summary>
        /// write the gltf nodes and return the root node
        /// </summary>
        /// <param name="formatter"></param>
        private GltfNode WriteNodes(IGenericFormatter formatter)
        {
            // Node objects are written children first, so the root is written last and gets the
            // highest index. A root occurrence that is not an assembly must be a part, or the cast
            // throws.
            formatter.StartList("nodes");
            ICadComponentOccurrence rootOccurrence = product.RootOccurrenceForExport;
            GltfNode rootNode = rootOccurrence is ICadAssemblyOccurrence assemblyOccurrence ?
                BuildAssemblyNode(formatter, assemblyOccurrence) :
                BuildPartNode(formatter, (ICadPartOccurrence)rootOccurrence);

            formatter.EndList("nodes");

            return rootNode;
        }

        /// <summary>
        /// write the gltf meshes and the primitives data into the output gltf file
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="bufferData"></param>
        /// <param name="preferences"></param>
        private void WriteMeshes(IGenericFormatter formatter, BufferData bufferData, ICoreApplicationSettings preferences)
        {
            // Meshes are written by meshesIndex so each one's position in the list equals the
            // index its nodes refer to. accessorIndexStart carries the next free accessor index
            // from mesh to mesh, and each writer returns it advanced by the number of accessors
            // that WriteAccessors will emit for the same buffer.
            formatter.StartList("meshes");
            var accessorIndexStart = 0;
            foreach (var meshData in meshesDictionary.Values.OrderBy(m => m.meshesIndex))
            {
                // The types are tested in this order and the first match decides the writer.
                if (meshData.cadEntity is ICadPart part)
                {
                    accessorIndexStart = WritePartMesh(formatter, part, accessorIndexStart, bufferData);
                }
                else if (meshData.cadEntity is ICadBody body)
                {
                    accessorIndexStart = WritePartBody(formatter, body, accessorIndexStart, bufferData);
                }
                else if (meshData.cadEntity is ICadGdtAnnotation gdt)
                {
                    accessorIndexStart = WritePrimitivesMesh(formatter, gdt.VisualRepresentation, gdt.PublishedName, meshData.isEmpty, accessorIndexStart, bufferData, preferences, gdt.IsClippable);
                }
                else if (meshData.cadEntity is ICadSupplementalGeometry sg)
                {
                    // The type string comes from the node builders: Supplemental meshes are
                    // clippable, DatumPlane meshes are not, and SectionCap meshes go to their own
                    // writer.
                    switch (meshData.type)
                    {
                        case "Supplemental":
                            accessorIndexStart = WritePrimitivesMesh(formatter, sg.VisualRepresentation, sg.PublishedName, meshData.isEmpty, accessorIndexStart, bufferData, preferences, true);
                            break;
                        case "SectionCap":
                            accessorIndexStart = WriteSectionCapMesh(formatter, sg.VisualRepresentation, sg.PublishedName, meshData.isEmpty, accessorIndexStart, bufferData);
                            break;
                        case "DatumPlane":
                            accessorIndexStart = WritePrimitivesMesh(formatter, sg.VisualRepresentation, sg.PublishedName, meshData.isEmpty, accessorIndexStart, bufferData, preferences, false);
                            break;
                    }
                }
            }
            formatter.EndList("meshes");
        }

        private void WriteMaterials(IGenericFormatter formatter)
        {
            formatter.StartList("materials");

            // Material 0 is opaque black with metallic 0 and double-sided; the edge primitives of
            // part meshes refer to it by index 0.
            formatter.StartObject("material");
            formatter.StartObject("pbrMetallicRoughness");
            formatter.StartList("baseColorFactor");
            formatter.AddBareListItem(0);
            formatter.AddBareListItem(0);
            formatter.AddBareListItem(0);
            formatter.AddBareListItem(1);
            formatter.EndList("baseColorFactor");
            formatter.AddObjectProperty("metallicFactor", 0);
            formatter.EndObject("pbrMetallicRoughness");
            formatter.AddObjectProperty("doubleSided", true);
            formatter.EndObject("material");

            // Sorting by slot writes slot k at index k+1, right after the fixed material, which is
            // the index AddMaterialIndex returned.
            foreach (var entry in materialsDictionary.OrderBy(m => m.Value))
            {
                var material = entry.Key;
                var color4 = material.color;
                formatter.StartObject("material");
                formatter.StartObject("pbrMetallicRoughness");
                formatter.StartList("baseColorFactor");
                formatter.AddBareListItem(color4.R);
                formatter.AddBareListItem(color4.G);
                formatter.AddBareListItem(color4.B);
                formatter.AddBareListItem(color4.A);
                formatter.EndList("baseColorFactor");
                formatter.AddObjectProperty("metallicFactor", 0);
                formatter.EndObject("pbrMetallicRoughness");
                // doubleSided is written only when true, since glTF reads a missing flag as false.
                if (material.doubleSided)
                {
                    formatter.AddObjectProperty("doubleSided", true);
                }
                formatter.EndObject("material");
            }

            formatter.EndList("materials");
        }

        private void WriteAccessors(IGenericFormatter formatter, BufferData bufferData)
        {
            formatter.StartList("accessors");

            // Each accessor writer emits one accessor per buffer view, in the same order as
            // WriteBufferViews, so carrying this counter forward makes accessor n refer to view n.
            int bufferViewsCountStart = 0;
            foreach (var bufferDataView in bufferData.bufferDataViewList)
            {
                foreach (var meshBuffer in bufferDataView.meshBufferList)
                {
                    if (meshBuffer is PartBuffer partBuffer)
                    {
                        bufferViewsCountStart = WritePartAccessor(formatter, partBuffer, bufferViewsCountStart);
                    }
                    else if (meshBuffer is PrimitivesBuffer primitivesBuffer)
                    {
                        bufferViewsCountStart = WritePrimitivesAccessor(formatter, primitivesBuffer, bufferViewsCountStart);
                    }
                }
            }

            formatter.EndList("accessors");
        }

        private void WriteBufferViews(IGenericFormatter formatter, BufferData bufferData)
        {
            formatter.StartList("bufferViews");

            // Each view's offset builds on the byteOffset and file index that BufferEnd recorded
            // for its mesh.
            foreach (var bufferDataView in bufferData.bufferDataViewList)
            {
                foreach (var meshBuffer in bufferDataView.meshBufferList)
                {
                    if (meshBuffer is PartBuffer partBuffer)
                    {
                        WritePartBufferView(formatter, partBuffer, meshBuffer.byteOffset, meshBuffer.bufferIndex);
                    }
                    else if (meshBuffer is PrimitivesBuffer primitivesBuffer)
                    {
                        WritePrimitivesBufferView(formatter, primitivesBuffer, meshBuffer.byteOffset, meshBuffer.bufferIndex);
                    }
                }
            }

            formatter.EndList("bufferViews");
        }

        private void WriteBuffers(IGenericFormatter formatter, BufferData bufferData)
        {
            // Sorting by key makes a file's position in the buffers list equal the bufferIndex
            // that the views refer to.
            var orderedBuffers = bufferData.bufferDictionary.OrderBy(k => k.Key).ToList();

            formatter.StartList("buffers");

            foreach (var kvPair in orderedBuffers)
            {
                var buffer = kvPair.Value;
                formatter.StartObject("buffer");
                formatter.AddObjectProperty("uri", buffer.bufferName, buffer.bufferName);
                formatter.AddObjectProperty("byteLength", buffer.byteLength);
                formatter.EndObject("buffer");
            }

            formatter.EndList("buffers");
        }

        /// <summary>
        /// writes the scene nodes list with one node, the root node
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="rootNode"></param>
        private void WriteScenes(IGenericFormatter formatter, GltfNode rootNode)
        {
            // A single scene holding the root node; every other node is reached through the
            // children lists.
            formatter.StartList("scenes");
            formatter.StartObject("sceneRootNode");
            formatter.StartList("nodes");
            formatter.AddBareListItem(rootNode.index);
            formatter.EndList("nodes");
            formatter.EndObject("sceneRootNode");
            formatter.EndList("scenes");

            nodeIndexNum = 1;
        }

        private void WriteScene(IGenericFormatter formatter)
        {
            // Selects scene 0, the only one written.
            formatter.AddObjectProperty("scene", 0);
        }

        /// <summary>
        /// Stages the part's mesh, then writes a triangle primitive plus optional boundary edge and
        /// edge curve primitives. They share accessors, and the index of the next free accessor is
        /// returned.
        /// </summary>
        private int WritePartMesh(IGenericFormatter formatter, ICadPart part, int accessorIndexStart, BufferData bufferData)
        {
            Framework.Primitives.Mesh.PartMesh mesh = part.GetMesh();

            var partBuffer = bufferData.AddPart(mesh);

            // For a TriStrip mesh the shared mesh's flag decides; for any other mesh type,
            // everything except Solid counts as double-sided.
            var isDoubleSided = mesh.PartMeshType == Framework.Primitives.Mesh.PartMeshType.TriStrip ?
                part.GetSharableMesh().IsDoubleSided :
                (mesh.PartMeshType != Framework.Primitives.Mesh.PartMeshType.Solid);

            var cadDocIsDoubleSided = part.GetSharableMesh().IsDoubleSided;
            var cadDocPartMeshType = mesh.PartMeshType;


            // The accessors follow the order of the staged arrays: indices at start, normals at
            // +1, positions at +2, then boundary edges and edge curves.
            var indexAccessorIndex = accessorIndexStart;
            {
                var normalAccessorIndex = accessorIndexStart + 1;
                var verticesAccessorIndex = accessorIndexStart + 2;

                // The edge curve accessors follow the boundary edge accessor, or take its place
                // when it is missing.
                var edgeIndicesAccessorIndex = accessorIndexStart + 3;

                // The edge curve accessors move up one when there are no boundary edge indices.
                // With start 10 and curves but no edge indices, the curve positions are 13, the
                // curve indices 14, and 15 is returned.
                var edgeCurvesVerticesAccessorIndex = partBuffer.edgeElementArrayBufferCount > 0 ? accessorIndexStart + 4 : accessorIndexStart + 3;
                var edgeCurvesIndicesAccessorIndex = edgeCurvesVerticesAccessorIndex + 1;

                // Six accessors at most; 2 fewer without curve segments and 1 fewer without
                // boundary edges, as WritePartAccessor counts.
                int accessorCount = 6;
                if (partBuffer.edgeCurvesElementArrayBufferCount == 0)
                {
                    accessorCount -= 2;
                }
                if (partBuffer.edgeElementArrayBufferCount == 0)
                {
                    accessorCount--;
                }

                formatter.StartObject("mesh");
                formatter.AddObjectProperty("name", part.PublishedName, part.PublishedName);

                formatter.StartList("primitives");
                formatter.StartObject("primitive");
                formatter.StartObject("attributes");
                formatter.AddObjectProperty("NORMAL", normalAccessorIndex);
                formatter.AddObjectProperty("POSITION", verticesAccessorIndex);
                formatter.EndObject("attributes");
                formatter.AddObjectProperty("indices", indexAccessorIndex);
                formatter.AddObjectProperty("mode", TRIANGLES);
                // The triangles use the part's DominantColor, and the edge primitives below use
                // material 0.
                formatter.AddObjectProperty("material", AddMaterialIndex(new Material(part.DominantColor, isDoubleSided)));
                formatter.StartObject("extras");
                formatter.StartList("faceIds");
                // faceIds and faceIndicesStride are parallel lists in TriStripFaceList order, the
                // order AddPart wrote the faces in. Strides 9 and 3 mean the first face owns
                // indices 0 to 8 and the second owns 9 to 11.
                foreach (var face in mesh.TriStripFaceList)
                {
                    formatter.AddBareListItem(face.FacePid);
                }
                formatter.EndList("faceIds");
                formatter.StartList("faceIndicesStride");
                foreach (var face in mesh.TriStripFaceList)
                {
                    formatter.AddBareListItem(GetFaceIndicesStride(face));
                }
                formatter.EndList("faceIndicesStride");
                // faceMaterials is written only when at least one face has its own color. A face
                // without one gets -1 so the positions stay aligned with faceIds.
                var includeFaceMaterials = false;
                foreach (var face in mesh.TriStripFaceList)
                {
                    if (face.HasColorAttribute)
                    {
                        includeFaceMaterials = true;
                        break;
                    }
                }
                if (includeFaceMaterials)
                {
                    formatter.StartList("faceMaterials");
                    foreach (var face in mesh.TriStripFaceList)
                    {
                        if (face.HasColorAttribute)
                        {
                            // Per-face materials take the part's double-sided flag, so they match
                            // the base material apart from color.
                            formatter.AddBareListItem(AddMaterialIndex(new Material(face.Color, isDoubleSided)));
                        }
                        else
                        {
                            formatter.AddBareListItem(-1);
                        }
                    }
                    formatter.EndList("faceMaterials");
                }
                formatter.EndObject("extras");
                formatter.EndObject("primitive");

                // Boundary edges are drawn as LINES over the same POSITION accessor as the
                // triangles.
                if (partBuffer.edgeElementArrayBufferCount > 0)
                {
                    formatter.StartObject("primitive");
                    formatter.StartObject("attributes");
                    formatter.AddObjectProperty("POSITION", verticesAccessorIndex);
                    formatter.EndObject("attributes");
                    formatter.AddObjectProperty("indices", edgeIndicesAccessorIndex);
                    formatter.AddObjectProperty("mode", LINES);
                    formatter.AddObjectProperty("material", 0);
                    formatter.EndObject("primitive");
                }

                // Curves use their own position accessor, the full PositionList. edgeCurveIds and
                // edgeCurveCounts are parallel, and each count is 2*(n-1), the number of indices
                // AddPart wrote for that curve, so a reader can split the index accessor per
                // curve.
                if (partBuffer.edgeCurvesElementArrayBufferCount > 0)
                {
                    formatter.StartObject("primitive");
                    formatter.StartObject("attributes");
                    formatter.AddObjectProperty("POSITION", edgeCurvesVerticesAccessorIndex);
                    formatter.EndObject("attributes");
                    formatter.AddObjectProperty("indices", edgeCurvesIndicesAccessorIndex);
                    formatter.AddObjectProperty("mode", LINES);
                    formatter.AddObjectProperty("material", 0);
                    formatter.StartObject("extras");
                    formatter.StartList("edgeCurveIds");
                    foreach(var edgeCurve in mesh.EdgeList)
                    {
                        formatter.AddBareListItem(edgeCurve.EdgePid);
                    }
                    formatter.EndList("edgeCurveIds");
                    formatter.StartList("edgeCurveCounts");
                    foreach (var edgeCurve in mesh.EdgeList)
                    {
                        formatter.AddBareListItem(2 * (edgeCurve.EdgePositionIndices.Count - 1));
                    }
                    formatter.EndList("edgeCurveCounts");
                    formatter.EndObject("extras");
                    formatter.EndObject("primitive");
                }

                formatter.EndList("primitives");

                formatter.StartObject("extras");
                // meshType reflects the computed double-sided result; the two cadDoc entries
                // record the raw inputs it was derived from.
                if (isDoubleSided)
                {
                    formatter.AddObjectProperty("meshType", "shell", "shell");
                }
                else
                {
                    formatter.AddObjectProperty("meshType", "solid", "solid");
                }
                formatter.AddObjectProperty("cadDocIsDoubleSided", cadDocIsDoubleSided.ToString(), cadDocIsDoubleSided.ToString());
                formatter.AddObjectProperty("cadDocPartMeshType", cadDocPartMeshType.ToString(), cadDocPartMeshType.ToString());
                formatter.EndObject("extras");

                formatter.EndObject("mesh");

                return accessorIndexStart + accessorCount;
            }
        }

        /// <summary>
        /// Follows WritePartMesh with three differences: only Shell meshes count as double-sided,
        /// the triangle primitive has no material property, and the shared-mesh flag is not
        /// written. Per-face colors still go to faceMaterials.
        /// </summary>
        private int WritePartBody(IGenericFormatter formatter, ICadBody body, int accessorIndexStart, BufferData bufferData)
        {
            Framework.Primitives.Mesh.PartMesh mesh = body.GetMesh();

            var partBuffer = bufferData.AddPart(mesh);

            var isDoubleSided = mesh.PartMeshType == Framework.Primitives.Mesh.PartMeshType.Shell;

            var cadDocPartMeshType = mesh.PartMeshType;


            var bodyIndexAccessorIndex = accessorIndexStart;
            {
                var bodyNormalAccessorIndex = accessorIndexStart + 1;
                var bodyVerticesAccessorIndex = accessorIndexStart + 2;

                var bodyEdgeIndicesAccessorIndex = accessorIndexStart + 3;

                var edgeCurvesVerticesAccessorIndex = partBuffer.edgeElementArrayBufferCount > 0 ? accessorIndexStart + 4 : accessorIndexStart + 3;
                var edgeCurvesIndicesAccessorIndex = edgeCurvesVerticesAccessorIndex + 1;

                int accessorCount = 6;
                if (partBuffer.edgeCurvesElementArrayBufferCount == 0)
                {
                    accessorCount -= 2;
                }
                if (partBuffer.edgeElementArrayBufferCount == 0)
                {
                    accessorCount--;
                }

                formatter.StartObject("mesh");
                formatter.AddObjectProperty("name", body.PublishedName, body.PublishedName);

                formatter.StartList("primitives");

                formatter.StartObject("primitive");

                formatter.StartObject("attributes");
                formatter.AddObjectProperty("NORMAL", bodyNormalAccessorIndex);
                formatter.AddObjectProperty("POSITION", bodyVerticesAccessorIndex);
                formatter.EndObject("attributes");
                formatter.AddObjectProperty("indices", bodyIndexAccessorIndex);
                formatter.AddObjectProperty("mode", TRIANGLES);
                formatter.StartObject("extras");
                formatter.StartList("faceIds");
                foreach (var face in mesh.TriStripFaceList)
                {
                    formatter.AddBareListItem(face.FacePid);
                }
                formatter.EndList("faceIds");
                formatter.StartList("faceIndicesStride");
                foreach (var face in mesh.TriStripFaceList)
                {
                    formatter.AddBareListItem(GetFaceIndicesStride(face));
                }
                formatter.EndList("faceIndicesStride");
                var includeFaceMaterials = false;
                foreach (var face in mesh.TriStripFaceList)
                {
                    if (face.HasColorAttribute)
                    {
                        includeFaceMaterials = true;
                        break;
                    }
                }
                if (includeFaceMaterials)
                {
                    formatter.StartList("faceMaterials");
                    foreach (var face in mesh.TriStripFaceList)
                    {
                        if (face.HasColorAttribute)
                        {
                            // Face colors use the body's double-sided flag, which here comes from
                            // the Shell test alone.
                            formatter.AddBareListItem(AddMaterialIndex(new Material(face.Color, isDoubleSided)));
                        }
                        else
                        {
                            formatter.AddBareListItem(-1);
                        }
                    }
                    formatter.EndList("faceMaterials");
                }
                formatter.EndObject("extras");
                formatter.EndObject("primitive");

                if (partBuffer.edgeElementArrayBufferCount > 0)
                {
                    formatter.StartObject("primitive");
                    formatter.StartObject("attributes");
                    formatter.AddObjectProperty("POSITION", bodyVerticesAccessorIndex);
                    formatter.EndObject("attributes");
                    formatter.AddObjectProperty("indices", bodyEdgeIndicesAccessorIndex);
                    formatter.AddObjectProperty("mode", LINES);
                    formatter.AddObjectProperty("material", 0);
                    formatter.EndObject("primitive");
                }

                if (partBuffer.edgeCurvesElementArrayBufferCount > 0)
                {
                    formatter.StartObject("primitive");
                    formatter.StartObject("attributes");
                    formatter.AddObjectProperty("POSITION", edgeCurvesVerticesAccessorIndex);
                    formatter.EndObject("attributes");
                    formatter.AddObjectProperty("indices", edgeCurvesIndicesAccessorIndex);
                    formatter.AddObjectProperty("mode", LINES);
                    formatter.AddObjectProperty("material", 0);
                    formatter.StartObject("extras");
                    formatter.StartList("edgeCurveIds");
                    foreach (var edgeCurve in mesh.EdgeList)
                    {
                        formatter.AddBareListItem(edgeCurve.EdgePid);
                    }
                    formatter.EndList("edgeCurveIds");
                    formatter.StartList("edgeCurveCounts");
                    foreach (var edgeCurve in mesh.EdgeList)
                    {
                        formatter.AddBareListItem( 2 * (edgeCurve.EdgePositionIndices.Count - 1));
                    }
                    formatter.EndList("edgeCurveCounts");
                    formatter.EndObject("extras");
                    formatter.EndObject("primitive");
                }

                formatter.EndList("primitives");

                formatter.StartObject("extras");
                if (isDoubleSided)
                {
                    formatter.AddObjectProperty("meshType", "shell", "shell");
                }
                else
                {
                    formatter.AddObjectProperty("meshType", "solid", "solid");
                }
                formatter.AddObjectProperty("cadDocPartMeshType", cadDocPartMeshType.ToString(), cadDocPartMeshType.ToString());
                formatter.EndObject("extras");

                formatter.EndObject("mesh");

                return accessorIndexStart + accessorCount;

            }
        }

        /// <summary>
        /// Stages either the placeholder or the real primitives, then chooses the writer from the
        /// type of the first staged group buffer. Both paths give at least one group buffer here:
        /// the placeholder has one, and a valid list creates one.
        /// </summary>
        private int WritePrimitivesMesh(IGenericFormatter formatter, Framework.Primitives.Primitives primitives, string name, bool isEmpty, int accessorIndexStart, BufferData bufferData,
            ICoreApplicationSettings preferences, bool isClippable = true)
        {
            PrimitivesBuffer primitivesBuffer;
            if (isEmpty)
            {
                //Need at least one primitives buffer group to have glDrawElements called
                primitivesBuffer = bufferData.AddEmptyPrimitives();
            }
            else
            {
                primitivesBuffer = bufferData.AddPrimitives(primitives);
            }

            var rootPrimitiveType = primitivesBuffer.primitivesGroupBuffer.First().primitiveGroupType;
            // The placeholder's group is WireframeMesh, so empty meshes always take the path
            // without normals.
            if (rootPrimitiveType == PrimitiveType.TriangleGroups)
            {
                return WritePrimitivesWithNormalsMesh(formatter, primitives, name, isEmpty, accessorIndexStart, bufferData, primitivesBuffer);
            }
            return WritePrimitivesWithNoNormalsMesh(formatter, primitives, name, isEmpty, accessorIndexStart, bufferData, primitivesBuffer, preferences, isClippable);
        }

        /// <summary>
        /// Every primitive shares the normal accessor at start and the position accessor at
        /// start+1, and each group takes the next index accessor. The result is start + 2 + groups,
        /// matching WritePrimitivesAccessor's normals branch.
        /// </summary>
        private int WritePrimitivesWithNormalsMesh(IGenericFormatter formatter, Framework.Primitives.Primitives primitives, string name, bool isEmpty,
            int accessorIndexStart, BufferData bufferData, PrimitivesBuffer primitivesBuffer)
        {
            var accessorIndex = accessorIndexStart;

            formatter.StartObject("mesh");
            formatter.AddObjectProperty("name", name, name);

            formatter.StartList("primitives");
            var normalAccessorIndex0 = accessorIndex++;
            var vertexAccessorIndex1 = accessorIndex++;
            foreach (var primitivesGroupBuffer in primitivesBuffer.primitivesGroupBuffer)
            {
                formatter.StartObject("primitive");

                formatter.StartObject("attributes");
                formatter.AddObjectProperty("NORMAL", normalAccessorIndex0);
                formatter.AddObjectProperty("POSITION", vertexAccessorIndex1);
                formatter.EndObject("attributes");

                var indexAccessorIndex2 = accessorIndex++;
                formatter.AddObjectProperty("indices", indexAccessorIndex2);
                formatter.AddObjectProperty("mode", primitivesGroupBuffer.mode);

                // Triangle groups from this path are always given double-sided materials.
                formatter.AddObjectProperty("material", AddMaterialIndex(new Material(primitivesGroupBuffer.color, true)));

                formatter.StartObject("extras");
                formatter.AddObjectProperty("type", primitivesGroupBuffer.primitiveGroupType.ToString(), primitivesGroupBuffer.primitiveGroupType.ToString());
                formatter.EndObject("extras");

                formatter.EndObject("primitive");
            }
            formatter.EndList("primitives");

            formatter.EndObject("mesh");

            return accessorIndex;
        }

        /// <summary>
        /// One position accessor shared by every primitive, then one index accessor per group. The
        /// result is start + 1 + groups.
        /// </summary>
        private int WritePrimitivesWithNoNormalsMesh(IGenericFormatter formatter, Framework.Primitives.Primitives primitives, string name, bool isEmpty,
            int accessorIndexStart, BufferData bufferData, PrimitivesBuffer primitivesBuffer, ICoreApplicationSettings preferences, bool isClippable)
        {
            var accessorIndex = accessorIndexStart;

            formatter.StartObject("mesh");
            formatter.AddObjectProperty("name", name, name);

            formatter.StartList("primitives");
            var vertexAccessorIndex0 = accessorIndex++;
            foreach (var primitivesGroupBuffer in primitivesBuffer.primitivesGroupBuffer)
            {
                formatter.StartObject("primitive");
                formatter.StartObject("attributes");
                formatter.AddObjectProperty("POSITION", vertexAccessorIndex0);
                formatter.EndObject("attributes");
                var indexAccessorIndex = accessorIndex++;
                formatter.AddObjectProperty("indices", indexAccessorIndex);
                formatter.AddObjectProperty("mode", primitivesGroupBuffer.mode);

                // Surface types get double-sided materials; lines, wireframes and points get
                // single-sided ones.
                if (primitivesGroupBuffer.primitiveGroupType == PrimitiveType.Triangle ||
                    primitivesGroupBuffer.primitiveGroupType == PrimitiveType.TriangleFan ||
                    primitivesGroupBuffer.primitiveGroupType == PrimitiveType.Polygon ||
                    primitivesGroupBuffer.primitiveGroupType == PrimitiveType.Quadrilateral)
                {
                    formatter.AddObjectProperty("material", AddMaterialIndex(new Material(primitivesGroupBuffer.color, true)));
                }
                else
                {
                    formatter.AddObjectProperty("material", AddMaterialIndex(new Material(primitivesGroupBuffer.color, false)));
                }

                formatter.StartObject("extras");
                formatter.AddObjectProperty("type", primitivesGroupBuffer.primitiveGroupType.ToString(), primitivesGroupBuffer.primitiveGroupType.ToString());
                if (primitivesGroupBuffer.primitiveGroupType == PrimitiveType.Line)
                {
                    formatter.AddObjectProperty("lineFont", primitivesGroupBuffer.lineFont.ToString(), primitivesGroupBuffer.lineFont.ToString());
                    // Invariant culture keeps a '.' as the decimal separator whatever the
                    // machine's locale, so 0.5 is written as "0.5".
                    formatter.AddObjectProperty("lineWidth", primitivesGroupBuffer.lineWidth.ToString(CultureInfo.InvariantCulture), primitivesGroupBuffer.lineWidth.ToString(CultureInfo.InvariantCulture));
                }
                else if (primitivesGroupBuffer.primitiveGroupType == PrimitiveType.Points)
                {
                    // Reached only for point groups. The as-cast gives null for any other settings
                    // type, so point output needs preferences of the type cast to here.
                    formatter.AddObjectProperty("pointFont", (preferences as MBEWebExportPreferences).PointFont.ToString(), (preferences as MBEWebExportPreferences).PointFont.ToString());
                }
                formatter.EndObject("extras");

                formatter.EndObject("primitive");
            }
            formatter.EndList("primitives");

            formatter.StartObject("extras");
            formatter.AddObjectProperty("ShowOnTop", primitives.ShowOnTop);
            // Starts true only if there is at least one group, and any group whose GroupType is
            // not Geom3d makes it false. isClippable then overrides the result to true, so with
            // isClippable false and groups [Geom3d, other] the value written is false.
            bool isClippableGDT = primitives.PrimitiveGroups.Any();
            foreach (var primGroup in primitives.PrimitiveGroups)
            {
                if (primGroup.GroupType != GroupType.Geom3d)
                {
                    isClippableGDT = false; break;
                }
            }
            if (isClippable)
            {
                isClippableGDT = true;
            }
            formatter.AddObjectProperty("ClippableGDT", isClippableGDT);
            bool isFixedSize = primitives.FixedSize;
            formatter.AddObjectProperty("FixedSize", isFixedSize);
            // The origin and scale factor are written only for fixed-size primitives.
            if (isFixedSize)
            {
                var fixedSizeOrigin = primitives.FixedSizeOrigin;
                formatter.StartList("FixedSizeOrigin");
                formatter.AddBareListItem(fixedSizeOrigin.X);
                formatter.AddBareListItem(fixedSizeOrigin.Y);
                formatter.AddBareListItem(fixedSizeOrigin.Z);
                formatter.EndList("FixedSizeOrigin");
                float fixedSizeScaleFactor = primitives.FixedSizeScaleFactor;
                formatter.AddObjectProperty("FixedSizeScaleFactor", fixedSizeScaleFactor);
            }
            formatter.EndObject("extras");

            formatter.EndObject("mesh");

            return accessorIndex;
        }

        /// <summary>
        /// writes a section cap mesh, one primitive per index list, with the cap normal in the extras
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="primitives"></param>
        /// <param name="name"></param>
        /// <param name="isEmpty"></param>
        /// <param name="accessorIndexStart"></param>
        /// <param name="bufferData"></param>
        /// <returns></returns>
        private int WriteSectionCapMesh(IGenericFormatter formatter, Framework.Primitives.Primitives primitives, string name, bool isEmpty, int accessorIndexStart, BufferData bufferData)
        {
            // Accessor use is one position accessor plus one per index list, matching what
            // AddSectionCap stages and WritePrimitivesAccessor emits.
            var accessorIndex = accessorIndexStart;

            var primitivesBuffer = bufferData.AddSectionCap(primitives);

            formatter.StartObject("mesh");
            formatter.AddObjectProperty("name", name, name);

            formatter.StartList("primitives");
            var vertexAccessorIndex0 = accessorIndex++;
            foreach (var primitivesGroupBuffer in primitivesBuffer.primitivesGroupBuffer)
            {
                formatter.StartObject("primitive");
                formatter.StartObject("attributes");
                formatter.AddObjectProperty("POSITION", vertexAccessorIndex0);
                formatter.EndObject("attributes");
                var indexAccessorIndex = accessorIndex++;
                formatter.AddObjectProperty("indices", indexAccessorIndex);
                formatter.AddObjectProperty("mode", primitivesGroupBuffer.mode);
                // Cap materials are single-sided.
                formatter.AddObjectProperty("material", AddMaterialIndex(new Material(primitivesGroupBuffer.color, false)));

                formatter.StartObject("extras");
                formatter.AddObjectProperty("type", primitivesGroupBuffer.primitiveGroupType.ToString(), primitivesGroupBuffer.primitiveGroupType.ToString());
                formatter.StartList("normal");
                // Every primitive gets the first entry of Normals, so a section cap needs at least
                // one normal.
                var normalCoord = primitives.Normals.First();
                formatter.AddBareListItem(normalCoord.X);
                formatter.AddBareListItem(normalCoord.Y);
                formatter.AddBareListItem(normalCoord.Z);
                formatter.EndList("normal");
                formatter.EndObject("extras");

                formatter.EndObject("primitive");
            }
            formatter.EndList("primitives");

            formatter.EndObject("mesh");

            return accessorIndex;
        }

        /// <summary>
        /// The views follow AddPart's byte order, each one starting where the previous ended. With
        /// 48 bytes of indices, 60 of normals and 60 of positions at offset 0, the views start at
        /// 0, 48 and 108, and boundary edges at 168.
        /// </summary>
        private void WritePartBufferView(IGenericFormatter formatter, PartBuffer partBuffer, long bufferViewsOffsetStart, int bufferIndex)
        {
            var offset = bufferViewsOffsetStart;

            var elementArrayBytes = partBuffer.elementArrayBufferCount * INT_BYTE_SIZE;
            var normalArrayBytes = partBuffer.arrayBufferNormalCount * VECTOR_BYTE_SIZE;
            var verticesArrayBytes = partBuffer.arrayBufferPositionCount * VECTOR_BYTE_SIZE;
            
            var edgeIndicesBytes = partBuffer.edgeElementArrayBufferCount * INT_BYTE_SIZE;

            var edgeCurvesArrayBytes = partBuffer.edgeCurvesArrayBufferPositionCount * VECTOR_BYTE_SIZE;

            var edgeCurvesElementArrayBytes = partBuffer.edgeCurvesElementArrayBufferCount * INT_BYTE_SIZE;

            formatter.StartObject("bufferView");
            formatter.AddObjectProperty("buffer", bufferIndex);
            formatter.AddObjectProperty("byteOffset", offset);
            formatter.AddObjectProperty("byteLength", elementArrayBytes);
            formatter.AddObjectProperty("target", ELEMENT_ARRAY_BUFFER);
            formatter.EndObject("bufferView");

            formatter.StartObject("bufferView");
            formatter.AddObjectProperty("buffer", bufferIndex);
            formatter.AddObjectProperty("byteOffset", offset + elementArrayBytes);
            formatter.AddObjectProperty("byteLength", normalArrayBytes);
            formatter.AddObjectProperty("target", ARRAY_BUFFER);
            formatter.EndObject("bufferView");

            formatter.StartObject("bufferView");
            formatter.AddObjectProperty("buffer", bufferIndex);
            formatter.AddObjectProperty("byteOffset", offset + elementArrayBytes + normalArrayBytes);
            formatter.AddObjectProperty("byteLength", verticesArrayBytes);
            formatter.AddObjectProperty("target", ARRAY_BUFFER);
            formatter.EndObject("bufferView");

            // The boundary edge view exists only if edge indices were written. When there are
            // none, edgeIndicesBytes is 0 and the curve views start right after the positions.
            if (partBuffer.edgeElementArrayBufferCount > 0)
            {
                formatter.StartObject("bufferView");
                formatter.AddObjectProperty("buffer", bufferIndex);
                formatter.AddObjectProperty("byteOffset", offset + elementArrayBytes + normalArrayBytes + verticesArrayBytes);
                formatter.AddObjectProperty("byteLength", edgeIndicesBytes);
                formatter.AddObjectProperty("target", ELEMENT_ARRAY_BUFFER);
                formatter.EndObject("bufferView");
            }

            // Both curve views depend on curve segments having been written, which keeps this in
            // step with WritePartAccessor and WritePartMesh.
            if (partBuffer.edgeCurvesElementArrayBufferCount > 0)
            {
                formatter.StartObject("bufferView");
                formatter.AddObjectProperty("buffer", bufferIndex);
                formatter.AddObjectProperty("byteOffset", offset + elementArrayBytes + normalArrayBytes + verticesArrayBytes + edgeIndicesBytes);
                formatter.AddObjectProperty("byteLength", edgeCurvesArrayBytes);
                formatter.AddObjectProperty("target", ARRAY_BUFFER);
                formatter.EndObject("bufferView");

                formatter.StartObject("bufferView");
                formatter.AddObjectProperty("buffer", bufferIndex);
                formatter.AddObjectProperty("byteOffset", offset + elementArrayBytes + normalArrayBytes + verticesArrayBytes + edgeIndicesBytes + edgeCurvesArrayBytes);
                formatter.AddObjectProperty("byteLength", edgeCurvesElementArrayBytes);
                formatter.AddObjectProperty("target", ELEMENT_ARRAY_BUFFER);
                formatter.EndObject("bufferView");
            }
        }

        /// <summary>
        /// Mirrors the staging order: a normal view on the TriangleGroups path, then positions,
        /// then one index view per group, with offset advancing past each.
        /// </summary>
        private void WritePrimitivesBufferView(IGenericFormatter formatter, PrimitivesBuffer primitivesBuffer, long bufferViewsOffsetStart, int bufferIndex)
        {
            var offset = bufferViewsOffsetStart;

            if (primitivesBuffer.primitivesGroupBuffer.First().primitiveGroupType == PrimitiveType.TriangleGroups)
            {
                var normalArrayBytes = primitivesBuffer.arrayBufferNormalCount * VECTOR_BYTE_SIZE;

                formatter.StartObject("bufferView");
                formatter.AddObjectProperty("buffer", bufferIndex);
                formatter.AddObjectProperty("byteOffset", offset);
                formatter.AddObjectProperty("byteLength", normalArrayBytes);
                formatter.AddObjectProperty("target", ARRAY_BUFFER);
                formatter.EndObject("bufferView");

                offset += normalArrayBytes;
            }


            var verticesArrayBytes = primitivesBuffer.arrayBufferPositionCount * VECTOR_BYTE_SIZE;

            formatter.StartObject("bufferView");
            formatter.AddObjectProperty("buffer", bufferIndex);
            formatter.AddObjectProperty("byteOffset", offset);
            formatter.AddObjectProperty("byteLength", verticesArrayBytes);
            formatter.AddObjectProperty("target", ARRAY_BUFFER);
            formatter.EndObject("bufferView");

            offset += verticesArrayBytes;

            foreach (var primitivesGroupBuffer in primitivesBuffer.primitivesGroupBuffer)
            {
                var elementArrayBytes = primitivesGroupBuffer.elementArrayBufferCount * INT_BYTE_SIZE;

                formatter.StartObject("bufferView");
                formatter.AddObjectProperty("buffer", bufferIndex);
                formatter.AddObjectProperty("byteOffset", offset);
                formatter.AddObjectProperty("byteLength", elementArrayBytes);
                formatter.AddObjectProperty("target", ELEMENT_ARRAY_BUFFER);
                formatter.EndObject("bufferView");

                offset += elementArrayBytes;
            }
        }


        /// <summary>
        /// Emits one accessor per part view. viewCount is computed the same way as the views
        /// WritePartBufferView emits and as accessorCount in WritePartMesh, which keeps the three
        /// counters in step.
        /// </summary>
        private int WritePartAccessor(IGenericFormatter formatter, PartBuffer partBuffer, int bufferViewsCountStart)
        {
            int bufferViewsIndex = bufferViewsCountStart;

            int viewCount = 6;
            if (partBuffer.edgeCurvesElementArrayBufferCount == 0)
            {
                viewCount -= 2;
            }
            if (partBuffer.edgeElementArrayBufferCount == 0)
            {
                viewCount -= 1;
            }

            formatter.StartObject("accessor");
            formatter.AddObjectProperty("bufferView", bufferViewsIndex);
            // UNSIGNED_INT matches the 4-byte indices written to the stream.
            formatter.AddObjectProperty("componentType", UNSIGNED_INT);
            formatter.AddObjectProperty("count", partBuffer.elementArrayBufferCount);
            formatter.AddObjectProperty("type", "SCALAR", "SCALAR");
            formatter.StartList("min");
            // The min and max are the values tracked while the stream was written.
            formatter.AddBareListItem(partBuffer.elementArrayBufferMin);
            formatter.EndList("min");
            formatter.StartList("max");
            formatter.AddBareListItem(partBuffer.elementArrayBufferMax);
            formatter.EndList("max");
            formatter.EndObject("accessor");

            formatter.StartObject("accessor");
            formatter.AddObjectProperty("bufferView", bufferViewsIndex + 1);
            formatter.AddObjectProperty("componentType", FLOAT);
            formatter.AddObjectProperty("count", partBuffer.arrayBufferNormalCount);
            formatter.AddObjectProperty("type", "VEC3", "VEC3");
            formatter.StartList("min");
            formatter.AddBareListItem(partBuffer.normalMin[0]);
            formatter.AddBareListItem(partBuffer.normalMin[1]);
            formatter.AddBareListItem(partBuffer.normalMin[2]);
            formatter.EndList("min");
            formatter.StartList("max");
            formatter.AddBareListItem(partBuffer.normalMax[0]);
            formatter.AddBareListItem(partBuffer.normalMax[1]);
            formatter.AddBareListItem(partBuffer.normalMax[2]);
            formatter.EndList("max");
            formatter.EndObject("accessor");

            formatter.StartObject("accessor");
            formatter.AddObjectProperty("bufferView", bufferViewsIndex + 2);
            formatter.AddObjectProperty("componentType", FLOAT);
            formatter.AddObjectProperty("count", partBuffer.arrayBufferPositionCount);
            formatter.AddObjectProperty("type", "VEC3", "VEC3");
            formatter.StartList("min");
            formatter.AddBareListItem(partBuffer.positionMin[0]);
            formatter.AddBareListItem(partBuffer.positionMin[1]);
            formatter.AddBareListItem(partBuffer.positionMin[2]);
            formatter.EndList("min");
            formatter.StartList("max");
            formatter.AddBareListItem(partBuffer.positionMax[0]);
            formatter.AddBareListItem(partBuffer.positionMax[1]);
            formatter.AddBareListItem(partBuffer.positionMax[2]);
            formatter.EndList("max");
            formatter.EndObject("accessor");

            if (partBuffer.edgeElementArrayBufferCount > 0)
            {
                formatter.StartObject("accessor");
                formatter.AddObjectProperty("bufferView", bufferViewsIndex + 3);
                formatter.AddObjectProperty("componentType", UNSIGNED_INT);
                formatter.AddObjectProperty("count", partBuffer.edgeElementArrayBufferCount);
                formatter.AddObjectProperty("type", "SCALAR", "SCALAR");
                formatter.StartList("min");
                formatter.AddBareListItem(partBuffer.edgeElementArrayBufferMin);
                formatter.EndList("min");
                formatter.StartList("max");
                formatter.AddBareListItem(partBuffer.edgeElementArrayBufferMax);
                formatter.EndList("max");
                formatter.EndObject("accessor");
            }

            if (partBuffer.edgeCurvesElementArrayBufferCount > 0)
            {
                // The edge curve views follow the boundary edge view, or take its place when it
                // is missing, as in WritePartBufferView.
                var edgeCurvesViewIndex = partBuffer.edgeElementArrayBufferCount > 0 ? bufferViewsIndex + 4 : bufferViewsIndex + 3;
                formatter.StartObject("accessor");
                formatter.AddObjectProperty("bufferView", edgeCurvesViewIndex);
                formatter.AddObjectProperty("componentType", FLOAT);
                formatter.AddObjectProperty("count", partBuffer.edgeCurvesArrayBufferPositionCount);
                formatter.AddObjectProperty("type", "VEC3", "VEC3");
                formatter.StartList("min");
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMin[0]);
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMin[1]);
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMin[2]);
                formatter.EndList("min");
                formatter.StartList("max");
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMax[0]);
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMax[1]);
                formatter.AddBareListItem(partBuffer.edgeCurvesPositionMax[2]);
                formatter.EndList("max");
                formatter.EndObject("accessor");

                formatter.StartObject("accessor");
                formatter.AddObjectProperty("bufferView", edgeCurvesViewIndex + 1);
                formatter.AddObjectProperty("componentType", UNSIGNED_INT);
                formatter.AddObjectProperty("count", partBuffer.edgeCurvesElementArrayBufferCount);
                formatter.AddObjectProperty("type", "SCALAR", "SCALAR");
                formatter.StartList("min");
                formatter.AddBareListItem(partBuffer.edgeCurvesElementArrayBufferMin);
                formatter.EndList("min");
                formatter.StartList("max");
                formatter.AddBareListItem(partBuffer.edgeCurvesElementArrayBufferMax);
                formatter.EndList("max");
                formatter.EndObject("accessor");
            }

            bufferViewsIndex += viewCount;

            return bufferViewsIndex;
        }

        private int WritePrimitivesAccessor(IGenericFormatter formatter, PrimitivesBuffer primitivesBuffer, int bufferViewsCountStart)
        {
            int bufferViewsIndex = bufferViewsCountStart;

            // The normal accessor exists only on the TriangleGroups path, as in
            // WritePrimitivesBufferView.
            if (primitivesBuffer.primitivesGroupBuffer.First().primitiveGroupType == PrimitiveType.TriangleGroups)
            {
                formatter.StartObject("accessor");
                formatter.AddObjectProperty("bufferView", bufferViewsIndex);


                formatter.AddObjectProperty("componentType", FLOAT);


                formatter.AddObjectProperty("count", primitivesBuffer.arrayBufferNormalCount);
                formatter.AddObjectProperty("type", "VEC3", "VEC3");
                formatter.StartList("min");
                formatter.AddBareListItem(primitivesBuffer.normalMin[0]);
                formatter.AddBareListItem(primitivesBuffer.normalMin[1]);
                formatter.AddBareListItem(primitivesBuffer.normalMin[2]);
                formatter.EndList("min");
                formatter.StartList("max");
                formatter.AddBareListItem(primitivesBuffer.normalMax[0]);
                formatter.AddBareListItem(primitivesBuffer.normalMax[1]);
                formatter.AddBareListItem(primitivesBuffer.normalMax[2]);
                formatter.EndList("max");
                formatter.EndObject("accessor");

                bufferViewsIndex++;
            }

            formatter.StartObject("accessor");
            formatter.AddObjectProperty("bufferView", bufferViewsIndex);


            formatter.AddObjectProperty("componentType", FLOAT);


            formatter.AddObjectProperty("count", primitivesBuffer.arrayBufferPositionCount);
            formatter.AddObjectProperty("type", "VEC3", "VEC3");
            formatter.StartList("min");
            formatter.AddBareListItem(primitivesBuffer.positionMin[0]);
            formatter.AddBareListItem(primitivesBuffer.positionMin[1]);
            formatter.AddBareListItem(primitivesBuffer.positionMin[2]);
            formatter.EndList("min");
            formatter.StartList("max");
            formatter.AddBareListItem(primitivesBuffer.positionMax[0]);
            formatter.AddBareListItem(primitivesBuffer.positionMax[1]);
            formatter.AddBareListItem(primitivesBuffer.positionMax[2]);
            formatter.EndList("max");
            formatter.EndObject("accessor");

            bufferViewsIndex++;

            // One index accessor per group buffer, in list order, matching the views and the
            // primitives.
            foreach (var primitivesGroupBuffer in primitivesBuffer.primitivesGroupBuffer)
            {
                formatter.StartObject("accessor");
                formatter.AddObjectProperty("bufferView", bufferViewsIndex);


                formatter.AddObjectProperty("componentType", UNSIGNED_INT);


                formatter.AddObjectProperty("count", primitivesGroupBuffer.elementArrayBufferCount);
                formatter.AddObjectProperty("type", "SCALAR", "SCALAR");
                formatter.StartList("min");
                formatter.AddBareListItem(primitivesGroupBuffer.elementArrayBufferMin);
                formatter.EndList("min");
                formatter.StartList("max");
                formatter.AddBareListItem(primitivesGroupBuffer.elementArrayBufferMax);
                formatter.EndList("max");
                formatter.EndObject("accessor");

                bufferViewsIndex++;
            }

            return bufferViewsIndex;
        }

        /// <summary>
        /// The number of triangle indices a strip of n vertices expands to. For n &gt; 3 this is n
        /// + 2(n-3), which equals 3(n-2); for example, 5 vertices give 9 indices. 3 vertices give
        /// 3, and fewer than 3 give 0, as AddPart writes no triangle for them.
        /// </summary>
        private int TriStrip2TrianglesLength(int triStripLength)
        {
            int facesLength = triStripLength < 3 ? 0 : triStripLength;
            if (triStripLength > 3)
            {
                facesLength = facesLength + (triStripLength - 3) * 2;
            }
            return facesLength;
        }

        /// <summary>
        /// Sums the triangle indices of the face's strips; strips of 4 and 3 vertices give 6 + 3 =
        /// 9.
        /// </summary>
        private int GetFaceIndicesStride(TriStripFace face)
        {
            int indicesStride = 0;
            foreach (var tristrip in face.StripData)
            {
                indicesStride = indicesStride + TriStrip2TrianglesLength(tristrip.vertexList.Count);
            }
            return indicesStride;
        }

        /// <summary>
        /// Returns the current value and then advances. Each index is taken right before its node
        /// object is written, so it equals the node's position in the nodes list.
        /// </summary>
        private int GetNextNodeIndex()
        {
            var index = nodeIndexNum;
            nodeIndexNum++;
            return index;
        }

        /// <summary>
        /// Writes the 16 values in the order M11, M12, … M44. Callers skip identity transforms,
        /// since glTF treats a node without a matrix as the identity.
        /// </summary>
        private void AddNodeMatrix(IGenericFormatter formatter, Matrix4x4 matrix)
        {
            formatter.StartList("matrix");
            formatter.AddBareListItem(matrix.M11);
            formatter.AddBareListItem(matrix.M12);
            formatter.AddBareListItem(matrix.M13);
            formatter.AddBareListItem(matrix.M14);
            formatter.AddBareListItem(matrix.M21);
            formatter.AddBareListItem(matrix.M22);
            formatter.AddBareListItem(matrix.M23);
            formatter.AddBareListItem(matrix.M24);
            formatter.AddBareListItem(matrix.M31);
            formatter.AddBareListItem(matrix.M32);
            formatter.AddBareListItem(matrix.M33);
            formatter.AddBareListItem(matrix.M34);
            formatter.AddBareListItem(matrix.M41);
            formatter.AddBareListItem(matrix.M42);
            formatter.AddBareListItem(matrix.M43);
            formatter.AddBareListItem(matrix.M44);
            formatter.EndList("matrix");
        }

        /// <summary>
        /// Section cap nodes are attached only under the occurrence whose Id matches this one.
        /// </summary>
        private int GetMBEWebRootOccurrenceId()
        {
            return product.RootOccurrenceForExport.Id;
        }

        /// <summary>
        /// Builds children first: GDT, supplemental, section caps when this is the root, then child
        /// assemblies and parts recursively. This assembly takes its index last, so a root assembly
        /// with one part holding one body gives body 0, part 1, assembly 2.
        /// </summary>
        private GltfNode BuildAssemblyNode(IGenericFormatter formatter, ICadAssemblyOccurrence assemblyOccurrence)
        {
            var isMbeRootOccurrence = assemblyOccurrence.Id == GetMBEWebRootOccurrenceId();
            var gdtNodeIndexList = BuildGdtNodes(formatter, assemblyOccurrence.GdtNodes);
            var supplementalNodeIndexList = BuildSupplementalNodes(formatter, assemblyOccurrence.SupplementalGeometryNodes);
            var sectionCapIndexList = isMbeRootOccurrence ?  BuildSectionCapNodes(formatter, GetSectionCaps()) : null;

            GltfNode node = new GltfNode();
            foreach (var occurrence in assemblyOccurrence.Nodes)
            {
                if (occurrence.TypeOfEntity == EntityType.AssemblyOccurrence)
                {
                    var childAssemblyOccurrence = occurrence as ICadAssemblyOccurrence;
                    // Deleted child occurrences and their subtrees are left out.
                    if (!childAssemblyOccurrence.IsDeleted)
                    {
                        var child = BuildAssemblyNode(formatter, childAssemblyOccurrence);
                        node.AddChild(child);
                    }
                }
                else if (occurrence.TypeOfEntity == EntityType.PartOccurrence)
                {
                    var partOccurrence = occurrence as ICadPartOccurrence;
                    if (!partOccurrence.IsDeleted)
                    {
                        var child = BuildPartNode(formatter, partOccurrence);
                        node.AddChild(child);
                    }
                }
            }

            // The index is taken after every child is written, keeping it equal to this node's
            // position in the list.
            node.index = GetNextNodeIndex();

            formatter.StartObject("Assembly");
            formatter.AddObjectProperty("name", assemblyOccurrence.Name, assemblyOccurrence.Name);
            // A children list is written only when there is at least one entry; the order is child
            // occurrences, GDT, supplemental, then section caps.
            if (node.children != null ||  gdtNodeIndexList.Count > 0 || supplementalNodeIndexList.Count > 0 || (sectionCapIndexList != null && sectionCapIndexList.Count > 0))
            {
                formatter.StartList("children");
                if (node.children != null)
                {
                    foreach (var item in node.children)
                    {
                        formatter.AddBareListItem(item.index);
                    }
                }
                foreach (var item in gdtNodeIndexList)
                {
                    formatter.AddBareListItem(item);
                }
                foreach (var item in supplementalNodeIndexList)
                {
                    formatter.AddBareListItem(item);
                }
                if (isMbeRootOccurrence && sectionCapIndexList != null)
                {
                    foreach (var item in sectionCapIndexList)
                    {
                        formatter.AddBareListItem(item);
                    }
                }
                formatter.EndList("children");
            }

            // An identity transform writes no matrix.
            Matrix4x4 transform = assemblyOccurrence.InstanceTransform;
            if (!transform.IsIdentity())
            {
                AddNodeMatrix(formatter, transform);
            }

            formatter.StartObject("extras");
            formatter.AddObjectProperty("type", "Assembly", "Assembly");
            formatter.EndObject("extras");

            formatter.EndObject("Assembly");

            return node;
        }

        /// <summary>
        /// Bodies, GDT, supplemental and, at the root, section caps are written before the part
        /// node takes its index.
        /// </summary>
        private GltfNode BuildPartNode(IGenericFormatter formatter, ICadPartOccurrence partOccurrence)
        {
            var isMbeRootOccurrence = partOccurrence.Id == GetMBEWebRootOccurrenceId();
            var bodyIndexList = BuildBodyNodes(formatter, partOccurrence);
            var gdtNodeIndexList = BuildGdtNodes(formatter, partOccurrence.GdtNodes);
            var supplementalNodeIndexList = BuildSupplementalNodes(formatter, partOccurrence.SupplementalGeometryNodes);
            var sectionCapIndexList = isMbeRootOccurrence ? BuildSectionCapNodes(formatter, GetSectionCaps()) : null;

            GltfNode node = new GltfNode();
            node.index = GetNextNodeIndex();

            formatter.StartObject("Part");
            formatter.AddObjectProperty("name", partOccurrence.Name, partOccurrence.Name);

            Matrix4x4 transform = partOccurrence.InstanceTransform;
            if (!transform.IsIdentity())
            {
                AddNodeMatrix(formatter, transform);
            }

            // The list is null for a part that is not the root, so its count is used only at the
            // root.
            var sectionCapListCount = isMbeRootOccurrence ? sectionCapIndexList.Count : 0;
            if (bodyIndexList.Count + gdtNodeIndexList.Count + supplementalNodeIndexList.Count + sectionCapListCount > 0)
            {
                formatter.StartList("children");
                foreach (var item in bodyIndexList)
                {
                    formatter.AddBareListItem(item);
                }
                foreach (var item in gdtNodeIndexList)
                {
                    formatter.AddBareListItem(item);
                }
                foreach (var item in supplementalNodeIndexList)
                {
                    formatter.AddBareListItem(item);
                }
                if (isMbeRootOccurrence)
                {
                    foreach (var item in sectionCapIndexList)
                    {
                        formatter.AddBareListItem(item);
                    }
                }
                formatter.EndList("children");
            }

            formatter.StartObject("extras");
            formatter.AddObjectProperty("type", "Part", "Part");
            formatter.EndObject("extras");

            formatter.EndObject("Part");

            return node;
        }
        
        /// <summary>
        /// Returns the indices of the body nodes written for the part occurrence, in order.
        /// </summary>
        private IList<int> BuildBodyNodes(IGenericFormatter formatter, ICadPartOccurrence partOccurrence)
        {
            IList<int> bodyNodesIndexList = new List<int>();

            // A part without geometry gets no body node.
            if (!partOccurrence.ReferencedPart.HasGeometry)
            {
                return bodyNodesIndexList;
            }

            // A part with no body nodes gets a single body node that uses the whole part mesh,
            // keyed by the part's Id, which WriteMeshes sends to WritePartMesh.
            if (partOccurrence.BodyNodesCount == 0)
            {
                if (!partOccurrence.IsDeleted)
                {
                    var node = new GltfNode();
                    node.index = GetNextNodeIndex();
                    bodyNodesIndexList.Add(node.index);

                    formatter.StartObject("Body");
                    formatter.AddObjectProperty("name", partOccurrence.ReferencedPart.PublishedName, partOccurrence.ReferencedPart.PublishedName);

                    if (!meshesDictionary.ContainsKey(partOccurrence.ReferencedPart.Id))
                    {
                        var meshData = new MeshData(meshesCount, partOccurrence.ReferencedPart, "Body");
                        meshesDictionary.Add(partOccurrence.ReferencedPart.Id, meshData);
                        meshesCount++;
                    }
                    var md = meshesDictionary[partOccurrence.ReferencedPart.Id];
                    formatter.AddObjectProperty("mesh", md.meshesIndex, "" + md.meshesIndex);

                    formatter.StartObject("extras");
                    formatter.AddObjectProperty("type", "Body", "Body");
                    formatter.EndObject("extras");

                    formatter.EndObject("Body");
                }
            }
            else
            {
                // Each body that is not deleted gets a node; bodies that share a ReferencedEntity
                // share one mesh.
                foreach (var bodyOccurrence in partOccurrence.BodyNodes)
                {
                    if (!bodyOccurrence.IsDeleted)
                    {
                        var node = new GltfNode();
                        node.index = GetNextNodeIndex();
                        bodyNodesIndexList.Add(node.index);

                        formatter.StartObject("Body");
                        formatter.AddObjectProperty("name", bodyOccurrence.Body.PublishedName, bodyOccurrence.Body.PublishedName);

                        // The key is ReferencedEntity's Id, while the stored entity is the Body,
                        // which WriteMeshes dispatches on.
                        if (!meshesDictionary.ContainsKey(bodyOccurrence.ReferencedEntity.Id))
                        {
                            var meshData = new MeshData(meshesCount, bodyOccurrence.Body, "Body");
                            meshesDictionary.Add(bodyOccurrence.ReferencedEntity.Id, meshData);
                            meshesCount++;
                        }

                        var md = meshesDictionary[bodyOccurrence.ReferencedEntity.Id];
                        formatter.AddObjectProperty("mesh", md.meshesIndex, "" + md.meshesIndex);

                        formatter.StartObject("extras");
                        formatter.AddObjectProperty("type", "Body", "Body");
                        formatter.EndObject("extras");

                        formatter.EndObject("Body");
                    }
                }

            }

            return bodyNodesIndexList;
        }

        /// <summary>
        /// One node per GDT occurrence that is not deleted. A GDT with no valid index list is
        /// flagged empty, so its mesh becomes the placeholder.
        /// </summary>
        private IList<int> BuildGdtNodes(IGenericFormatter formatter, IEnumerable<ICadGdtOccurrence> gdtOccurrences)
        {
            IList<int> gdtNodesIndexList = new List<int>();
            foreach(var gdtOccurrence in gdtOccurrences)
            {
                if (!gdtOccurrence.IsDeleted)
                {
                    var node = new GltfNode();
                    node.index = GetNextNodeIndex();
                    gdtNodesIndexList.Add(node.index);

                    formatter.StartObject("Gdt");
                    formatter.AddObjectProperty("name", gdtOccurrence.Gdt.PublishedName, gdtOccurrence.Gdt.PublishedName);

                    if (!meshesDictionary.ContainsKey(gdtOccurrence.Gdt.Id))
                    {
                        var meshData = new MeshData(meshesCount, gdtOccurrence.Gdt, "Gdt");
                        if (!PrimitiveIsValid(gdtOccurrence.Gdt.VisualRepresentation))
                        {
                            meshData.isEmpty = true;
                        }
                        meshesDictionary.Add(gdtOccurrence.Gdt.Id, meshData);
                        meshesCount++;
                    }
                    var md = meshesDictionary[gdtOccurrence.Gdt.Id];
                    formatter.AddObjectProperty("mesh", md.meshesIndex, "" + md.meshesIndex);

                    formatter.StartObject("extras");
                    formatter.AddObjectProperty("type", "Gdt", "Gdt");
                    formatter.EndObject("extras");

                    formatter.EndObject("Gdt");
                }
            }

            return gdtNodesIndexList;
        }

        /// <summary>
        /// DatumPlane geometry is named and typed DatumPlane, everything else Supplemental; that
        /// string later picks the writer and whether the mesh is clippable.
        /// </summary>
        private IList<int> BuildSupplementalNodes(IGenericFormatter formatter, IEnumerable<ICadSupplementalGeometryOccurrence> supplementalOccurrences)
        {
            IList<int> sgNodesIndexList = new List<int>();
            foreach (var sgOccurrence in supplementalOccurrences)
            {
                if (!sgOccurrence.IsDeleted)
                {
                    var node = new GltfNode();
                    node.index = GetNextNodeIndex();
                    sgNodesIndexList.Add(node.index);
                    var supplementalGeometryType = "Supplemental";
                    if (sgOccurrence.SupplementalGeometry.SupplementalGeometryType == SupplementalGeometryType.DatumPlane)
                    {
                        supplementalGeometryType = "DatumPlane";
                    }
                    formatter.StartObject(supplementalGeometryType);
                    formatter.AddObjectProperty("name", sgOccurrence.SupplementalGeometry.PublishedName, sgOccurrence.SupplementalGeometry.PublishedName);

                    if (!meshesDictionary.ContainsKey(sgOccurrence.SupplementalGeometry.Id))
                    {
                        var meshData = new MeshData(meshesCount, sgOccurrence.SupplementalGeometry, supplementalGeometryType);
                        if (!PrimitiveIsValid(sgOccurrence.SupplementalGeometry.VisualRepresentation))
                        {
                            meshData.isEmpty = true;
                        }
                        meshesDictionary.Add(sgOccurrence.SupplementalGeometry.Id, meshData);
                        meshesCount++;
                    }
                    var md = meshesDictionary[sgOccurrence.SupplementalGeometry.Id];
                    formatter.AddObjectProperty("mesh", md.meshesIndex, "" + md.meshesIndex);

                    formatter.StartObject("extras");
                    formatter.AddObjectProperty("type", supplementalGeometryType, supplementalGeometryType);
                    formatter.EndObject("extras");

                    formatter.EndObject(supplementalGeometryType);
                }
            }

            return sgNodesIndexList;
        }

        /// <summary>
        /// One node per section cap that is not deleted, with its Id copied into extras as a
        /// string.
        /// </summary>
        private IList<int> BuildSectionCapNodes(IGenericFormatter formatter, List<ICadSupplementalGeometry> sectionCaps)
        {
            IList<int> sectionCapNodesIndexList = new List<int>();
            foreach (var sectionCap in sectionCaps)
            {
                if (!sectionCap.IsDeleted)
                {
                    var node = new GltfNode();
                    node.index = GetNextNodeIndex();
                    sectionCapNodesIndexList.Add(node.index);

                    formatter.StartObject("SectionCap");
                    formatter.AddObjectProperty("name", sectionCap.PublishedName, sectionCap.PublishedName);

                    if (!meshesDictionary.ContainsKey(sectionCap.Id))
                    {
                        var meshData = new MeshData(meshesCount, sectionCap, "SectionCap");
                        if (!PrimitiveIsValid(sectionCap.VisualRepresentation))
                        {
                            meshData.isEmpty = true;
                        }
                        meshesDictionary.Add(sectionCap.Id, meshData);
                        meshesCount++;
                    }
                    var md = meshesDictionary[sectionCap.Id];
                    formatter.AddObjectProperty("mesh", md.meshesIndex, "" + md.meshesIndex);

                    formatter.StartObject("extras");
                    formatter.AddObjectProperty("type", "SectionCap", "SectionCap");
                    formatter.AddObjectProperty("id", sectionCap.Id.ToString(), sectionCap.Id.ToString());
                    formatter.EndObject("extras");

                    formatter.EndObject("SectionCap");
                }
            }

            return sectionCapNodesIndexList;
        }

        /// <summary>
        /// Gathers the section caps of all product views in view order; a cap listed by two views
        /// gives two nodes that share one mesh.
        /// </summary>
        private List<ICadSupplementalGeometry> GetSectionCaps()
        {
            var sectionCaps = new List<ICadSupplementalGeometry>();
            var views = product.Views;
            foreach (var view in views)
            {
                var existingSectioncaps = view.SectionCapGeometry;
                foreach (var existingSectioncap in existingSectioncaps)
                {
                    sectionCaps.Add(existingSectioncap);
                }
            }

            return sectionCaps;
        }

        /// <summary>
        /// A known material returns its slot plus one; a new one takes the next slot. The first new
        /// color gets slot 0 and glTF index 1, leaving index 0 for the edge material.
        /// </summary>
        private int AddMaterialIndex(Material material)
        {
            var old = 1;
            if (materialsDictionary.TryGetValue(material, out var num))
            {
                return num + old;
            }
            materialsDictionary.Add(material, materialsCount);
            materialsCount++;
            return materialsCount - 1 + old;
        }

        /// <summary>
        /// Line types need at least 2 indices and surface types at least 3; any other type, Points
        /// for example, passes with any count, including 0.
        /// </summary>
        private static bool PrimitiveGroupVertexIndexDataIsValid(Framework.Primitives.PrimitiveGroup primitiveGroup, IList<int> indexList)
        {
            if (indexList.Count < 2)
            {
                if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Line ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.WireframeMesh ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.Polyline)
                {
                    return false;
                }
            }
            if (indexList.Count < 3)
            {
                if (primitiveGroup.GroupPrimitiveType == PrimitiveType.Triangle ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.TriangleFan ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.Polygon ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.Quadrilateral ||
                    primitiveGroup.GroupPrimitiveType == PrimitiveType.TriangleGroups)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True as soon as any group has one valid index list; false when there are no groups or
        /// every list fails.
        /// </summary>
        private static bool PrimitiveIsValid(Framework.Primitives.Primitives primitives)
        {
            foreach (var primitiveGroup in primitives.PrimitiveGroups)
            {
                foreach (var indexList in primitiveGroup.VertexIndexData)
                {
                    if (PrimitiveGroupVertexIndexDataIsValid(primitiveGroup, indexList))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Product-level extras, separate from the nodes and meshes.
        /// </summary>
        private void WriteProductExtras(IGenericFormatter formatter)
        {
            formatter.StartObject("extras");
            WriteOverlayTextBoxes(formatter);
            formatter.EndObject("extras");
        }

        private void WriteOverlayTextBoxes(IGenericFormatter formatter)
        {
            // The overlay text boxes come from the export root occurrence only.
            var overlayTextBoxOccurrences = product.RootOccurrenceForExport.OverlayTextBoxNodes;
            formatter.StartList("overlayTextBoxes");
            foreach (var overlayTextBoxOccurrence in overlayTextBoxOccurrences)
            {
                WriteOverlayTextBox(formatter, overlayTextBoxOccurrence);
            }
            formatter.EndList("overlayTextBoxes");
        }

        private void WriteOverlayTextBox(IGenericFormatter formatter, ICadOverlayTextBoxOccurrence overlayTextBoxOccurrence)
        {
            var overlayTextBox = overlayTextBoxOccurrence.OverlayTextBox;

            formatter.StartObject("overlayTextBox");
            formatter.AddObjectProperty("id", overlayTextBoxOccurrence.Id);
            formatter.AddObjectProperty("textBoxBoxType", overlayTextBox.TextBoxBoxType, overlayTextBox.TextBoxBoxType);
            formatter.AddObjectProperty("textBoxLeaderLineType", overlayTextBox.TextBoxLeaderLineType, overlayTextBox.TextBoxLeaderLineType);
            formatter.AddObjectProperty("textBoxBorderWidth", overlayTextBox.TextBoxBorderWidth, overlayTextBox.TextBoxBorderWidth);
            formatter.AddObjectProperty("textBoxBorderColor", overlayTextBox.TextBoxBorderColor, overlayTextBox.TextBoxBorderColor);
            formatter.AddObjectProperty("textBoxBackgroundColor", overlayTextBox.TextBoxBackgroundColor, overlayTextBox.TextBoxBackgroundColor);
            // leaderLine3dAnchorPoint is written even when the flag is false, so readers should
            // check the flag first.
            formatter.AddObjectProperty("hasLeaderLine3dAnchorPoint", overlayTextBox.HasLeaderLineStart);
            formatter.StartList("leaderLine3dAnchorPoint");
            formatter.AddBareListItem(overlayTextBox.LeaderLineStart.X);
            formatter.AddBareListItem(overlayTextBox.LeaderLineStart.Y);
            formatter.AddBareListItem(overlayTextBox.LeaderLineStart.Z);
            formatter.EndList("leaderLine3dAnchorPoint");
            formatter.StartList("textBoxTopLeft");
            // The top-left corner is a 2D point built from LeaderLineEnd's X and Y.
            formatter.AddBareListItem(overlayTextBox.LeaderLineEnd.X);
            formatter.AddBareListItem(overlayTextBox.LeaderLineEnd.Y);
            formatter.EndList("textBoxTopLeft");
            formatter.AddObjectProperty("textBoxWidth", overlayTextBox.TextBoxWidth);
            formatter.AddObjectProperty("richText", overlayTextBox.RichText, overlayTextBox.RichText);
            formatter.EndObject("overlayTextBox");
        }
    }
}
