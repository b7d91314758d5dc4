namespace Selmevex.Core.Framework.Documents
{
    public interface ICadAssemblyOccurrence : ICadComponentOccurrence
    {
    }
}
