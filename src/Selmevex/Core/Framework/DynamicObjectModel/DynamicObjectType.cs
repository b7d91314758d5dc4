/*
 * Models a type whose attribute list is its base chain's attributes followed by its own, and lets
 * imports add attributes by display name at run time. New imported attributes take ids from one
 * counter shared by all types, so their ids do not clash across types. Own attributes are read as
 * snapshot arrays under the same lock that guards adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// A type with its standard attributes; imports add attributes to it by name.
    /// </summary>
    public class DynamicObjectType : IDynamicObjectType
    {
        /// <summary>
        /// The counter is shared by every instance, and each type locks only its own list, so
        /// Interlocked.Increment is what keeps ids unique. The first id handed out is 1001.
        /// </summary>
        private static int lastImportedAttributeId = 1000;
        private readonly List<DynamicAttributeType> ownAttributes = new List<DynamicAttributeType>();

        public DynamicObjectType(DynamicObjectTypeId id, string displayName, DynamicObjectType baseType, params DynamicAttributeType[] attributes)
        {
            Id = id;
            DisplayName = displayName;
            BaseType = baseType;
            ownAttributes.AddRange(attributes);
        }

        public DynamicObjectTypeId Id { get; }

        public string DisplayName { get; }

        public DynamicObjectType BaseType { get; }

        public IEnumerable<IDynamicAttributeType> Attributes => (BaseType?.Attributes ?? Enumerable.Empty<IDynamicAttributeType>()).Concat(OwnAttributes);

        public IEnumerable<IDynamicAttributeType> OwnAttributes
        {
            get
            {
                lock (ownAttributes)
                {
                    return ownAttributes.ToArray();
                }
            }
        }

        /// <summary>
        /// Compares by reference, walking up the base chain.
        /// </summary>
        public bool IsOrDerivesFrom(IDynamicObjectType type) => this == type || (BaseType != null && BaseType.IsOrDerivesFrom(type));

        /// <summary>
        /// The attribute of that display name, added to the type the first time it is named.
        /// </summary>
        public DynamicAttributeType GetOrAddAttribute(string displayName, Type dataType, int creatingActionId)
        {
            lock (ownAttributes)
            {
                // The search includes inherited attributes, so a name already on a base type is
                // reused rather than shadowed. The lock guards only this type's own list.
                var attribute = Attributes.OfType<DynamicAttributeType>().FirstOrDefault(a => a.DisplayName == displayName);
                if (attribute == null)
                {
                    attribute = new DynamicAttributeType(new DynamicAttributeId(System.Threading.Interlocked.Increment(ref lastImportedAttributeId)), displayName, dataType, DataConnector.Import);
                    ownAttributes.Add(attribute);
                }
                attribute.AddCreatingActionId(creatingActionId);
                return attribute;
            }
        }
    }
}
