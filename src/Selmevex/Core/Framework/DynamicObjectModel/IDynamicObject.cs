namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// An object of the document whose attributes are read by id.
    /// </summary>
    public interface IDynamicObject
    {
    }
}
