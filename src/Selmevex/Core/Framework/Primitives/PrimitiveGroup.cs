/*
 * Describes one draw group of a Primitives: its type and colour are fixed at construction, its
 * font, width and group type can be set, and it holds index lists into the owning Primitives'
 * vertices.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Index lists into a Primitives' vertices, drawn one way in one colour.
    /// </summary>
    public class PrimitiveGroup
    {
        public PrimitiveGroup(PrimitiveType primitiveType, Color4f color)
        {
            GroupPrimitiveType = primitiveType;
            Color = color;
        }

        public PrimitiveType GroupPrimitiveType { get; }

        public Color4f Color { get; }

        public LineFont LineFont { get; set; } = LineFont.Solid;

        public float LineWidth { get; set; } = 0.25f;

        public GroupType GroupType { get; set; } = GroupType.Geom3d;

        /// <summary>
        /// Each inner list is one primitive; in a TriangleGroups group it alternates normal indices
        /// and vertex indices.
        /// </summary>
        public List<IList<int>> VertexIndexData { get; } = new List<IList<int>>();
    }
}
