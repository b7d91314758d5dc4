namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A plane through a point, facing along its normal.
    /// </summary>
    public class Plane3d
    {
        public Plane3d(Vector3d pointOnPlane, Vector3d normalVector)
        {
            PointOnPlane = pointOnPlane;
            NormalVector = normalVector;
        }

        public Vector3d PointOnPlane { get; }

        public Vector3d NormalVector { get; }

        /// <summary>
        /// The signed distance of a point from the plane, in units of the normal's length.
        /// </summary>
        public double SignedDistance(Vector3d point)
        {
            return (point.X - PointOnPlane.X) * NormalVector.X + (point.Y - PointOnPlane.Y) * NormalVector.Y + (point.Z - PointOnPlane.Z) * NormalVector.Z;
        }
    }
}
