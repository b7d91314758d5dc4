namespace Selmevex.Core.Framework.Documents
{
    public interface ICadPartOccurrence : ICadComponentOccurrence
    {
    }
}
