namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public static class StandardAttributeIds
    {
        public static readonly DynamicAttributeId OccurrenceName = new DynamicAttributeId(1);
        public static readonly DynamicAttributeId IsNew = new DynamicAttributeId(2);
        public static readonly DynamicAttributeId SourceImport = new DynamicAttributeId(3);

        /// <summary>
        /// The name of a component, instance, GD&amp;T annotation, supplemental geometry or view.
        /// </summary>
        public static readonly DynamicAttributeId Name = new DynamicAttributeId(4);
    }
}
