/*
 * Describes one attribute: its id, name, value type and source, plus the sorted, duplicate-free
 * set of action ids that created or reused it. A null connector defaults to System, which makes
 * the attribute a system attribute.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public class DynamicAttributeType : IDynamicAttributeType
    {
        private readonly SortedSet<int> creatingActionIds = new SortedSet<int>();

        public DynamicAttributeType(DynamicAttributeId id, string displayName, Type dataType, DataConnector dataConnector = null)
        {
            Id = id;
            DisplayName = displayName;
            DataType = dataType;
            DataConnector = dataConnector ?? DataConnector.System;
        }

        /// <summary>
        /// This is the full display name; nothing is stripped here.
        /// </summary>
        public string ShortDisplayName => DisplayName;

        public bool IsSystemAttribute => DataConnector == DataConnector.System;

        public DataConnector DataConnector { get; }

        public DynamicAttributeId Id { get; }

        public string DisplayName { get; }

        public Type DataType { get; }

        public IEnumerable<int> CreatingActionIds => creatingActionIds;

        public void AddCreatingActionId(int actionId) => creatingActionIds.Add(actionId);
    }
}
