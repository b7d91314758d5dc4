using System.Globalization;
using System.Linq;

namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A 4x4 transform for row vectors: a point p becomes p * M, and the translation stands in
    /// M41, M42 and M43. A new matrix is the identity.
    /// </summary>
    public class Matrix4x4
    {
        public double M11 = 1, M12, M13, M14;
        public double M21, M22 = 1, M23, M24;
        public double M31, M32, M33 = 1, M34;
        public double M41, M42, M43, M44 = 1;

        /// <summary>
        /// The transform that applies a, then b.
        /// </summary>
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[row * 4 + column] += x[row * 4 + k] * y[k * 4 + column];
                    }
                }
            }
            return FromArray(r);
        }

        /// <summary>
        /// Whether every value is within 1e-9 of the identity's.
        /// </summary>
        public bool IsIdentity() => ToArray().Zip(new Matrix4x4().ToArray(), (a, b) => System.Math.Abs(a - b) <= 1e-9).All(equal => equal);

        /// <summary>
        /// Whether every value is exactly the identity's.
        /// </summary>
        public bool IsIdentityNoTolerance() => ToArray().SequenceEqual(new Matrix4x4().ToArray());

        /// <summary>
        /// The transform that applies this one, then other.
        /// </summary>
        public Matrix4x4 Multiply(Matrix4x4 other) => this * other;

        /// <summary>
        /// Takes the other matrix's values.
        /// </summary>
        public void Set(Matrix4x4 other)
        {
            var values = other.ToArray();
            M11 = values[0]; M12 = values[1]; M13 = values[2]; M14 = values[3];
            M21 = values[4]; M22 = values[5]; M23 = values[6]; M24 = values[7];
            M31 = values[8]; M32 = values[9]; M33 = values[10]; M34 = values[11];
            M41 = values[12]; M42 = values[13]; M43 = values[14]; M44 = values[15];
        }

        /// <summary>
        /// The sixteen values row by row.
        /// </summary>
        public double[] ToDoubles() => ToArray();

        /// <summary>
        /// A point placed by this transform.
        /// </summary>
        public Vector3d TransformPosition(Vector3d point)
        {
            return new Vector3d(point.X * M11 + point.Y * M21 + point.Z * M31 + M41,
                                point.X * M12 + point.Y * M22 + point.Z * M32 + M42,
                                point.X * M13 + point.Y * M23 + point.Z * M33 + M43);
        }

        /// <summary>
        /// A direction turned by this transform (the translation left out).
        /// </summary>
        public Vector3d TransformDirection(Vector3d direction)
        {
            return new Vector3d(direction.X * M11 + direction.Y * M21 + direction.Z * M31,
                                direction.X * M12 + direction.Y * M22 + direction.Z * M32,
                                direction.X * M13 + direction.Y * M23 + direction.Z * M33);
        }

        /// <summary>
        /// The transform that undoes this one.
        /// </summary>
        public Matrix4x4 Inverse()
        {
            var a = ToArray();
            var inverse = new double[16];
            for (int i = 0; i < 4; i++)
            {
                inverse[i * 4 + i] = 1;
            }
            for (int column = 0; column < 4; column++)
            {
                int pivot = Enumerable.Range(column, 4 - column).OrderByDescending(r => System.Math.Abs(a[r * 4 + column])).First();
                if (System.Math.Abs(a[pivot * 4 + column]) < 1e-300)
                {
                    throw new System.InvalidOperationException("The matrix cannot be inverted.");
                }
                for (int k = 0; k < 4; k++)
                {
                    (a[column * 4 + k], a[pivot * 4 + k]) = (a[pivot * 4 + k], a[column * 4 + k]);
                    (inverse[column * 4 + k], inverse[pivot * 4 + k]) = (inverse[pivot * 4 + k], inverse[column * 4 + k]);
                }
                double scale = a[column * 4 + column];
                for (int k = 0; k < 4; k++)
                {
                    a[column * 4 + k] /= scale;
                    inverse[column * 4 + k] /= scale;
                }
                for (int row = 0; row < 4; row++)
                {
                    double factor = a[row * 4 + column];
                    if (row != column && factor != 0)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            a[row * 4 + k] -= factor * a[column * 4 + k];
                            inverse[row * 4 + k] -= factor * inverse[column * 4 + k];
                        }
                    }
                }
            }
            return FromArray(inverse);
        }

        /// <summary>
        /// The rotation that takes the x and y axes to the given directions (z follows as x
        /// cross y).
        /// </summary>
        public void SetRotations(Vector3d xAxis, Vector3d yAxis)
        {
            var x = xAxis.Normalize();
            var y = yAxis.Normalize();
            var z = new Vector3d(x.Y * y.Z - x.Z * y.Y, x.Z * y.X - x.X * y.Z, x.X * y.Y - x.Y * y.X);
            M11 = x.X; M12 = x.Y; M13 = x.Z;
            M21 = y.X; M22 = y.Y; M23 = y.Z;
            M31 = z.X; M32 = z.Y; M33 = z.Z;
        }

        public void SetTranslate(Vector3d translation) => SetTranslate(translation.X, translation.Y, translation.Z);

        public void SetTranslate(double x, double y, double z)
        {
            M41 = x;
            M42 = y;
            M43 = z;
        }

        /// <summary>
        /// The sixteen values row by row.
        /// </summary>
        public double[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };

        public static Matrix4x4 FromArray(double[] values)
        {
            return new Matrix4x4
            {
                M11 = values[0], M12 = values[1], M13 = values[2], M14 = values[3],
                M21 = values[4], M22 = values[5], M23 = values[6], M24 = values[7],
                M31 = values[8], M32 = values[9], M33 = values[10], M34 = values[11],
                M41 = values[12], M42 = values[13], M43 = values[14], M44 = values[15],
            };
        }

        /// <summary>
        /// The sixteen values row by row, rounded to the given number of decimals.
        /// </summary>
        public string ToString(int decimals)
        {
            return string.Join(" ", ToArray().Select(v => System.Math.Round(v, decimals).ToString(CultureInfo.InvariantCulture)));
        }

        public override string ToString() => ToString(6);
    }
}
