/*
 * Builds the fixed set of standard object types as static fields, with ids 1 to 13 and distinct
 * display names. Most of them come from NamedType and carry only the shared Name attribute. All
 * lists every field for lookup, and TypeById and TypeByName search it in order. Because static
 * initializers run in text order, All must stay below the fields it lists.
 */
using System.Linq;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// The types of the document's objects. Their display names are the type names of the query
    /// and template expressions, e.g. Occurrence.Name.
    /// </summary>
    public static class StandardDynamicObjectTypes
    {
        /// <summary>
        /// Occurrence's Name uses the OccurrenceName id, not the shared Name id, so Occurrence.Name
        /// and Component.Name are different attributes that share a display name.
        /// </summary>
        public static readonly DynamicObjectType OccurrenceType = new DynamicObjectType(new DynamicObjectTypeId(1), "Occurrence", null,
            new DynamicAttributeType(StandardAttributeIds.OccurrenceName, "Name", typeof(string)),
            new DynamicAttributeType(StandardAttributeIds.IsNew, "IsNew", typeof(bool)),
            new DynamicAttributeType(StandardAttributeIds.SourceImport, "SourceImport", typeof(int)));

        /// <summary>
        /// This is the only type built with another type, OccurrenceType, in the third argument
        /// where the others pass null; it declares no attributes of its own.
        /// </summary>
        public static readonly DynamicObjectType ComponentOccurrenceType = new DynamicObjectType(new DynamicObjectTypeId(2), "ComponentOccurrence", OccurrenceType);

        public static readonly DynamicObjectType ComponentType = NamedType(3, "Component");

        public static readonly DynamicObjectType InstanceType = NamedType(4, "Instance");

        public static readonly DynamicObjectType GdtType = NamedType(5, "GDT");

        public static readonly DynamicObjectType SupplementalGeometryType = NamedType(6, "SupplementalGeometry");

        public static readonly DynamicObjectType ViewType = NamedType(7, "View");

        /// <summary>
        /// Workspace is built with no attributes.
        /// </summary>
        public static readonly DynamicObjectType WorkspaceType = new DynamicObjectType(new DynamicObjectTypeId(8), "Workspace", null);

        public static readonly DynamicObjectType InspectionCharacteristicType = NamedType(9, "InspectionCharacteristic");

        public static readonly DynamicObjectType ProcessStepType = NamedType(10, "ProcessStep");

        public static readonly DynamicObjectType BodyType = NamedType(11, "Body");

        public static readonly DynamicObjectType DocumentType = new DynamicObjectType(new DynamicObjectTypeId(12), "Document", null,
            new DynamicAttributeType(StandardAttributeIds.DocumentName, "Name", typeof(string)),
            new DynamicAttributeType(StandardAttributeIds.DocumentPageCount, "PageCount", typeof(int)));

        public static readonly DynamicObjectType DocumentPageType = new DynamicObjectType(new DynamicObjectTypeId(13), "DocumentPage", null,
            new DynamicAttributeType(StandardAttributeIds.DocumentPageDocumentName, "DocumentName", typeof(string)),
            new DynamicAttributeType(StandardAttributeIds.DocumentPageNumber, "PageNumber", typeof(int)));

        /// <summary>
        /// The field initializers run in text order, so declaring this array above the fields would
        /// fill it with nulls.
        /// </summary>
        public static readonly DynamicObjectType[] All =
        {
            OccurrenceType, ComponentOccurrenceType, ComponentType, InstanceType, GdtType, SupplementalGeometryType, ViewType, WorkspaceType,
            InspectionCharacteristicType, ProcessStepType, BodyType, DocumentType, DocumentPageType,
        };

        /// <summary>
        /// Searches All in order and returns null when no type has the id.
        /// </summary>
        public static DynamicObjectType TypeById(DynamicObjectTypeId id) => All.FirstOrDefault(t => t.Id == id);

        /// <summary>
        /// The name match is exact and case-sensitive: "occurrence" finds nothing and returns null.
        /// </summary>
        public static DynamicObjectType TypeByName(string displayName) => All.FirstOrDefault(t => t.DisplayName == displayName);

        private static DynamicObjectType NamedType(int id, string displayName)
        {
            // Each call makes a new DynamicAttributeType, but all of them carry the same Name id.
            return new DynamicObjectType(new DynamicObjectTypeId(id), displayName, null, new DynamicAttributeType(StandardAttributeIds.Name, "Name", typeof(string)));
        }
    }
}
