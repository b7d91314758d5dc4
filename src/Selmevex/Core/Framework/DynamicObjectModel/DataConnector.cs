/*
 * Labels where attribute values come from. The class has no equality override, so connectors
 * compare by reference, and IsSystemAttribute is true only for the shared System instance.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// The source of an attribute's values.
    /// </summary>
    public class DataConnector
    {
        public static readonly DataConnector System = new DataConnector("System");

        public static readonly DataConnector Import = new DataConnector("Import");

        public DataConnector(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
