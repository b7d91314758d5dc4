using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    /// <summary>
    /// An entity of a product, registered with it under a new id; its attribute values are kept
    /// by attribute id.
    /// </summary>
    public abstract class CadEntity : ICadEntity
    {
        private readonly Dictionary<DynamicAttributeId, object> values = new Dictionary<DynamicAttributeId, object>();

        protected CadEntity(CadProduct product, DynamicObjectType objectType)
        {
            Product = product;
            ObjectType = objectType;
            Id = product.Register(this);
        }

        /// <summary>
        /// A transient copy of an entity, under the entity's id and not registered.
        /// </summary>
        protected CadEntity(CadEntity original)
        {
            Product = original.Product;
            ObjectType = original.ObjectType;
            Id = original.Id;
            ActionId = original.ActionId;
        }

        public CadProduct Product { get; }

        public int Id { get; }

        public int ActionId { get; set; }

        public IDynamicObjectType ObjectType { get; }

        public abstract EntityType TypeOfEntity { get; }

        public bool IsDeleted { get; set; }

        public ICadDocument OwnerCadDoc => Product.Document;

        string ICadEntity.Name => Convert.ToString(GetAttributeValue(StandardAttributeIds.Name), CultureInfo.InvariantCulture) ?? "";

        public virtual string GetEntityName(Dictionary<string, bool> existingViewNames) => ((ICadEntity)this).Name;

        public virtual object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return values.TryGetValue(attributeId, out object value) ? value : null;
        }

        public string GetAttributeValueAsText(DynamicAttributeId attributeId)
        {
            return Convert.ToString(GetAttributeValue(attributeId), CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>
        /// Nothing in this model deletes an attribute.
        /// </summary>
        public bool IsAttributeDeleted(DynamicAttributeId attributeId) => false;

        /// <summary>
        /// The values set on this entity (not those it computes).
        /// </summary>
        public IReadOnlyDictionary<DynamicAttributeId, object> StoredValues => values;

        public void SetAttributeValue(DynamicAttributeId attributeId, object value) => values[attributeId] = value;

        /// <summary>
        /// Sets the attribute of that name, adding it to the entity's type the first time, with
        /// the entity's import action as its creator.
        /// </summary>
        public void AddImportedAttributeValue(string name, object value) => AddImportedAttributeValue(name, value, ActionId);

        public void AddImportedAttributeValue(string name, object value, int actionId)
        {
            var attribute = ((DynamicObjectType)ObjectType).GetOrAddAttribute(name, value?.GetType() ?? typeof(string), actionId);
            SetAttributeValue(attribute.Id, value);
        }
    }
}
