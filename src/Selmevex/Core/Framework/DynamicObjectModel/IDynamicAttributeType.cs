using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public interface IDynamicAttributeType
    {
        DynamicAttributeId Id { get; }

        string DisplayName { get; }

        Type DataType { get; }

        /// <summary>
        /// The display name without the source's prefix.
        /// </summary>
        string ShortDisplayName { get; }

        /// <summary>
        /// Whether the program itself keeps the attribute (not an import).
        /// </summary>
        bool IsSystemAttribute { get; }

        /// <summary>
        /// Where the attribute's values come from.
        /// </summary>
        DataConnector DataConnector { get; }

        /// <summary>
        /// The import actions that gave the attribute values.
        /// </summary>
        IEnumerable<int> CreatingActionIds { get; }
    }
}
