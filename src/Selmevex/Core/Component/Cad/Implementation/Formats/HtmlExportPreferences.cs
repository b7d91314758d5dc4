/*
 * Holds the user-scoped preferences for HTML export as a settings class in which each property
 * reads and writes the inherited indexer under its own property name. Defaults are given as text
 * in DefaultSettingValue attributes, and each PreferenceKey attribute carries a separate key
 * string. Some keys are prefixed with the HtmlFormat namespace path and some are bare words, so
 * the key and the indexer name are not always the same. AcceptVisitor is the only behaviour beyond
 * plain get and set: it passes the template path and the attachment list to a recipe visitor, with
 * callbacks that write any new file names back into these settings.
 */
using Selmevex.Core.Framework.Preferences;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	/// <summary>
	/// Represents the HTML export preferences. Be VERY careful about adding or removing any preferences, as they 
	/// are used in more than one place, and changing them will break other parts of the system and HTML publishing.
	/// </summary>
	public class HtmlExportPreferences : CoreApplicationSettings
	{
		/// <summary>
		/// Public so other code can name this key without repeating the string, and the attribute
		/// below uses the same constant, so the two cannot drift apart; nameof keeps the key in
		/// step if the property is renamed.
		/// </summary>
		public const string TemplateFileKey = $"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(TemplateFile)}";
		[PreferenceKey(TemplateFileKey)]
		[Category( "General" )]
		[DisplayName( "Deprecated. HTML Template File" )]
		[Description( "Deprecated. The full path of the HTML file that will be used as the template." )]
		[global::System.Configuration.DefaultSettingValueAttribute( "" )]
		[global::System.Configuration.UserScopedSetting()]
		[Editor(typeof(Selmevex.Core.Framework.Utility.CoreFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string TemplateFile
		{
			// The indexer is addressed by the property name, not by the PreferenceKey string, so
			// renaming the property changes both the settings entry name and, through nameof, the
			// key.
			get=> (string)this[nameof(TemplateFile)];
			set=> this[nameof(TemplateFile)] = value;
		}

		[PreferenceKey($"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(ViewScope)}")]
		[Category("General")]
		[DisplayName("View Scope")]
		[Description("Determines which views are exported. TopLevel means just the views under the top level component will be exported. All means all views, and None means that no views will be exported.")]
		[DefaultSettingValue(nameof(EScope.TopLevel))]
		[UserScopedSettingAttribute]
		public EScope ViewScope
		{
			// The default is written as nameof(EScope.TopLevel), so the stored default text
			// follows the enum member if it is renamed; the getter then casts the indexer value
			// straight to EScope.
			get => (EScope)this[nameof(ViewScope)];
			set => this[nameof(ViewScope)] = value;
		}

		/// <summary>
		/// Unlike the keys above, this key is the bare word ImageQuality with no namespace prefix,
		/// and nothing here limits the value to a 0 to 100 percentage.
		/// </summary>
		[PreferenceKey("ImageQuality")]
		[Category("General")]
		[DisplayName("Image Quality")]
		[Description("Image quality of published image data as a percentage.")]
		[DefaultSettingValue("75")]
		[UserScopedSettingAttribute]
		public int ImageQuality
		{
			// The cast unboxes, so the indexer must hold a boxed int; a boxed value of any other
			// numeric type would throw InvalidCastException rather than convert, and the same
			// holds for each typed getter in this class.
			get => (int)this[nameof(ImageQuality)];
			set => this[nameof(ImageQuality)] = value;
		}

		[PreferenceKey("PointFont")]
		[Category("General")]
		[DisplayName("Point Font")]
		[Description("The drawing style to use for points.")]
		[DefaultSettingValue("Point")]
		[UserScopedSettingAttribute]
		public Selmevex.Core.Framework.Primitives.ReducedPointFont PointFont
		{
			// The default is the text Point, which must match a ReducedPointFont value for the
			// cast in this getter to succeed.
			get => (Selmevex.Core.Framework.Primitives.ReducedPointFont)this[nameof(PointFont)];
			set => this[nameof(PointFont)] = value;
		}

		[PreferenceKey($"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(CrossSectionCapColor)}")]
		[Category("General")]
		[DisplayName("Cross-section Cap Color")]
		[Description("The color to use for cross-section caps.")]
		[DefaultSettingValue( "-7876870" )]
		[UserScopedSettingAttribute]
		public System.Drawing.Color CrossSectionCapColor
		{
			get => ( System.Drawing.Color )this[ nameof( CrossSectionCapColor ) ];
			set => this[ nameof( CrossSectionCapColor ) ] = value;
		}

		/// <summary>
		/// Per its description, this flag selects the part occurrence color over
		/// CrossSectionCapColor for caps; no code here applies that choice.
		/// </summary>
		[PreferenceKey($"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(UsePartOccurrenceColor)}")]
		[Category("General")]
		[DisplayName("Use part occurrence color for cross-section caps")]
		[Description("When this setting is enabled, the part's occurrence color will be used for the cross-section cap.")]
		[DefaultSettingValue("false")]
		[UserScopedSettingAttribute]
		public bool UsePartOccurrenceColor
		{
			get => (bool)this[nameof(UsePartOccurrenceColor)];
			set => this[nameof(UsePartOccurrenceColor)] = value;
		}

		[PreferenceKey($"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(Attachments)}")]
		[Category("General")]
		[DisplayName("Attachments")]
		[Description("Additional files to attach to the published HTML content.")]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		[Browsable(true)]
		[Editor(typeof(AttachmentsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public FileAttachments Attachments
		{
			// The getter can return null, which is why AcceptVisitor replaces a null value with an
			// empty FileAttachments before visiting.
			get => (FileAttachments)this[nameof(Attachments)];
			set => this[nameof(Attachments)] = value;
		}

		[PreferenceKey($"Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.{nameof(MinimumPacketDownloadSizeInKilobytes)}")]
		[Category("General")]
		[DisplayName("Minimum packet download size (KB)")]
		[Description("Minimum packet download size in kilobytes")]
		[DefaultSettingValue("100")]
		[UserScopedSetting]
		[Browsable(true)]
		public double MinimumPacketDownloadSizeInKilobytes
		{
			// Held as a double in kilobytes, so fractional sizes such as 0.5 can be stored; no
			// minimum or maximum is enforced here.
			get => (double)this[nameof(MinimumPacketDownloadSizeInKilobytes)];
			set => this[nameof(MinimumPacketDownloadSizeInKilobytes)] = value;
		}

		[PreferenceKey($"ViewImageWidth")]
		[Category("General")]
		[DisplayName("View Image Width")]
		[Description("View Image Width")]
		[DefaultSettingValue("100")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ViewImageWidth
		{
			// Width is stored as text, not as a number, so this class does no format or range
			// check; code that reads it must parse it.
			get => (string)this[nameof(ViewImageWidth)];
			set => this[nameof(ViewImageWidth)] = value;
		}

		[PreferenceKey($"ViewImageHeight")]
		[Category("General")]
		[DisplayName("View Image Height")]
		[Description("View Image Height")]
		[DefaultSettingValue("100")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ViewImageHeight
		{
			get => (string)this[nameof(ViewImageHeight)];
			set => this[nameof(ViewImageHeight)] = value;
		}

		[PreferenceKey($"ViewImageBackground")]
		[Category("General")]
		[DisplayName("View Image Background Color")]
		[Description("View Image Background Color")]
		[DefaultSettingValue("#d3d3d3")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ViewImageBackground
		{
			// The background is kept as text such as #d3d3d3 rather than as a System.Drawing.Color
			// like CrossSectionCapColor, so the two color settings are stored in different forms.
			get => (string)this[nameof(ViewImageBackground)];
			set => this[nameof(ViewImageBackground)] = value;
		}

		[PreferenceKey($"ImageThumbnailWidth")]
		[Category("General")]
		[DisplayName("Image Thumbnail Width")]
		[Description("Image Thumbnail Width")]
		[DefaultSettingValue("200")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ImageThumbnailWidth
		{
			get => (string)this[nameof(ImageThumbnailWidth)];
			set => this[nameof(ImageThumbnailWidth)] = value;
		}

		[PreferenceKey($"ImageThumbnailHeight")]
		[Category("General")]
		[DisplayName("Image Thumbnail Height")]
		[Description("Image Thumbnail Height")]
		[DefaultSettingValue("200")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ImageThumbnailHeight
		{
			get => (string)this[nameof(ImageThumbnailHeight)];
			set => this[nameof(ImageThumbnailHeight)] = value;
		}

		[PreferenceKey($"ImageThumbnailBackground")]
		[Category("General")]
		[DisplayName("Image Thumbnail Background")]
		[Description("Image Thumbnail Background")]
		[DefaultSettingValue("#d3d3d3")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ImageThumbnailBackground
		{
			get => (string)this[nameof(ImageThumbnailBackground)];
			set => this[nameof(ImageThumbnailBackground)] = value;
		}

		[PreferenceKey($"OutputVersion")]
		[Category("General")]
		[DisplayName("OutputVersion")]
		[Description("OutputVersion")]
		[DefaultSettingValue("Efficient")]
		[UserScopedSetting]
		[Browsable(true)]
		public PublishedDataOutputVersion OutputVersion
		{
			// The default text Efficient must name a PublishedDataOutputVersion value for this
			// cast to succeed.
			get => (PublishedDataOutputVersion)this[nameof(OutputVersion)];
			set => this[nameof(OutputVersion)] = value;
		}

		[PreferenceKey($"IllustrationWidth")]
		[Category("General")]
		[DisplayName("Illustration Width")]
		[Description("Illustration Width")]
		[DefaultSettingValue("100")]
		[UserScopedSetting]
		[Browsable(true)]
		public string IllustrationWidth
		{
			get => (string)this[nameof(IllustrationWidth)];
			set => this[nameof(IllustrationWidth)] = value;
		}

		[PreferenceKey($"IllustrationHeight")]
		[Category("General")]
		[DisplayName("Illustration Height")]
		[Description("Illustration Height")]
		[DefaultSettingValue("100")]
		[UserScopedSetting]
		[Browsable(true)]
		public string IllustrationHeight
		{
			get => (string)this[nameof(IllustrationHeight)];
			set => this[nameof(IllustrationHeight)] = value;
		}

		[PreferenceKey($"PmiInFront")]
		[Category("General")]
		[DisplayName("PMI In Front")]
		[Description("PMI In Front")]
		[DefaultSettingValue("false")]
		[UserScopedSetting]
		[Browsable(true)]
		public bool PmiInFront
		{
			get => (bool)this[nameof(PmiInFront)];
			set => this[nameof(PmiInFront)] = value;
		}

		[PreferenceKey($"ThumbnailWidth")]
		[Category("General")]
		[DisplayName("Content Thumbnail Width")]
		[Description("The width (in pixels) for the exported content thumbnail image.")]
		[DefaultSettingValue("600")]
		[UserScopedSetting]
		[Browsable(true)]
		public ushort ThumbnailWidth
		{
			// As a ushort the width can only range from 0 to 65535 pixels; with the defaults the
			// thumbnail is 600 by 375.
			get => (ushort)this[nameof(ThumbnailWidth)];
			set => this[nameof(ThumbnailWidth)] = value;
		}

		[PreferenceKey($"ThumbnailHeight")]
		[Category("General")]
		[DisplayName("Content Thumbnail Height")]
		[Description("The height (in pixels) for the exported content thumbnail image.")]
		[DefaultSettingValue("375")]
		[UserScopedSetting]
		[Browsable(true)]
		public ushort ThumbnailHeight
		{
			get => (ushort)this[nameof(ThumbnailHeight)];
			set => this[nameof(ThumbnailHeight)] = value;
		}

		/// <summary>
		/// Collects the preference keys for this instance, then visits the template path and the
		/// attachment file list in turn. Each visit passes the current value and a callback, so the
		/// visitor can replace a path and have it stored back into the matching property.
		/// </summary>
		public override void AcceptVisitor( ActionInfo owningActionInfo, FormatId formatId, Selmevex.Core.Framework.CommandSets.IRecipeVisitor visitor )
		{
			// Need to handle file names specially. The default behavior can sometimes
			// confuse the command sequence executer because filenames can accidentally
			// be treated as relative when they really are absolute. So we need to know
			// the actual preference names rather than relying on the default behavior
			// of the file name editor booleans.
			var preferenceKeys = PreferenceOptionMapper.GetKeys( this );

			// The key is looked up by property name in the mapped keys, and the lambda assigns
			// whatever path the visitor supplies directly to TemplateFile.
			visitor.VisitFilenamePreference( owningActionInfo, formatId, preferenceKeys[ nameof( TemplateFile ) ],
				TemplateFile, newFilename => TemplateFile = newFilename );

			// This must run before the visit below; otherwise Attachments?.Files would hand the
			// visitor null instead of a file list.
			if (Attachments is null)
				Attachments = new FileAttachments();

			// The callback builds a new FileAttachments from the returned names, passing true, and
			// assigns it, so the stored attachments object is replaced rather than changed in
			// place.
			visitor.VisitArrayOfFilenamesPreference( owningActionInfo, formatId, preferenceKeys[ nameof( Attachments ) ],
				Attachments?.Files, newAttachments => Attachments = new FileAttachments(newAttachments, true) );
		}

		[PreferenceKey($"PopupCalloutAttributes")]
		[Category("General")]
		[DisplayName("Pop-up Callout Attributes")]
		[Description("Attribute search keys for when a selection occurs (pop-up callout attributes).")]
		[DefaultSettingValue("Name")]
		[UserScopedSetting]
		[Browsable(true)]
		public string PopupCalloutAttributes
		{
			// All search keys live in one string with the default Name; this class does not split
			// or check it.
			get => (string)this[nameof(PopupCalloutAttributes)];
			set => this[nameof(PopupCalloutAttributes)] = value;
		}

		[PreferenceKey($"PopupCalloutAssembly")]
		[Category("General")]
		[DisplayName("Assembly Attributes")]
		[Description("If attribute keys are not found on selected occurrence, search assembly.")]
		[DefaultSettingValue("true")]
		[UserScopedSetting]
		[Browsable(true)]
		public bool PopupCalloutAssembly
		{
			// Defaults to true, so when a key is missing on the selected occurrence the assembly
			// is searched as well, per the description.
			get => (bool)this[nameof(PopupCalloutAssembly)];
			set => this[nameof(PopupCalloutAssembly)] = value;
		}

		/// <summary>
		/// This key contains spaces while the indexer name XAxisLabel does not, so the key string
		/// and the settings entry name differ for the axis labels and the unit setting.
		/// </summary>
		[PreferenceKey($"X Axis Label")]
		[Category("Axis Labels")]
		[DisplayName("X Axis Label")]
		[Description("Label the X axis on the compass.")]
		[DefaultSettingValue("X")]
		[UserScopedSetting]
		[Browsable(true)]
		public string XAxisLabel
		{
			get => (string)this[nameof(XAxisLabel)];
			set => this[nameof(XAxisLabel)] = value;
		}

		[PreferenceKey($"Y Axis Label")]
		[Category("Axis Labels")]
		[DisplayName("Y Axis Label")]
		[Description("Label the Y axis on the compass.")]
		[DefaultSettingValue("Y")]
		[UserScopedSetting]
		[Browsable(true)]
		public string YAxisLabel
		{
			get => (string)this[nameof(YAxisLabel)];
			set => this[nameof(YAxisLabel)] = value;
		}

		[PreferenceKey($"Z Axis Label")]
		[Category("Axis Labels")]
		[DisplayName("Z Axis Label")]
		[Description("Label the Z axis on the compass.")]
		[DefaultSettingValue("Z")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ZAxisLabel
		{
			get => (string)this[nameof(ZAxisLabel)];
			set => this[nameof(ZAxisLabel)] = value;
		}

		[PreferenceKey($"Unit of Measurement")]
		[Category("Units")]
		[DisplayName("Unit of Measurement")]
		[Description("Unit of measurement when using the measurement tool in collaborate.")]
		[DefaultSettingValue(nameof(Selmevex.Core.Framework.Primitives.UnitOfMeasurement.Meters))]
		[UserScopedSetting]
		[Browsable(true)]
		public Selmevex.Core.Framework.Primitives.UnitOfMeasurement UnitOfMeasurement
		{
			// As with ViewScope, the default comes from nameof on the enum member, so its text
			// follows Meters if that member is renamed.
			get => (Selmevex.Core.Framework.Primitives.UnitOfMeasurement)this[nameof( UnitOfMeasurement )];
			set => this[nameof( UnitOfMeasurement )] = value;
		}

		[PreferenceKey($"RemoveUndesiredIllustrationLines")]
		[Category("Units")]
		[DisplayName("Remove Undesired Illustration Lines")]
		[Description("Remove undesired illustration lines from simple mesh shells.")]
		[DefaultSettingValue("false")]
		[UserScopedSetting]
		[Browsable(true)]
		public bool RemoveUndesiredIllustrationLines
		{
			get => (bool)this[nameof( RemoveUndesiredIllustrationLines )];
			set => this[nameof( RemoveUndesiredIllustrationLines )] = value;
		}

		[PreferenceKey($"PreserveViewAspectRatio")]
		[Category("Preserve View Aspect Ratio")]
		[DisplayName("Preserve 3D View Aspect Ratio")]
		[Description("Preserve 3D view aspect ratio with value set in 'View Aspect Ratio' field.")]
		[DefaultSettingValue("false")]
		[UserScopedSetting]
		[Browsable(true)]
		public bool PreserveViewAspectRatio
		{
			// This flag is paired with ViewAspectRatio only through their descriptions; no code
			// here reads the ratio when the flag is set.
			get => (bool)this[nameof( PreserveViewAspectRatio )];
			set => this[nameof( PreserveViewAspectRatio )] = value;
		}

		[PreferenceKey($"ViewAspectRatio")]
		[Category("View Aspect Ratio")]
		[DisplayName("View Aspect Ratio (width / height)")]
		[Description("View aspect ratio when 'Preserve 3D View Aspect Ratio' is enabled.")]
		[DefaultSettingValue("1")]
		[UserScopedSetting]
		[Browsable(true)]
		public string ViewAspectRatio
		{
			// The ratio is width divided by height and stored as text, so 1.5 would mean a view
			// 1.5 times as wide as it is tall; the text is not parsed or checked here.
			get => (string)this[nameof( ViewAspectRatio )];
			set => this[nameof( ViewAspectRatio )] = value;
		}
	}
}
