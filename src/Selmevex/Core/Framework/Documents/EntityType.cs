/*
 * Enumerations that classify entities, GD&T annotation kinds and supplemental geometry kinds. Some
 * entries are aliases that share a value with another member.
 */
namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// What kind of entity an entity is.
    /// </summary>
    public enum EntityType
    {
        Workspace,
        Assembly,
        Part,
        /// <summary>
        /// An alias takes the value it names. The next member then continues from that value plus
        /// one. So Instance is 3 after PartType (2), and the values of later members stay
        /// unchanged.
        /// </summary>
        AssemblyType = Assembly,
        PartType = Part,
        Instance,
        Body,
        AssemblyOccurrence,
        PartOccurrence,
        BodyOccurrence,
        Gdt,
        GdtOccurrence,
        SupplementalGeometry,
        SupplementalGeometryOccurrence,
        View,
        ViewOccurrence,
        OverlayTextBox,
        OverlayTextBoxOccurrence,
        Face,
        EdgeCurve,
        ComponentOccurrence,
        ViewDefinition,
        LegacyStyleBodyOccurrence,
        Document,
        DocumentPage,
    }

    public enum GdtType
    {
        /// <summary>
        /// This first member has the value 0, so it is the default of an unset GdtType.
        /// </summary>
        GdtTypeInValid,
        GdtTypeFeatureControlFrame,
        GdtTypeLeaderNote,
        GdtTypeDimension,
        GdtTypeDatumIndicator,
        GdtTypeHoleTable,
        GdtTypeSurfaceTableSymbol,
        GdtTypeBalloon,
    }

    public enum SupplementalGeometryType
    {
        SupplementalGeometryDatumPlane,
        SupplementalGeometryDatumAxis,
        SupplementalGeometryDatumPoint,
        SupplementalGeometryReferenceGeometry,
        SupplementalGeometrySectionCap,

        /// <summary>
        /// The datum plane under its short name.
        /// </summary>
        DatumPlane = SupplementalGeometryDatumPlane,
    }
}
