using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A vertex or normal of primitives, which does not change once made.
    /// </summary>
    public sealed class ImmutablePrimitiveCoord
    {
        public ImmutablePrimitiveCoord(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Coords3f ToCoords3f() => new Coords3f((float)X, (float)Y, (float)Z);

        public Vector3d ToPoint3d() => new Vector3d(X, Y, Z);
    }
}
