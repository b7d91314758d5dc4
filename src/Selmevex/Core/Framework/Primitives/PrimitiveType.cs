namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// How a primitive group's index lists are drawn.
    /// </summary>
    public enum PrimitiveType
    {
        Points,
        Line,
        LineStrip,
        Polyline,
        Polygon,
        WireframeMesh,
        Triangle,
        Triangles,
        TriangleFan,
        Quadrilateral,

        /// <summary>
        /// Triangles whose index lists alternate normal index and vertex index.
        /// </summary>
        TriangleGroups,
    }

    public enum LineFont
    {
        Solid,
        PlainLine = Solid,
        Dashed,
        Dotted,
        DashDot,
    }

    /// <summary>
    /// Whether a group is 3D geometry or screen-aligned.
    /// </summary>
    public enum GroupType
    {
        Geom3d,
        Screen,
    }
}
