using Selmevex.Core.Framework.Preferences;
using System.ComponentModel;
using System.Configuration;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	/// <summary>
	/// Provides export options for CSV files.
	/// </summary>
	public class CsvExportPreferences : CoreApplicationSettings
	{
		/// <summary>
		/// The key used to access the restructure by layer preference.
		/// </summary>
		public const string RestructureByLayerKey = "Selmevex.Core.CadAdapter.Export.Csv.RestructureByLayer";

		/// <summary>
		/// The key used to access the DifferenceTracking preference.
		/// </summary>
		public const string DifferenceTrackingKey = "Selmevex.Core.CadAdapter.Export.Csv.DifferenceTracking";

		/// <summary>
		/// The key used to access the query name preference.
		/// </summary>
		public const string QueryNameKey = "Selmevex.Core.CadAdapter.Export.Csv.Query";

		/// <summary>
		/// Gets or sets a value indicating whether to restructure the csv file using the
		/// part's layer attribute.
		/// </summary>
		/// <value>
		/// <c>true</c> if the csv file is restructured; otherwise, <c>false</c>.
		/// </value>
		[PreferenceKey(CsvExportPreferences.RestructureByLayerKey)]
		[Category("CSV Export Preferences")]
		[DisplayName("Restructure by layer")]
		[Description("If checked, the CSV file is restructured based on each part's layer attribute.")]
		[DefaultSettingValue("false")]
		[UserScopedSetting]
		public bool RestructureByLayer
		{
			// These keys use a long dotted prefix, unlike the short "CSV." keys of the import
			// preferences, so import and export never share an entry. The lower-case default
			// "false" still converts to a bool.
			get { return (bool)this["RestructureByLayer"]; }
			set { this["RestructureByLayer"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to export difference tracking strings or not.
		/// </summary>
		/// <value>
		/// <c>true</c> to export difference tracking.
		/// </value>
		[PreferenceKey(CsvExportPreferences.DifferenceTrackingKey)]
		[Category("CSV Export Preferences")]
		[DisplayName("Export difference tracking data")]
		[Description("If checked, extra data will be included for the purpose of " +
			"tracking changes to the model over time.")]
		[DefaultSettingValue("false")]
		[UserScopedSetting]
		public bool DifferenceTracking
		{
			// The category string is repeated as a literal in all three properties. Changing only
			// one would split them into separate groups.
			get { return (bool)this["DifferenceTracking"]; }
			set { this["DifferenceTracking"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the query to use on export.
		/// </summary>
		/// <value>
		/// The query.
		/// </value>
		[PreferenceKey(CsvExportPreferences.QueryNameKey)]
		[Category("CSV Export Preferences")]
		[DisplayName("Query")]
		[Description("The query that determines which occurrences are exported. " +
			"Leave this blank to export all non-deleted occurrences.")]
		[DefaultSettingValue("")]
		[UserScopedSetting]
		public string QueryName
		{
			// The default is empty, meaning no query. Per the description, every non-deleted
			// occurrence is then exported.
			get { return (string)this["QueryName"]; }
			set { this["QueryName"] = value; }
		}
	}
}
