namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// Which components of a model an import takes a kind of data from.
    /// </summary>
    public enum EScope
    {
        None,
        TopLevel,
        All,
        FILE,
        EntireModel,
        EntireFile,
    }
}
