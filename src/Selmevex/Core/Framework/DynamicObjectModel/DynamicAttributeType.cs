using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public class DynamicAttributeType : IDynamicAttributeType
    {
        private readonly SortedSet<int> creatingActionIds = new SortedSet<int>();

        public DynamicAttributeType(DynamicAttributeId id, string displayName, Type dataType)
        {
            Id = id;
            DisplayName = displayName;
            DataType = dataType;
        }

        public DynamicAttributeId Id { get; }

        public string DisplayName { get; }

        public Type DataType { get; }

        public IEnumerable<int> CreatingActionIds => creatingActionIds;

        public void AddCreatingActionId(int actionId) => creatingActionIds.Add(actionId);
    }
}
