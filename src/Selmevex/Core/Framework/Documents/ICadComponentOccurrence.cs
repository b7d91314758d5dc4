using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// One use of a component in the tree, reached through a chain of instances.
    /// </summary>
    public interface ICadComponentOccurrence : ICadOccurrence
    {
        /// <summary>
        /// The instance's published name; the component's for the root.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The parent occurrence; null for the root.
        /// </summary>
        ICadComponentOccurrence Parent { get; }

        /// <summary>
        /// The placement relative to the parent occurrence; the identity for the root.
        /// </summary>
        Matrix4x4 InstanceTransform { get; }

        System.Collections.Generic.IEnumerable<ICadGdtOccurrence> GdtNodes { get; }

        System.Collections.Generic.IEnumerable<ICadSupplementalGeometryOccurrence> SupplementalGeometryNodes { get; }

        System.Collections.Generic.IEnumerable<ICadOverlayTextBoxOccurrence> OverlayTextBoxNodes { get; }

        System.Collections.Generic.IEnumerable<ICadViewOccurrence> ViewNodes { get; }

        /// <summary>
        /// The ids of the instances from the root down, joined by "/"; empty for the root.
        /// </summary>
        string SourceCadIdTrail { get; }

        CadDocBreadCrumbPath BreadCrumbPath { get; }

        ICadDagComponent DagComponent { get; }

        /// <summary>
        /// The instance that places the component; null for the root.
        /// </summary>
        ICadInstance Instance { get; }

        /// <summary>
        /// The placement relative to the root: the instance transforms of the chain combined.
        /// </summary>
        Matrix4x4 GetFullyResolvedTransform();

        /// <summary>
        /// The colour this occurrence is shown in instead of its component's, or null.
        /// </summary>
        Color4f OverrideColor { get; set; }
    }
}
