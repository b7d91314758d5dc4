using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public interface IDynamicObjectType
    {
        DynamicObjectTypeId Id { get; }

        string DisplayName { get; }

        /// <summary>
        /// The attributes of the base types, then the type's own.
        /// </summary>
        IEnumerable<IDynamicAttributeType> Attributes { get; }

        IEnumerable<IDynamicAttributeType> OwnAttributes { get; }
    }
}
