using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Framework.Utility.Math
{
    public class Vector3d
    {
        public Vector3d()
        {
        }

        public Vector3d(double x, double y, double z)
        {
            Set(x, y, z);
        }

        public Vector3d(Vector3d other) : this(other.X, other.Y, other.Z)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void Set(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Length => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// Scales the vector to length 1; a zero vector stays as it is.
        /// </summary>
        public void NormalizeInPlace()
        {
            double length = Length;
            if (length > 0)
            {
                Set(X / length, Y / length, Z / length);
            }
        }

        public Vector3d Scale(double factor) => new Vector3d(X * factor, Y * factor, Z * factor);

        public double[] ToDoubles() => new[] { X, Y, Z };

        public Coords3f ToCoords3f() => new Coords3f((float)X, (float)Y, (float)Z);
    }
}
