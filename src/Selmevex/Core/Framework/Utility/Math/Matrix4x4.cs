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
