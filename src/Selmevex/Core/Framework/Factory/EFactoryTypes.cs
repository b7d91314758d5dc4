namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// What the factory can create.
    /// </summary>
    public enum EFactoryTypes
    {
        CadDocument,
    }
}
