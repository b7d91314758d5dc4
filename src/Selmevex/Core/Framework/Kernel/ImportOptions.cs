/*
 * Options start at the language defaults: numbers 0, flags false, ViewPromotionPattern null, and
 * each scope EScope.None, the first member. HoopsLevelOfDetail is the only option given its own
 * starting value.
 */
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Kernel
{
    /// <summary>
    /// What a read through the translation library is asked to do.
    /// </summary>
    public class ImportOptions
    {
        /// <summary>
        /// Kept as an int, so EHighLevelLOD or HoopsLOD values are cast in; MEDIUM, the
        /// fourth-from-last member, is 2.
        /// </summary>
        public int HoopsLevelOfDetail { get; set; } = (int)EHighLevelLOD.MEDIUM;

        public float MeshChordHeightRatio { get; set; }

        public float MeshAngleTolerance { get; set; }

        public bool UseExactChordHeight { get; set; }

        public float MeshChordHeightInMm { get; set; }

        public bool AnalyticalTessellation { get; set; }

        public bool TessellationWithGrid { get; set; }

        public double MaximumGridStitchLength { get; set; }

        public double MaximumTriangleEdgeLength { get; set; }

        public bool FlipComponentNames { get; set; }

        public bool IgnoreSuppressedEntities { get; set; }

        public string ViewPromotionPattern { get; set; }

        public bool IncludeCATIAViews { get; set; }

        public bool IncludeCATIACaptures { get; set; }

        public bool FilterShownInViews { get; set; }

        public EScope ImportSupplementalGeometryScope { get; set; }

        public EScope ImportAttributesScope { get; set; }

        public EScope ImportPmiScope { get; set; }
    }
}
