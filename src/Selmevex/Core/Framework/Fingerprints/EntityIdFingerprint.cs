using System.Linq;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Identifies an entity in a way that survives a rebuild of the occurrence tree.
    /// </summary>
    public interface ICoreFingerprint
    {
    }

    /// <summary>
    /// An entity by its id, and, for an entity seen in an occurrence, the occurrence's path.
    /// Equal ids and paths are equal fingerprints.
    /// </summary>
    public sealed class EntityIdFingerprint : ICoreFingerprint
    {
        public EntityIdFingerprint(CoreEntityId entityId)
        {
            EntityId = entityId;
        }

        public CoreEntityId EntityId { get; }

        public override bool Equals(object obj)
        {
            return obj is EntityIdFingerprint other && other.EntityId.EntityId == EntityId.EntityId && other.EntityId.EntityType == EntityId.EntityType
                && (other.EntityId.OccurrenceBreadcrumb ?? new int[0]).SequenceEqual(EntityId.OccurrenceBreadcrumb ?? new int[0]);
        }

        public override int GetHashCode() => EntityId.EntityId;
    }
}
