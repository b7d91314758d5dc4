namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of an entity that belongs to a component: GD&amp;T, supplemental geometry, a
    /// body, a view or an overlay text box.
    /// </summary>
    public interface ICadChildOccurrence : ICadOccurrence
    {
        ICadEntity ReferencedEntity { get; }

        /// <summary>
        /// The component occurrence the entity is seen in.
        /// </summary>
        ICadComponentOccurrence Parent { get; }
    }

    public interface ICadGdtOccurrence : ICadChildOccurrence
    {
        ICadGdtAnnotation Gdt { get; }

        /// <summary>
        /// Whether the annotation is an inspection balloon (its name is the characteristic's id).
        /// </summary>
        bool IsBalloon { get; }
    }

    public interface ICadSupplementalGeometryOccurrence : ICadChildOccurrence
    {
        ICadSupplementalGeometry SupplementalGeometry { get; }
    }

    public interface ICadBodyOccurrence : ICadChildOccurrence
    {
        ICadBody Body { get; }
    }

    public interface ICadViewOccurrence : ICadChildOccurrence
    {
        INamedView View { get; }
    }

    /// <summary>
    /// A text box drawn over the 3D scene.
    /// </summary>
    public interface ICadOverlayTextBoxOccurrence : ICadChildOccurrence
    {
        ICadOverlayTextBox OverlayTextBox { get; }
    }

    public interface ICadOverlayTextBox : ICadEntity
    {
        string TextBoxBoxType { get; }

        string TextBoxLeaderLineType { get; }

        string TextBoxBorderWidth { get; }

        string TextBoxBorderColor { get; }

        string TextBoxBackgroundColor { get; }

        bool HasLeaderLineStart { get; }

        double TextBoxWidth { get; }

        Utility.Math.Vector3d LeaderLineStart { get; }

        Utility.Math.Vector3d LeaderLineEnd { get; }

        string RichText { get; }
    }
}
