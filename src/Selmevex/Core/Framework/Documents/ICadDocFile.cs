namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A file attached to a document as it is.
    /// </summary>
    public interface ICadDocFile
    {
        int EntityId { get; }

        int ActionId { get; }

        string FilePath { get; }
    }
}
