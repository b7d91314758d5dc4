/*
 * Holds the user-scoped preferences for publishing CAD content to a Selmevex Collaborate server,
 * and exposes them both to a property grid and to recipe visitors. Each property reads and writes
 * the inherited settings indexer under its own property name. Attributes give each value a
 * persisted preference key, older key names, a default text, a grid category, a display name and
 * an optional custom editor. The constructor hides the 3D-only properties when the toolkit has no
 * 3D data to publish. AcceptVisitor then hands most values to an IRecipeVisitor, and each comes
 * with a callback that writes an edited value back through the same property.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Drawing.Design;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using System.Linq;
using Selmevex.Core.Framework.Factory;
using System.Drawing;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Publishing preferences backed by CoreApplicationSettings storage. There are no backing
    /// fields: every value lives in the base settings store and is cast on each read, so a stored
    /// value of the wrong type fails at the cast in the getter.
    /// </summary>
    public class MBEWebExportPreferences : CoreApplicationSettings, IMBEWebExportPreferences
    {
        #region Categories

        /// <summary>
        /// The numeric prefixes set the order of the groups, because a property grid sorts
        /// categories alphabetically by their text. Renaming a category without its prefix would
        /// move the group.
        /// </summary>
        private const string PublishingConnectionCategory = "1. Publishing Connection";
        private const string TemplateAndAttachmentsCategory = "2. Template & Attachments";
        private const string MetadataCategory = "3. Metadata";
        private const string PopupCalloutCategory = "4. Pop-up Callout";
        private const string AdvancedCategory = "5. Advanced";

        #endregion

        #region Deprecated Keys

        /// <summary>
        /// Fully qualified key names from the older MBEWebFormat settings, passed as DeprecatedKeys
        /// on the matching properties. Some properties list their old key inline instead of using
        /// one of these constants.
        /// </summary>
        private const string DeprecatedAttachmentsKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.Attachments";
        private const string DeprecatedContentDescriptionKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentDescription";
        private const string DeprecatedEnableFullCertificateValidationKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.EnableFullCertificateValidation";
        private const string DeprecatedServerTimeoutKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerTimeout";
        private const string DeprecatedCrossSectionCapColorKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.CrossSectionCapColor";
        private const string DeprecatedUsePartOccurrenceColorKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.UsePartOccurrenceColor";
        private const string DeprecatedMinimumPacketDownloadSizeInKilobytesKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.MinimumPacketDownloadSizeInKilobytes";

        #endregion

        /// <summary>
        /// Runs on every construction, so which properties are visible is decided per instance from
        /// the factory's state at that moment.
        /// </summary>
        public MBEWebExportPreferences()
        {
            // The same Is3DDataAvailableForPublishing flag is passed for all four 3D-related
            // properties (point style, cap color, occurrence color, packet size), so they are
            // shown or hidden together.
            this.ChangeBrowsableState(nameof(PointFont), CoreToolkitFactory.Instance.Is3DDataAvailableForPublishing);
            this.ChangeBrowsableState(nameof(CrossSectionCapColor), CoreToolkitFactory.Instance.Is3DDataAvailableForPublishing);
            this.ChangeBrowsableState(nameof(UsePartOccurrenceColor), CoreToolkitFactory.Instance.Is3DDataAvailableForPublishing);
            this.ChangeBrowsableState(nameof(MinimumPacketDownloadSizeInKilobytes), CoreToolkitFactory.Instance.Is3DDataAvailableForPublishing);
        }

        #region Default Prefs 

        #region Metadata

        /// <summary>
        /// Hidden from the grid yet still persisted and visited in AcceptVisitor, so recipes and
        /// automation can set the ID without the user seeing it. The persisted key is "ContentId",
        /// not the property name.
        /// </summary>
        [PreferenceKey("ContentId", DeprecatedKeys = new string[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentId" })]
        [Category(MetadataCategory)]
        [DisplayName("Content ID")]
        [Description("The unique ID of the content. Needed so that recipe refreshes don't create new documents.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(false)]
        public string DocumentId
        {
            // The indexer is keyed by the property name through nameof, while the PreferenceKey
            // text is a separate name. Renaming the property changes the indexer key, but not the
            // preference key.
            get { return (string)this[nameof(DocumentId)]; }
            set { this[nameof(DocumentId)] = value; }
        }

        /// <summary>
        /// Stored under "ContentName". The description marks it as required, but nothing in this
        /// class checks for an empty value.
        /// </summary>
        [PreferenceKey("ContentName", DeprecatedKeys = new[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentName" })]
        [Category(MetadataCategory)]
        [DisplayName("Content Name")]
        [Description("The name of the content (required).")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(true)]
        public string DocumentName
        {
            get { return (string)this[nameof(DocumentName)]; }
            set { this[nameof(DocumentName)] = value; }
        }

        [PreferenceKey("ContentDescription", DeprecatedKeys = new[] { DeprecatedContentDescriptionKey })]
        [Category(MetadataCategory)]
        [DisplayName("Content Description")]
        [Description("The description of the content (optional).")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(true)]
        public string DocumentDescription
        {
            get { return (string)this[nameof(DocumentDescription)]; }
            set { this[nameof(DocumentDescription)] = value; }
        }

        /// <summary>
        /// Edited in the grid through DocumentPropertiesEditor. The default is an empty string, and
        /// AcceptVisitor replaces a null value with a new NameValuePairs before visiting it.
        /// </summary>
        [Editor(typeof(DocumentPropertiesEditor), typeof(UITypeEditor))]
        [PreferenceKey("ContentProperties", DeprecatedKeys = new[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentProperties" })]
        [Category(MetadataCategory)]
        [DisplayName("Content Properties")]
        [Description("Set custom properties at the content level.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(true)]
        public NameValuePairs DocumentProperties
        {
            get { return (NameValuePairs)this[nameof(DocumentProperties)]; }
            set { this[nameof(DocumentProperties)] = value; }
        }

        #endregion

        #region Connection Preferences

        /// <summary>
        /// Stored as a plain string with no format check here. The default text is what a new user
        /// sees until a real root URL is entered.
        /// </summary>
        [PreferenceKey("ServerBaseUrl", DeprecatedKeys = new[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerBaseUrl" })]
        [Category(PublishingConnectionCategory)]
        [DisplayName("Server URL")]
        [Description("The root URL of your Selmevex Collaborate server. Examples:  https://www.yourserver.com or http://yourserver or https://192.168.0.123, etc.")]
        [DefaultSettingValue("https://YOUR_SERVER_NAME")]
        [UserScopedSetting]
        [Browsable(true)]
        public string ServerBaseUrl
        {
            get { return (string)this[nameof(ServerBaseUrl)]; }
            set { this[nameof(ServerBaseUrl)] = value; }
        }

        /// <summary>
        /// Defaults to true, so certificate checks stay strict unless the user turns them off. The
        /// value is placed in the Advanced group even though it concerns the connection.
        /// </summary>
        [PreferenceKey("EnableFullCertificateValidation", DeprecatedKeys = new[] { DeprecatedEnableFullCertificateValidationKey })]
        [Category(AdvancedCategory)]
        [DisplayName("Enable full validation of server certificates")]
        [Description("Disable this option to accept server certificates with unknown root CAs when using TLS. This allows you to use https with self-signed certificates. It is recommended to leave this option enabled on untrusted networks.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool EnableFullCertificateValidation
        {
            get { return (bool)this[nameof(EnableFullCertificateValidation)]; }
            set { this[nameof(EnableFullCertificateValidation)] = value; }
        }

        /// <summary>
        /// Measured in seconds and held as a ushort, so the largest value it can hold is 65535
        /// seconds. The default of 3600 is one hour.
        /// </summary>
        [PreferenceKey("ServerTimeout", DeprecatedKeys = new[] { DeprecatedServerTimeoutKey })]
        [Category(AdvancedCategory)]
        [DisplayName("Server Communication Timeout")]
        [Description("The maximum amount of time (in seconds) to wait for a response from the server before abandoning the upload. Typically there should be no need to change this.")]
        [DefaultSettingValue("3600")]
        [UserScopedSetting]
        [Browsable(true)]
        public ushort ServerTimeout
        {
            get { return (ushort)this[nameof(ServerTimeout)]; }
            set { this[nameof(ServerTimeout)] = value; }
        }

        /// <summary>
        /// Stored under "ServerUsername" with its older fully qualified key also listed.
        /// AcceptVisitor passes it to visitors in plain form.
        /// </summary>
        [PreferenceKey("ServerUsername", DeprecatedKeys = new string[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerUsername" })]
        [Category(PublishingConnectionCategory)]
        [DisplayName("Upload Login")]
        [Description("The name of a user with permissions to upload to the Selmevex Collaborate server.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(true)]
        public string ServerUsername
        {
            get { return (string)this[nameof(ServerUsername)]; }
            set { this[nameof(ServerUsername)] = value; }
        }

        /// <summary>
        /// A view over EncryptedServerPassword with no PreferenceKey and no default of its own. The
        /// grid masks input because of PasswordPropertyText, and the clear text is never written to
        /// the settings store by this property.
        /// </summary>
        [PasswordPropertyText(true)]
        [Category(PublishingConnectionCategory)]
        [DisplayName("Upload Password")]
        [Description("The password for the user with permissions to upload to the Selmevex Collaborate server.")]
        [UserScopedSetting]
        [Browsable(true)]
        public string ServerPassword
        {
            // Decrypts on every read, so each read costs a Decrypt call on the stored cipher text.
            get { return Decrypt(EncryptedServerPassword); }
            // Encrypts on every write and stores only the result in EncryptedServerPassword.
            set { EncryptedServerPassword = Encrypt(value); }
        }

        /// <summary>
        /// The persisted form of the password, hidden from the grid. It takes the "ServerPassword"
        /// preference key, so stored data under that key holds encrypted text, not the password
        /// itself.
        /// </summary>
        [Browsable(false)]
        [PreferenceKey("ServerPassword", DeprecatedKeys = new string[] { "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerPassword" })]
        [DefaultSettingValue("z41bMv0FeN5pC/werllZkg==")]
        [UserScopedSetting]
        public string EncryptedServerPassword
        {
            get { return (string)this[nameof(EncryptedServerPassword)]; }
            set { this[nameof(EncryptedServerPassword)] = value; }
        }

        /// <summary>
        /// Uses the full old-style key as its current key with no DeprecatedKeys, and defaults to
        /// null rather than an empty string. It is hidden from the grid and is not passed to
        /// visitors.
        /// </summary>
        [PreferenceKey("Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.TemplateFile")]
        [Category(TemplateAndAttachmentsCategory)]
        [DisplayName("HTML Template File")]
        [Description("Deprecated. Needed if Selmevex Collaborate template ID is not provided.")]
        [DefaultSettingValue(null)]
        [UserScopedSetting]
        [Editor(typeof(CoreFileNameEditor), typeof(UITypeEditor))]
        [Browsable(false)]
        public string TemplateFile
        {
            get { return (string)this[nameof(TemplateFile)]; }
            set { this[nameof(TemplateFile)] = value; }
        }

        /// <summary>
        /// A percentage held as an int with no range check in this class, so values below 0 or
        /// above 100 are stored as given. It is not visited in AcceptVisitor.
        /// </summary>
        [PreferenceKey("ImageQuality")]
        [Category(AdvancedCategory)]
        [DisplayName("Image quality (%)")]
        [Description("Image quality as a percentage.")]
        [DefaultSettingValue("75")]
        [UserScopedSetting]
        [Browsable(true)]
        public int ImageQuality
        {
            get { return (int)this[nameof(ImageQuality)]; }
            set { this[nameof(ImageQuality)] = value; }
        }

        /// <summary>
        /// One of the four properties whose visibility the constructor ties to 3D data
        /// availability. It is not passed to visitors, so recipes cannot change it through
        /// AcceptVisitor.
        /// </summary>
        [PreferenceKey("CrossSectionCapColor", DeprecatedKeys = new[] { DeprecatedCrossSectionCapColorKey })]
        [Category(AdvancedCategory)]
        [DisplayName("Cross-section Cap Color")]
        [Description("The color to use for cross-section caps.")]
        [DefaultSettingValue("-7876870")]
        [UserScopedSetting]
        [Browsable(true)]
        public Color CrossSectionCapColor
        {
            get { return (Color)this[nameof(CrossSectionCapColor)]; }
            set { this[nameof(CrossSectionCapColor)] = value; }
        }

        /// <summary>
        /// Shown or hidden together with CrossSectionCapColor by the constructor. When enabled, the
        /// part's occurrence color is used for the cap instead of CrossSectionCapColor.
        /// </summary>
        [PreferenceKey("UsePartOccurrenceColor", DeprecatedKeys = new[] { DeprecatedUsePartOccurrenceColorKey })]
        [Category(AdvancedCategory)]
        [DisplayName("Use Part Occurrence Color for Cross-section Caps")]
        [Description("When this setting is enabled, the part's occurrence color will be used for the cross-section cap.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool UsePartOccurrenceColor
        {
            get { return (bool)this[nameof(UsePartOccurrenceColor)]; }
            set { this[nameof(UsePartOccurrenceColor)] = value; }
        }

        /// <summary>
        /// The key is the property name itself, through nameof, so renaming this property also
        /// changes its persisted key. The default is parsed into the ReducedPointFont enum value
        /// named Point.
        /// </summary>
        [PreferenceKey(nameof(PointFont))]
        [Category(AdvancedCategory)]
        [DisplayName("Export Point Style")]
        [Description("The drawing style to use for points.")]
        [DefaultSettingValue("Point")]  // Point
        [UserScopedSetting]
        [Browsable(true)]
        public ReducedPointFont PointFont
        {
            get => (ReducedPointFont)this[nameof(PointFont)];
            set => this[nameof(PointFont)] = value;
        }

        /// <summary>
        /// Edited through AttachmentsEditor. The default is empty, and AcceptVisitor creates an
        /// empty FileAttachments when the stored value is null, before reading its Files.
        /// </summary>
        [PreferenceKey("Attachments", DeprecatedKeys = new string[] { DeprecatedAttachmentsKey })]
        [Editor(typeof(AttachmentsEditor), typeof(UITypeEditor))]
        [Category(TemplateAndAttachmentsCategory)]
        [DisplayName("Attachments")]
        [Description("Additional files to attach to the content.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(true)]
        public FileAttachments Attachments
        {
            get { return (FileAttachments)this[nameof(Attachments)]; }
            set { this[nameof(Attachments)] = value; }
        }

        /// <summary>
        /// Held as a double, so fractional kilobyte sizes are allowed. Its visibility follows 3D
        /// availability, and it is not visited in AcceptVisitor.
        /// </summary>
        [PreferenceKey("MinimumPacketDownloadSizeInKilobytes", DeprecatedKeys = new[] { DeprecatedMinimumPacketDownloadSizeInKilobytesKey })]
        [Category(AdvancedCategory)]
        [DisplayName("Minimum packet download size (KB)")]
        [Description("Minimum packet download size in kilobytes. This has an effect on content download performance:  a smaller size means more requests to the server, and a larger size means fewer requests but a less granular loading process.")]
        [DefaultSettingValue("100")]
        [UserScopedSetting]
        [Browsable(true)]
        public double MinimumPacketDownloadSizeInKilobytes
        {
            get { return (double)this[nameof(MinimumPacketDownloadSizeInKilobytes)]; }
            set { this[nameof(MinimumPacketDownloadSizeInKilobytes)] = value; }
        }

        /// <summary>
        /// Chosen in the grid through MBEWebTemplateChooser. The chooser relies on the connection
        /// values already entered, and the value defaults to empty even though the description
        /// marks it as required.
        /// </summary>
        [PreferenceKey("TemplateId")]
        [Category(TemplateAndAttachmentsCategory)]
        [DisplayName("Template Id")]
        [Description("This is the Id of a template that has been deployed to your Selmevex Collaborate server. This is required. You must enter the correct Server URL, Upload Login and Upload Password in order to browse the list of templates.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Editor(typeof(MBEWebTemplateChooser), typeof(UITypeEditor))]
        [Browsable(true)]
        public string TemplateId
        {
            get { return (string)this[nameof(TemplateId)]; }
            set { this[nameof(TemplateId)] = value; }
        }

        /// <summary>
        /// Held as a ushort in pixels, so widths run from 0 to 65535. With the default height of
        /// 375, the default thumbnail is 600 by 375, a 1.6 aspect ratio.
        /// </summary>
        [PreferenceKey("ThumbnailWidth")]
        [Category(AdvancedCategory)]
        [DisplayName("Content Thumbnail Width")]
        [Description("The width (in pixels) for the exported content thumbnail image.")]
        [DefaultSettingValue("600")]
        [UserScopedSetting]
        [Browsable(true)]
        public ushort ThumbnailWidth
        {
            get { return (ushort)this[nameof(ThumbnailWidth)]; }
            set { this[nameof(ThumbnailWidth)] = value; }
        }

        [PreferenceKey("ThumbnailHeight")]
        [Category(AdvancedCategory)]
        [DisplayName("Content Thumbnail Height")]
        [Description("The height (in pixels) for the exported content thumbnail image.")]
        [DefaultSettingValue("375")]
        [UserScopedSetting]
        [Browsable(true)]
        public ushort ThumbnailHeight
        {
            get { return (ushort)this[nameof(ThumbnailHeight)]; }
            set { this[nameof(ThumbnailHeight)] = value; }
        }

        /// <summary>
        /// Defaults to true, so republishing keeps the existing content and adds to it unless this
        /// is turned off.
        /// </summary>
        [PreferenceKey("AppendWhenRepublishing")]
        [Category(AdvancedCategory)]
        [DisplayName("Append when Republishing")]
        [Description("When this setting is enabled, the new content will be appended when republishing to an existing Selmevex Collaborate Content Item, " +
                     "and existing content will be preserved. When this setting is disabled, the Content Item will be overwritten with the new content. " +
                     "Republishing to an existing content item is possible via Selmevex Core Workstation (by refreshing an existing export action), or by Selmevex Core Server automation, " +
                     "when specifying the Content ID of an existing Content Item.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool AppendWhenRepublishing
        {
            get { return (bool)this[nameof(AppendWhenRepublishing)]; }
            set { this[nameof(AppendWhenRepublishing)] = value; }
        }

        /// <summary>
        /// Hidden from the grid but still visited, so only recipes or automation can set it. An
        /// empty value means new components are published at the root level.
        /// </summary>
        [PreferenceKey("ParentComponentId")]
        [Category(AdvancedCategory)]
        [DisplayName("Parent Component ID")]
        [Description("Specify an existing parent Selmevex Collaborate Component ID to publish all new components under this specified parent component. Leave this blank to publish all new components at the root level in the content manifest structure.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        [Browsable(false)]
        public string ParentComponentId
        {
            get { return (string)this[nameof(ParentComponentId)]; }
            set { this[nameof(ParentComponentId)] = value; }
        }

        /// <summary>
        /// Kept as one raw comma-separated string. This class does no splitting or trimming, and
        /// the default holds the single key "Name".
        /// </summary>
        [PreferenceKey("PopupCalloutAttributes")]
        [Category(PopupCalloutCategory)]
        [DisplayName("Attribute Keys")]
        [Description("Attribute keys (comma separated) to search for when a selection occurs. These attributes will be displayed in a pop-up callout.")]
        [DefaultSettingValue("Name")]
        [UserScopedSetting]
        [Browsable(true)]
        public string PopupCalloutAttributes
        {
            get { return (string)this[nameof(PopupCalloutAttributes)]; }
            set { this[nameof(PopupCalloutAttributes)] = value; }
        }

        /// <summary>
        /// Works alongside PopupCalloutAttributes: if the keys are not found on the selected
        /// occurrence, the assembly is searched as well.
        /// </summary>
        [PreferenceKey("PopupCalloutAssembly")]
        [Category(PopupCalloutCategory)]
        [DisplayName("Assembly Attributes")]
        [Description("If attribute keys are not found on selected occurrence, search assembly.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool PopupCalloutAssembly
        {
            get { return (bool)this[nameof(PopupCalloutAssembly)]; }
            set { this[nameof(PopupCalloutAssembly)] = value; }
        }

        /// <summary>
        /// The preference key contains spaces ("X Axis Label"), unlike the property name.
        /// AcceptVisitor still looks the key up as "XAxisLabel", which shows that the keys map is
        /// indexed by property name.
        /// </summary>
        [PreferenceKey("X Axis Label")]
        [Category(AdvancedCategory)]
        [DisplayName("X Axis Label")]
        [Description("Label the X axis on the compass for Selmevex Collaborate.")]
        [DefaultSettingValue("X")]
        [UserScopedSetting]
        [Browsable(true)]
        public string XAxisLabel
        {
            get { return (string)this[nameof(XAxisLabel)]; }
            set { this[nameof(XAxisLabel)] = value; }
        }

        [PreferenceKey("Y Axis Label")]
        [Category(AdvancedCategory)]
        [DisplayName("Y Axis Label")]
        [Description("Label the Y axis on the compass for Selmevex Collaborate.")]
        [DefaultSettingValue("Y")]
        [UserScopedSetting]
        [Browsable(true)]
        public string YAxisLabel
        {
            get { return (string)this[nameof(YAxisLabel)]; }
            set { this[nameof(YAxisLabel)] = value; }
        }

        [PreferenceKey("Z Axis Label")]
        [Category(AdvancedCategory)]
        [DisplayName("Z Axis Label")]
        [Description("Label the Z axis on the compass for Selmevex Collaborate.")]
        [DefaultSettingValue("Z")]
        [UserScopedSetting]
        [Browsable(true)]
        public string ZAxisLabel
        {
            get { return (string)this[nameof(ZAxisLabel)]; }
            set { this[nameof(ZAxisLabel)] = value; }
        }

        /// <summary>
        /// The default text "Meters" is turned into the UnitOfMeasurement enum value of that name.
        /// The preference key also contains spaces.
        /// </summary>
        [PreferenceKey("Unit of Measurement")]
        [Category(AdvancedCategory)]
        [DisplayName("Unit of Measurement")]
        [Description("Unit of measurement when using the measurement tool in collaborate.")]
        [DefaultSettingValue("Meters")]
        [UserScopedSetting]
        [Browsable(true)]
        public UnitOfMeasurement UnitOfMeasurement
        {
            get { return (UnitOfMeasurement)this[nameof(UnitOfMeasurement)]; }
            set { this[nameof(UnitOfMeasurement)] = value; }
        }

        [PreferenceKey("RemoveUndesiredIllustrationLines")]
        [Category(AdvancedCategory)]
        [DisplayName("Remove Undesired Illustration Lines")]
        [Description("Remove undesired illustration lines from simple mesh shells.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool RemoveUndesiredIllustrationLines
        {
            get => (bool)this[nameof(RemoveUndesiredIllustrationLines)];
            set => this[nameof(RemoveUndesiredIllustrationLines)] = value;
        }

        /// <summary>
        /// Only switches the feature on. The ratio it applies comes from ViewAspectRatio.
        /// </summary>
        [PreferenceKey("PreserveViewAspectRatio")]
        [Category(AdvancedCategory)]
        [DisplayName("Preserve 3D View Aspect Ratio")]
        [Description("Preserve 3D view aspect ratio with value set in 'View Aspect Ratio' field.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool PreserveViewAspectRatio
        {
            get => (bool)this[nameof(PreserveViewAspectRatio)];
            set => this[nameof(PreserveViewAspectRatio)] = value;
        }

        /// <summary>
        /// Kept as a string rather than a number, so any text is accepted and stored. Nothing in
        /// this class parses or checks it. The default "1" means width equal to height.
        /// </summary>
        [PreferenceKey("ViewAspectRatio")]
        [Category(AdvancedCategory)]
        [DisplayName("View Aspect Ratio (width / height)")]
        [Description("View aspect ratio when 'Preserve 3D View Aspect Ratio' is enabled.")]
        [DefaultSettingValue("1")]
        [UserScopedSetting]
        [Browsable(true)]
        public string ViewAspectRatio
        {
            get => (string)this[nameof(ViewAspectRatio)];
            set => this[nameof(ViewAspectRatio)] = value;
        }
       
        #endregion

        #endregion

        /// <summary>
        /// Sometimes it is useful to visit <em>all</em> of the preferences in an
        /// object. This method provides a uniform way of enumerating a preferences
        /// object's properties. 
        /// </summary>
        /// <param name="owningActionInfo">The action object that "owns" this preferences object.</param>
        /// <param name="formatId">The format being implemented by the preferences.</param>
        /// <param name="visitor">The currently active visitor.</param>
        public override void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
        {
            // Indexed by property name: the lookups below use names such as "DocumentId" and
            // "XAxisLabel", not their preference key strings. A name missing from the map makes
            // the Dictionary indexer throw KeyNotFoundException.
            Dictionary<string, PreferenceKeyAttribute> keys = PreferenceOptionMapper.GetKeys(this);

            // Each call passes the current value and a callback. If a visitor changes the value,
            // the callback writes it back through the property setter and so into the settings
            // store.
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["TemplateId"], TemplateId, (newValue) => TemplateId = newValue);
            
            // Ensures a FileAttachments instance exists, so that reading Attachments.Files on the
            // next line cannot dereference null.
            if (Attachments == null)
            {
                Attachments = new FileAttachments();
            }
            // The callback does not change the existing collection in place. It replaces it with a
            // new FileAttachments built from the visitor's filenames, so the setter stores the new
            // object.
            visitor.VisitArrayOfFilenamesPreference(owningActionInfo, formatId, keys["Attachments"], Attachments.Files, (newAttachments) => { Attachments = new FileAttachments(newAttachments, true); });

            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["DocumentId"], DocumentId, (newValue) => DocumentId = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["DocumentName"], DocumentName, (newValue) => DocumentName = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["DocumentDescription"], DocumentDescription, (newValue) => DocumentDescription = newValue);

            // A null check like the one for Attachments, so the nested visit below always has an
            // instance to work on.
            if (DocumentProperties == null)
                DocumentProperties = new NameValuePairs();
            // NameValuePairs visits its own entries with the DocumentProperties key. The same
            // instance is then assigned back through the setter, so any changes made in place
            // during the visit are stored through the indexer.
            var docProps = DocumentProperties;
            docProps.AcceptVisitor(owningActionInfo, formatId, visitor, keys["DocumentProperties"]);
            DocumentProperties = docProps;

            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ServerBaseUrl"], ServerBaseUrl, (newValue) => ServerBaseUrl = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["EnableFullCertificateValidation"], EnableFullCertificateValidation, (newValue) => EnableFullCertificateValidation = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ServerTimeout"], ServerTimeout, (newValue) => ServerTimeout = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ServerUsername"], ServerUsername, (newValue) => ServerUsername = newValue);
            // The password has no PreferenceKey attribute and so is missing from the keys map. A
            // key is built here under the name "ServerPasswordValue", and the visitor sees only
            // the mask "*****", never the stored or decrypted password.
            visitor.VisitSimplePreference(owningActionInfo, formatId, new PreferenceKeyAttribute("ServerPasswordValue"), "*****", (newValue) => 
            {
                // If the visitor returns the mask unchanged, the stored password is kept. Any
                // other value is encrypted through ServerPassword, so a password that is literally
                // "*****" cannot be set this way.
                if (newValue != "*****")
                {
                    ServerPassword = newValue;
                }
            });
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ThumbnailWidth"], ThumbnailWidth, (newValue) => ThumbnailWidth = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ThumbnailHeight"], ThumbnailHeight, (newValue) => ThumbnailHeight = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["AppendWhenRepublishing"], AppendWhenRepublishing, (newValue) => AppendWhenRepublishing = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ParentComponentId"], ParentComponentId, (newValue) => ParentComponentId = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["PopupCalloutAttributes"], PopupCalloutAttributes, (newValue) => PopupCalloutAttributes = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["PopupCalloutAssembly"], PopupCalloutAssembly, (newValue) => PopupCalloutAssembly = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["XAxisLabel"], XAxisLabel, (newValue) => XAxisLabel = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["YAxisLabel"], YAxisLabel, (newValue) => YAxisLabel = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ZAxisLabel"], ZAxisLabel, (newValue) => ZAxisLabel = newValue);
            // The lambda's parameter type is written out explicitly, which fixes the callback's
            // parameter type to UnitOfMeasurement for type resolution of this call.
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["UnitOfMeasurement"], UnitOfMeasurement, (UnitOfMeasurement newValue) => UnitOfMeasurement = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["RemoveUndesiredIllustrationLines"], RemoveUndesiredIllustrationLines, (newValue) => RemoveUndesiredIllustrationLines = newValue);
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["PreserveViewAspectRatio"], PreserveViewAspectRatio, (newValue) => PreserveViewAspectRatio = newValue);
            // This is the last visit. TemplateFile, ImageQuality, CrossSectionCapColor,
            // UsePartOccurrenceColor, PointFont and MinimumPacketDownloadSizeInKilobytes are never
            // passed to the visitor, so recipes cannot see or change them through this method.
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys["ViewAspectRatio"], ViewAspectRatio, (newValue) => ViewAspectRatio = newValue);
        }
    }
}
