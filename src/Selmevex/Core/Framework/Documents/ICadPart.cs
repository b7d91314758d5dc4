namespace Selmevex.Core.Framework.Documents
{
    public interface ICadPart : ICadDagComponent
    {
    }
}
