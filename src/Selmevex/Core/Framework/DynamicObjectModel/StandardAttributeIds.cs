/*
 * Fixes the numeric ids of the standard dynamic attributes, one DynamicAttributeId each, numbered
 * 1 to 18 with no repeats. StandardDynamicObjectTypes uses them to build the attribute lists of
 * its types, so changing a number changes what those types refer to.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public static class StandardAttributeIds
    {
        /// <summary>
        /// Occurrence's Name has its own id, 1, apart from the shared Name id 4, although both are
        /// shown as "Name".
        /// </summary>
        public static readonly DynamicAttributeId OccurrenceName = new DynamicAttributeId(1);
        public static readonly DynamicAttributeId IsNew = new DynamicAttributeId(2);
        public static readonly DynamicAttributeId SourceImport = new DynamicAttributeId(3);

        /// <summary>
        /// The name of a component, instance, GD&amp;T annotation, supplemental geometry or view.
        /// </summary>
        public static readonly DynamicAttributeId Name = new DynamicAttributeId(4);
        public static readonly DynamicAttributeId TypeOfEntity = new DynamicAttributeId(5);
        public static readonly DynamicAttributeId IsDeleted = new DynamicAttributeId(6);
        public static readonly DynamicAttributeId IsShownInAnImportedView = new DynamicAttributeId(7);
        public static readonly DynamicAttributeId VisibleInImportedViews = new DynamicAttributeId(8);
        public static readonly DynamicAttributeId PolygonCount = new DynamicAttributeId(9);
        /// <summary>
        /// Document's Name uses id 10. DocumentPage's DocumentName uses id 11.
        /// </summary>
        public static readonly DynamicAttributeId DocumentName = new DynamicAttributeId(10);
        public static readonly DynamicAttributeId DocumentPageDocumentName = new DynamicAttributeId(11);
        public static readonly DynamicAttributeId DocumentPageNumber = new DynamicAttributeId(12);
        public static readonly DynamicAttributeId DocumentPageImage = new DynamicAttributeId(13);
        public static readonly DynamicAttributeId DocumentPageCount = new DynamicAttributeId(14);
        public static readonly DynamicAttributeId Color = new DynamicAttributeId(15);
        public static readonly DynamicAttributeId ProcessPlan = new DynamicAttributeId(16);
        public static readonly DynamicAttributeId UseCount = new DynamicAttributeId(17);
        public static readonly DynamicAttributeId ViewName = new DynamicAttributeId(18);
    }
}
