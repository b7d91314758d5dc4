/*
 * Holds an attached file's entity id, import action id and path, each fixed at construction.
 */
namespace Selmevex.Core.Framework.Documents
{
    public class CadDocFile : ICadDocFile
    {
        public CadDocFile(int entityId, int actionId, string filePath)
        {
            EntityId = entityId;
            ActionId = actionId;
            FilePath = filePath;
        }

        public int EntityId { get; }

        public int ActionId { get; }

        public string FilePath { get; }
    }
}
