using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public enum PartMeshType
    {
        TriStrip,
        Solid,
        Shell,
        Sheet,
    }

    /// <summary>
    /// A triangle mesh of a part or body. Each vertex has a position and a normal, found through
    /// Vertex2PositionMap and Vertex2NormalMap; the faces hold triangle strips of vertex indices;
    /// the edge curves hold position indices.
    /// </summary>
    public class PartMesh
    {
        public List<Coords3f> PositionList { get; } = new List<Coords3f>();

        public List<Coords3f> NormalList { get; } = new List<Coords3f>();

        public List<int> Vertex2PositionMap { get; } = new List<int>();

        public List<int> Vertex2NormalMap { get; } = new List<int>();

        public List<TriStripFace> TriStripFaceList { get; } = new List<TriStripFace>();

        public List<EdgeCurve> EdgeList { get; } = new List<EdgeCurve>();

        public PartMeshType PartMeshType { get; set; } = PartMeshType.Solid;

        /// <summary>
        /// Whether both sides of the triangles are seen.
        /// </summary>
        public bool IsDoubleSided => PartMeshType == PartMeshType.Shell || PartMeshType == PartMeshType.Sheet;

        public void AddFace(TriStripFace face) => TriStripFaceList.Add(face);

        /// <summary>
        /// The box around the positions.
        /// </summary>
        public BBox GetBBox()
        {
            var box = new BBox();
            foreach (var position in PositionList)
            {
                box.Add(new Vector3d(position.x, position.y, position.z));
            }
            return box;
        }

        /// <summary>
        /// Adds another mesh's positions, normals, vertices, faces and edge curves after this
        /// one's, its indices moved along.
        /// </summary>
        public void Append(PartMesh mesh)
        {
            int positions = PositionList.Count, normals = NormalList.Count, vertices = Vertex2PositionMap.Count;
            PositionList.AddRange(mesh.PositionList);
            NormalList.AddRange(mesh.NormalList);
            Vertex2PositionMap.AddRange(mesh.Vertex2PositionMap.Select(p => p + positions));
            Vertex2NormalMap.AddRange(mesh.Vertex2NormalMap.Select(n => n + normals));
            foreach (var face in mesh.TriStripFaceList)
            {
                var copy = face.HasColorAttribute ? new TriStripFace(face.Color) : new TriStripFace();
                copy.FacePid = face.FacePid;
                copy.StripData.AddRange(face.StripData.Select(s => new TriStrip { vertexList = s.vertexList.Select(v => v + vertices).ToList() }));
                AddFace(copy);
            }
            foreach (var edge in mesh.EdgeList)
            {
                var copy = new EdgeCurve { EdgePid = edge.EdgePid };
                copy.EdgePositionIndices.AddRange(edge.EdgePositionIndices.Select(p => p + positions));
                EdgeList.Add(copy);
            }
        }

        /// <summary>
        /// The colour most of the coloured faces have, or null where no face has one.
        /// </summary>
        public Color4f DominantFaceColor =>
            TriStripFaceList.Where(f => f.HasColorAttribute).GroupBy(f => f.Color).OrderByDescending(g => g.Count()).FirstOrDefault()?.Key;

        /// <summary>
        /// The triangles of a face, each as three vertex indices, the strips' winding kept.
        /// </summary>
        public static IEnumerable<int[]> Triangles(TriStripFace face)
        {
            foreach (var strip in face.StripData)
            {
                for (int i = 2; i < strip.vertexList.Count; i++)
                {
                    yield return i % 2 == 0
                        ? new[] { strip.vertexList[i - 2], strip.vertexList[i - 1], strip.vertexList[i] }
                        : new[] { strip.vertexList[i - 1], strip.vertexList[i - 2], strip.vertexList[i] };
                }
            }
        }

        /// <summary>
        /// The edges of each face's triangles; an edge that two triangles of the face share (by
        /// position) has a neighbour, the others outline the face.
        /// </summary>
        public IEnumerable<FaceEdges> FaceEdges()
        {
            foreach (var face in TriStripFaceList)
            {
                var faceEdges = new FaceEdges();
                foreach (var triangle in Triangles(face))
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int i0 = triangle[k], i1 = triangle[(k + 1) % 3];
                        int p0 = Vertex2PositionMap[i0], p1 = Vertex2PositionMap[i1];
                        var key = (System.Math.Min(p0, p1), System.Math.Max(p0, p1));
                        if (faceEdges.EdgeLines.TryGetValue(key, out EdgeLineData existing))
                        {
                            existing.hasNeighbor = true;
                        }
                        else
                        {
                            faceEdges.EdgeLines[key] = new EdgeLineData { i0 = i0, i1 = i1 };
                        }
                    }
                }
                yield return faceEdges;
            }
        }
    }

    /// <summary>
    /// One face of a mesh: triangle strips, the face's id and its own colour, if any.
    /// </summary>
    public class TriStripFace
    {
        public TriStripFace()
        {
        }

        public TriStripFace(Color4f color)
        {
            Color = color;
            HasColorAttribute = color != null;
        }

        public List<TriStrip> StripData { get; } = new List<TriStrip>();

        public int FacePid { get; set; }

        public Color4f Color { get; }

        public bool HasColorAttribute { get; set; }
    }

    public class TriStrip
    {
        public List<int> vertexList = new List<int>();
    }

    /// <summary>
    /// A model edge drawn through positions of the mesh.
    /// </summary>
    public class EdgeCurve
    {
        public List<int> EdgePositionIndices { get; } = new List<int>();

        public int EdgePid { get; set; }
    }

    /// <summary>
    /// The edges of one face, by the pair of position indices they join.
    /// </summary>
    public class FaceEdges
    {
        public Dictionary<(int, int), EdgeLineData> EdgeLines { get; } = new Dictionary<(int, int), EdgeLineData>();
    }

    public class EdgeLineData
    {
        public int i0;
        public int i1;
        public bool hasNeighbor;
    }

    /// <summary>
    /// The outline edges of a mesh's faces, each drawn once: two faces that meet both outline
    /// their common edge, through vertices at the same places.
    /// </summary>
    public class PartMeshEdges
    {
        private readonly List<int> edgeIndexList;
        private readonly List<int> vertex2PositionMap;
        private readonly List<Coords3f> positionList;

        public PartMeshEdges(List<int> edgeIndexList, List<int> vertex2PositionMap, List<Coords3f> positionList)
        {
            this.edgeIndexList = edgeIndexList;
            this.vertex2PositionMap = vertex2PositionMap;
            this.positionList = positionList;
        }

        /// <summary>
        /// Vertex index pairs, one per edge.
        /// </summary>
        public List<int> GetConnectedFaceEdgeIndices()
        {
            var seen = new HashSet<((float, float, float), (float, float, float))>();
            var result = new List<int>();
            for (int i = 0; i + 1 < edgeIndexList.Count; i += 2)
            {
                var a = At(edgeIndexList[i]);
                var b = At(edgeIndexList[i + 1]);
                var key = a.CompareTo(b) <= 0 ? (a, b) : (b, a);
                if (seen.Add(key))
                {
                    result.Add(edgeIndexList[i]);
                    result.Add(edgeIndexList[i + 1]);
                }
            }
            return result;
        }

        private (float, float, float) At(int vertex)
        {
            var position = positionList[vertex2PositionMap[vertex]];
            return (position.x, position.y, position.z);
        }
    }
}
