/*
 * Grows a bounding box point by point: the starting extremes make the first added point both Min
 * and Max, and each later point only widens the box.
 */
namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// An axis-aligned bounding box; a new one is empty.
    /// </summary>
    public class BBox
    {
        public Vector3d Min { get; private set; } = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue);

        public Vector3d Max { get; private set; } = new Vector3d(double.MinValue, double.MinValue, double.MinValue);

        public bool IsEmpty() => Min.X > Max.X;

        public void Add(Vector3d point)
        {
            Min = new Vector3d(System.Math.Min(Min.X, point.X), System.Math.Min(Min.Y, point.Y), System.Math.Min(Min.Z, point.Z));
            Max = new Vector3d(System.Math.Max(Max.X, point.X), System.Math.Max(Max.Y, point.Y), System.Math.Max(Max.Z, point.Z));
        }

        public void Add(BBox box)
        {
            // An empty box is skipped, and adding both corners of a non-empty one covers its whole
            // extent.
            if (!box.IsEmpty())
            {
                Add(box.Min);
                Add(box.Max);
            }
        }
    }
}
