namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// Writes nested objects, lists and values in one output format (JSON, glTF, ...). Start opens
    /// the document's root object and End closes it and returns the text where the format keeps
    /// it in memory.
    /// </summary>
    public interface IGenericFormatter
    {
        bool SupportsLists { get; }

        bool IncludeExtraInformation { get; }

        /// <summary>
        /// The name of a table's list of columns.
        /// </summary>
        string TableHeaderName { get; }

        /// <summary>
        /// The property that holds a table cell's value.
        /// </summary>
        string TableValuePropertyName { get; }

        /// <summary>
        /// The property that holds an XML node's value.
        /// </summary>
        string XmlValuePropertyName { get; }

        void Start();

        string End();

        void StartObject(string objectName, int? cadEntityId = null);

        void EndObject(string objectName);

        void StartList(string listName);

        void EndList(string listName);

        void AddObjectProperty(string name, object value, string displayValue);

        void AddObjectProperty(string name, object value);

        /// <summary>
        /// Adds the value of the current object itself, without a property name.
        /// </summary>
        void AddObjectValue(object nativeValue, string textValue);

        void AddBareListItem(object nativeValue, string textValue);

        void AddBareListItem(object value);

        /// <summary>
        /// Writes an array of already formatted elements into the current list.
        /// </summary>
        void WriteNestedArray(string[] collection, bool isLastNestedArray);
    }
}
