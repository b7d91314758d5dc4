namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of an entity that belongs to a component: GD&amp;T, supplemental geometry or
    /// a view.
    /// </summary>
    public interface ICadChildOccurrence : ICadOccurrence
    {
        ICadEntity ReferencedEntity { get; }
    }

    public interface ICadGdtOccurrence : ICadChildOccurrence
    {
    }

    public interface ICadSupplementalGeometryOccurrence : ICadChildOccurrence
    {
    }

    public interface ICadViewOccurrence : ICadChildOccurrence
    {
    }
}
