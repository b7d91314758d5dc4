/*
 * Publishes a CAD document as web components. Each component is registered through the web
 * services and filled by one Start/End pass of a shared formatter. It is then either queued for
 * upload as a data component or given a folder under targetDir holding published_data.json and
 * side files. Write sorts the action ids found in workspace tables, 3D data, pages and files, and
 * writes the workspace and process plan data components. It then writes, for each id, the 3D, page
 * and file components carrying that id, and finally the attachments. The output version stored by
 * Write switches most helpers between id-keyed objects and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using Selmevex.Core.Component.Cad.Interfaces.Writer;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.TextGeneration;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Writer;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Holds per-document export settings from the constructor plus optional inputs set through
    /// properties and setters. Set the thumbnail, attachment, illustration and glTF packet settings
    /// before calling Write, because Write reads them while it runs. Write also keeps the output
    /// version and per-pass state in fields, so two Write calls on one instance must not overlap.
    /// </summary>
    public class CadProductWriter
    {
        private readonly ICadDocument cadDocument;
        /// <summary>
        /// Renders the 3D component thumbnail and the per-view images; when it is null, both are
        /// skipped.
        /// </summary>
        private readonly IViewImageGenerator viewImageGenerator;
        /// <summary>
        /// JPEG quality used for two things: the jpg size estimate that picks the mipmap tile
        /// format, and saving jpg tiles. Other JPEG saves use the helper's default quality instead.
        /// </summary>
        private readonly int imageQuality;
        /// <summary>
        /// Enumerated again on every read of ThumbnailWidth or ThumbnailHeight; only the first pair
        /// with the matching key counts.
        /// </summary>
        private readonly IEnumerable<KeyValuePair<string, object>> exportPreferenceValues;
        /// <summary>
        /// Root of all component folders; each component's files go to targetDir joined with the
        /// component id.
        /// </summary>
        private readonly string targetDir;
        /// <summary>
        /// Null when the workspace's process plan value is absent or not a DataTable. The process
        /// plan component, the work step rows and the animation row indexes all branch on this.
        /// </summary>
        private readonly DataTable workInstructionTable;
        private readonly string workInstructionTableName;
        /// <summary>
        /// Used as the table's property name when the process plan is written as its own data
        /// component.
        /// </summary>
        private readonly string shortWorkInstructionTableName;
        /// <summary>
        /// Built once in the constructor from every standard object type. AddEntityAttributes looks
        /// up entity.ObjectType.Id here, so an entity whose type is outside that set throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<DynamicObjectTypeId, IDynamicAttributeType[]> attributesToExport;
        /// <summary>
        /// Holds only the attributes whose display name repeats an earlier one within the same
        /// object type. Any attribute absent here is written under its own display name.
        /// </summary>
        private readonly Dictionary<DynamicAttributeId, string> alternateAttributeNames;

        /// <summary>
        /// Writes a document's web content into targetDir. Every object type's attributes are
        /// written; where names clash within a type, the later attributes are written under a
        /// name with their source. The workspace's process plan table is the work instruction
        /// table.
        /// </summary>
        public CadProductWriter(ICadDocument cadDocument, IViewImageGenerator viewImageGenerator, int imageQuality,
            IEnumerable<KeyValuePair<string, object>> exportPreferenceValues, string targetDir)
        {
            this.cadDocument = cadDocument;
            this.viewImageGenerator = viewImageGenerator;
            this.imageQuality = imageQuality;
            this.exportPreferenceValues = exportPreferenceValues;
            this.targetDir = targetDir;
            // Snapshots each standard type's attributes into an array. The array order is the
            // order attributes are written, and it decides which of two same-named attributes
            // keeps the plain name.
            attributesToExport = StandardDynamicObjectTypes.All.ToDictionary(t => t.Id, t => t.Attributes.ToArray());
            alternateAttributeNames = new Dictionary<DynamicAttributeId, string>();
            foreach (var attributes in attributesToExport.Values)
            {
                // Reset per object type, so the same generated name may occur in two types but
                // never twice within one type.
                var alternateNames = new Dictionary<string, bool>();
                // Groups this type's attributes by display name in source order, so a name shared
                // by three attributes maps to a list of three.
                var nameToAttributeMap = new ListMap<string, IDynamicAttributeType>();
                foreach (var attribute in attributes)
                {
                    nameToAttributeMap.Add(attribute.DisplayName, attribute);
                }
                // Skip(1) leaves the first holder of each duplicated name untouched. For three
                // attributes named Mass from connectors A, B and B, the second becomes Mass (B).
                // The third finds that name taken and becomes Mass (B)1.
                foreach (var attribute in nameToAttributeMap.Where(p => p.Value.Count > 1).SelectMany(p => p.Value.Skip(1)))
                {
                    string name = GenerateUniqueAttributeName(attribute, attribute.DisplayName, alternateNames, nameToAttributeMap);
                    // Recorded before the next duplicate is named, so GenerateUniqueAttributeName
                    // sees it and moves on to a suffixed form.
                    alternateNames[name] = true;
                    alternateAttributeNames[attribute.Id] = name;
                }
            }
            // Null when the workspace type has no process plan attribute, which leaves both table
            // names null. The table itself is read separately from the workspace value below.
            var processPlan = StandardDynamicObjectTypes.WorkspaceType.Attributes.FirstOrDefault(a => a.Id == StandardAttributeIds.ProcessPlan);
            // The as cast turns any non-table value into null instead of throwing.
            workInstructionTable = cadDocument.Workspace.GetAttributeValue(StandardAttributeIds.ProcessPlan) as DataTable;
            workInstructionTableName = processPlan?.DisplayName;
            shortWorkInstructionTableName = processPlan?.ShortDisplayName;
        }

        /// <summary>
        /// These page thumbnail settings apply only when HasImageThumbnail is true. They size and
        /// colour the extra per-page thumbnail files and are separate from the component thumbnail
        /// size and background.
        /// </summary>
        private Color ImageThumbnailBackground { get; set; }
        private int ImageThumbnailWidth { get; set; }
        private int ImageThumbnailHeight { get; set; }
        /// <summary>
        /// When true, each page gets an extra thumbnail file and an extra entry in its image
        /// resolution list.
        /// </summary>
        public bool HasImageThumbnail { get; set; }
        /// <summary>
        /// Set at the start of Write and read by nearly every formatting helper. Hashed output
        /// writes id-keyed objects and attribute values as named properties; other versions write
        /// lists of named items.
        /// </summary>
        private PublishedDataOutputVersion version;
        /// <summary>
        /// Passed to GetEntityName. It is created when a 3D component starts and set back to null
        /// when that component ends, so names written outside the 3D pass get a null set.
        /// </summary>
        private Dictionary<string, bool> existingViewNames;

        /// <summary>
        /// Palette of part colours for the current 3D component; entries are written by index and
        /// emitted once as sharedColors. It is null outside Write3DDataComponent, so
        /// GetSharedColorIndex may only run inside that pass.
        /// </summary>
        private List<Color4f> sharedColors;
        private const int BinaryVersion = 1;
        /// <summary>
        /// Written as the version field of each mipmaps object.
        /// </summary>
        private const int MipmapVersion = 1;
        /// <summary>
        /// Serves both as the smallest mipmap level written and as the edge length of every tile.
        /// </summary>
        private const int MinMipmapSize = 512;
        /// <summary>
        /// Page images wider or taller than this are scaled down before sizes are recorded and the
        /// mipmap decision is made.
        /// </summary>
        private const int MaxMipmapSize = 16384;
        /// <summary>
        /// A png page uses jpg tiles when its jpg size estimate times this factor is still below
        /// the png size.
        /// </summary>
        private const double PublishMipmapsAsJpgIfFileSizeIsSmallerThanPngByFactorValue = 1.5;
        /// <summary>
        /// Used when a thumbnail size preference is absent or zero.
        /// </summary>
        private const int DefaultThumbnailSize = 375;
        /// <summary>
        /// Longest side allowed for the image listed under imageResolutions; larger pages are
        /// resized for that list.
        /// </summary>
        private const int MaxImageResolutionsSize = 1024;

        /// <summary>
        /// Placeholder body entry for a part that has geometry but no bodies, so the Bodies
        /// collection still holds an entry for the part's body id. FormatComponentAsBinary creates
        /// these, and FormatEntities writes them after the real bodies in the hashed Bodies object.
        /// </summary>
        private class BodyToSupportLegacyStylePartData
        {
            private readonly BBox bBox;

            public BodyToSupportLegacyStylePartData(int id, BBox bBox)
            {
                Id = id;
                this.bBox = bBox;
            }

            public int Id { get; }

            public void FormatBodyForLegacyPart(IGenericFormatter formatter)
            {
                // Mirrors the fields FormatPartBody writes for a real body, with an empty name, a
                // constant Body type and a mesh id equal to the placeholder id.
                formatter.AddObjectProperty(name: "name", value: "", displayValue: "");
                formatter.AddObjectProperty(name: "cadEntityId", value: Id, displayValue: Id.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty(name: "typeOfEntity", value: "Body", displayValue: "Body");
                formatter.AddObjectProperty(name: "meshId", value: Id, displayValue: Id.ToString(provider: CultureInfo.InvariantCulture));
                AddBoundingBox(formatter: formatter, bBox: bBox);
            }
        }
        /// <summary>
        /// Cleared before each 3D component's Components pass fills it, and read when the Bodies
        /// collection is written. Components must therefore be formatted before Bodies.
        /// </summary>
        private readonly List<BodyToSupportLegacyStylePartData> bodyToSupportLegacyStylePartList = new List<BodyToSupportLegacyStylePartData>();

        /// <summary>
        /// Reads the first ThumbnailWidth preference on each access. An absent or zero value gives
        /// 375. Text that is not an integer makes int.Parse throw FormatException. Any other
        /// integer, negative ones included, is returned unchanged.
        /// </summary>
        private int ThumbnailWidth
        {
            get
            {
                var results = exportPreferenceValues.Where(p => p.Key == "ThumbnailWidth").Select(kvp => kvp.Value);
                object[] objects = results as object[] ?? results.ToArray();
                if (!objects.Any())
                    return DefaultThumbnailSize;
                int width = int.Parse(objects.First().ToString());
                if (width == 0)
                    width = DefaultThumbnailSize;
                return width;
            }
        }

        /// <summary>
        /// Same rule as ThumbnailWidth, keyed on ThumbnailHeight.
        /// </summary>
        private int ThumbnailHeight
        {
            get
            {
                var results = exportPreferenceValues.Where(p => p.Key == "ThumbnailHeight").Select(kvp => kvp.Value);
                object[] objects = results as object[] ?? results.ToArray();
                if (!objects.Any())
                    return DefaultThumbnailSize;
                int height = int.Parse(objects.First().ToString());
                if (height == 0)
                    height = DefaultThumbnailSize;
                return height;
            }
        }

        /// <summary>
        /// Background for both the 3D and 2D component thumbnails; page thumbnails use
        /// ImageThumbnailBackground instead.
        /// </summary>
        private Color ThumbnailBackgroundColor
        {
            get
            {
                return Color.White;
            }
        }

        public void SetImageThumbnailBackground(Color background)
        {
            ImageThumbnailBackground = background;
        }

        /// <summary>
        /// Sets the pixel size of the optional page thumbnails; the size also becomes part of their
        /// file names.
        /// </summary>
        public void SetImageThumbnailResolution(int width, int height)
        {
            ImageThumbnailWidth = width;
            ImageThumbnailHeight = height;
        }

        public int PageThumbnailWidth { get; set; }
        public int PageThumbnailHeight { get; set; }
        public Color PageThumbnailBackground { get; set; }

        /// <summary>
        /// Each listed path becomes its own binary component; a null or empty set writes no
        /// attachments.
        /// </summary>
        public FileAttachments Attachments { get; set; }
        /// <summary>
        /// Optional second renderer. When it is set, each view also gets an image whose name
        /// carries the ill prefix, written as illSrc.
        /// </summary>
        public IViewImageGenerator IllustrationGenerator { get; set; }

        /// <summary>
        /// Builds the text "display name (connector name)". While that text is taken by an earlier
        /// generated name or by any plain display name of the type, it appends the counter to the
        /// current text. The suffixes accumulate: if X (Y) and X (Y)1 are both taken, the result is
        /// X (Y)12.
        /// </summary>
        private string GenerateUniqueAttributeName(IDynamicAttributeType attributeType, string displayName, Dictionary<string, bool> alternateNamesForCurrentObjectType,
            ListMap<string, IDynamicAttributeType> nameToAttributeMap)
        {
            string result = string.Format( CultureInfo.InvariantCulture,"{0} ({1})", displayName, attributeType.DataConnector.DisplayName);
            int adder = 1;
            while (alternateNamesForCurrentObjectType.ContainsKey(result) || nameToAttributeMap.ContainsKey(result))
            {
                result += adder.ToString(provider: CultureInfo.InvariantCulture);
                ++adder;
            }

            return result;
        }

        /// <summary>
        /// Runs the whole export in a set order. Each component is started and ended before the
        /// next begins, so the formatter only ever holds one component.
        /// </summary>
        public void Write(
            ICoreApplicationSettings preferences,
            IMBEWebServices services,
            MbeWebContentItem contentItem,
            IGenericFormatter formatter,
            PublishedDataOutputVersion outputVersion,
            int exportActionId,
            HtmlExportPreferences prefs)
        {
            // Stored before anything is formatted, because every helper below reads the field.
            version = outputVersion;
            var product = cadDocument.GetProduct();
            // Distinct ids in ascending order; each component is written when the loop reaches its
            // id.
            var actionIds = GetSortedActionIdList();

            // Get an action id to write the workspace with
            int workspaceActionId = 42;
            // When no action id is found, the constant default above stays in use. Otherwise the
            // smallest id, which is first in the sorted list, carries the workspace and process
            // plan components.
            if (actionIds.Count() > 0) // should have at least one thing to write, or at least attachments
                workspaceActionId = actionIds.First();

            // The workspace component is left out when a single component is being exported, but
            // the process plan component below is not.
            if (string.IsNullOrEmpty(contentItem.SingleComponentExportId))
                WriteWorkspaceDataComponent(workspaceActionId, formatter, product, services, preferences, contentItem);

            if (workInstructionTable != null)
            {
                WriteProcessPlanDataComponents(workspaceActionId, formatter, product, services, preferences, contentItem);
            }

            // Every writer is called for every id and writes only its entries whose action id
            // equals that id. As a result, each component is written once and components appear in
            // ascending action id order.
            foreach (int actionId in actionIds)
            {
                // Uses the same Has3DData test as GetSortedActionIdList, so the 3D root id is only
                // in the list when 3D data exists.
                if (cadDocument.Has3DData)
                    Write3DDataComponent(actionId, formatter, outputVersion, services, contentItem, preferences, prefs);
                Write2DDocumentComponents(actionId, preferences, services, contentItem, formatter, outputVersion);
                WriteGenericFileComponents(actionId, formatter, outputVersion, services, contentItem, preferences);
            }

            // All attachments use exportActionId, which need not be one of the sorted ids.
            if (Attachments != null && Attachments.Files.Any())
                WriteAttachmentComponents(formatter, outputVersion, exportActionId, services, contentItem, preferences);
        }

        /// <summary>
        /// Collects ids from every source into a HashSet, so two sources with the same id yield one
        /// entry, then orders them ascending.
        /// </summary>
        private IEnumerable<int> GetSortedActionIdList()
        {
            var actionIdList = new HashSet<int>();

            GetActionIdsWorkspaceTableComponents(actionIdList);

            if (cadDocument.Has3DData)
                GetActionIds3DDataComponent(actionIdList);
            GetActionIds2DDocumentComponents(actionIdList);
            GetActionIdsGenericFileComponents(actionIdList);

            return actionIdList.OrderBy(i => i);
        }

        /// <summary>
        /// Only non-deleted, non-null DataTable attributes of the workspace contribute, each by its
        /// first creating action id. First throws if such an attribute has no creating id. These
        /// ids can only change which id the workspace and process plan components get; the tables
        /// themselves are written inside the workspace component.
        /// </summary>
        private void GetActionIdsWorkspaceTableComponents(HashSet<int> actionIdList)
        {
            var wsOcc = cadDocument.GetProduct().Workspace as ICadEntity;
             // All data-attribute tables should be workspace attributes with data model tables.
            var productTables = from attributeType in attributesToExport[wsOcc.ObjectType.Id]
                            let attributeId = attributeType.Id
                            where attributeType.DataType == typeof(DataTable) && !wsOcc.IsAttributeDeleted(attributeId) && wsOcc.GetAttributeValue(attributeId) != null
                            select attributeType;

            foreach (var attributeType in productTables)
            {
                int action = attributeType.CreatingActionIds.First();
                actionIdList.Add(action);
            }
        }

        /// <summary>
        /// The whole 3D component is keyed by the root component's action id; Write3DDataComponent
        /// writes nothing for any other id.
        /// </summary>
        private void GetActionIds3DDataComponent(HashSet<int> actionIdList)
        {
            actionIdList.Add(cadDocument.GetProduct().RootComponentForExport.ActionId);
        }

        /// <summary>
        /// Every page of every non-deleted document adds its own id, matching the
        /// one-component-per-page rule in Write2DDocumentComponents.
        /// </summary>
        private void GetActionIds2DDocumentComponents(HashSet<int> actionIdList)
        {
            foreach (var document in cadDocument.DocumentsNotDeleted)
            {
                foreach (var page in document.Pages)
                {
                    actionIdList.Add(page.ActionId);
                }
            }
        }

        private void GetActionIdsGenericFileComponents(HashSet<int> actionIdList)
        {
            foreach (var file in cadDocument.Files)
            {
                actionIdList.Add(file.ActionId);
            }
        }

        /// <summary>
        /// Writes one binary component per attachment. The file is copied into primaryFiles, and
        /// the JSON holds an Attachments list with its single relative path. Directory and copy
        /// failures are rethrown as plain Exceptions carrying the path and the inner message.
        /// </summary>
        private void WriteAttachmentComponents(IGenericFormatter formatter, PublishedDataOutputVersion outputVersion, int exportActionId, IMBEWebServices services, MbeWebContentItem contentItem, ICoreApplicationSettings preferences)
        {
            foreach (string file in Attachments.Files)
            {
                string fileName = Path.GetFileName(file);

                // always treat attachments as binaries, even if they are actually images.  This prevents us making a mipmap image unnecessarily
                MbeWebComponentType componentType = MbeWebComponentType.Binary;
                MbeWebComponent mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, fileName, componentType, exportActionId, preferences);
                // StartMBEWebComponent already created the component folder, because Binary is not
                // a data component; this adds the primaryFiles subfolder.
                string primaryFilesTargetDir = Path.Combine(GetComponentDir(mbeWebComponent), "primaryFiles");

                try
                {
                    if (!Directory.Exists(primaryFilesTargetDir))
                        Directory.CreateDirectory(primaryFilesTargetDir);
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to create attachments directory. " + e.Message, e);
                }

                // The list is opened and closed inside the same Start/End pair, so the formatter
                // is balanced before EndMBEWebComponent serializes it.
                formatter.StartList("Attachments");
                try
                {
                    // Overwrites any earlier copy; CopyFile clears the read-only flag on the
                    // target before and after copying.
                    CopyFile(new FileInfo(file), Path.Combine(primaryFilesTargetDir, new FileInfo(file).Name));  // this should put them in a "primaryFile" folder
                }
                catch (Exception e)
                {
                    throw new Exception("Unable to copy attachment '" + file + "'. " + e.Message, e);
                }

                // The JSON path is relative to the component folder and uses a forward slash,
                // matching where the copy above was placed.
                string target = "primaryFiles/" + fileName;
                formatter.AddBareListItem(target, target);
                formatter.EndList("Attachments");

                EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
            }
        }

        /// <summary>
        /// Writes the workspace entity as a published data component, which has no folder and whose
        /// JSON is queued for upload. With wantAttributeObject false, the attributes land directly
        /// in the root object rather than under Attributes. forDataComponent makes tables use short
        /// names and typed headers.
        /// </summary>
        private void WriteWorkspaceDataComponent(int writeActionId, 
            IGenericFormatter formatter, 
            ICadProduct product,
            IMBEWebServices services,
            ICoreApplicationSettings preferences,
            MbeWebContentItem contentItem)
        {
            // make workspace
            var workspaceName = $"selmevex_workspace_attributes";

            MbeWebComponent mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, workspaceName, MbeWebComponentType.PublishedData, writeActionId, preferences);
            ICadEntity workspace = product.Workspace;
            FormatEntity(formatter, workspace, wantAttributeObject: false, forDataComponent: true);
            EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
        }

        /// <summary>
        /// Writes the process plan table as its own data component under the short table name;
        /// Write calls this only when workInstructionTable is not null.
        /// </summary>
        private void WriteProcessPlanDataComponents(int writeActionId, 
            IGenericFormatter formatter, 
            ICadProduct product,
            IMBEWebServices services,
            ICoreApplicationSettings preferences,
            MbeWebContentItem contentItem)
        {
            // make WI from Process Plan
            var processPlanName = $"selmevex_process_plan";
            MbeWebComponent mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, processPlanName, MbeWebComponentType.PublishedData, writeActionId, preferences);
            FormatObject(formatter, shortWorkInstructionTableName, workInstructionTable, forDataComponent: true);
            EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
        }


        /// <summary>
        /// Registers the component and blocks on the service call through Result. The service
        /// reports failure by clearing args.Success, which becomes a CoreException carrying its
        /// message. The new id is added to the content item, a folder is made for every type except
        /// published data, and formatter.Start opens the component's JSON.
        /// </summary>
        private MbeWebComponent StartMBEWebComponent(IGenericFormatter formatter, IMBEWebServices services, MbeWebContentItem contentItem, string componentName, MbeWebComponentType componentType, int actionId, ICoreApplicationSettings preferences)
        {
            IOutputArgs args = new CoreOutputArgs { Success = true };

            MbeWebComponent mbeWebComponent = services.AddComponent(
                preferences: preferences,
                contentItem: contentItem,
                name: componentName,
                type: componentType,
                actionId: actionId,
                args: args).Result;

            if (!args.Success)
                throw new CoreException("Unable to create Selmevex Collaborate Component:  " + args.ErrorMessage);

            contentItem.AddComponentId(mbeWebComponent.Id);

            // Published data components keep no files on disk; their JSON goes through the upload
            // queue in EndMBEWebComponent.
            if (componentType != MbeWebComponentType.PublishedData)
                Directory.CreateDirectory(GetComponentDir(mbeWebComponent));

            formatter.Start();
            return mbeWebComponent;
        }

        /// <summary>
        /// Closes the formatter and stores the JSON on the component, then routes it by type. Data
        /// components are queued under their name plus .json. Every other type gets
        /// published_data.json in its folder, next to its other files.
        /// </summary>
        private void EndMBEWebComponent(
            MbeWebComponent mbeWebComponent, 
            IGenericFormatter formatter,
            IMBEWebServices services,
            MbeWebContentItem contentItem,
            ICoreApplicationSettings preferences)
        {
            string json = formatter.End();

            mbeWebComponent.Json = json;

            // handle the data component
            if (mbeWebComponent.Type == MbeWebComponentType.PublishedData)
            {
                services.QueueDataComponentUpload(contentItem, mbeWebComponent, mbeWebComponent.Name + ".json");
            }
            else  // do all of the other types (3D, 2D, files) here - they share json, but have other files too
            {
                File.WriteAllText(Path.Combine(GetComponentDir(mbeWebComponent), "published_data.json"), json);
            }
        }

        /// <summary>
        /// Every output path derives from this. Path.Combine throws ArgumentNullException for a
        /// null targetDir, and WriteGenericFileComponents checks for null before starting any
        /// component.
        /// </summary>
        private string GetComponentDir(MbeWebComponent mbeWebComponent)
        {
            return Path.Combine(targetDir, mbeWebComponent.Id);
        }

        /// <summary>
        /// Copies the two popup callout settings from the export preferences into the 3D
        /// component's root object.
        /// </summary>
        private void AddPopupCallouts(IGenericFormatter formatter, HtmlExportPreferences prefs)
        {
            formatter.AddObjectProperty("PopupCalloutAttributes", prefs.PopupCalloutAttributes, prefs.PopupCalloutAttributes);
            formatter.AddObjectProperty("PopupCalloutAssembly", prefs.PopupCalloutAssembly, prefs.PopupCalloutAssembly.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the property once with the vector list and an x,y,z label, then a list with the
        /// same name holding every coordinate flattened. Two vectors give six items in the order X,
        /// Y, Z, X, Y, Z.
        /// </summary>
        private void addCoordinatesToJSON(IGenericFormatter formatter, List<Vector3d> data, string compassAxis)
        {
            formatter.AddObjectProperty(compassAxis, data, "x,y,z");
            formatter.StartList(compassAxis);
            for (int i = 0; i < data.Count; i++)
            {
                formatter.AddBareListItem(data[i].X, "X");
                formatter.AddBareListItem(data[i].Y, "Y");
                formatter.AddBareListItem(data[i].Z, "Z");
            }
            formatter.EndList(compassAxis);
        }

        /// <summary>
        /// Turns each axis label into text geometry coordinates, writes the three coordinate lists,
        /// then writes the label strings.
        /// </summary>
        private void AddCoordinateSystemData(IGenericFormatter formatter, HtmlExportPreferences prefs)
        {
            List<Vector3d> xAxis = TextGenerator.AxisCoordinateText(prefs.XAxisLabel);
            List<Vector3d> yAxis = TextGenerator.AxisCoordinateText(prefs.YAxisLabel);
            List<Vector3d> zAxis = TextGenerator.AxisCoordinateText(prefs.ZAxisLabel);

            addCoordinatesToJSON(formatter, xAxis, "xAxis");
            addCoordinatesToJSON(formatter, yAxis, "yAxis");
            addCoordinatesToJSON(formatter, zAxis, "zAxis");

            formatter.AddObjectProperty("xAxisLabel", prefs.XAxisLabel, prefs.XAxisLabel);
            formatter.AddObjectProperty("yAxisLabel", prefs.YAxisLabel, prefs.YAxisLabel);
            formatter.AddObjectProperty("zAxisLabel", prefs.ZAxisLabel, prefs.ZAxisLabel);
        }

        private void AddUnitOfMeasurement(IGenericFormatter formatter, HtmlExportPreferences prefs)
        {
            formatter.AddObjectProperty("unitOfMeasurement", prefs.UnitOfMeasurement.ToString(), prefs.UnitOfMeasurement.ToString());
        }

        /// <summary>
        /// The aspect ratio is written only when it is to be preserved; otherwise the key is
        /// absent.
        /// </summary>
        private void AddViewAspectRatio(IGenericFormatter formatter, HtmlExportPreferences prefs)
        {
            if (prefs.PreserveViewAspectRatio)
            {
                formatter.AddObjectProperty("viewAspectRatio", prefs.ViewAspectRatio.ToString(), prefs.ViewAspectRatio.ToString());
            }
        }

        /// <summary>
        /// Writes the single lit 3D component, only when writeActionId is the root component's
        /// action id. Inside one Start/End pair it writes settings, entity collections,
        /// occurrences, work instructions or worksteps, inspection planning, views and the colour
        /// palette. After End it writes the thumbnail and the glTF scene into the component folder.
        /// </summary>
        private void Write3DDataComponent(int writeActionId, IGenericFormatter formatter, PublishedDataOutputVersion outputVersion, IMBEWebServices services, MbeWebContentItem contentItem, ICoreApplicationSettings preferences, HtmlExportPreferences prefs)
        {
            ICadProduct product = cadDocument.GetProduct();
            // The root occurrence's name becomes the component name, with 3D used when it has
            // none.
            string root3DName = product.RootOccurrenceForExport.Name ?? "3D";

            MbeWebComponentType componentType = MbeWebComponentType.Lit3D;
            int actionId = product.RootComponentForExport.ActionId;

            if (actionId == writeActionId)
            {
                MbeWebComponent mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, root3DName, componentType, actionId,
                    preferences);
                // One dictionary serves the whole component and is passed to every
                // GenerateEvaluatedNamedView call made for its views and animation states.
                Dictionary<int, ICadOccurrence[]> occurrenceIdToSubtreeMap = new Dictionary<int, ICadOccurrence[]>();
                // Per-component state read by the formatting helpers; both are set back to null
                // once the palette is written.
                existingViewNames = new Dictionary<string, bool>();
                sharedColors = new List<Color4f>();
                var animationList = product.Animations;
                // Creates the binarydata subfolder and marks the JSON with an empty BinaryPrefix;
                // the section caps collection below is written under the same condition.
                var binaryGltfTargetDir = GetBinaryGltfTargetDir(mbeWebComponent);
                if (binaryGltfTargetDir != null)
                {
                    formatter.AddObjectProperty("BinaryPrefix", "", "");
                    Directory.CreateDirectory(binaryGltfTargetDir);
                }

                AddPopupCallouts(formatter, prefs);
                // When contentItem.SaaSExport is set, the font is registered here, before
                // AddCoordinateSystemData turns the axis labels into text geometry.
                if (contentItem.SaaSExport)
                {
                    TextGenerator.RegisterCustomFontIfNeeded(
                               fontFamily: "Arial",
                               fontFileName: @"C:/Fonts/Arimo-Regular.ttf");
                }
                AddCoordinateSystemData(formatter, prefs);
                AddUnitOfMeasurement(formatter, prefs);
                AddViewAspectRatio(formatter, prefs);

                // Without this clear, placeholders from an earlier 3D component would be written
                // again under Bodies.
                bodyToSupportLegacyStylePartList.Clear();
                // Components come first. Formatting a part with no bodies records a placeholder,
                // which the Bodies collection written next appends after the real bodies.
                FormatEntities(formatter, "Components", "Component", product.ComponentsNotDeleted, FormatComponent, occurrenceIdToSubtreeMap);
                // Bodies come from every non-deleted part component, not from occurrences.
                FormatEntities(formatter, "Bodies", "Body", product.ComponentsNotDeleted.OfType<ICadPart>().SelectMany(p => p.Bodies), FormatPartBody, occurrenceIdToSubtreeMap);
                FormatEntities(formatter, "Instances", "Instance", product.InstancesNotDeleted, FormatInstance, occurrenceIdToSubtreeMap);
                FormatEntities(formatter, "GdtAnnotations", "GdtAnnotation", product.GdtAnnotationsNotDeleted, FormatGdt, occurrenceIdToSubtreeMap);
                FormatEntities(formatter, "Supplementals", "Supplemental", product.SupplementalGeometryNotDeleted, FormatSupplemental, occurrenceIdToSubtreeMap);
                if (binaryGltfTargetDir != null)
                {
                    // Section caps are gathered from every view and written with the supplemental
                    // formatter.
                    FormatEntities(formatter, "SectionCaps", "SectionCap", GetSectionCapsCollection(), FormatSupplemental, occurrenceIdToSubtreeMap);
                }
                // Hashed output writes a flat Occurrences object keyed by id. It holds the root,
                // its whole subtree minus deleted occurrences, and the user-defined views, with
                // the root id recorded beside it. Other versions instead write one nested
                // Occurrence tree starting at the root.
                if (outputVersion == PublishedDataOutputVersion.Hashed)
                {
                    IEnumerable<ICadOccurrence> allOccurrences;
                    if (product.RootComponentForExport != null)
                    {
                        ICadOccurrence rootOccurrence = product.RootOccurrenceForExport;
                        // Write the root occurrence and all occurrences
                        allOccurrences = new ICadOccurrence[] { rootOccurrence }.Concat(rootOccurrence.GetSubtreeOccurrences());
                        formatter.AddObjectProperty("RootOccurrenceId", rootOccurrence.Id, rootOccurrence.Id.ToString(provider: CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // With no root component, the occurrence sequence passed on is empty.
                        allOccurrences = new ICadOccurrence[0];
                    }
                    FormatEntities(formatter, "Occurrences", "Occurrence", allOccurrences.Where(o => !o.IsDeleted), FormatOccurrence, occurrenceIdToSubtreeMap);
                }
                else if (product.RootComponentForExport != null)
                {
                    FormatOccurrenceNode(formatter, product.RootOccurrenceForExport, occurrenceIdToSubtreeMap);
                }
                // Binary output writes the WorkSteps table. Other versions write the
                // WorkInstructions table with scene info and step assignments, plus a separate
                // Animations list.
                if (outputVersion == PublishedDataOutputVersion.Binary)
                {
                    FormatWorksteps(formatter, animationList);
                }
                else
                {
                    FormatWorkInstructionTableNew(formatter, animationList);
                    FormatAnimations(formatter, animationList, occurrenceIdToSubtreeMap);
                }
                if (product.InspectionPlanning != null)
                    FormatInspectionPlanning(formatter, product.InspectionPlanning, mbeWebComponent);

                // Views normally must happen last, since they reference everything else
                FormatViews(formatter, mbeWebComponent);

                // Written after all formatting that may add palette entries, such as component
                // default colours and occurrence override colours, so every index used earlier
                // exists in the list.
                FormatSharedColors(formatter);

                existingViewNames = null;
                sharedColors = null;

                // Ended before the thumbnail and glTF files are written; those go to disk and are
                // not part of the JSON.
                EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
                Write3DDataComponentThumbnail(mbeWebComponent);

                using (var memory = new MemoryStream())
                {
                    string gltfTargetDir = Path.Combine(GetComponentDir(mbeWebComponent), "gltf");
                    // Any glTF folder left by a previous export is removed, so only files from
                    // this run remain.
                    if (Directory.Exists(gltfTargetDir))
                        Directory.Delete(gltfTargetDir, true);
                    Directory.CreateDirectory(gltfTargetDir);

                    // The packet size property is in kilobytes, and the writer takes bytes at 1000
                    // per kilobyte: 64 becomes 64000.
                    var gltfWriter = new GltfWriter(cadDocument, GltfMinimumPacketDownloadSizeInKilobytes * 1000.0);
                    gltfWriter.Write(new GltfFormatter(memory, false), gltfTargetDir, preferences);
                    // The formatter wrote into memory; its bytes are decoded as UTF-8 and saved as
                    // scene.gltf.
                    var gltfBuilder = System.Text.Encoding.UTF8.GetString(memory.ToArray());
                    File.WriteAllText(Path.Combine(gltfTargetDir, "scene.gltf"), gltfBuilder);
                }
            }
        }

        /// <summary>
        /// Renders the default view, else the first view, else whatever the generator produces with
        /// no view. The image uses the thumbnail preference size on white and is saved as png or
        /// jpg according to the bitmap's optimal format. Without a view generator, no 3D thumbnail
        /// is written.
        /// </summary>
        private void Write3DDataComponentThumbnail(MbeWebComponent mbeWebComponent)
        {
            if (viewImageGenerator != null)
            {
                viewImageGenerator.Resize(ThumbnailWidth, ThumbnailHeight);
                viewImageGenerator.BackgroundColor = ThumbnailBackgroundColor;
                var view = cadDocument.GetProduct().GetDefaultView() ?? cadDocument.GetProduct().Views.FirstOrDefault();
                using (var bitmap = view == null ? viewImageGenerator.GenerateImage() : viewImageGenerator.GenerateImage(view))
                {
                    var format = bitmap.GetOptimalImageFormat();

                    string pngOrJpg = format.Equals(ImageFormat.Png) ? ".png" : ".jpg";

                    string thumbnailPath =
                        Path.Combine(GetComponentDir(mbeWebComponent), "component_thumbnail" + pngOrJpg);
                    bitmap.Save(thumbnailPath, format);
                }
            }
        }

        private string GetBinaryGltfTargetDir(MbeWebComponent mbeWebComponent) => Path.Combine(path1: GetComponentDir(mbeWebComponent), path2: "binarydata");

        /// <summary>
        /// Minimum glTF packet size in kilobytes; it is 0 unless set before Write.
        /// </summary>
        public double GltfMinimumPacketDownloadSizeInKilobytes { get; set; }

        /// <summary>
        /// Writes the palette in index order, each entry as a four-string array of R, G, B and A
        /// with invariant formatting, and flags the last entry. An empty palette writes no
        /// sharedColors key at all.
        /// </summary>
        private void FormatSharedColors(IGenericFormatter formatter)
        {
            if (sharedColors.Count == 0) return;
            formatter.StartList("sharedColors");

            int count = sharedColors.Count;
            for (int i = 0; i < count; i++)
            {
                formatter.WriteNestedArray(new[]
                {
                    sharedColors[i].R.ToString(CultureInfo.InvariantCulture),
                    sharedColors[i].G.ToString(CultureInfo.InvariantCulture),
                    sharedColors[i].B.ToString(CultureInfo.InvariantCulture),
                    sharedColors[i].A.ToString(CultureInfo.InvariantCulture)
                }, i == count - 1);
            }

            formatter.EndList("sharedColors");
        }

        /// <summary>
        /// Picks the image component type from the page image's raw format: JPEG gives ImageJpeg,
        /// and any other format gives Image. Used only for documents without a PDF.
        /// </summary>
        private MbeWebComponentType GetImageMbeWebComponentType(ICadDocDocumentPage page)
        {
            if (!page.LazyLoadPageImage().RawFormat.Equals(ImageFormat.Jpeg))
                return MbeWebComponentType.Image;
            else
                return MbeWebComponentType.ImageJpeg;
        }

        /// <summary>
        /// Chooses the tile file type. A JPEG page keeps jpg. A png page switches to jpg when its
        /// jpg size at imageQuality, times 1.5, is below its png size. For example, a 3 MB png with
        /// a 1.8 MB jpg estimate compares 2.7 MB against 3 MB, so jpg is used.
        /// </summary>
        private string GetImageTypeForMipmaps(ICadDocDocumentPage page)
        {
            var pageImage = page.LazyLoadPageImage();
            // Substring drops the leading dot, giving png or jpg.
            var exportExtensionType = GetImageFileExtension(pageImage).Substring(1);

            //lets check the size of this single image before we generate the mipmaps. If the png is smaller than 1.5 this image size we should save the mipmaps as 
            //jpgs instead to reduce file size
            if (exportExtensionType == "png")
            {
                var pngSize = ImageHelpers.GetPngFileSize(pageImage);
                if (ImageHelpers.GetJpgFileSize(pageImage, imageQuality) * PublishMipmapsAsJpgIfFileSizeIsSmallerThanPngByFactorValue < pngSize)
                {
                    return "jpg";
                }
            }

            return exportExtensionType;
        }

        /// <summary>
        /// Scales the image so its longer side becomes 16383, keeping the aspect ratio and flooring
        /// each side; a square takes the height branch with the same result. For 32766 by 16383,
        /// the scale is exactly 0.5, giving 16383 by 8191. The result is 24-bit RGB, so
        /// transparency is dropped.
        /// </summary>
        private Image ResizePageImage(Image image)
        {
            float scale;

            if ((float)image.Width / image.Height > 1)
            {
                scale = 16383f / image.Width;
            }
            else
            {
                scale = 16383f / image.Height;
            }

            return ImageHelpers.Resize(image, (int)(Math.Floor((double)(image.Width * scale))), (int)(Math.Floor((double)(image.Height * scale))), PixelFormat.Format24bppRgb);

        }

        /// <summary>
        /// Writes one component per page of each non-deleted document, only for pages whose action
        /// id matches. Each component wraps a single page in a twoDDocuments list carrying the
        /// document's id, name and page count, side files, image resolutions, optional mipmaps and
        /// attributes. Each then gets its own thumbnail.
        /// </summary>
        private void Write2DDocumentComponents(int writeActionId, ICoreApplicationSettings preferences, IMBEWebServices services,
            MbeWebContentItem contentItem, IGenericFormatter formatter, PublishedDataOutputVersion outputVersion)
        {
            foreach (ICadDocDocument document in cadDocument.DocumentsNotDeleted)
            {
                // Counts every page, matched or not, starting at 1, so file names keep each page's
                // real position.
                int pageNumber = 1;
                foreach (ICadDocDocumentPage page in document.Pages)
                {
                    // All pages of a document share the document's name as their component name.
                    string name = document.Name;
                    // A document with a PDF makes every one of its pages a Document component;
                    // otherwise the page image's format decides.
                    var componentType = document.PathToPdfFile != null
                        ? MbeWebComponentType.Document
                        : GetImageMbeWebComponentType(page);
                    int actionId = page.ActionId;
                    if (actionId == writeActionId)
                    {
                        var mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, name, componentType,
                            actionId, preferences);
                        formatter.StartList("twoDDocuments");
                        formatter.StartObject("document");
                        formatter.AddObjectProperty("id", document.Id, document.Id.ToString(provider: CultureInfo.InvariantCulture));
                        formatter.AddObjectProperty("name", document.Name, document.Name);
                        formatter.AddObjectProperty("pageCount", document.TruePageCount, document.TruePageCount.ToString(provider: CultureInfo.InvariantCulture));

                        bool isPdf = document.PathToPdfFile != null;
                        const string supportDirName = "primaryFiles";
                        var supportFileTargetDir = Path.Combine(GetComponentDir(mbeWebComponent), supportDirName);
                        Directory.CreateDirectory(supportFileTargetDir);

                        // The whole PDF is copied into each page's component and referenced by a
                        // relative primaryFiles path.
                        if (isPdf)
                        {
                            // In the Pdf case, the component will have an attribute that will sidecar the pdf itself
                            CopyFile(document.PathToPdfFile, supportFileTargetDir);
                            var pdfRelativePath = supportDirName + "/" + Path.GetFileName(document.PathToPdfFile);
                            formatter.AddObjectProperty("pathToPdfFile", pdfRelativePath, pdfRelativePath);
                        }
                        else if (page.PageImageFile != null)
                        {
                            // In the single image case, the component will have an attribute that will sidecar the page image itself
                            CopyFile(page.PageImageFile, supportFileTargetDir);
                            var imageRelativePath = supportDirName + "/" + Path.GetFileName(page.PageImageFile);
                            formatter.AddObjectProperty("pathToOriginalFile", imageRelativePath, imageRelativePath);
                        }
                        formatter.StartList("pages");
                        {
                            // The listed image is at most 1024 on its longer side. It is disposed
                            // after saving only when resizing produced a new image, since the
                            // page's own image is used again below.
                            var imageAtLargestResolution = LargestResolutionsImage(page);
                            var imageResolutions = SaveDocumentPageImage(mbeWebComponent, page, imageAtLargestResolution, pageNumber);
                            if (imageAtLargestResolution != page.LazyLoadPageImage())
                            {
                                imageAtLargestResolution.Dispose();
                            }
                            formatter.StartObject("page", page.Id);
                            formatter.AddObjectProperty("id", page.Id, page.Id.ToString(provider: CultureInfo.InvariantCulture));
                            if (imageResolutions != null)
                            {
                                formatter.StartList("imageResolutions");
                                // SaveDocumentPageImage ends its list with a repeat of the first
                                // entry for the thumb key, so this loop stops one short. With a
                                // page thumbnail, the list is image, thumbnail, image, and two
                                // entries are written here.
                                for (int i = 0; i < imageResolutions.Count - 1; i++) // exclude thumb here
                                {
                                    ImageResolution imageResolution = imageResolutions[i];
                                    formatter.StartObject("imageResolution");
                                    formatter.AddObjectProperty("name", imageResolution.Name, imageResolution.Name);
                                    formatter.AddObjectProperty("width", imageResolution.Width, imageResolution.Width.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.AddObjectProperty("height", imageResolution.Height, imageResolution.Height.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.EndObject("imageResolution");
                                }
                                formatter.EndList("imageResolutions");

                                // Mipmaps are cut from the full page image, not from the
                                // 1024-limited copy.
                                var image = page.LazyLoadPageImage();

                                // A side above 16384 triggers ResizePageImage, so the longest side
                                // is 16383 before sizes are recorded.
                                if (image.Width > MaxMipmapSize || image.Height > MaxMipmapSize)
                                {
                                    image = ResizePageImage(image);
                                }

                                var imageWidth = image.Width;
                                var imageHeight = image.Height;

                                //just adding a check to see if we need to reset these to the max image size for export
                                if (!isPdf && UseMipmaps(imageWidth, imageHeight))
                                {
                                    // Reached only for image pages whose required mipmap size
                                    // exceeds 512; PDF pages never get mipmaps.
                                    var imageTypeForMipmaps = GetImageTypeForMipmaps(page);
                                    // The JSON lists levels from 512, doubling up to this size.
                                    // For 4096, that gives four entries: 512, 1024, 2048 and 4096.
                                    int maxMipmapSize = ImageHelpers.GetMipmapSizeRequiredForImage(imageWidth, imageHeight);
                                    SaveDocumentPageImageMipmaps(mbeWebComponent, image, imageTypeForMipmaps);

                                    formatter.StartObject("mipmaps");
                                    formatter.AddObjectProperty("version", MipmapVersion, MipmapVersion.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.AddObjectProperty("imageWidth", imageWidth, imageWidth.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.AddObjectProperty("imageHeight", imageHeight, imageHeight.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.AddObjectProperty("tileSize", MinMipmapSize, MinMipmapSize.ToString(provider: CultureInfo.InvariantCulture));
                                    formatter.StartList("mipmapsList");
                                    for (int currentMipmapSize = MinMipmapSize; currentMipmapSize <= maxMipmapSize; currentMipmapSize *= 2)
                                    {
                                        formatter.StartObject("mipmap");
                                        formatter.AddObjectProperty("size", currentMipmapSize, currentMipmapSize.ToString(provider: CultureInfo.InvariantCulture));
                                        // Tile counts per level come from the page size halved
                                        // down to that level, divided by 512 and rounded up. This
                                        // matches the tiles SaveDocumentPageImageMipmaps cuts.
                                        var tileNumDimensions = GetTileNumDimensions(imageWidth, imageHeight, currentMipmapSize, MinMipmapSize);
                                        int tileNumX = tileNumDimensions.Item1;
                                        int tileNumY = tileNumDimensions.Item2;
                                        formatter.AddObjectProperty("tileNumX", tileNumX, tileNumX.ToString(provider: CultureInfo.InvariantCulture));
                                        formatter.AddObjectProperty("tileNumY", tileNumY, tileNumY.ToString(provider: CultureInfo.InvariantCulture));

                                        string mipmapDirName = "Tiles_" + currentMipmapSize.ToString(CultureInfo.InvariantCulture);
                                        // Relative folder such as supportFiles/Tiles_1024, the
                                        // same folder the tiles are saved in.
                                        string mipmapRelativePath = Path.GetFileName(GetComponentSupportFilesFolderPath(mipmapWebComponent: mbeWebComponent)) + "/" + mipmapDirName;
                                        formatter.AddObjectProperty("tilesFolderPath", mipmapRelativePath, mipmapRelativePath);

                                        formatter.AddObjectProperty("fileExtension", imageTypeForMipmaps, imageTypeForMipmaps);
                                        formatter.EndObject("mipmap");
                                    }
                                    formatter.EndList("mipmapsList");
                                    formatter.EndObject("mipmaps");
                                }
                                // Only a rescaled copy is disposed; the page's own image stays
                                // alive for the thumbnail written after End.
                                if (image != page.LazyLoadPageImage())
                                {
                                    image.Dispose();
                                }

                                // The last resolution entry names the thumb, which is the full
                                // page image's file name from SaveDocumentPageImage.
                                formatter.AddObjectProperty("thumb", imageResolutions[imageResolutions.Count - 1].Name, imageResolutions[imageResolutions.Count - 1].Name);
                            }
                            AddEntityAttributes(formatter, page, forDataComponent: false);
                            formatter.EndObject("page");
                        }
                        formatter.EndList("pages");
                        AddEntityAttributes(formatter, document, forDataComponent: false);
                        formatter.EndObject("document");
                        formatter.EndList("twoDDocuments");
                        EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
                        // The thumbnail is a separate file, so it is written after the JSON has
                        // been closed.
                        Write2DDocumentComponentThumbnail(page, mbeWebComponent);
                    }
                    pageNumber++;
                }
            }
        }

        /// <summary>
        /// The test is strictly greater, so an image whose required mipmap size is exactly 512 gets
        /// no mipmaps.
        /// </summary>
        private bool UseMipmaps(int imageWidth, int imageHeight)
        {
            return ImageHelpers.GetMipmapSizeRequiredForImage(imageWidth, imageHeight) > MinMipmapSize;
        }

        /// <summary>
        /// Scales the full page image into the preference thumbnail size on white and saves it as
        /// png or jpg according to its optimal format.
        /// </summary>
        private void Write2DDocumentComponentThumbnail(ICadDocDocumentPage page, MbeWebComponent mbeWebComponent)
        {
            using (var thumb = ImageHelpers.Resize(page.LazyLoadPageImage(), ThumbnailWidth, ThumbnailHeight, ThumbnailBackgroundColor))
            {
                var format = thumb.GetOptimalImageFormat();
                string pngOrJpg = format.Equals(ImageFormat.Png) ? ".png" : ".jpg";
                string thumbnailPath = Path.Combine(GetComponentDir(mbeWebComponent), "component_thumbnail" + pngOrJpg);
                thumb.Save(thumbnailPath, format);
            }
        }

        /// <summary>
        /// Writes one component per file whose action id matches. Files ending in mp4, checked
        /// case-insensitively, become Video; all others become GenericFile. The file is copied into
        /// primaryFiles and referenced by a relative path. Nothing is written when targetDir is
        /// null.
        /// </summary>
        private void WriteGenericFileComponents(int writeActionId, IGenericFormatter formatter, PublishedDataOutputVersion outputVersion, IMBEWebServices services, MbeWebContentItem contentItem, ICoreApplicationSettings preferences)
        {
            if (targetDir == null)
                return;
            
            foreach (ICadDocFile genericFile in cadDocument.Files)
            {
                var componentType = genericFile.FilePath != null && Path.GetExtension(genericFile.FilePath).ToLowerInvariant() == ".mp4" ? MbeWebComponentType.Video : MbeWebComponentType.GenericFile;
                var name = Path.GetFileName(genericFile.FilePath);
                int actionId = genericFile.ActionId;
                if (actionId == writeActionId)
                {
                    MbeWebComponent mbeWebComponent = StartMBEWebComponent(formatter, services, contentItem, name, componentType, actionId,
                        preferences);

                    var primaryFilesTargetDir = Path.Combine(GetComponentDir(mbeWebComponent), "primaryFiles");
                    if (!Directory.Exists(primaryFilesTargetDir))
                    {
                        Directory.CreateDirectory(primaryFilesTargetDir);
                    }

                    formatter.StartList("genericFiles");
                    formatter.StartObject("file");
                    formatter.AddObjectProperty("id", genericFile.EntityId, genericFile.EntityId.ToString(provider: CultureInfo.InvariantCulture));
                    // The relative path keeps only the file name, matching where CopyFile places
                    // the copy.
                    string relativePath = "primaryFiles/" + Path.GetFileName(genericFile.FilePath);
                    formatter.AddObjectProperty("path", relativePath, relativePath);
                    // CopyFile throws CoreException when the source does not exist, which ends the
                    // whole Write.
                    CopyFile(genericFile.FilePath, primaryFilesTargetDir);
                    formatter.EndObject("file");
                    formatter.EndList("genericFiles");
                    EndMBEWebComponent(mbeWebComponent, formatter, services, contentItem, preferences);
                }
            }
        }

        /// <summary>
        /// Writes each inspection characteristic with its balloon occurrence, specification
        /// details, optional view, camera, associations and optional image. Balloons are found by
        /// parsing each balloon GD&amp;T name as a Guid. A name that is not a Guid throws
        /// FormatException; two balloons with one Guid throw ArgumentException; a characteristic
        /// without a balloon throws KeyNotFoundException.
        /// </summary>
        private void FormatInspectionPlanning(IGenericFormatter formatter, InspectionPlanningInfo inspectionPlanning, MbeWebComponent mbeWebComponent)
        {
            var gdtOccurrences = cadDocument.GetProduct().AllNonComponentOccurrences.OfType<ICadGdtOccurrence>().Where(o => o.IsBalloon)
                .ToDictionary(o => Guid.Parse(o.Gdt.Name), o => o);
            formatter.StartObject("InspectionPlanning");
            formatter.StartList("Characteristics");
            foreach (var c in inspectionPlanning.InspectionPlan)
            {
                formatter.StartObject("Characteristic");
                
                var balloonOccurrenceId = gdtOccurrences[c.Id].Id;
                formatter.AddObjectProperty("BalloonOccurrenceId", balloonOccurrenceId, balloonOccurrenceId.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty("Number", c.Number, c.Number.ToString(provider: CultureInfo.InvariantCulture));

                var details = c.Details;
                formatter.AddObjectProperty("Type", details.Type, details.Type);
                formatter.AddObjectProperty("Class", details.InspectionClass, details.InspectionClass);
                formatter.AddObjectProperty("NominalValue", details.NominalValue, details.NominalValue);
                formatter.AddObjectProperty("UpperSpecificationLimit", details.UpperSpecificationLimit, details.UpperSpecificationLimit);
                formatter.AddObjectProperty("LowerSpecificationLimit", details.LowerSpecificationLimit, details.LowerSpecificationLimit);
                formatter.AddObjectProperty("UpperAllowance", details.UpperAllowance, details.UpperAllowance);
                formatter.AddObjectProperty("LowerAllowance", details.LowerAllowance, details.LowerAllowance);
                formatter.AddObjectProperty("UnitDescription", details.UnitDescription, details.UnitDescription.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty("IsKeyCharacteristic", details.IsKeyCharacteristic, details.IsKeyCharacteristic.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty("SpecialNote", details.SpecialNote, details.SpecialNote);
                formatter.AddObjectProperty("RequirementText", details.RequirementText, details.RequirementText);

                var view = c.AssociatedView;
                if (view != null)
                    formatter.AddObjectProperty("ViewId", view.Id, view.Id.ToString(provider: CultureInfo.InvariantCulture));

                formatter.StartObject("Camera");
                AddCameraProperties(formatter, c.CameraSettings);
                formatter.EndObject("Camera");

                // Face associations are grouped by owning part. Two faces of part 5 and one face
                // of part 9 give two assoc entries, with face lists of two and one.
                var associationsByOwner = new ListMap<int, int>(10);
                foreach (ICadFace association in c.Associations.OfType<ICadFace>())
                {
                    associationsByOwner.Add(association.OwnerPartId, association.FacePid);
                }
                FormatLegacyFaceAssociations(formatter, associationsByOwner);

                FormatOccurrenceAssociations("GdtAssociations", formatter, c.Associations.OfType<ICadGdtOccurrence>());
                formatter.StartObject("GdtImage");
                if (c.OriginalBitmap != null)
                {
                    // The image is saved under viewimages with a name built from the constant base
                    // text and the characteristic number. With no image, an empty GdtImage object
                    // is still written.
                    string result = SaveImageGetSource(c.OriginalBitmap, "Inspection Characteristic", c.Number, mbeWebComponent);
                    if (result != null)
                    {
                        formatter.AddObjectProperty("src", result, result);
                    }
                }
                formatter.EndObject("GdtImage");
                formatter.EndObject("Characteristic");
            }
            formatter.EndList("Characteristics");
            formatter.EndObject("InspectionPlanning");
        }

        /// <summary>
        /// Writes the Binary-version work steps as one table with a header and rows. With a process
        /// plan table, each row is repeated once per animation bound to it. Without one, each
        /// animation becomes a row holding only its index and name.
        /// </summary>
        private void FormatWorksteps(IGenericFormatter formatter, IList<IEvaluatedAnimationSequence> animations)
        {
            formatter.StartObject("WorkSteps");
            formatter.AddObjectProperty("__TYPE__", "table", "table");
            formatter.AddObjectProperty("TableName", workInstructionTableName, workInstructionTableName);
            FormatTableHeader(formatter, workInstructionTable, forDataComponent: false);
            // Rows are wrapped in a list only when the formatter supports lists.
            if (formatter.SupportsLists)
                formatter.StartList("rows");
            if (workInstructionTable != null)
                FormatWorkInstructionTableOriginal(formatter, animations);
            else
                FormatWorkInstructionOriginal(formatter, animations);
            if (formatter.SupportsLists)
                formatter.EndList("rows");
            formatter.EndObject("WorkSteps");
        }

        /// <summary>
        /// Writes every animation, then two flags telling whether any animation had a valid work
        /// instruction binding and whether any had not. Formatters without list support get
        /// nothing. Row positions in the process plan table are mapped first, so each animation can
        /// name its work step by index.
        /// </summary>
        private void FormatAnimations(IGenericFormatter formatter, IEnumerable<IEvaluatedAnimationSequence> animations,
            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            if (!formatter.SupportsLists)
                return;

            bool hasUnboundAnimations = false;
            bool hasBoundAnimations = false;
            
            // With no table, the map stays empty, so no animation gets a workstep.
            int rowCount = workInstructionTable?.Rows.Count ?? 0;
            Dictionary<DataRow, int> rowToIndexMap = new Dictionary<DataRow, int>(capacity: rowCount);

            if (workInstructionTable != null)
            {
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    DataRow row = workInstructionTable.Rows[rowIndex];
                    // Keyed by the DataRow instance; for example, the third row maps to 2.
                    rowToIndexMap[row] = rowIndex;
                }
            }

            formatter.StartList("Animations");

            foreach (IEvaluatedAnimationSequence animation in animations)
            {
                // IsValid receives the table even when it is null.
                bool isValidBinding = animation.WorkInstructionBinding.IsValid(table: workInstructionTable);
                FormatAnimation(formatter, animation, rowToIndexMap: rowToIndexMap, isValidBinding, occurrenceIdToSubTreeMap: occurrenceIdToSubTreeMap);
                if (isValidBinding)
                    hasBoundAnimations = true;
                else
                    hasUnboundAnimations = true;
            }

            formatter.EndList("Animations");
            formatter.AddObjectProperty("hasBoundAnimations", hasBoundAnimations, hasBoundAnimations.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("hasUnboundAnimations", hasUnboundAnimations, hasUnboundAnimations.ToString(provider: CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes one animation: its name, a bindingKey when bound, and a workstep index when its
        /// row is in the table. Next comes an InitialState built from the first valid frame's view.
        /// Then every frame follows with its time, camera and the changes it applies.
        /// </summary>
        private void FormatAnimation(IGenericFormatter formatter, IEvaluatedAnimationSequence animation,
            Dictionary<DataRow, int> rowToIndexMap,
            bool isValidBinding,
            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            formatter.StartObject("Animation");
            formatter.AddObjectProperty("name", animation.Name, animation.Name);
            if (isValidBinding)
            {
                var keyValue = animation.WorkInstructionBinding.KeyValue;
                formatter.AddObjectProperty("bindingKey", keyValue, keyValue.ToString());
            }
            // An animation whose row is not in the current table gets no workstep key.
            if (animation.WorkInstructionRow != null && rowToIndexMap.ContainsKey(animation.WorkInstructionRow))
            {
                formatter.AddObjectProperty("workstep", rowToIndexMap[animation.WorkInstructionRow], rowToIndexMap[animation.WorkInstructionRow].ToString(provider: CultureInfo.InvariantCulture));
            }

            var firstFrame = animation.FirstValidFrame;
            if (firstFrame != null)
            {
                formatter.StartObject("InitialState");
                if (formatter.SupportsLists)
                {
                    AddCameraProperties(formatter, firstFrame.OriginalView);
                }
                FormatViewVisibleAndPlacementAndColorLists(formatter, firstFrame.OriginalView, occurrenceIdToSubTreeMap);
                FormatViewVisibleSectionCaps(formatter, firstFrame.OriginalView);
                FormatViewDisabledClippingOccurrenceIds(formatter, firstFrame.OriginalView);
                formatter.EndObject("InitialState");
            }
            formatter.StartList("frames");
            foreach (IEvaluatedAnimationFrame frame in animation)
            {
                formatter.StartObject("frame");
                formatter.AddObjectProperty("name", frame.OriginalView.Name, frame.OriginalView.Name);
                formatter.AddObjectProperty("time", frame.Time, frame.Time.ToString(provider: CultureInfo.InvariantCulture));
                AddCameraProperties(formatter, frame.CameraSettings);
                // Empty hide and show lists are left out entirely.
                if (frame.EntityIdsToHide.Count > 0)
                    AddNumericList(formatter, "entitiesToHide", frame.EntityIdsToHide);
                if (frame.EntityIdsToShow.Count > 0)
                    AddNumericList(formatter, "entitiesToShow", frame.EntityIdsToShow);

                if (frame.PlacementData.Count > 0)
                {
                    formatter.StartList("placement");
                    foreach (var pair in frame.PlacementData)
                    {
                        var fromMatrix = pair.PlacementFrom.Placement;
                        var toMatrix = pair.PlacementTo.Placement;
                        var coordinateMatrix = pair.PlacementFrom.CoordinateSystem;

                        var isIdentityFrom = fromMatrix.IsIdentityNoTolerance();
                        var isIdentityTo = toMatrix.IsIdentityNoTolerance();
                        var isIdentityFromCoordinate = coordinateMatrix.IsIdentityNoTolerance();

                        // A placement entry is written only when at least one of from, to and
                        // coordinate system differs from identity under an exact comparison.
                        // Within the entry, each matrix is included only when it is not identity,
                        // so any key absent from an entry stands for identity.
                        if (!isIdentityFrom || !isIdentityTo || !isIdentityFromCoordinate)
                        {
                            formatter.StartObject("p");
                            formatter.AddObjectProperty("id", pair.Occurrence.Id, pair.Occurrence.Id.ToString(provider: CultureInfo.InvariantCulture));

                            if (!isIdentityFrom)
                                AddNumericList(formatter, "f", fromMatrix.ToDoubles());

                            if (!isIdentityTo)
                                AddNumericList(formatter, "t", toMatrix.ToDoubles());

                            if (!isIdentityFromCoordinate)
                                AddNumericList(formatter, "fc", coordinateMatrix.ToDoubles());

                            formatter.EndObject("p");
                        }
                    }
                    formatter.EndList("placement");
                }

                if (frame.ColorData.Count > 0)
                {
                    formatter.StartList("color");
                    foreach (var pair in frame.ColorData)
                    {
                        formatter.StartObject("c");
                        formatter.AddObjectProperty("id", pair.Key.Id, pair.Key.Id.ToString(provider: CultureInfo.InvariantCulture));
                        formatter.StartObject("color");
                        // rgb carries the four float channels in R, G, B, A order.
                        AddNumericList(formatter, "rgb", new double[] { pair.Value.R, pair.Value.G, pair.Value.B, pair.Value.A });

                        // Each channel is multiplied by 255 and truncated to a two-digit hex byte,
                        // in R, G, B, A order. R 1, G 0.5, B 0 and A 1 give 255, 127, 0 and 255,
                        // which is #FF7F00FF.
                        string hex = "#" + 
                            ((int)(pair.Value.R * 255f)).ToString("X2", CultureInfo.InvariantCulture) + 
                            ((int)(pair.Value.G * 255f)).ToString("X2", CultureInfo.InvariantCulture) +
                            ((int)(pair.Value.B * 255f)).ToString("X2", CultureInfo.InvariantCulture) +
                            ((int)(pair.Value.A * 255f)).ToString("X2", CultureInfo.InvariantCulture);

                        formatter.AddObjectProperty("hex", hex, hex);
                        formatter.EndObject("color");
                        formatter.EndObject("c");
                    }
                    formatter.EndList("color");
                }

                if (frame.FlashingSet.Count > 0)
                {
                    formatter.StartList("flashing");
                    // Every flashing entry must be a part occurrence; the foreach cast throws
                    // InvalidCastException for anything else.
                    foreach (ICadPartOccurrence entity in frame.FlashingSet)
                    {
                        formatter.AddBareListItem(entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));
                    }
                    formatter.EndList("flashing");
                }
                formatter.EndObject("frame");
            }
            formatter.EndList("frames");
            formatter.EndObject("Animation");
        }

        /// <summary>
        /// Writes the camera scalars with invariant formatting, then the position, up vector and
        /// view direction as numeric lists, all into the current object.
        /// </summary>
        private static void AddCameraProperties(IGenericFormatter formatter, ICameraSettings cameraSettings)
        {
            formatter.AddObjectProperty("fov", cameraSettings.FieldOfView, cameraSettings.FieldOfView.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("projection", cameraSettings.Projection, cameraSettings.Projection.ToString());
            formatter.AddObjectProperty("targetDistance", cameraSettings.TargetDistance, cameraSettings.TargetDistance.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("windowSize", cameraSettings.WindowSize, cameraSettings.WindowSize.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("xClip", cameraSettings.ClipX, cameraSettings.ClipX.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("yClip", cameraSettings.ClipY, cameraSettings.ClipY.ToString(provider: CultureInfo.InvariantCulture));
            AddNumericList(formatter, "position", cameraSettings.Position.ToDoubles());
            AddNumericList(formatter, "upVector", cameraSettings.UpVector.ToDoubles());
            AddNumericList(formatter, "viewDirection", cameraSettings.ViewDirection.ToDoubles());
        }

        /// <summary>
        /// The two overloads differ only in element type; both write an invariant-formatted bare
        /// list under the given name.
        /// </summary>
        private static void AddNumericList(IGenericFormatter formatter, string propertyName, IEnumerable<double> collection)
        {
            formatter.StartList(propertyName);
            foreach (double number in collection)
                formatter.AddBareListItem(number, number.ToString(provider: CultureInfo.InvariantCulture));
            formatter.EndList(propertyName);
        }

        private static void AddNumericList(IGenericFormatter formatter, string listName, IEnumerable<int> collection)
        {
            formatter.StartList(listName);
            foreach (int number in collection)
                formatter.AddBareListItem(number, number.ToString(provider: CultureInfo.InvariantCulture));
            formatter.EndList(listName);
        }

        /// <summary>
        /// Writes every view of the product, keyed by view id in hashed output or as a list of View
        /// objects otherwise. Each view carries its name, default flag, owner component, image
        /// paths for both generators, and its own entity properties and attributes.
        /// </summary>
        private void FormatViews(IGenericFormatter formatter, MbeWebComponent mbeWebComponent)
        {
            var product = cadDocument.GetProduct();
            if (version == PublishedDataOutputVersion.Hashed)
                formatter.StartObject("Views");
            else
                formatter.StartList("Views");

            // Only user-defined views get isAuthoredInCore, and only the true value is ever
            // written.
            var userDefinedViewIds = new HashSet<int>(product.UserDefinedViews.Select(v => v.Id));

            foreach (INamedView view in product.Views)
            {
                // Views with no owner component are attributed to the root component.
                var ownerComponentId = view.OwnerComponent?.Id ?? product.RootComponentForExport.Id;
                bool isAuthoredInCore = userDefinedViewIds.Contains(view.Id);
                var arrayHash = version == PublishedDataOutputVersion.Hashed ? view.Id.ToString(provider: CultureInfo.InvariantCulture) : "View";
                formatter.StartObject(arrayHash, view.Id);
                // A deleted view name attribute is written as an empty originalName.
                string originalName = view.IsAttributeDeleted(StandardAttributeIds.ViewName) ? "" : view.NonUniqueName;
                formatter.AddObjectProperty("originalName", originalName, originalName);
                formatter.AddObjectProperty("isDefault", view.IsDefault, view.IsDefault.ToString(provider: CultureInfo.InvariantCulture));
                if (isAuthoredInCore)
                    formatter.AddObjectProperty("isAuthoredInCore", true, true.ToString(provider: CultureInfo.InvariantCulture));

                formatter.AddObjectProperty("ownerComponentId", ownerComponentId, ownerComponentId.ToString(provider: CultureInfo.InvariantCulture));
                if (viewImageGenerator != null)
                {
                    // The empty prefix gives files named after the view and its id, while the
                    // illustration images below carry the ill prefix.
                    string result = SaveImageGetSource(viewImageGenerator, view, "", mbeWebComponent);
                    if (result != null)
                    {
                        formatter.AddObjectProperty("src", result, result);
                    }
                }
                if (IllustrationGenerator != null)
                {
                    string ill_result = SaveImageGetSource(IllustrationGenerator, view, "ill", mbeWebComponent);
                    if (ill_result != null)
                    {
                        formatter.AddObjectProperty("illSrc", ill_result, ill_result);
                    }
                }
                FormatEntity(formatter, view);
                formatter.EndObject(arrayHash);
            }
            if (version == PublishedDataOutputVersion.Hashed)
                formatter.EndObject("Views");
            else
                formatter.EndList("Views");
        }

        /// <summary>
        /// Renders the view and names its image from the view name, or from the view id value when
        /// the name is longer than 20 characters. The prefix and the view's entity id are added.
        /// Prefix ill, view Front and id 17 give ill-Front-17.png, returned as
        /// viewimages/ill-Front-17.png.
        /// </summary>
        private string SaveImageGetSource(IViewImageGenerator generator, INamedView view, string prefix, MbeWebComponent mbeWebComponent)
        {
            if (generator == null)
                return null;

            using (var image = generator.GenerateImage(view))
            {
                string viewName = view.Name.Length > 20 ? view.ViewId.Id.ToString() : view.Name;
                string baseViewName = prefix.Length > 0 ? prefix + "-" + viewName : viewName;
                return SaveImageGetSource(image, baseViewName, view.Id.ToString(provider: CultureInfo.InvariantCulture), mbeWebComponent);
            }
        }

        /// <summary>
        /// Saves the bitmap as png under viewimages and returns the folder-relative path used in
        /// the JSON. The file name runs through MakeValidFileName before both the save and the
        /// returned path, so the two agree. A null bitmap returns an empty string.
        /// </summary>
        private string SaveImageGetSource(Bitmap image, string baseName, string baseNameSuffix, MbeWebComponent mbeWebComponent)
        {
            if (image == null)
                return "";

            var viewImageFolder = Path.Combine(GetComponentDir(mbeWebComponent), "viewimages");
            Directory.CreateDirectory(viewImageFolder);

            string viewImageName = (baseName + "-" + baseNameSuffix + ".png").MakeValidFileName();
            image.Save(Path.Combine(viewImageFolder, viewImageName), ImageFormat.Png);

            // Assume that the web app knows about the name of the image folder name "viewimages".
            string viewImageUrl = Path.GetFileName(viewImageFolder) + "/" + viewImageName;
            return viewImageUrl;
        }

        /// <summary>
        /// Writes one entity collection. In hashed output it is an object keyed by entity id: view
        /// occurrences go through WriteChildViewOccurrence, and part occurrences with a positive
        /// legacy body id get a sibling entry. Bodies also gets the legacy placeholders, and
        /// Occurrences also gets the user-defined views. Other versions write a plain list of
        /// itemName objects without these extras.
        /// </summary>
        private void FormatEntities(IGenericFormatter formatter, string collectionElementName, string itemName, IEnumerable collection,
            Action<IGenericFormatter, ICadEntity> action, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            var product = cadDocument.GetProduct();

            if (version == PublishedDataOutputVersion.Hashed)
            {
                // Defines an object with properties for each segment where the property name
                // is a string (number as string to allow non-sequential numbering and enough
                // precision in JS) of the id and where the property value is the entity, or an
                // object with the entity under the property 'entity'
                formatter.StartObject(collectionElementName);
                // Every element must be an ICadEntity, because the foreach casts each one.
                foreach (ICadEntity entity in collection)
                {
                    var nodeName = entity.Id.ToString(provider: CultureInfo.InvariantCulture);
                    var childViewOccurrence = entity as ICadViewOccurrence;
                    if (childViewOccurrence != null)
                    {
                        WriteChildViewOccurrence(childViewOccurrence.Parent, formatter, childViewOccurrence, nodeName, childViewOccurrence.View,
                            occurrenceIdToSubTreeMap: occurrenceIdToSubTreeMap);
                    }
                    else
                    {
                        formatter.StartObject(nodeName, entity.Id);
                        action.Invoke(formatter, entity);
                        formatter.EndObject(nodeName);

                        // If this part occurrence will be a supports-legacy body, write it and container out
                        var partOccurrenceEntity = entity as ICadPartOccurrence;
                        // FormatOccurrence lists this same id as the body node of a part
                        // occurrence with no body nodes, and this sibling entry is what that id
                        // refers to.
                        if (partOccurrenceEntity != null && partOccurrenceEntity.BodyOccurrenceIdToSupportLegacyStylePartOccurrence>0)
                        {
                            formatter.StartObject(partOccurrenceEntity.BodyOccurrenceIdToSupportLegacyStylePartOccurrence.ToString(provider: CultureInfo.InvariantCulture), partOccurrenceEntity.BodyOccurrenceIdToSupportLegacyStylePartOccurrence);
                            FormatBodyOccurrenceForLegacyPartOccurrence(formatter, partOccurrenceEntity);
                            formatter.EndObject(partOccurrenceEntity.BodyOccurrenceIdToSupportLegacyStylePartOccurrence.ToString(provider: CultureInfo.InvariantCulture));
                        }
                    }
                }

                if (collectionElementName == "Bodies")
                {
                    foreach (var bodyForLegacyPart in bodyToSupportLegacyStylePartList)
                    {
                        formatter.StartObject(bodyForLegacyPart.Id.ToString(provider: CultureInfo.InvariantCulture), bodyForLegacyPart.Id);
                        bodyForLegacyPart.FormatBodyForLegacyPart(formatter);
                        formatter.EndObject(bodyForLegacyPart.Id.ToString(provider: CultureInfo.InvariantCulture));
                    }
                }

                // Write the user defined views.
                if (collectionElementName == "Occurrences")
                {
                    foreach (var view in product.UserDefinedViews)
                    {
                        // A null child occurrence and name make WriteChildViewOccurrence create an
                        // occurrence for the view under the root and key it by that occurrence's
                        // id.
                        WriteChildViewOccurrence(product.RootOccurrenceForExport, formatter, null, null, view, occurrenceIdToSubTreeMap);
                    }
                }

                formatter.EndObject(collectionElementName);
            }
            else
            {
                formatter.StartList(collectionElementName);
                foreach (ICadEntity entity in collection)
                {
                    formatter.StartObject(itemName, entity.Id);
                    action.Invoke(formatter, entity);
                    formatter.EndObject(itemName);
                }
                formatter.EndList(collectionElementName);
            }
        }

        /// <summary>
        /// Collects the section cap geometry of every view, in view order, into one list.
        /// </summary>
        private List<ICadEntity> GetSectionCapsCollection()
        {
            var product = cadDocument.GetProduct();
            var sectionCaps = new List<ICadEntity>();
            foreach (var view in product.Views)
            {
                foreach (ICadSupplementalGeometry sectionCap in view.SectionCapGeometry)
                    sectionCaps.Add(sectionCap);
            }
            return sectionCaps;
        }

        /// <summary>
        /// Returns the palette index of an equal colour, or appends the colour and returns its new
        /// index. Red, then blue, then red again gives 0, 1, 0. The search is linear and uses the
        /// colour's Equals.
        /// </summary>
        private int GetSharedColorIndex(Color4f color)
        {
            int index = sharedColors.IndexOf(color);
            if (index != -1)
                return index;
            sharedColors.Add(color);
            return sharedColors.Count - 1;
        }
        /// <summary>
        /// Without a table, each animation becomes a row with its index and name and no cells.
        /// </summary>
        private void FormatWorkInstructionOriginal(IGenericFormatter formatter, IEnumerable<IEvaluatedAnimationSequence> animations)
        {
            int animationIndex = 0;
            foreach (var animation in animations)
            {
                FormatWorkInstructionTableRow(formatter, table: null, row: null, optionalAttributes: new[]
                {
                    new KeyValuePair<string, object>("animationIndex", animationIndex),
                    new KeyValuePair<string, object>("animationDescription", animation.Name)
                }, optionalAnimationIndexes: null);
                animationIndex++;
            }
        }

        /// <summary>
        /// A row appears once for each animation bound to it, and not at all when none is. If
        /// animations 0 and 3 point at the first row, that row yields two rows carrying indices 0
        /// and 3.
        /// </summary>
        private void FormatWorkInstructionTableOriginal(IGenericFormatter formatter, IList<IEvaluatedAnimationSequence> animations)
        {
            foreach (DataRow row in workInstructionTable.Rows)
            {
                var animationIndexList = GetAnimationSequenceIndices(row: row, animations: animations);
                foreach (int animationIndex in animationIndexList)
                {
                    var animationName = animations[animationIndex].Name;
                    FormatWorkInstructionTableRow(formatter, table: workInstructionTable, row: row, optionalAttributes: new[]
                    {
                        new KeyValuePair<string, object>("animationIndex", animationIndex),
                        new KeyValuePair<string, object>("animationDescription", animationName)
                    }, optionalAnimationIndexes: null);
                }
            }
        }

        /// <summary>
        /// Writes the WorkInstructions table with each row once and a list of its animation
        /// indices. It then writes scene info per key and the occurrence ids assigned to each step.
        /// Those two later objects are written whether or not a table exists.
        /// </summary>
        private void FormatWorkInstructionTableNew(IGenericFormatter formatter, IList<IEvaluatedAnimationSequence> animations)
        {
            var product = cadDocument.GetProduct();
            formatter.StartObject("WorkInstructions");
            formatter.AddObjectProperty("__TYPE__", "table", "table");
            formatter.AddObjectProperty("TableName", workInstructionTableName, workInstructionTableName);
            FormatTableHeader(formatter, dataTable: workInstructionTable, forDataComponent: false);
            if (formatter.SupportsLists)
                formatter.StartList("rows");
            
            if (workInstructionTable != null)
            {
                // Inverts the animation-to-row links: animations 0 and 2 pointing at row A give
                // row A the list 0, 2.
                var rowToAnimationsMap = new ListMap<DataRow, int>(animations.Count);
                for (int animationIndex = 0; animationIndex < animations.Count; animationIndex++)
                {
                    IEvaluatedAnimationSequence animationSequence = animations[animationIndex];
                    if (animationSequence.WorkInstructionRow != null)
                    {
                        rowToAnimationsMap.Add(key: animationSequence.WorkInstructionRow, animationIndex);
                    }
                }

                foreach (DataRow row in workInstructionTable.Rows)
                {
                    FormatWorkInstructionTableRow(formatter, table: workInstructionTable, row: row, optionalAttributes: null, optionalAnimationIndexes: rowToAnimationsMap.GetList(key: row));
                }
            }

            if (formatter.SupportsLists)
                formatter.EndList("rows");
            formatter.EndObject("WorkInstructions");

            formatter.StartObject("WorkInstructionSceneInfo");
            // Each scene key gets its camera, its visible non-deleted child occurrences, and its
            // placement and colour overrides; no opacity list is passed here.
            foreach (var sceneInfoPair in product.ProcessPlanning.AdditionalSceneInfoCollection)
            {
                formatter.StartObject(sceneInfoPair.Key.ToString());
                formatter.StartObject("Camera");
                AddCameraProperties(formatter, sceneInfoPair.Value.CameraSettings);
                formatter.EndObject("Camera");
                formatter.StartList("VisibleChildOccurrenceIds");
                foreach (var occurrence in sceneInfoPair.Value.VisibleChildOccurrences.Where(o => !o.IsDeleted))
                {
                    formatter.AddBareListItem(occurrence.Id, occurrence.Id.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("VisibleChildOccurrenceIds");
                WritePlacementList(formatter, sceneInfoPair.Value.PlacementInfo.Select(kv => new KeyValuePair<ICadEntity, PlacementInfo>(kv.Key, kv.Value)));
                WriteColorList(formatter, sceneInfoPair.Value.ColorInfo.Select(kv => new KeyValuePair<ICadEntity, Color4f>(kv.Key, kv.Value)));
                formatter.EndObject(sceneInfoPair.Key.ToString());
            }
            formatter.EndObject("WorkInstructionSceneInfo");

            formatter.StartObject("WorkInstructionStepAssignments");
            // Lookup set of every product occurrence. A step assignment naming any other
            // non-deleted occurrence stops the export with an exception.
            var occurrenceMap = product.Occurrences.ToDictionary(o => o, o => o);
            foreach (var stepAssignments in product.ProcessPlanning.StepAssignments)
            {
                var key = stepAssignments.Key;
                var value = stepAssignments.Value;
                var occurrenceIds = new List<int>();
                foreach (var item in value)
                {
                    var occurrence = item.Item1;
                    // Deleted occurrences are dropped from the step's list.
                    if (!occurrence.IsDeleted)
                    {
                        var result = item.Item2;
                        if (!occurrenceMap.ContainsKey(occurrence))
                        {
                            throw new Exception("Process plan occurrence not found in export document!");
                        }
                        var id = occurrence.Id;
                        // The sign carries the assignment's boolean: occurrence 57 with false is
                        // written as -57.
                        if (result == false)
                            id *= -1;
                        occurrenceIds.Add(id);
                    }
                }
                formatter.StartObject(key.ToString());
                AddNumericList(formatter, "OccurrenceIds", occurrenceIds);
                formatter.EndObject(key.ToString());
            }
            formatter.EndObject("WorkInstructionStepAssignments");
        }


        /// <summary>
        /// Returns the positions of every animation whose row is the given row. DataRow.Equals is
        /// reference equality, so only the same row instance matches.
        /// </summary>
        private static IEnumerable<int> GetAnimationSequenceIndices(DataRow row, IEnumerable<IEvaluatedAnimationSequence> animations)
        {
            var result = new List<int>();
            int index = 0;
            foreach (var animation in animations)
            {
                if (row.Equals(animation.WorkInstructionRow))
                    result.Add(index);
                ++index;
            }
            return result;
        }

        /// <summary>
        /// Writes one occurrence, then recurses through assembly children, nesting them under
        /// Occurrences. A deleted occurrence is skipped together with its whole subtree. The
        /// GD&amp;T, supplemental and view child lists are always present, possibly empty, and the
        /// Occurrences list is empty for parts.
        /// </summary>
        private void FormatOccurrenceNode(IGenericFormatter formatter, ICadComponentOccurrence occurrence, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            if (occurrence.IsDeleted)
                return;

            formatter.StartObject("Occurrence", occurrence.Id);
            FormatOccurrence(formatter, occurrence);
            WriteChildOccurrences(formatter, "GdtAnnotations", "Gdt", occurrence.GdtNodes);
            WriteChildOccurrences(formatter, "Supplementals", "Supplemental", occurrence.SupplementalGeometryNodes);
            WriteChildViewOccurrences(occurrence, formatter, "Views", "View", occurrence.ViewNodes, occurrenceIdToSubTreeMap);
            formatter.StartList("Occurrences");

            var parentOccurrence = occurrence as ICadAssemblyOccurrence;
            if (parentOccurrence != null)
            {
                foreach (ICadComponentOccurrence node in parentOccurrence.Nodes)
                {
                    FormatOccurrenceNode(formatter, node, occurrenceIdToSubTreeMap);
                }
            }
            formatter.EndList("Occurrences");
            formatter.EndObject("Occurrence");
        }

        /// <summary>
        /// Child collection elements must be ICadChildOccurrence; deleted ones are skipped.
        /// </summary>
        private void WriteChildOccurrences(IGenericFormatter formatter, string listName, string objectName, IEnumerable childCollection)
        {
            formatter.StartList(listName);
            foreach (ICadChildOccurrence childOccurrence in childCollection)
            {
                if (!childOccurrence.IsDeleted)
                {
                    formatter.StartObject(objectName, childOccurrence.Id);
                    FormatOccurrence(formatter, childOccurrence);
                    formatter.EndObject(objectName);
                }
            }
            formatter.EndList(listName);
        }

        /// <summary>
        /// At the root, the user-defined views come first, as view occurrences created on the fly.
        /// They are followed by the non-deleted view occurrences of this node.
        /// </summary>
        private void WriteChildViewOccurrences(ICadComponentOccurrence parent, IGenericFormatter formatter, string listName, string objectName,
            IEnumerable<ICadViewOccurrence> childCollection, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            var product = cadDocument.GetProduct();
            formatter.StartList(listName);
            if (parent == product.RootOccurrenceForExport)
            {
                // Write the user defined views.
                foreach (var view in product.UserDefinedViews)
                {
                    WriteChildViewOccurrence(parent, formatter, null, objectName, view, occurrenceIdToSubTreeMap);
                }
            }

            foreach (ICadViewOccurrence childOccurrence in childCollection)
            {
                if (!childOccurrence.IsDeleted)
                {
                    WriteChildViewOccurrence(parent, formatter, childOccurrence, objectName, childOccurrence.View, occurrenceIdToSubTreeMap);
                }
            }
            formatter.EndList(listName);
        }

        /// <summary>
        /// Writes one view occurrence. Without one, an occurrence is created for the view under the
        /// root, the view is used unchanged, and hashed output keys it by the new id. With one, the
        /// view is transformed relative to the parent occurrence. Camera and clipping planes are
        /// written only for list-capable formatters, followed by the occurrence fields and the
        /// view's visibility, placement, colour, cap and clipping lists.
        /// </summary>
        private void WriteChildViewOccurrence(ICadComponentOccurrence parent, IGenericFormatter formatter,
            ICadViewOccurrence childOccurrence, string objectName, INamedView originalView,
            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            var product = cadDocument.GetProduct();
            
            var view = originalView;

            if (childOccurrence == null)
            {
                childOccurrence = product.CreateViewOccurrence(originalView, product.RootOccurrenceForExport);
                if (version == PublishedDataOutputVersion.Hashed)
                    objectName = childOccurrence.Id.ToString(provider: CultureInfo.InvariantCulture);
            }
            else
            {
                view = originalView.TransformWithRespectToOwnerOccurrence(parent: parent, product: product);
            }

            formatter.StartObject(objectName, childOccurrence.Id);
            if (formatter.SupportsLists)
            {
                AddCameraProperties(formatter, view);
                var clippingPlanes = view.ClippingPlanes.ToArray();
                var numberOfClippingPlanes = clippingPlanes.Length;
                if (numberOfClippingPlanes > 0)
                {
                    // The margin is written only when clipping information exists and at least one
                    // plane does.
                    if (view.ClippingPlaneInfo != null)
                    {
                        formatter.AddObjectProperty("margin", view.ClippingPlaneInfo.margin, view.ClippingPlaneInfo.margin.ToString(provider: CultureInfo.InvariantCulture));
                    }
                    formatter.StartList("clippingPlanes");
                    for (int i = 0; i < numberOfClippingPlanes; i++)
                    {
                        formatter.StartObject("plane");
                        // Each plane is written as a point p and a normal n, both as numeric
                        // lists.
                        formatter.StartList("p");
                        foreach (double number in clippingPlanes[i].PointOnPlane.ToDoubles())
                        {
                            formatter.AddBareListItem(number, number.ToString(provider: CultureInfo.InvariantCulture));
                        }
                        formatter.EndList("p");
                        formatter.StartList("n");
                        foreach (double number in clippingPlanes[i].NormalVector.ToDoubles())
                        {
                            formatter.AddBareListItem(number, number.ToString(provider: CultureInfo.InvariantCulture));
                        }
                        formatter.EndList("n");
                        formatter.EndObject("plane");
                    }
                    formatter.EndList("clippingPlanes");
                }
            }
            FormatOccurrence(formatter, childOccurrence);
            FormatViewVisibleAndPlacementAndColorLists(formatter, view, occurrenceIdToSubTreeMap);
            FormatViewVisibleSectionCaps(formatter, view);
            FormatViewDisabledClippingOccurrenceIds(formatter, view);
            formatter.EndObject(objectName);
        }

        /// <summary>
        /// Evaluates the view against the product, then writes the visible occurrences, placement
        /// overrides, colour and opacity overrides, and flashing entities. Nothing is written for
        /// formatters without lists.
        /// </summary>
        private void FormatViewVisibleAndPlacementAndColorLists(IGenericFormatter formatter, INamedView view,
            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            var product = cadDocument.GetProduct();
            if (formatter.SupportsLists)
            {
                var evaluatedView = product.GenerateEvaluatedNamedView(view, occurrenceIdToSubTreeMap);
                formatter.StartList("VisibleIds");
                foreach (var occurrenceVisibility in evaluatedView.GetOnlyFullyVisibleOccurrences())
                {
                    ICadEntity occurrence = occurrenceVisibility.Key;
                    int occurrenceEntityId = occurrence.Id;
                    // A part occurrence whose visibility value is not true is written with a
                    // negated id, so occurrence 12 becomes -12. Other entity types keep positive
                    // ids.
                    bool isWholeDraw = occurrenceVisibility.Value != true && occurrence.TypeOfEntity == EntityType.PartOccurrence;
                    if (isWholeDraw)
                        occurrenceEntityId = occurrenceEntityId * -1;
                    formatter.AddBareListItem(occurrenceEntityId, occurrenceEntityId.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("VisibleIds");
                WritePlacementList(formatter, evaluatedView.GetPlacement());
                WriteColorList(formatter, evaluatedView.GetAllColorOverrides(), evaluatedView.GetAllOpacityOverrides());
                WriteFlashingList(formatter, evaluatedView.GetAllFlash());
            }
        }

        /// <summary>
        /// Multiplies the coordinate system by the placement and writes the product only when it is
        /// not an exact identity, so an unmoved entity has no entry.
        /// </summary>
        private void WritePlacementList(IGenericFormatter formatter, IEnumerable<KeyValuePair<ICadEntity, PlacementInfo>> placement)
        {
            formatter.StartList("Placement");
            foreach (var item in placement)
            {
                var matrix = item.Value.CoordinateSystem.Multiply(item.Value.Placement);
                if (!matrix.IsIdentityNoTolerance())
                {
                    formatter.StartObject("p");
                    formatter.AddObjectProperty("id", item.Key.Id, item.Key.Id.ToString(provider: CultureInfo.InvariantCulture));
                    FormatMatrixAsList(formatter, matrix, "m");
                    formatter.EndObject("p");
                }
            }
            formatter.EndList("Placement");
        }

        /// <summary>
        /// Colour overrides are written first, with four channels and an eight-digit hex. Opacity
        /// overrides follow as separate entries in the same Color list, with a single-value rgb and
        /// a hex of six zeros plus alpha, so 0.5 gives #0000007F. An entity with both overrides
        /// appears twice.
        /// </summary>
        private void WriteColorList(IGenericFormatter formatter, IEnumerable<KeyValuePair<ICadEntity, Color4f>> color,
            IEnumerable<KeyValuePair<ICadEntity, float>> opacity = null)
        {
            formatter.StartList("Color");
            foreach (var item in color)
            {
                formatter.StartObject("c");
                var entity = item.Key;
                formatter.AddObjectProperty("id", entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));
                formatter.StartObject("color");
                formatter.StartList("rgb");
                formatter.AddBareListItem(item.Value.R, item.Value.R.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddBareListItem(item.Value.G, item.Value.G.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddBareListItem(item.Value.B, item.Value.B.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddBareListItem(item.Value.A, item.Value.A.ToString(provider: CultureInfo.InvariantCulture));
                formatter.EndList("rgb");

                // Same truncating hex encoding as the animation frame colours, in R, G, B, A
                // order.
                string hex = "#" + 
                    ((int)(item.Value.R * 255f)).ToString("X2", CultureInfo.InvariantCulture) +
                    ((int)(item.Value.G * 255f)).ToString("X2", CultureInfo.InvariantCulture) + 
                    ((int)(item.Value.B * 255f)).ToString("X2", CultureInfo.InvariantCulture) + 
                    ((int)(item.Value.A * 255f)).ToString("X2", CultureInfo.InvariantCulture);

                formatter.AddObjectProperty("hex", hex, hex);
                formatter.EndObject("color");
                formatter.EndObject("c");
            }

            if (opacity != null)
            {
                foreach (var item in opacity)
                {
                    formatter.StartObject("c");
                    var entity = item.Key;
                    formatter.AddObjectProperty("id", entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));
                    formatter.StartObject("color");
                    formatter.StartList("rgb");
                    formatter.AddBareListItem(item.Value, item.Value.ToString(provider: CultureInfo.InvariantCulture));
                    formatter.EndList("rgb");
                    string hex = "#000000" + ((int)(item.Value * 255f)).ToString("X2", CultureInfo.InvariantCulture);
                    formatter.AddObjectProperty("hex", hex, hex);
                    formatter.EndObject("color");
                    formatter.EndObject("c");
                }
            }

            formatter.EndList("Color");
        }

        private void WriteFlashingList(IGenericFormatter formatter, IEnumerable<ICadEntity> flashing)
        {
            formatter.StartList("Flashing");
            foreach (ICadEntity entity in flashing)
            {
                formatter.AddBareListItem(entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));
            }
            formatter.EndList("Flashing");
        }

        /// <summary>
        /// The matrix is copied into a fresh Matrix4x4 before its values are listed.
        /// </summary>
        private void FormatMatrixAsList(IGenericFormatter formatter, Matrix4x4 m, string listName)
        {
            var matrix = new Matrix4x4();
            matrix.Set(m);
            AddNumericList(formatter, listName, matrix.ToDoubles());
        }

        /// <summary>
        /// Lists the ids of the view's section caps, for list-capable formatters only.
        /// </summary>
        private void FormatViewVisibleSectionCaps(IGenericFormatter formatter, INamedView view)
        {
            if (formatter.SupportsLists)
            {
                formatter.StartList("VisibleSectionCapIds");
                foreach(ICadSupplementalGeometry sectionCap in view.SectionCapGeometry)
                {
                    formatter.AddBareListItem(sectionCap.Id, sectionCap.Id.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("VisibleSectionCapIds");
            }
        }

        /// <summary>
        /// Written only for list-capable formatters, and only when the view has clipping
        /// information with at least one disabled occurrence.
        /// </summary>
        private void FormatViewDisabledClippingOccurrenceIds(IGenericFormatter formatter, INamedView view)
        {
            if (formatter.SupportsLists && view.ClippingPlaneInfo != null && view.ClippingPlaneInfo.disabledClippingOccurrenceIds.Count > 0)
            {
                formatter.StartList("DisabledClippingOccurrenceIds");
                foreach (int entityId in view.ClippingPlaneInfo.disabledClippingOccurrenceIds)
                {
                    formatter.AddBareListItem(entityId, entityId.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("DisabledClippingOccurrenceIds");
            }
        }

        /// <summary>
        /// Writes the name, id and type, then the attributes; the optional filter, wrapper flag and
        /// data component flag pass straight through to AddEntityAttributes.
        /// </summary>
        private void FormatEntity(IGenericFormatter formatter, ICadEntity entity, Func<IDynamicAttributeType, bool> filterAttributeFunc = null,
            bool wantAttributeObject = true, bool forDataComponent = false)
        {
            FormatCommonEntityProperties(formatter, entity);
            AddEntityAttributes(formatter, entity, filterAttributeFunc, wantAttributeObject, forDataComponent);
        }

        /// <summary>
        /// Generated section caps also record the part occurrence they cap.
        /// </summary>
        private void FormatCommonEntityProperties(IGenericFormatter formatter, ICadEntity entity)
        {
            var name = entity.GetEntityName(existingViewNames);

            formatter.AddObjectProperty("name", name, name);
            formatter.AddObjectProperty("cadEntityId", entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("typeOfEntity", entity.TypeOfEntity, entity.TypeOfEntity.ToString());

            var supplemental = entity as ICadSupplementalGeometry;
            if (supplemental != null && supplemental.IsGeneratedCap)
            {
                formatter.AddObjectProperty("partOccurrenceId", supplemental.SectionCapPartOccurrenceId, supplemental.SectionCapPartOccurrenceId.ToString(provider: CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes an occurrence's identity and links. Component occurrences get componentId and an
        /// optional instanceId; parts also get an override colour index and their body node ids.
        /// Any other entity must be an ICadChildOccurrence and gets referencedId. parentId is added
        /// only in hashed output, and the type and attributes close the entry.
        /// </summary>
        private void FormatOccurrence(IGenericFormatter formatter, ICadEntity entity)
        {
            var name = entity.GetEntityName(existingViewNames);

            formatter.AddObjectProperty("name", name, name);
            formatter.AddObjectProperty("cadEntityId", entity.Id, entity.Id.ToString(provider: CultureInfo.InvariantCulture));

            var occurrence = entity as ICadComponentOccurrence;
            if (occurrence != null)
            {
                if (occurrence.Parent != null && version == PublishedDataOutputVersion.Hashed)
                {
                    formatter.AddObjectProperty("parentId", occurrence.Parent.Id, occurrence.Parent.Id.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.AddObjectProperty("componentId", occurrence.DagComponent.Id, occurrence.DagComponent.Id.ToString(provider: CultureInfo.InvariantCulture));
                if (occurrence.Instance != null)
                {
                    int instanceId = occurrence.Instance.Id;
                    formatter.AddObjectProperty("instanceId", instanceId, instanceId.ToString(provider: CultureInfo.InvariantCulture));
                }
                var part = occurrence as ICadPartOccurrence;
                if (part != null)
                {
                    if (part.OverrideColor != null)
                    {
                        int colorIndex = GetSharedColorIndex(part.OverrideColor);
                        formatter.AddObjectProperty("overrideColor", colorIndex, colorIndex.ToString(provider: CultureInfo.InvariantCulture));
                    }
                    formatter.StartList("partBodyNodes");
                    // A part with no body nodes lists its placeholder body occurrence id instead,
                    // which FormatEntities writes as a sibling entry in hashed output.
                    if (part.BodyNodesCount == 0)
                    {
                        formatter.AddBareListItem(part.BodyOccurrenceIdToSupportLegacyStylePartOccurrence, part.BodyOccurrenceIdToSupportLegacyStylePartOccurrence.ToString(provider: CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        foreach (var bodyNode in part.BodyNodes)
                        {
                            formatter.AddBareListItem(bodyNode.Id, bodyNode.Id.ToString(provider: CultureInfo.InvariantCulture));
                        }
                    }

                    formatter.EndList("partBodyNodes");
                }
            }
            else
            {
                // child occurrence
                var childOccurrence = (ICadChildOccurrence)entity;
                if (childOccurrence.Parent != null && version == PublishedDataOutputVersion.Hashed)
                {
                    formatter.AddObjectProperty("parentId", childOccurrence.Parent.Id, childOccurrence.Parent.Id.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.AddObjectProperty("referencedId", childOccurrence.ReferencedEntity.Id, childOccurrence.ReferencedEntity.Id.ToString(provider: CultureInfo.InvariantCulture));
            }

            formatter.AddObjectProperty("typeOfEntity", entity.TypeOfEntity, entity.TypeOfEntity.ToString());
            AddEntityAttributes(formatter, entity, filterAttributeFunc: null, wantAttributeObject: true, forDataComponent: false);
        }

        /// <summary>
        /// Writes the placeholder body occurrence of a part occurrence. Its parent is the part
        /// occurrence itself, it references the part's component and has the legacy body type. It
        /// repeats the part occurrence's name and attributes.
        /// </summary>
        private void FormatBodyOccurrenceForLegacyPartOccurrence(IGenericFormatter formatter,
            ICadPartOccurrence partOccurrence)
        {
            var name = partOccurrence.GetEntityName(existingViewNames);
           
            formatter.AddObjectProperty("name", name, name);
            formatter.AddObjectProperty("cadEntityId", partOccurrence.BodyOccurrenceIdToSupportLegacyStylePartOccurrence, partOccurrence.BodyOccurrenceIdToSupportLegacyStylePartOccurrence.ToString(provider: CultureInfo.InvariantCulture)); // set to the "body" version of this part occurrence which is calculated with 100M offset from the "part" version
            formatter.AddObjectProperty("parentId", partOccurrence.Id, partOccurrence.Id.ToString(provider: CultureInfo.InvariantCulture)); // set to the actual part occurrence
            formatter.AddObjectProperty("referencedId", partOccurrence.DagComponent.Id, partOccurrence.DagComponent.Id.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddObjectProperty("typeOfEntity", EntityType.LegacyStyleBodyOccurrence, EntityType.LegacyStyleBodyOccurrence.ToString());
            AddEntityAttributes(formatter, partOccurrence, filterAttributeFunc: null, wantAttributeObject: true, forDataComponent: false);

        }

        /// <summary>
        /// Writes the min and max corners as three-value lists.
        /// </summary>
        private static void AddBoundingBox(IGenericFormatter formatter, BBox bBox)
        {
            formatter.StartObject("bBox");
            formatter.StartList("min");
            formatter.AddBareListItem(bBox.Min.X, bBox.Min.X.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddBareListItem(bBox.Min.Y, bBox.Min.Y.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddBareListItem(bBox.Min.Z, bBox.Min.Z.ToString(provider: CultureInfo.InvariantCulture));
            formatter.EndList("min");
            formatter.StartList("max");
            formatter.AddBareListItem(bBox.Max.X, bBox.Max.X.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddBareListItem(bBox.Max.Y, bBox.Max.Y.ToString(provider: CultureInfo.InvariantCulture));
            formatter.AddBareListItem(bBox.Max.Z, bBox.Max.Z.ToString(provider: CultureInfo.InvariantCulture));
            formatter.EndList("max");
            formatter.EndObject("bBox");
        }

        // Needed by GD&T entities because their visual representation shape is to be made up of
        // primitives, not triangles
        private void AddPrimitivesBoundingBox(IGenericFormatter formatter, Primitives primitives)
        {
            // Every vertex of the primitives is added into a newly constructed box; with no
            // vertices, the box stays in its constructed state.
            var boundingBox = new BBox();
            foreach (ImmutablePrimitiveCoord coord in primitives.Vertices)
            {
                boundingBox.Add(new Vector3d(coord.ToPoint3d()));
            }
            AddBoundingBox(formatter, boundingBox);
        }

        /// <summary>
        /// Writes a part's geometry fields: its default colour palette index, the body id list, and
        /// a partMesh holding the part id as mesh id plus a bounding box. A part with no bodies
        /// gets a placeholder body id, recorded for the Bodies collection. Otherwise each body id
        /// is listed and the mesh box is grown by each body's mesh box.
        /// </summary>
        private void FormatComponentAsBinary(IGenericFormatter formatter, ICadPart part)
        {
            int colorIndex = GetSharedColorIndex(part.DefaultColor);
            formatter.AddObjectProperty("color", colorIndex, colorIndex.ToString(provider: CultureInfo.InvariantCulture));

            var meshBbox = part.GetMesh().GetBBox();

            // An empty part box is replaced by the mesh box, which changes the part itself, and
            // the change is reported on the console.
            if (part.BBox.IsEmpty() && !meshBbox.IsEmpty())
            {
                part.BBox = meshBbox;
                Console.WriteLine("Updating empty bbox of part with ID " + part.Id + " with non-empty bbox from its mesh.");
            }

            formatter.StartList("partBodies");
            if (part.BodiesCount == 0)
            {
                // Part 42 gives 100000042. Ids above 2047483647 push the sum past int range, where
                // it wraps.
                int legacyBodyId = 100000000 + part.Id;  // magic number M based on actual part ID
                formatter.AddBareListItem(legacyBodyId, legacyBodyId.ToString(provider: CultureInfo.InvariantCulture));
                var bodyForLegacyPart = new BodyToSupportLegacyStylePartData(legacyBodyId, part.BBox);
                bodyToSupportLegacyStylePartList.Add(bodyForLegacyPart);
            }
            else // component with bodies
            {
                foreach (ICadBody body in part.Bodies)
                {
                    var triangleMeshBox = body.GetMesh().GetBBox();
                    formatter.AddBareListItem(body.Id, body.Id.ToString(provider: CultureInfo.InvariantCulture));
                    meshBbox.Add(triangleMeshBox);
                }
            }
            formatter.EndList("partBodies");

            formatter.StartObject("partMesh");
            formatter.AddObjectProperty("meshId", part.Id, part.Id.ToString(provider: CultureInfo.InvariantCulture));
            // For a part without bodies, this box is the part mesh's box alone, since no body
            // boxes are added.
            AddBoundingBox(formatter, meshBbox);
            formatter.EndObject("partMesh");
        }

        /// <summary>
        /// Parts with geometry get their geometry fields first. Every component, which must be an
        /// ICadDagComponent, then gets its common properties, a useCount unless that attribute is
        /// deleted, and its attributes.
        /// </summary>
        private void FormatComponent(IGenericFormatter formatter, ICadEntity entity)
        {
            var part = entity as ICadPart;
            if (part != null && part.HasGeometry)
            {
                FormatComponentAsBinary(formatter, part);
            }

            var component = (ICadDagComponent)entity;
            
            FormatCommonEntityProperties(formatter, entity);
            if (!component.IsAttributeDeleted(StandardAttributeIds.UseCount))
            {
                int postDeleteUseCount = component.PostDeleteUseCount;

                formatter.AddObjectProperty("useCount", postDeleteUseCount, postDeleteUseCount.ToString(provider: CultureInfo.InvariantCulture));
            }
            AddEntityAttributes(formatter, entity, filterAttributeFunc: null, wantAttributeObject: true, forDataComponent: false);
        }

        /// <summary>
        /// A non-body entity leaves its entry empty.
        /// </summary>
        private void FormatPartBody(IGenericFormatter formatter, ICadEntity entity)
        {
            var body = entity as ICadBody;
            if (body == null)
            {
                return;
            }

            FormatCommonEntityProperties(formatter, entity);

            BBox bBox = body.GetMesh().GetBBox();

            formatter.AddObjectProperty("meshId", body.Id, body.Id.ToString(provider: CultureInfo.InvariantCulture));
            AddBoundingBox(formatter, bBox);
            AddEntityAttributes(formatter, entity, filterAttributeFunc: null, wantAttributeObject: true, forDataComponent: false);
        }

        /// <summary>
        /// The instance transform comes first, then the common properties, the referenced component
        /// id and the attributes.
        /// </summary>
        private void FormatInstance(IGenericFormatter formatter, ICadEntity entity)
        {
            var ins = (ICadInstance)entity;
            formatter.StartList("transform");
            foreach (double number in ins.Transform.ToDoubles())
            {
                formatter.AddBareListItem(number, number.ToString(provider: CultureInfo.InvariantCulture));
            }
            formatter.EndList("transform");

            FormatCommonEntityProperties(formatter, entity);
            formatter.AddObjectProperty("componentId", ins.ReferencedEntity.Id, ins.ReferencedEntity.Id.ToString(provider: CultureInfo.InvariantCulture));
            AddEntityAttributes(formatter, entity, filterAttributeFunc: null, wantAttributeObject: true, forDataComponent: false);
        }

        /// <summary>
        /// Wraps the GD&amp;T entry in a Gdt object only when the formatter includes extra
        /// information. A NaN met while writing the bounding box is rethrown with the entity's
        /// name. Face, edge curve and occurrence associations follow the entity fields.
        /// </summary>
        private void FormatGdt(IGenericFormatter formatter, ICadEntity entity)
        {
            var gdt = (ICadGdtAnnotation)entity;

            if (formatter.IncludeExtraInformation)
            {
                formatter.StartObject("Gdt", gdt.Id);
            }
            try
            {
                AddPrimitivesBoundingBox(formatter, ((ICadGdtAnnotation)entity).VisualRepresentation);
            }
            catch (NaNInJsonException e)
            {
                throw new Exception("Error when creating published data: NaN value encountered as part of GD&T Entity \"" + entity.Name + "\"\n", e);
            }
            FormatEntity(formatter, entity);
            FormatGdtFaceAssociations(formatter, gdt);
            FormatGdtEdgeCurveAssociations(formatter, gdt);
            FormatGdtOccurrenceAssociations(formatter, gdt);
            if (formatter.IncludeExtraInformation)
            {
                formatter.EndObject("Gdt");
            }
        }

        /// <summary>
        /// Supplementals and section caps get a primitive bounding box plus their entity fields.
        /// </summary>
        private void FormatSupplemental(IGenericFormatter formatter, ICadEntity entity)
        {
            AddPrimitivesBoundingBox(formatter, ((ICadSupplementalGeometry)entity).VisualRepresentation);
            FormatEntity(formatter, entity);
        }

        /// <summary>
        /// Writes one assoc entry per part, each holding that part's face id list.
        /// </summary>
        private static void FormatLegacyFaceAssociations(IGenericFormatter formatter, IEnumerable<KeyValuePair<int, List<int>>> partToFaceIds)
        {
            formatter.StartList("FaceAssociations");
            foreach (var pair in partToFaceIds)
            {
                formatter.StartObject("assoc");
                formatter.AddObjectProperty("partId", pair.Key, pair.Key.ToString(provider: CultureInfo.InvariantCulture));
                formatter.StartList("faceIds");
                foreach (int face in pair.Value)
                {
                    formatter.AddBareListItem(face, face.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("faceIds");
                formatter.EndObject("assoc");
            }
            formatter.EndList("FaceAssociations");
        }


        /// <summary>
        /// Turns each face association into one entry per resolved occurrence. A non-empty
        /// breadcrumb that resolves gives exactly that occurrence; otherwise every occurrence of
        /// the parent part is used, so face 7 on a part placed three times yields three entries. An
        /// association resolving to neither is dropped.
        /// </summary>
        private void FormatGdtFaceAssociations(IGenericFormatter formatter, ICadGdtAnnotation gdt)
        {
            var product = cadDocument.GetProduct();

            // Add Face Associations from the GD&T
            var faceAssociationDataList = new List<FaceAssociationData>();

            using (var associationEnumerator = gdt.GdtAssociations.Where(a => a.EntityType == EntityType.Face).GetEnumerator())
            {
                while (associationEnumerator.MoveNext())
                {
                    var faceAssociation = associationEnumerator.Current;

                    var occurrenceNodeIds = new List<int>();

                    if (faceAssociation.OccurrenceBreadcrumb != null && faceAssociation.OccurrenceBreadcrumb.Count > 0 &&
                        product.OccurrenceByBreadcrumb(faceAssociation.OccurrenceBreadcrumb) != null)
                    {
                        occurrenceNodeIds.Add(product.OccurrenceByBreadcrumb(faceAssociation.OccurrenceBreadcrumb).Id);
                    }
                    else if (product.PartById(faceAssociation.ParentId) != null)
                    {
                        occurrenceNodeIds.AddRange(product.PartById(faceAssociation.ParentId).Occurrences.Select(occurrence => occurrence.Id));
                    }

                    faceAssociationDataList.AddRange(occurrenceNodeIds.Select(occurrenceId => new FaceAssociationData(faceAssociation.EntityId, occurrenceId)));
                }
            }

            // Write out face associations
            FormatFaceAssociations(formatter, faceAssociationDataList);
        }

        private static void FormatFaceAssociations(IGenericFormatter formatter, List<FaceAssociationData> faceAssociationDataList)
        {
            formatter.StartList("FaceAssociations");

            foreach (var faceAssociationData in faceAssociationDataList)
            {
                formatter.StartObject("assoc");
                formatter.AddObjectProperty("faceId", faceAssociationData.FaceId, faceAssociationData.FaceId.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty("partOccurrenceId", faceAssociationData.PartOccurrenceId, faceAssociationData.PartOccurrenceId.ToString(provider: CultureInfo.InvariantCulture));
                formatter.EndObject("assoc");
            }

            formatter.EndList("FaceAssociations");
        }

        private class FaceAssociationData
        {
            public FaceAssociationData(int faceId, int partOccurrenceId)
            {
                FaceId = faceId;
                PartOccurrenceId = partOccurrenceId;
            }

            public int FaceId { get; }

            public int PartOccurrenceId { get; }
        }


        /// <summary>
        /// Resolves edge curve associations the same way face associations are resolved, writing
        /// pairs of edge id and occurrence id.
        /// </summary>
        private void FormatGdtEdgeCurveAssociations(IGenericFormatter formatter, ICadGdtAnnotation gdt)
        {
            var product = cadDocument.GetProduct();
            var edgeCurveAssociationDataList = new List<EdgeCurveAssociationData>();

            using (var associationEnumerator = gdt.GdtAssociations.Where(a => a.EntityType == EntityType.EdgeCurve).GetEnumerator())
            {
                while (associationEnumerator.MoveNext())
                {
                    var edgeCurveAssociation = associationEnumerator.Current;

                    var occurrenceNodeIds = new List<int>();

                    if (edgeCurveAssociation.OccurrenceBreadcrumb != null && edgeCurveAssociation.OccurrenceBreadcrumb.Count > 0 &&
                        product.OccurrenceByBreadcrumb(edgeCurveAssociation.OccurrenceBreadcrumb) != null)
                        occurrenceNodeIds.Add(product.OccurrenceByBreadcrumb(edgeCurveAssociation.OccurrenceBreadcrumb).Id);
                    else
                    {
                        if (product.PartById(edgeCurveAssociation.ParentId) != null)
                            occurrenceNodeIds.AddRange(product.PartById(edgeCurveAssociation.ParentId).Occurrences.Select(occurrence => occurrence.Id));
                    }

                    edgeCurveAssociationDataList.AddRange(occurrenceNodeIds.Select(occurrenceId => new EdgeCurveAssociationData(edgeCurveAssociation.EntityId, occurrenceId)));
                }
            }

            FormatEdgeCurveAssociations(formatter, edgeCurveAssociationDataList);
        }

        private static void FormatEdgeCurveAssociations(IGenericFormatter formatter, List<EdgeCurveAssociationData> edgeCurveAssociationDataList)
        {
            formatter.StartList("EdgeCurveAssociations");

            foreach (var edgeCurveAssociationData in edgeCurveAssociationDataList)
            {
                formatter.StartObject("assoc");
                formatter.AddObjectProperty("edgeId", edgeCurveAssociationData.EdgeCurveId, edgeCurveAssociationData.EdgeCurveId.ToString(provider: CultureInfo.InvariantCulture));
                formatter.AddObjectProperty("partOccurrenceId", edgeCurveAssociationData.PartOccurrenceId, edgeCurveAssociationData.PartOccurrenceId.ToString(provider: CultureInfo.InvariantCulture));
                formatter.EndObject("assoc");
            }

            formatter.EndList("EdgeCurveAssociations");
        }

        private class EdgeCurveAssociationData
        {
            public EdgeCurveAssociationData(int edgeCurveId, int partOccurrenceId)
            {
                EdgeCurveId = edgeCurveId;
                PartOccurrenceId = partOccurrenceId;
            }

            public int EdgeCurveId { get; }

            public int PartOccurrenceId { get; }
        }

        /// <summary>
        /// Writes the occurrences a GD&amp;T annotation points at. Occurrence associations resolve
        /// directly, part and assembly associations expand to all their occurrences, and Union
        /// removes duplicates between the two. View occurrence and view definition associations
        /// expand to their child occurrences, or are written as themselves when they have none.
        /// </summary>
        private void FormatGdtOccurrenceAssociations(IGenericFormatter formatter, ICadGdtAnnotation gdtAnnotation)
        {
            var product = cadDocument.GetProduct();

            var occAssociationsById = gdtAnnotation.GdtAssociations.Where(a => (a.EntityType == EntityType.PartOccurrence) ||
                (a.EntityType == EntityType.ComponentOccurrence));
            var compAssociationsById = gdtAnnotation.GdtAssociations.Where(a => (a.EntityType == EntityType.Assembly) ||
                (a.EntityType == EntityType.Part));

            // Must have occurrence information to write view association
            var visibleOccurrences = occAssociationsById.Select(associationId => product.FindEntityByCoreEntityId(associationId)).Where(occ => occ != null)
                .Union(compAssociationsById.SelectMany(entity => product.GetOccurrencesForEntity(entity.EntityId)));
            // These sequences are lazy and resolve while the list below is written; associations
            // that do not resolve to an entity are skipped.
            var visibleChildOccurrences = gdtAnnotation.GdtAssociations.Where(a => (a.EntityType == EntityType.ViewOccurrence) || (a.EntityType == EntityType.ViewDefinition))
                .Select(associationId => product.FindEntityByCoreEntityId(associationId))
                .Where(occ => occ != null);

            formatter.StartList("OccurrenceAssociations");
            foreach (var associatedEntity in visibleOccurrences)
            {
                formatter.StartObject("assoc");
                formatter.AddObjectProperty("occId", associatedEntity.Id, associatedEntity.Id.ToString(provider: CultureInfo.InvariantCulture));
                formatter.EndObject("assoc");
            }
            foreach (var visibleChildOccurrence in visibleChildOccurrences)
            {
                var childOccurrences = product.GetChildOccurrencesForEntity(visibleChildOccurrence.Id).ToArray();
                if (childOccurrences.Length > 0)
                {
                    foreach (var childOccurrence in childOccurrences)
                    {
                        formatter.StartObject("assoc");
                        formatter.AddObjectProperty("occId", childOccurrence.Id, childOccurrence.Id.ToString(provider: CultureInfo.InvariantCulture));
                        formatter.EndObject("assoc");
                    }
                }
                else
                {
                    formatter.StartObject("assoc");
                    formatter.AddObjectProperty("occId", visibleChildOccurrence.Id, visibleChildOccurrence.Id.ToString(provider: CultureInfo.InvariantCulture));
                    formatter.EndObject("assoc");
                }
            }
            formatter.EndList("OccurrenceAssociations");
        }

        /// <summary>
        /// Writes the occurrence ids as a bare list under the given name.
        /// </summary>
        private static void FormatOccurrenceAssociations(string listName, IGenericFormatter formatter, IEnumerable<ICadOccurrence> occurrences)
        {
            formatter.StartList(listName);
            foreach (ICadOccurrence occurrence in occurrences)
            {
                formatter.AddBareListItem(occurrence.Id, occurrence.Id.ToString(provider: CultureInfo.InvariantCulture));
            }
            formatter.EndList(listName);
        }

        /// <summary>
        /// Writes every exportable attribute of the entity, in the order of its type's attribute
        /// array. Ignored ids, deleted or null values, GD&amp;T colour and filtered-out attributes
        /// are skipped. Hashed output writes each value as a property named by its display name
        /// inside an Attributes object. Other versions write Attribute objects with a name and
        /// system flag, plus the data type name in Binary output. wantAttributeObject false drops
        /// the outer wrapper.
        /// </summary>
        private void AddEntityAttributes(IGenericFormatter formatter, IDynamicObject entity, Func<IDynamicAttributeType, bool> filterAttributeFunc = null,
            bool wantAttributeObject = true, bool forDataComponent = false)
        {
            if (wantAttributeObject)
            {
                if (version == PublishedDataOutputVersion.Hashed)
                {
                    formatter.StartObject("Attributes");
                }
                else
                {
                    formatter.StartList("Attributes");
                }
            }

            // Throws KeyNotFoundException for a type missing from attributesToExport.
            var attributesForThisType = attributesToExport[entity.ObjectType.Id];

            var attributesToIgnore = new DynamicAttributeId[]
            {
                StandardAttributeIds.TypeOfEntity,
                StandardAttributeIds.IsDeleted,
                StandardAttributeIds.IsShownInAnImportedView,
                StandardAttributeIds.VisibleInImportedViews,
                StandardAttributeIds.PolygonCount,
                StandardAttributeIds.DocumentName, // will export DocumentPageDocumentName instead with friendlier naming
                StandardAttributeIds.DocumentPageDocumentName,
                StandardAttributeIds.DocumentPageNumber,
                StandardAttributeIds.DocumentPageImage, // don't attempt to export bitmap shifted to attribute, unsupported format type
                StandardAttributeIds.DocumentPageCount
            };

            var complexAttributeTypeScratch = new List<Type>();
            complexAttributeTypeScratch.Add(typeof (DataTable));
            complexAttributeTypeScratch.Add(typeof (XmlDocument));
            complexAttributeTypeScratch.Add(typeof (SimpleTree));
            complexAttributeTypeScratch.Add(typeof (Hyperlink));
            complexAttributeTypeScratch.Add(typeof (HyperlinkList));
            complexAttributeTypeScratch.Add(typeof (LinkingText));
            
            for (int j = 0; j < attributesForThisType.Length; j++)
            {
                var attributeType = attributesForThisType[j];
                var attributeId = attributeType.Id;

                // Bookkeeping and document page attributes are never exported.
                if (attributesToIgnore.Contains(attributeId))
                    continue;

                object value = entity.GetAttributeValue(attributeId);
                if (entity.IsAttributeDeleted(attributeId) || (value == null))
                    continue;
                // We want the Graphic object color attribute to export, but we don't want to export all GD&T objects with that attribute.
                if (attributeId == StandardAttributeIds.Color && entity.ObjectType.Id == StandardDynamicObjectTypes.GdtType.Id)
                    continue;

                if (filterAttributeFunc != null && !filterAttributeFunc(attributeType))
                    continue;

                {
                    string displayName;
                    // A duplicate-named attribute uses its generated name, the process plan gets a
                    // constant name, and all others use their display name.
                    alternateAttributeNames.TryGetValue(attributeId, out displayName);

                    if (displayName == null)
                    {
                        if (attributeId == StandardAttributeIds.ProcessPlan)
                        {
                            displayName = "selmevex_process_plan";
                        }
                        else
                        {
                            displayName = attributeType.DisplayName;
                        }
                    }
                    // Slashes become dashes, so Length/Width is written as Length-Width.
                    displayName = displayName.Replace('/', '-');

                    if (version != PublishedDataOutputVersion.Hashed)
                    {
                        formatter.StartObject("Attribute");
                        formatter.AddObjectProperty("name", displayName, displayName);
                        // The system flag's display text is T or F.
                        formatter.AddObjectProperty("sys", attributeType.IsSystemAttribute, attributeType.IsSystemAttribute ? "T" : "F");
                        if (version == PublishedDataOutputVersion.Binary)
                            formatter.AddObjectProperty("dt", attributeType.DataType.Name, attributeType.DataType.Name);
                    }
                    
                    // Tables ignore the generated name: they use the display name, or the short
                    // display name for data components.
                    if (value is DataTable)
                    {
                        displayName = attributeType.DisplayName;

                        // If this is being computed for a data component, then we don't want to use the friendly name.
                        // Prepended names are not useful, as the format is known to the front end.

                        if (forDataComponent)
                        {
                            displayName = attributeType.ShortDisplayName;
                        }
                        FormatObject(formatter, displayName, value as DataTable, forDataComponent);
                    }
                    else if (value is XmlDocument)
                        FormatObject(formatter, displayName, value as XmlDocument);
                    else if (value is SimpleTree)
                        FormatObject(formatter, displayName, value as SimpleTree);
                    else if (value is Hyperlink)
                        FormatObject(formatter, displayName, value as Hyperlink);
                    else if (value is HyperlinkList)
                        FormatObject(formatter, displayName, value as HyperlinkList);
                    else if (value is LinkingText)
                        FormatObject(formatter, displayName, value as LinkingText);
                    else if (version != PublishedDataOutputVersion.Hashed)
                        formatter.AddObjectValue(value, entity.GetAttributeValueAsText(attributeId));
                    else
                        formatter.AddObjectProperty(displayName, value, entity.GetAttributeValueAsText(attributeId));
                }
            }

            if (wantAttributeObject)
            {
                if (version == PublishedDataOutputVersion.Hashed)
                    formatter.EndObject("Attributes");
                else
                    formatter.EndList("Attributes");
            }
        }

        /// <summary>
        /// Writes a tree under its display name in hashed output, or under the formatter's XML
        /// value property name otherwise. An empty tree writes an empty object.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, SimpleTree tree)
        {
            var propertyName = version == PublishedDataOutputVersion.Hashed ? displayName : formatter.XmlValuePropertyName;
            formatter.StartObject(propertyName);
            if (tree.Root != null)
                FormatTreeNode(formatter, tree.Root);
            formatter.EndObject(propertyName);
        }

        /// <summary>
        /// Writes a hyperlink as a url-typed object under its display name.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, Hyperlink link)
        {
            formatter.StartObject(displayName);
            formatter.AddObjectProperty("__TYPE__", "url", "url");
            formatter.AddObjectProperty("href", link.Link, link.Link.ToString());
            formatter.AddObjectProperty("displayName", link.Text, link.Text);
            formatter.EndObject(displayName);
        }

        /// <summary>
        /// Same shape as the hyperlink object above, but always named Url.
        /// </summary>
        private void FormatHyperlink(IGenericFormatter formatter, Hyperlink link)
        {
            formatter.StartObject("Url");
            formatter.AddObjectProperty("__TYPE__", "url", "url");
            formatter.AddObjectProperty("href", link.Link, link.Link.ToString());
            formatter.AddObjectProperty("displayName", link.Text, link.Text);
            formatter.EndObject("Url");
        }

        /// <summary>
        /// Only the first component of a LinkingText is written: a hyperlink, a hyperlink list or
        /// text. An empty LinkingText, or a null first component, writes an empty string. Text goes
        /// in as a bare list item or as an object value depending on the current frame, which
        /// requires a GenericFormatter; any other formatter type throws InvalidCastException. A
        /// first component of another type writes nothing.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, LinkingText links)
        {
            if (links.Components.Count == 0 || links.Components[0] == null)
            {
                if (((GenericFormatter)formatter).CurrentStackFrameType == GenericFormatter.FrameType.List)
                    formatter.AddBareListItem("", "");//no objectName hear because we've already started(and ended) the objectName
                else
                    formatter.AddObjectValue("", "");
                return;
            }

            var item = links.Components[0];
            Hyperlink link = item as Hyperlink;
            HyperlinkList list = item as HyperlinkList;
            string text = item as string;

            if (link != null)
            {
                FormatHyperlink(formatter, link);
                return;
            }
            if (list != null)
            {
                FormatObject(formatter, "", list);
                return;
            }
            if (text != null)
            {
                if (((GenericFormatter)formatter).CurrentStackFrameType == GenericFormatter.FrameType.List)
                    formatter.AddBareListItem(text, text);//no objectName hear because we've already started(and ended) the objectName
                else
                    formatter.AddObjectValue(text, text);
            }
        }

        /// <summary>
        /// List-capable formatters get a list of Url objects; other formatters get an object
        /// holding them.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, HyperlinkList urlList)
        {
            if (formatter.SupportsLists)
            {
                formatter.StartList(displayName);
            }
            else
            {
                formatter.StartObject(displayName);
            }
            foreach (Hyperlink urlLink in urlList.Components)
            {
                FormatHyperlink(formatter, urlLink);
            }
            if (formatter.SupportsLists)
            {
                formatter.EndList(displayName);
            }
            else
            {
                formatter.EndObject(displayName);
            }
        }

        /// <summary>
        /// Writes a node's name and value, then its children recursively under Nodes when it has
        /// any.
        /// </summary>
        private void FormatTreeNode(IGenericFormatter formatter, SimpleTreeNode node)
        {
            formatter.StartObject("TreeNode");
            formatter.AddObjectProperty("Name", node.Name, node.Name.ToString());
            FormatObject(formatter, "Value", node.Value);

            if (node.Nodes.Any())
            {
                if (formatter.SupportsLists)
                {
                    formatter.StartList("Nodes");
                }
                else
                {
                    formatter.StartObject("Nodes");
                }
                foreach (SimpleTreeNode subNode in node.Nodes)
                {
                    FormatTreeNode(formatter, subNode);
                }
                if (formatter.SupportsLists)
                {
                    formatter.EndList("Nodes");
                }
                else
                {
                    formatter.EndObject("Nodes");
                }
            }

            formatter.EndObject("TreeNode");
        }

        /// <summary>
        /// Uses the same naming rule as for trees; a null document writes an empty object.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, XmlDocument xmlDocument)
        {
            var propertyName = version == PublishedDataOutputVersion.Hashed ? displayName : formatter.XmlValuePropertyName;
            formatter.StartObject(propertyName);
            
            if (xmlDocument != null)
            {
                FormatXmlNodes(formatter, xmlDocument, true);
            }
            formatter.EndObject(propertyName);
        }
        /// <summary>
        /// Converts an XML node into formatter objects, with the root object named xmlDocument.
        /// Attributes become properties, and the node's own value becomes an object value. A child
        /// whose only child is text becomes a property holding that text. Other children are
        /// grouped by name when lists are supported, and written inline otherwise.
        /// </summary>
        private void FormatXmlNodes(IGenericFormatter formatter, XmlNode xmlNode, bool isRoot)
        {
            string objectName = isRoot ? "xmlDocument" : xmlNode.Name;

            formatter.StartObject(objectName);
            if (xmlNode.Attributes != null)
            {
                foreach (XmlAttribute attribute in xmlNode.Attributes)
                {
                    formatter.AddObjectProperty(attribute.Name, attribute.Value, attribute.Value);
                }
            }
            if (!string.IsNullOrEmpty(xmlNode.Value))
            {
                formatter.AddObjectValue(xmlNode.Value, xmlNode.Value);
            }
            var items = new ListMap<string, XmlNode>(xmlNode.ChildNodes.Count);
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (childNode.ChildNodes.Count == 1 && childNode.ChildNodes[0].NodeType == XmlNodeType.Text)
                {
                    var value = childNode.ChildNodes[0].Value;
                    formatter.AddObjectProperty(childNode.Name, value, value);
                }
                else if (formatter.SupportsLists)
                {
                    items.Add(childNode.Name, childNode);
                }
                else
                {
                    FormatXmlNodes(formatter, childNode, false);
                }
                
            }
            foreach (var pair in items)
            {
                var nodes = pair.Value;
                // Repeated child names become a list named with the plural "s". A single node
                // becomes a list only when it carries the selmevexCoreList attribute.
                var makeList = nodes.Count > 1;
                //we use selmevexCoreList as the tell to distinguish objects from lists.  There is no way to send an object to a JSON 
                //list by us, so a single or null is a problem when it becomes a single element.  So when we are creating a list with only a single element in an selmevexCoreList set attribute.
                makeList = makeList || ((nodes.Count == 1) && (nodes[0].Attributes?["selmevexCoreList"] != null));
                // Two item children become an items list of two objects. A single item becomes a
                // list only when it carries the list marker attribute; otherwise it is written as
                // a lone object.
                if (makeList)
                    formatter.StartList(pair.Key + "s");
                foreach (XmlNode node in nodes)
                {
                    FormatXmlNodes(formatter, node, false);
                }
                if (makeList)
                    formatter.EndList(pair.Key + "s");
            }
            formatter.EndObject(objectName);
        }

        /// <summary>
        /// An empty name writes the contents straight into the enclosing object.
        /// </summary>
        private static void MaybeStartObject(string objectName, IGenericFormatter formatter)
        {
            if (objectName != "")
            {
                formatter.StartObject(objectName);
            }
        }

        private static void MaybeEndObject(string objectName, IGenericFormatter formatter)
        {
            if (objectName != "")
            {
                formatter.EndObject(objectName);
            }
        }

        /// <summary>
        /// Writes a table under its display name in hashed output, or under the formatter's table
        /// property name otherwise; an empty name writes it inline. Data components add a table
        /// type marker and use typed headers and bare cell lists.
        /// </summary>
        private void FormatObject(IGenericFormatter formatter, string displayName, DataTable dataTable, bool forDataComponent)
        {
            var propertyName = version == PublishedDataOutputVersion.Hashed ? displayName : formatter.TableValuePropertyName;

            MaybeStartObject(propertyName, formatter);

            if (forDataComponent)
            {
                formatter.AddObjectProperty("__TYPE__", "table", "table");
            }

            if (dataTable != null)
            {
                FormatTableHeader(formatter, dataTable, forDataComponent);
                if (formatter.SupportsLists)
                    formatter.StartList("rows");
                foreach (DataRow row in dataTable.Rows)
                {
                    FormatTableRow(formatter, dataTable, row, forDataComponent);
                }
                if (formatter.SupportsLists)
                    formatter.EndList("rows");
            }
            MaybeEndObject(propertyName, formatter);
        }

        /// <summary>
        /// Decides the type of a LinkingText column from the first row whose cell is a LinkingText
        /// with a recognised first component. Text gives string, a hyperlink gives url, and a
        /// hyperlink list gives array. Empty cells and other component types are passed over, and
        /// with no match the result is string.
        /// </summary>
        private static string GetLinkingTextTableType(DataColumn column, DataTable dataTable)
        {
            for (int r = 0; r < dataTable.Rows.Count; r++)
            {
                var cell = dataTable.Rows[r][column] as LinkingText;
                if (cell == null)
                    continue;
                if (cell.Components.Count == 0)
                    continue;
                var cellItem = cell.Components[0];
                if (cellItem is string)
                {
                    return "string";
                }
                if (cellItem as Hyperlink != null)
                {
                    return "url";
                }
                if (cellItem as HyperlinkList != null)
                {
                    return "array";
                }
            }
            return "string";
        }

        /// <summary>
        /// Writes one td per column with its name and type. Data components map CLR types to
        /// number, string, url or array, and any unmapped column type, such as bool or DateTime,
        /// throws KeyNotFoundException. Other output uses the CLR type name, for example Int32.
        /// LinkingText columns instead get the capitalised column type, so url becomes Url.
        /// </summary>
        private static void FormatTableHeader(IGenericFormatter formatter, DataTable dataTable, bool forDataComponent)
        {
            formatter.StartList(formatter.TableHeaderName);
            if (dataTable != null)
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    formatter.StartObject("td");
                    formatter.AddObjectProperty("name", column.ColumnName, column.ColumnName);
                    string dataType = column.DataType.Name;
                    string propertyName = "dataType";
                    if (forDataComponent)
                    {
                        dataType = new Dictionary<Type, string>()
                        {
                            { typeof(int), "number"},
                            { typeof(long), "number"},
                            { typeof(float), "number"},
                            { typeof(double), "number"},
                            { typeof(string), "string"},
                            { typeof(LinkingText), GetLinkingTextTableType(column, dataTable)},
                            { typeof(Hyperlink), "url"},
                            { typeof(HyperlinkList), "array"}
                        }[column.DataType];
                        propertyName = "type";
                    }
                    else
                    {
                        if (typeof(LinkingText) == column.DataType)
                        {
                            dataType = GetLinkingTextTableType(column, dataTable);
                            dataType = char.ToUpper(dataType[0]) + dataType.Substring(1);
                        }
                        else
                        {
                            dataType = column.DataType.Name;
                        }
                        propertyName = "dataType";
                    }
                    formatter.AddObjectProperty(propertyName, dataType, dataType);
                    formatter.EndObject("td");
                }
            }
            formatter.EndList(formatter.TableHeaderName);
        }

        /// <summary>
        /// Writes one cell, wrapped in a named td object for non-data output when the formatter
        /// includes extra information. An empty LinkingText becomes an empty string or an empty
        /// hyperlink list, depending on the column type. Lists and links become Url objects. Any
        /// other value is a bare item of its ToString text, so a DBNull cell is written as an empty
        /// string.
        /// </summary>
        private void FormatTableCellData(object value, IGenericFormatter formatter, string defaultLinkingTextType, string columnName, bool forDataComponent)
        {
            LinkingText linkingText = value as LinkingText;
            HyperlinkList urlList = value as HyperlinkList;
            Hyperlink urlLink = value as Hyperlink;

            if (!forDataComponent && formatter.IncludeExtraInformation)
            {
                formatter.StartObject("td");
                formatter.AddObjectProperty("name", columnName, columnName);
            }

            if (linkingText != null)
            {
                if (linkingText.Components.Count == 0)
                {
                    if (defaultLinkingTextType == "string")
                    {
                        FormatObject(formatter, "", new LinkingText(""));
                    }
                    else
                    {
                        FormatObject(formatter, "", new HyperlinkList());
                    }
                }
                else
                {
                    FormatObject(formatter, "", linkingText);
                }
            }
            else if (urlList != null)
            {
                if (formatter.SupportsLists)
                    formatter.StartList("");//signals that its an uknown key list this "" is never read by core.js
                foreach (Hyperlink link in urlList.Components)
                {
                    FormatHyperlink(formatter, link);
                }
                if (formatter.SupportsLists)
                    formatter.EndList("");
            }
            else if (urlLink != null)
            {
                FormatHyperlink(formatter, urlLink);
            }
            else
            {
                formatter.AddBareListItem(value, value.ToString());//object can be ignored because we've already handled it.
            }
            
            if (!forDataComponent && formatter.IncludeExtraInformation)
            {
                formatter.EndObject("td");
            }
        }

        /// <summary>
        /// Data component rows are anonymous lists of cells; other rows are tr objects with a cells
        /// list when lists are supported. Cells are written in column order.
        /// </summary>
        private void FormatTableRow(IGenericFormatter formatter, DataTable table, DataRow row, bool forDataComponent)
        {
            if (forDataComponent)
            {
                formatter.StartList("");
            }
            else
            {
                formatter.StartObject("tr");
            }

            if (table != null)
            {
                if (!forDataComponent && formatter.SupportsLists)
                    formatter.StartList("cells");
                foreach (DataColumn column in table.Columns)
                {
                    FormatTableCellData(row[column], formatter, GetLinkingTextTableType(column, table), column.ColumnName, forDataComponent);
                }
                if (!forDataComponent && formatter.SupportsLists)
                    formatter.EndList("cells");
            }

            if (forDataComponent)
            {
                formatter.EndList("");
            }
            else
            {
                formatter.EndObject("tr");
            }
        }


        /// <summary>
        /// Writes a work instruction row. Extra properties come first, with display text from
        /// ToString in the current culture. Then come its animation indices when lists are
        /// supported, and finally the table cells in non-data form.
        /// </summary>
        private void FormatWorkInstructionTableRow(IGenericFormatter formatter, DataTable table, DataRow row,
            IEnumerable<KeyValuePair<string, object>> optionalAttributes,
            IEnumerable<int> optionalAnimationIndexes)
        {
            formatter.StartObject("tr");
            if (optionalAttributes != null)
            {
                foreach (var attribute in optionalAttributes)
                {
                    formatter.AddObjectProperty(attribute.Key, attribute.Value, attribute.Value.ToString());
                }
            }

            if (optionalAnimationIndexes != null && formatter.SupportsLists)
            {
                formatter.StartList("animations");
                foreach (int index in optionalAnimationIndexes)
                {
                    formatter.AddBareListItem(index, index.ToString(provider: CultureInfo.InvariantCulture));
                }
                formatter.EndList("animations");
            }

            if (table != null)
            {
                if (formatter.SupportsLists)
                    formatter.StartList("cells");
                foreach (DataColumn column in table.Columns)
                {
                    FormatTableCellData(row[column], formatter, GetLinkingTextTableType(column, table), column.ColumnName, forDataComponent: false);
                }
                if (formatter.SupportsLists)
                    formatter.EndList("cells");
            }

            formatter.EndObject("tr");
        }

        /// <summary>
        /// Returns the page's own image when both sides fit within 1024. Otherwise it returns a
        /// resized copy, which the caller owns and disposes.
        /// </summary>
        private Image LargestResolutionsImage(ICadDocDocumentPage page) 
        {
            var image = page.LazyLoadPageImage();
            if (image.Width > MaxImageResolutionsSize || image.Height > MaxImageResolutionsSize)
                image = ImageHelpers.Resize(image, MaxImageResolutionsSize);
            return image;
        }
        
        /// <summary>
        /// Saves the page image in its own format as docId_page_orig with a png or jpg extension,
        /// plus an optional thumbnail named by its size, and returns the resolution list. For
        /// document 5, page 2, a png image and 200 by 150 thumbnails, the files are 5_2_orig.png
        /// and 5_2_200x150.png. Width and height come from the image passed in, so they are at most
        /// 1024.
        /// </summary>
        private List<ImageResolution> SaveDocumentPageImage(MbeWebComponent mbeWebComponent, ICadDocDocumentPage page, Image image, int outputPageNumber)
        {
            var result = new List<ImageResolution>();

            string thumbName = "";
            var imageFormat = image.RawFormat;
            int width = image.Width;
            int height = image.Height;
            string exportFileExtension = GetImageFileExtension(image);

            var pageImageExportPath = BuildPageImageExportPath(mbeWebComponent, page, outputPageNumber, exportFileExtension, out string imageName);
            SaveAsImageFormat(imageFormat, image, pageImageExportPath);

            if (HasImageThumbnail)
            {
                // The thumbnail file keeps the page image's extension, while its encoding follows
                // the thumbnail's own optimal format.
                var imageThumbnailExportPath = BuildPageImageThumbnailExportPath(page, outputPageNumber, exportFileExtension, out thumbName, mbeWebComponent);
                var thumb = ImageHelpers.Resize(image, ImageThumbnailWidth, ImageThumbnailHeight, ImageThumbnailBackground);
                var thumbFormat = thumb.GetOptimalImageFormat();
                SaveAsImageFormat(thumbFormat, thumb, imageThumbnailExportPath);
                thumb.Dispose();
            }

            result.Add(new ImageResolution(imageName, width, height));
            if (HasImageThumbnail)
            {
                result.Add(new ImageResolution(thumbName, ImageThumbnailWidth, ImageThumbnailHeight));
            }
            result.Add(new ImageResolution(imageName, width, height)); // We need to reexport the original image name as the thumb as the last json object
            return result;
        }

        /// <summary>
        /// returns the export file extension either ".png" or ".jpg" based on what kind of image it is
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private string GetImageFileExtension(Image image) => image.RawFormat.Equals(ImageFormat.Jpeg) ? ".jpg" : ".png";

        /// <summary>
        /// gets the next largest image mipmap size for a source image.  If the size is equal  to the source size then we dont downsample
        /// </summary>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="targetMipmapSize"></param>
        /// <returns></returns>
        private (float, float) GetImageSizeForMipmap(int imageWidth, int imageHeight, int targetMipmapSize)
        {
            // Halves the page size once per level below the required mipmap size, until the target
            // level is reached, and floors the result. If the helper requires 4096 for a 3000 by
            // 2000 page, target 1024 halves twice, giving 750 by 500. Target 4096 leaves the size
            // unscaled.
            int mipMapSize = ImageHelpers.GetMipmapSizeRequiredForImage(imageWidth, imageHeight);
            float imageSizeX = imageWidth;
            float imageSizeY = imageHeight;

            //loop only if we havent reached our smallest mipmap
            if (mipMapSize != targetMipmapSize)
            {
                //mipmap size is already floored so loop until we hit equal to 2 just to stop the loop no values should be under 512 though we can also break if we reach the target value
                for (int currentSize = mipMapSize / 2; currentSize > 2; currentSize = currentSize / 2)
                {
                    imageSizeX = imageSizeX / 2;
                    imageSizeY = imageSizeY / 2;

                    if (currentSize == targetMipmapSize)
                    {
                        break;
                    }
                }
            }

            return ((float)Math.Floor((double)imageSizeX), (float)Math.Floor((double)imageSizeY));
        }

        /// <summary>
        /// Counts tiles per axis by rounding up: a 750 by 500 level with 512-pixel tiles needs 2 by
        /// 1.
        /// </summary>
        private (int, int) GetTileNumDimensions(int imageWidth, int imageHeight, int targetMipmapSize, int tileSize)
        {
            (float imageWidthMipmap, float imageHeightMipmap) = GetImageSizeForMipmap(imageWidth, imageHeight, targetMipmapSize);

            //return the number of tiles horizontal and vertical
            return ((int)(Math.Ceiling(imageWidthMipmap / tileSize)), (int)(Math.Ceiling(imageHeightMipmap / tileSize)));
        }

        /// <summary>
        /// Cuts every mipmap level into 512-pixel tiles, saved as size_x_y files in Tiles_size
        /// folders under supportFiles. Levels run from the helper image's width, halving down to
        /// 512. The top level is that image itself, and each lower level is resized from the level
        /// above as a square of the level size. Each level is freed once the next exists.
        /// </summary>
        private void SaveDocumentPageImageMipmaps(MbeWebComponent mbeWebComponent, System.Drawing.Image pageImage, string imageTypeForMipmaps)
        {
            var imageFormat = pageImage.RawFormat;

            var mipmappedImage = ImageHelpers.CreateMipmapImage(pageImage);
            //create a temporary sclaled image
            System.Drawing.Image scaledImage = mipmappedImage;

            //MIN MIPMAP SIZE accounted for already, since we generate all the valid sizes in here first and then generate our tiles second
            for (int mipmapSize = mipmappedImage.Size.Width; mipmapSize >= MinMipmapSize; mipmapSize = mipmapSize / 2)
            {
                System.Drawing.Image newScaledImage = scaledImage;

                //save out the mipmaps as full size images that we can crop from
                if (mipmapSize != mipmappedImage.Size.Width)
                {
                    newScaledImage = ImageHelpers.Resize(scaledImage, mipmapSize, mipmapSize, PixelFormat.Format24bppRgb);
                }

                // Tiles are cropped from a BitmapSource copy of the level. The tile counts use the
                // page's scaled size rather than the square level size, so only the area covering
                // the page is cut.
                var bitmapSource = ImageHelpers.ImageToBitmapSource(newScaledImage);
                // for each mipmap size generate the individual image tiles that are needed
                var tileNumDimensions = GetTileNumDimensions(pageImage.Width, pageImage.Height, mipmapSize, MinMipmapSize);
                int tilesX = tileNumDimensions.Item1;
                int tilesY = tileNumDimensions.Item2;

                for (int currentTileYIndex = 0; currentTileYIndex < tilesY; currentTileYIndex++)
                {
                    for (int currentTileXIndex = 0; currentTileXIndex < tilesX; currentTileXIndex++)
                    {
                        var tileArea = GetCropAreaForMipmapTile(pageImage, mipmapSize, currentTileXIndex, currentTileYIndex, MinMipmapSize);
                        var croppedTile = ImageHelpers.Crop(bitmapSource, tileArea);
                        string mipmapDirName = "Tiles_" + mipmapSize.ToString(CultureInfo.InvariantCulture);
                        string mipmapPath = Path.Combine(GetComponentSupportFilesFolderPath(mipmapWebComponent: mbeWebComponent), mipmapDirName);
                        Directory.CreateDirectory(mipmapPath);
                        string tileFileName = mipmapSize.ToString() + "_" + currentTileXIndex.ToString() + "_" + currentTileYIndex.ToString() + "." + imageTypeForMipmaps;
                        string tilePath = Path.Combine(mipmapPath,
                            tileFileName);
                        // jpg tiles use imageQuality; otherwise the page's own format applies
                        // through SaveAsImageFormat.
                        if (imageTypeForMipmaps == "jpg")
                        {
                            ImageHelpers.SaveImageAsJpgFile(croppedTile, tilePath, imageQuality);
                        }
                        else
                        {
                            SaveAsImageFormat(imageFormat, croppedTile, tilePath);
                        }
                        croppedTile.Dispose();
                    }
                }
                bitmapSource.Dispose();

                // The previous level is no longer needed once the next one is cut into tiles.
                if (scaledImage != newScaledImage)
                {
                    scaledImage.Dispose();
                }
                scaledImage = newScaledImage;
            }
            // Frees the last level; when only one level exists, this is the helper's image itself.
            scaledImage.Dispose();
        }

        /// <summary>
        /// Returns a tile's rectangle at a level, clipped at the right and bottom edges of the
        /// page's scaled size. For a 750 by 500 level, tile 1,0 starts at 512,0 and measures 238 by
        /// 500.
        /// </summary>
        private Int32Rect GetCropAreaForMipmapTile(System.Drawing.Image image, int mipmapSize, int tileIndexX, int tileIndexY, int tileSize)
        {
            var imageSizeAtMipmapSize = GetImageSizeForMipmap(image.Width, image.Height, mipmapSize);

            float imageSizeX = imageSizeAtMipmapSize.Item1;
            float imageSizeY = imageSizeAtMipmapSize.Item2;

            //starting x point for our tile
            int tileStartX = tileIndexX * tileSize;
            int tileStartY = tileIndexY * tileSize;

            //lets clip these values to the right size for cropping so we only get the valid images
            int croppedTileSizeX = tileSize;
            int croppedTileSizeY = tileSize;

            if (tileStartX + croppedTileSizeX > imageSizeX)
            {
                croppedTileSizeX = ((int)Math.Floor(imageSizeX)) - tileStartX;
            }

            if (tileStartY + croppedTileSizeY > imageSizeY)
            {
                croppedTileSizeY = ((int)Math.Floor(imageSizeY)) - tileStartY;
            }

            return new Int32Rect(tileStartX, tileStartY, croppedTileSizeX, croppedTileSizeY);
        }

        /// <summary>
        /// JPEG images are saved with the helper's default quality; every other format is saved as
        /// png.
        /// </summary>
        private void SaveAsImageFormat(ImageFormat imageFormat, System.Drawing.Image image, string exportPath)
        {
            if (imageFormat.Equals(ImageFormat.Jpeg))
            {
                ImageHelpers.SaveImageAsJpgFile(image, exportPath, ImageHelpers.DefaultJpgQuality);
            }
            else
            {
                ImageHelpers.SaveImageAsPngFile(image, exportPath);
            }
        }

        /// <summary>
        /// Both folder helpers take any component, whatever the parameter name says. primaryFiles
        /// holds copied sources and some page images; supportFiles holds the mipmap tiles.
        /// </summary>
        private string GetComponentPrimaryFilesFolderPath(MbeWebComponent mipmapWebComponent) => Path.Combine(path1: GetComponentDir(mbeWebComponent: mipmapWebComponent), "primaryFiles");
        private string GetComponentSupportFilesFolderPath(MbeWebComponent mipmapWebComponent) => Path.Combine(path1: GetComponentDir(mbeWebComponent: mipmapWebComponent), "supportFiles");

        /// <summary>
        /// Calculates export image path for given document
        /// </summary>
        private string BuildPageImageExportPath(MbeWebComponent mbeWebComponent, ICadDocDocumentPage page, int outputPageNumber, string exportFileExtension, out string imageName)
        {
            // Document components and pages with their own image file keep the page image in the
            // component folder, while other image pages put it in primaryFiles. The folder is
            // created if needed.
            string targetFolder;
            if (mbeWebComponent.Type == MbeWebComponentType.Document)
                targetFolder = GetComponentDir(mbeWebComponent);
            else
            {
                if (page.PageImageFile != null)
                    targetFolder = GetComponentDir(mbeWebComponent);
                else
                    targetFolder = GetComponentPrimaryFilesFolderPath(mipmapWebComponent: mbeWebComponent);
            }

            if (!Directory.Exists(targetFolder))
                Directory.CreateDirectory(targetFolder);

            imageName = $"{page.ContainingDocument.Id}_{outputPageNumber}_orig{exportFileExtension}";
            return Path.Combine(targetFolder, imageName);
        }

        /// <summary>
        /// Calculates export image thumbnail path
        /// </summary>
        private string BuildPageImageThumbnailExportPath(ICadDocDocumentPage page, int outputPageNumber, string exportFileExtension, out string thumbName, MbeWebComponent mbeWebComponent)
        {
            thumbName = $"{page.ContainingDocument.Id}_{outputPageNumber}_{ImageThumbnailWidth}x{ImageThumbnailHeight}{exportFileExtension}";
            return Path.Combine(GetComponentDir(mbeWebComponent), thumbName);
        }

        /// <summary>
        /// Overwrites the target path. Its read-only flag is cleared before the copy, since
        /// overwriting a read-only file fails, and again afterwards so the copy stays writable.
        /// </summary>
        private void CopyFile(FileInfo file, string targetFilename)
        {
            if (File.Exists(targetFilename))
                new FileInfo(targetFilename).IsReadOnly = false;
            file.CopyTo(targetFilename, true);
            new FileInfo(targetFilename).IsReadOnly = false;
        }

        /// <summary>
        /// Copies into the folder under the source's file name. An existing target's read-only flag
        /// is cleared before the source is checked, and a source that does not exist throws
        /// CoreException.
        /// </summary>
        private void CopyFile(string sourceFilePath, string destinationDir)
        {
            var source = sourceFilePath;
            var destination = Path.Combine(destinationDir, Path.GetFileName(sourceFilePath));

            if (File.Exists(destination))
                new FileInfo(destination).IsReadOnly = false;

            if (!File.Exists(source))
                throw new CoreException("Cannot publish:  The source file '" + source + "' does not exist.");

            File.Copy(source, destination, true);
            new FileInfo(destination).IsReadOnly = false;
        }

        /// <summary>
        /// Immutable name and pixel size of one saved page image, as listed in imageResolutions.
        /// </summary>
        private class ImageResolution
        {
            public string Name { get; }
            public int Width { get; }
            public int Height { get; }

            public ImageResolution(string name, int width, int height)
            {
                Name = name;
                Width = width;
                Height = height;
            }
        }
    }
}
