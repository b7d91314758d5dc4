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

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public Vector3d(Vector3d from, Vector3d to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z)
        {
        }

        public double Length() => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// A vector of length 1 in this direction; a zero vector gives a zero vector.
        /// </summary>
        public Vector3d Normalize()
        {
            var normalized = new Vector3d(this);
            normalized.NormalizeInPlace();
            return normalized;
        }

        public Vector3d ScaleInPlace(double factor)
        {
            Set(X * factor, Y * factor, Z * factor);
            return this;
        }

        /// <summary>
        /// Scales the vector to length 1; a zero vector stays as it is.
        /// </summary>
        public void NormalizeInPlace()
        {
            double length = Length();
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
