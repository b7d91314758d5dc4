using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Lines, points and triangles that are not a part's mesh: GD&amp;T, supplemental geometry,
    /// section caps.
    /// </summary>
    public class Primitives
    {
        public List<ImmutablePrimitiveCoord> Vertices { get; } = new List<ImmutablePrimitiveCoord>();

        public List<ImmutablePrimitiveCoord> Normals { get; } = new List<ImmutablePrimitiveCoord>();

        public List<PrimitiveGroup> PrimitiveGroups { get; } = new List<PrimitiveGroup>();

        /// <summary>
        /// When set, the line font of every group.
        /// </summary>
        public LineFont? OverrideLineFont { get; set; }

        public bool ShowOnTop { get; set; }

        /// <summary>
        /// Drawn at a fixed screen size around FixedSizeOrigin.
        /// </summary>
        public bool FixedSize { get; set; }

        public Vector3d FixedSizeOrigin { get; set; } = new Vector3d();

        public float FixedSizeScaleFactor { get; set; } = 1f;

        /// <summary>
        /// Adds a vertex and returns its index.
        /// </summary>
        public int AddVertex(Coords3f vertex)
        {
            Vertices.Add(new ImmutablePrimitiveCoord(vertex.x, vertex.y, vertex.z));
            return Vertices.Count - 1;
        }

        public int AddVertex(double x, double y, double z)
        {
            Vertices.Add(new ImmutablePrimitiveCoord(x, y, z));
            return Vertices.Count - 1;
        }

        public int VertexCount => Vertices.Count;

        public void AddPrimitiveGroup(PrimitiveGroup group) => PrimitiveGroups.Add(group);

        /// <summary>
        /// The group drawn that way, in that colour, font and width, made and added if there is
        /// none.
        /// </summary>
        public PrimitiveGroup NewOrReusePrimitiveGroup(PrimitiveType primitiveType, Color4f color, LineFont lineFont, float lineWidth)
        {
            var group = PrimitiveGroups.FirstOrDefault(g => g.GroupPrimitiveType == primitiveType && Equals(g.Color, color) && g.LineFont == lineFont && g.LineWidth == lineWidth);
            if (group == null)
            {
                group = new PrimitiveGroup(primitiveType, color) { LineFont = lineFont, LineWidth = lineWidth };
                AddPrimitiveGroup(group);
            }
            return group;
        }

        /// <summary>
        /// Drops the index lists and groups that hold nothing, and the vertices no list uses
        /// (renumbering the lists).
        /// </summary>
        public void Compress()
        {
            foreach (var group in PrimitiveGroups)
            {
                group.VertexIndexData.RemoveAll(list => list.Count == 0);
            }
            PrimitiveGroups.RemoveAll(g => g.VertexIndexData.Count == 0);
            if (PrimitiveGroups.Any(g => g.GroupPrimitiveType == PrimitiveType.TriangleGroups))
            {
                return;
            }
            var used = PrimitiveGroups.SelectMany(g => g.VertexIndexData).SelectMany(list => list).Distinct().OrderBy(i => i).ToList();
            var renumber = used.Select((old, index) => (old, index)).ToDictionary(p => p.old, p => p.index);
            var kept = used.Select(i => Vertices[i]).ToList();
            Vertices.Clear();
            Vertices.AddRange(kept);
            foreach (var list in PrimitiveGroups.SelectMany(g => g.VertexIndexData))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = renumber[list[i]];
                }
            }
        }

        public void AddVertexIndexList(PrimitiveGroup group, IList<int> indexList) => group.VertexIndexData.Add(indexList);
    }
}
