namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    using Selmevex.Core.Framework.Writer;

    /// <summary>
    /// Implementation of <see cref="IFormatter"/> interface which serializes output to JSON format.
    /// </summary>
    public class GltfFormatter : GenericFormatter {
        /// <summary>
        /// Unnamed values are written under this key, so a real property with the same name gets
        /// renamed in OnAddObjectProperty to keep keys distinct.
        /// </summary>
        private const string ValuePropertyName = "objectValue";

        /// <summary>
        /// Output to which the serialized data is written when OnEnd is called.
        /// </summary>
        private readonly Stream outputStream;
        private readonly bool prettyPrint;

        /// <summary>
        /// Buffer for the whole document; created in OnStart and disposed in OnEnd, so every write
        /// between them goes here rather than to outputStream.
        /// </summary>
        private MemoryStream jsonStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="GltfFormatter"/> class.
        /// </summary>
        /// <param name="outputStream">Output to which serialized data will be written.</param>
        /// <param name="prettyPrint">Indicates whether the output will be
        /// pretty printed, i.e. indented, formatted for humans to read.</param>
        public GltfFormatter(Stream outputStream, bool prettyPrint) {
            this.outputStream = outputStream;
            this.prettyPrint = prettyPrint;
        }

        /// <summary>
        /// Gets a value indicating whether this formatter supports formating lists.  JSON does, so this
        /// will return <c>true</c>.
        /// </summary>
        public override bool SupportsLists {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the GenericWriter will create non-standard output to indicate
        /// things like the number of subelements within a list or array, or the number of columns in
        /// a table.  This formatter does not include such information.
        /// </summary>
        public override bool IncludeExtraInformation {
            get {
                return false;
            }
        }

        /// <summary>
        /// Gets the listName to use for tables.
        /// </summary>
        public override string TableHeaderName {
            get {
                return "columns";
            }
        }

        /// <summary>
        /// Gets the propertyName to use for table values.
        /// </summary>
        public override string TableValuePropertyName {
            get {
                return ValuePropertyName;
            }
        }

        /// <summary>
        /// Gets the propertyName to use for value elements.
        /// </summary>
        public override string XmlValuePropertyName {
            get {
                return ValuePropertyName;
            }
        }

        /// <summary>
        /// Called at the start of the process to do initialization if necessary.
        /// </summary>
        protected override void OnStart() {
            this.jsonStream = new MemoryStream();
        }

        private void WriteToStream(string data) {
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            this.outputStream.Write(dataBytes, 0, dataBytes.Length);
        }

        private void WriteToJsonStream(string data) {
            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
            this.jsonStream.Write(dataBytes, 0, dataBytes.Length);
        }

        /// <summary>
        /// This method is called when starting a list.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        protected override void OnStartList(string listName) {
            TakeCareOfCommaFromPreviousStackFrame();

            this.WriteUnicodeEscapedCharactersToJsonStream(listName);
            this.WriteToJsonStream(":");
            this.WriteToJsonStream("[");
            this.CurrentStackFrame.FirstListItem = true;
        }

        /// <summary>
        /// This method is called when starting an object element.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="cadEntityId">Id of the CAD entity.</param>
        protected override void OnStartObject(string objectName, int? cadEntityId) {
            // The enclosing frame decides the syntax. Inside a list the object is anonymous, so
            // only "{" is written; elsewhere it is written as "name": {.
            FormatFrame previousStackFrame = this.TakeCareOfCommaFromPreviousStackFrame();
            this.CurrentStackFrame.FirstObjectProperty = true;

            if (previousStackFrame != null && previousStackFrame.Type == FrameType.List) {
                this.WriteToJsonStream("{");
            }
            else {
                this.WriteUnicodeEscapedCharactersToJsonStream(objectName);
                this.WriteToJsonStream(": {");
            }
        }

        /// <summary>
        /// Writes the separator that the enclosing frame needs before this new child, then marks
        /// that frame as no longer empty. It returns the frame, which may be null at the root.
        /// </summary>
        private FormatFrame TakeCareOfCommaFromPreviousStackFrame() {
            FormatFrame previousStackFrame = this.PreviousStackFrame;
            if (previousStackFrame != null) {
                if (previousStackFrame.Type == FrameType.Object) {
                    if (!previousStackFrame.FirstObjectProperty) {
                        this.WriteToJsonStream(",");
                    }

                    previousStackFrame.FirstObjectProperty = false;
                }
                else if (previousStackFrame.Type == FrameType.List) {
                    if (!previousStackFrame.FirstListItem) {
                        this.WriteToJsonStream(",");
                    }

                    previousStackFrame.FirstListItem = false;
                }
            }

            return previousStackFrame;
        }

        /// <summary>
        /// This method is called when adding a named object property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="nativeValue">Property value as a native System.Object.</param>
        /// <param name="textValue">Property value as a string.</param>
        protected override void OnAddObjectProperty(string propertyName, object nativeValue, string textValue) {
            // Renames a named property that clashes with the synthetic value key. For example,
            // "objectValue" becomes "objectValue2".
            if (propertyName == ValuePropertyName) {
                propertyName = propertyName + "2";
            }

            this.DoXmlAddObjectProperty(propertyName, nativeValue, textValue);
        }

        /// <summary>
        /// Called to add an unnamed property to an object.
        /// </summary>
        /// <param name="nativeValue">Property value as a native System.Object.</param>
        /// <param name="textValue">Property value as a string.</param>
        protected override void OnAddObjectProperty(object nativeValue, string textValue) {
            this.DoXmlAddObjectProperty(ValuePropertyName, nativeValue, textValue);
        }

        private void DoXmlAddObjectProperty(string propertyName, object nativeValue, string textValue) {
            if (!this.CurrentStackFrame.FirstObjectProperty) {
                this.WriteToJsonStream(",");
            }

            this.CurrentStackFrame.FirstObjectProperty = false;

            this.WriteUnicodeEscapedCharactersToJsonStream(propertyName);
            this.WriteToJsonStream(":");
            AddValue(nativeValue, textValue);
        }

        private void AddValue(object nativeValue, string textValue) {
            Type nativeValueType = null;
            if (nativeValue != null) {
                nativeValueType = nativeValue.GetType();
            }

            // Numeric primitives are written as bare JSON numbers via the serializer, so they
            // appear without quotes.
            if (nativeValueType != null &&
                (nativeValueType == typeof(float) || nativeValueType == typeof(double) ||
                nativeValueType == typeof(sbyte) || nativeValueType == typeof(byte) ||
                nativeValueType == typeof(short) || nativeValueType == typeof(ushort) ||
                nativeValueType == typeof(int) || nativeValueType == typeof(uint) ||
                nativeValueType == typeof(long) || nativeValueType == typeof(ulong) ||
                nativeValueType == typeof(decimal)))
            {
                this.WriteToJsonStream(GltfFormatter.Encode(nativeValue));
            }
            else if (nativeValueType != null && nativeValueType == typeof(bool)) {
                bool boolValue = (bool)nativeValue;
                this.WriteToJsonStream(boolValue ? "true" : "false");
            }
            else if (textValue == null) {
                this.WriteToJsonStream("null");
            }
            else {
                this.WriteUnicodeEscapedCharactersToJsonStream(textValue);
            }
        }

        private void WriteUnicodeEscapedCharactersToJsonStream(string textValue) {
            if (textValue == null) {
                this.WriteToJsonStream("null");
            }
            else {
                // The serializer returns a quoted, escaped JSON string. For example, the input a"b
                // yields "a\"b".
                string strEncoded = GltfFormatter.Encode(textValue);
                for (int index = 0; index < strEncoded.Length; index++) {
                    char c = strEncoded[index];
                    string str = (c > 127) ? string.Format(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c) : c.ToString(CultureInfo.InvariantCulture);
                    this.WriteToJsonStream(str);
                }
            }
        }

        private static string Encode(object value) {
            string result;

            using (MemoryStream stream1 = new MemoryStream()) {
                // value must not be null, because GetType is called on it.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(value.GetType());
                ser.WriteObject(stream1, value);
                result = Encoding.UTF8.GetString(stream1.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Called to write a value that doesn't have an associated element or attribute name. This will be
        /// written inside of arrays, for example.
        /// </summary>
        /// <param name="nativeValue">Property value as a native System.Object.</param>
        /// <param name="textValue">Property value as a string.</param>
        protected override void OnAddBareListItem(object nativeValue, string textValue) {
            if (!this.CurrentStackFrame.FirstListItem) {
                this.WriteToJsonStream(",");
            }

            this.CurrentStackFrame.FirstListItem = false;

            this.AddValue(nativeValue, textValue);
        }

        /// <summary>
        /// Writes a nested array. Only call this method when inside an array; otherwise an
        /// <see cref="InvalidOperationException"/> is thrown.
        /// </summary>
        /// <param name="collection">Collection of strings to write out within the array.</param>
        /// <param name="isLastNestedArray">If true, this is the last nested array within the top level array, so a comma
        /// should not be added after this.</param>
        public override void WriteNestedArray(string[] collection, bool isLastNestedArray) {
            if (this.CurrentStackFrameType != FrameType.List) {
                throw new InvalidOperationException("WriteNestedArray is only intended for use within arrays.");
            }

            // Values are inserted verbatim, with no quoting or escaping, so callers must pass JSON
            // literals that are already encoded.
            string s = "[";
            for (int i = 0; i < collection.Length; i++) {
                string value = collection[i];
                s += value;
                if (i < collection.Length - 1) {
                    s += ",";
                }
            }

            s += "]";
            // This method manages its own trailing comma and does not update FirstListItem, unlike
            // the other list writers.
            if (!isLastNestedArray) {
                s += ",";
            }

            this.WriteToJsonStream(s);
        }

        /// <summary>
        /// Called when ending an object.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        protected override void OnEndObject(string objectName) {
            this.WriteToJsonStream("}");
        }

        /// <summary>
        /// Called when ending a list.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        protected override void OnEndList(string listName) {
            this.WriteToJsonStream("]");
        }

        /// <summary>
        /// Called at the end of the process to do cleanup. Writes the serialized output to the output stream.
        /// </summary>
        /// <returns>Always <c>null</c>.</returns>
        protected override string OnEnd() {
            string output = Encoding.UTF8.GetString(this.jsonStream.ToArray());

            // strip the first 11 characters and the last character of the buffered output
            output = output.Substring(11, output.Length - 12);

            if (this.prettyPrint) {
                JsonPrettyPrinter printer = new JsonPrettyPrinter(new JsonPPStrategyContext());
                this.WriteToStream(printer.PrettyPrint(output));
            } else {
                this.WriteToStream(output);
            }
            
            // Appended after pretty printing, so this closing brace is never indented by the
            // printer.
            this.WriteToStream("\r\n}\r\n");

            // The buffer is released and set to null, so the next use has to go through OnStart
            // again.
            this.jsonStream.Dispose();
            this.jsonStream = null;

            return null;
        }
    }
}
