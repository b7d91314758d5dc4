using System.Collections.Generic;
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

        public void AddPrimitiveGroup(PrimitiveGroup group) => PrimitiveGroups.Add(group);

        public void AddVertexIndexList(PrimitiveGroup group, IList<int> indexList) => group.VertexIndexData.Add(indexList);
    }
}
