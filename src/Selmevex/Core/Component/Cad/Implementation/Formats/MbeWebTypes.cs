using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The settings of a connection to a Collaborate server.
    /// </summary>
    public interface IMBEWebExportPreferences
    {
        string ServerBaseUrl { get; }

        string ServerUsername { get; }

        string ServerPassword { get; }

        /// <summary>
        /// Seconds a request may take.
        /// </summary>
        ushort ServerTimeout { get; }

        bool EnableFullCertificateValidation { get; }
    }

    /// <summary>
    /// The Collaborate server's calls that publishing makes.
    /// </summary>
    public interface IMBEWebServices
    {
        /// <summary>
        /// The server's templates; a failure is reported in outputArgs.
        /// </summary>
        IEnumerable<MBEWebTemplateItem> GetListOfTemplates(IMBEWebExportPreferences preferences, IOutputArgs outputArgs);

        /// <summary>
        /// Creates a component of the content item; a failure is reported in args.
        /// </summary>
        Task<MbeWebComponent> AddComponent(ICoreApplicationSettings preferences, MbeWebContentItem contentItem, string name, MbeWebComponentType type, int actionId, IOutputArgs args);

        /// <summary>
        /// Keeps a data component's JSON to be uploaded, under the file name, with the content
        /// item's other files.
        /// </summary>
        void QueueDataComponentUpload(MbeWebContentItem contentItem, MbeWebComponent component, string fileName);
    }

    /// <summary>
    /// How published data is laid out: Hashed keys entities by id; Binary writes work steps as a
    /// table; Efficient nests the occurrences.
    /// </summary>
    public enum PublishedDataOutputVersion
    {
        Efficient,
        Hashed,
        Binary,
    }

    public enum MbeWebComponentType
    {
        PublishedData,
        Lit3D,
        Document,
        Image,
        ImageJpeg,
        GenericFile,
        Video,
        Binary,
    }

    /// <summary>
    /// A component of a content item on the server.
    /// </summary>
    [DataContract]
    public class MbeWebComponent
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        public MbeWebComponentType Type { get; set; }

        /// <summary>
        /// The component's published data.
        /// </summary>
        public string Json { get; set; }
    }

    /// <summary>
    /// Published content on the server, and the components written to it in this export.
    /// </summary>
    public class MbeWebContentItem
    {
        private readonly List<string> componentIds = new List<string>();

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The component under which new components are added, if any.
        /// </summary>
        public string ParentComponentId { get; set; }

        /// <summary>
        /// Set when an export writes only this one component (the workspace component is then
        /// left out).
        /// </summary>
        public string SingleComponentExportId { get; set; }

        /// <summary>
        /// Set when the server renders the content itself.
        /// </summary>
        public bool SaaSExport { get; set; }

        public IReadOnlyList<string> ComponentIds => componentIds;

        /// <summary>
        /// Data components queued for upload, by component id: the file name and the JSON.
        /// </summary>
        public Dictionary<string, (string FileName, string Json)> QueuedDataComponents { get; } = new Dictionary<string, (string, string)>();

        public void AddComponentId(string componentId) => componentIds.Add(componentId);
    }
}
