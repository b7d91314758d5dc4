using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An entity of a document: its id and the import action that made it.
    /// </summary>
    public interface ICadEntity : IDynamicObject
    {
        int Id { get; }

        int ActionId { get; set; }

        EntityType TypeOfEntity { get; }

        bool IsDeleted { get; }

        string Name { get; }

        /// <summary>
        /// The document the entity belongs to.
        /// </summary>
        ICadDocument OwnerCadDoc { get; }

        /// <summary>
        /// Sets the attribute of that name, adding it to the entity's type the first time.
        /// </summary>
        void AddImportedAttributeValue(string name, object value);

        /// <summary>
        /// The name an export shows. While existingViewNames is given, view names are made
        /// unique among the views named so far.
        /// </summary>
        string GetEntityName(System.Collections.Generic.Dictionary<string, bool> existingViewNames);
    }
}
