namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// An object of the document whose attributes are read by id.
    /// </summary>
    public interface IDynamicObject
    {
        IDynamicObjectType ObjectType { get; }

        /// <summary>
        /// The value, or null where the object has none.
        /// </summary>
        object GetAttributeValue(DynamicAttributeId attributeId);

        /// <summary>
        /// The value as invariant text; empty where the object has none.
        /// </summary>
        string GetAttributeValueAsText(DynamicAttributeId attributeId);

        bool IsAttributeDeleted(DynamicAttributeId attributeId);
    }
}
