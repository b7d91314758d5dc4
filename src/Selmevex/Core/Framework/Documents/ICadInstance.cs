using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A placement of a component in an assembly.
    /// </summary>
    public interface ICadInstance : ICadDagBase
    {
        new string PublishedName { get; set; }

        ICadDagComponent ReferencedEntity { get; set; }

        /// <summary>
        /// The placement relative to the owning assembly.
        /// </summary>
        Matrix4x4 Transform { get; }

        void SetTransform(Matrix4x4 transform);
    }
}
