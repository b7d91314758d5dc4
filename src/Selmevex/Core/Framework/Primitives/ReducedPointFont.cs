namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// The marker points are drawn with.
    /// </summary>
    public enum ReducedPointFont
    {
        Point,
        Cross,
        Circle,
        Square,
    }

    /// <summary>
    /// The unit lengths are shown in.
    /// </summary>
    public enum UnitOfMeasurement
    {
        Millimeters,
        Centimeters,
        Meters,
        Inches,
        Feet,
    }
}
