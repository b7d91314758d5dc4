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
        /// The import actions that gave the attribute values.
        /// </summary>
        IEnumerable<int> CreatingActionIds { get; }
    }
}
