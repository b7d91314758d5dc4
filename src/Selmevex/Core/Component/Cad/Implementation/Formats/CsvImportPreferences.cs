using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.ComponentModel;
using System.Configuration;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Provides import options for CSV files.
    /// </summary>
    public class CsvImportPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// These category names group properties in a property grid. AttributeName uses the literal
        /// "General" instead, so it appears in a group of its own.
        /// </summary>
        private const string BasicCategoryName = "Basic";
        private const string CleanupCategoryName = "Data Cleanup";

        /// <summary>
        /// The key used to access the attribute name preference.
        /// </summary>
        public const string AttributeNameKey = "CSV.AttributeName";

        /// <summary>
        /// The key used to access the first row contains column names preference.
        /// </summary>
        public const string FirstRowContainsColumnNamesKey = "CSV.FirstRowContainsColumnNames";

        /// <summary>
        /// The key used to access the number of rows to skip preference.
        /// </summary>
        public const string NumberOfRowsToSkipKey = "CSV.NumberOfRowsToSkip";

        /// <summary>
        /// The key used to access the remove Excel formula markup preference.
        /// </summary>
        public const string RemoveExcelFormulaMarkupKey = "CSV.RemoveExcelFormulaMarkup";

        /// <summary>
        /// Gets or sets a value indicating the name CSV data loaded into a part table attribute.
        /// </summary>
        /// <value>
        /// A value indicating the CSV attribute's name.
        /// </value>
        [PreferenceKey(CsvImportPreferences.AttributeNameKey)]
        [Category("General")]
        [DisplayName("Table Name")]
        [Description("Specify the name of the table. This name will be used to refer to the " +
            "table in export templates and recipe actions.")]
        [DefaultSettingValue("My Table")]
        [UserScopedSetting]
        public string AttributeName
        {
            // The indexer key is the property name, not the PreferenceKey string. Every getter and
            // setter below must keep the two in step by hand.
            get { return (string)this["AttributeName"]; }
            set { this["AttributeName"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first row in the file contains
        /// the column names.
        /// </summary>
        /// <value>
        /// <c>true</c> if the first row of the file contains column names, otherwise <c>false</c>.
        /// </value>
        [PreferenceKey(CsvImportPreferences.FirstRowContainsColumnNamesKey)]
        [Category(CsvImportPreferences.BasicCategoryName)]
        [DisplayName("First row contains column names")]
        [Description("Enable this if the first row/line of the CSV file contains the names of the " +
            "columns. If this is not enabled, the column names will be automatically generated.")]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool FirstRowContainsColumnNames
        {
            // The default text "True" is converted to a bool. With this on, the first line after
            // any skipped lines supplies the column names.
            get { return (bool)this["FirstRowContainsColumnNames"]; }
            set { this["FirstRowContainsColumnNames"] = value; }
        }

        /// <summary>
        /// Gets or sets the number rows/lines to ignore at the beginning of the file
        /// before starting to read data.
        /// </summary>
        /// <value>
        /// The number of rows in the file to skip over before reading.
        /// </value>
        [PreferenceKey(CsvImportPreferences.NumberOfRowsToSkipKey)]
        [Category(CsvImportPreferences.CleanupCategoryName)]
        [DisplayName("Number of lines to skip")]
        [Description("The number of lines in the file to skip over before reading the column names " +
            "and table data.")]
        [DefaultSettingValue("0")]
        [UserScopedSetting]
        [Browsable(true)]
        public uint NumberOfRowsToSkip
        {
            // The unboxing cast needs the stored object to be exactly a uint; a boxed int would
            // throw InvalidCastException. Being unsigned, the count cannot be negative, and 0
            // starts at the first line. Per the description, skipped lines come before the
            // column-name row: with 2 skipped and column names on, the third line holds the names.
            get { return (uint)this["NumberOfRowsToSkip"]; }
            set { this["NumberOfRowsToSkip"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to remove Excel formula markup from the data.
        /// </summary>
        /// <value>
        /// <c>true</c> if Excel formula markup should be removed, otherwise <c>false</c>.
        /// </value>
        [PreferenceKey(CsvImportPreferences.RemoveExcelFormulaMarkupKey)]
        [Category(CsvImportPreferences.CleanupCategoryName)]
        [DisplayName("Remove Excel Formula Markup")]
        [Description("Some systems may tailor their CSV output towards use in Excel, and may add markup to the " +
            "data fields that is specific to Excel, such as this equals sign and surrounding quotes:  " +
            "=\"data\". This markup is often unwanted in exports. Set this option to true to remove " +
            "this Excel-specific markup.")]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [Browsable(true)]
        public bool RemoveExcelFormulaMarkup
        {
            // This is off by default, so field text such as =\"data\" is kept as it appears in the
            // file.
            get { return (bool)this["RemoveExcelFormulaMarkup"]; }
            set { this["RemoveExcelFormulaMarkup"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating which character to use as the CSV file's delimiter.
        /// </summary>
        /// <value>
        /// The CSV file's delimiter.
        /// </value>
        [PreferenceKey("CSV.Delimiter")]
        [Category(CsvImportPreferences.BasicCategoryName)]
        [DisplayName("Column Delimiter Character")]
        [Description("Typically CSV uses comma delimiters, but data with other " +
            "delimiting characters can fall under the CSV file format umbrella.")]
        [DefaultSettingValue("Comma")]
        [UserScopedSetting]
        [Browsable(true)]
        public CsvDelimiter Delimiter
        {
            // This key is written inline and has no public constant, so any code that looks it up
            // by key must repeat the literal. The default "Comma" has to name a CsvDelimiter
            // member to convert, and the stored object must be that enum for the unboxing cast.
            get { return (CsvDelimiter)this["Delimiter"]; }
            set { this["Delimiter"] = value; }
        }
    }
}
