/*
 * A mutable single-precision triple with public fields.
 */
namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A point or direction in single precision.
    /// </summary>
    public struct Coords3f
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Narrows each double to float, so precision beyond float is lost.
        /// </summary>
        public Coords3f(Utility.Math.Vector3d point) : this((float)point.X, (float)point.Y, (float)point.Z)
        {
        }

        public Coords3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
