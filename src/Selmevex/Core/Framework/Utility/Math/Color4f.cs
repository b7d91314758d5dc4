/*
 * Holds a colour as four read-only floats, built from floats, doubles or a packed 0xRRGGBB value,
 * and compares colours by their exact components.
 */
namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A colour with red, green, blue and alpha from 0 to 1.
    /// </summary>
    public class Color4f
    {
        /// <summary>
        /// Values are stored as given, with no clamping to 0..1; alpha defaults to opaque.
        /// </summary>
        public Color4f(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color4f(double r, double g, double b, double a = 1)
            : this((float)r, (float)g, (float)b, (float)a)
        {
        }

        /// <summary>
        /// An opaque colour from 0xRRGGBB.
        /// </summary>
        public Color4f(uint rgb)
            : this(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f)
        {
        }

        public float R { get; }

        public float G { get; }

        public float B { get; }

        public float A { get; }

        /// <summary>
        /// Exact float comparison: colours that differ only by rounding are unequal.
        /// </summary>
        public override bool Equals(object obj) => obj is Color4f other && other.R == R && other.G == G && other.B == B && other.A == A;

        /// <summary>
        /// Hashes the same four components Equals compares, so equal colours hash alike.
        /// </summary>
        public override int GetHashCode() => (R, G, B, A).GetHashCode();
    }
}
