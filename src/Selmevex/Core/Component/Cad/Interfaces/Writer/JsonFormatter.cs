using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Writer;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;

namespace Selmevex.Core.Component.Cad.Interfaces.Writer
{
    /// <summary>
    /// Formats data as JSON.
    /// </summary>
    public class JsonFormatter : GenericFormatter
    {
        private readonly bool prettyPrint;
        /// <summary>
        /// This key is shared by table values, XML values and nameless object properties.
        /// </summary>
        private const string ValuePropertyName = "objectValue";

        /// <summary>
        /// Gets or sets a value indicating whether to write out the JSON for the
        /// WebGL viewer file.
        /// </summary>
        public static bool DebugWebGlViewer { get; set; }

        /// <summary>
        /// The buffer is created in OnStart and set to null in OnEnd. It is valid only between
        /// those two calls.
        /// </summary>
        public MemoryStream JsonStream { get; private set; }

        /// <summary> Initializes a new instance of the <see cref="JsonFormatter" /> class.</summary>
        /// <param name="prettyPrint">Whether the JSON should be pretty-printed.</param>
        public JsonFormatter(bool prettyPrint)
        {
            this.prettyPrint = prettyPrint;
        }

        /// <summary>
        /// Gets a value indicating whether this formatter supports writing containers.
        /// </summary>
        public override bool SupportsLists
        {
            get
            {
                return true;
            }
        }

        public override bool IncludeExtraInformation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the table header name.
        /// </summary>
        public override string TableHeaderName
        {
            get
            {
                return "columns";
            }
        }

        /// <summary>
        /// Gets the table value property name.
        /// </summary>
        public override string TableValuePropertyName
        {
            get { return JsonFormatter.ValuePropertyName; }
        }

        /// <summary>
        /// Gets the XML value property name.
        /// </summary>
        public override string XmlValuePropertyName
        {
            get { return JsonFormatter.ValuePropertyName; }
        }

        #region GenericFormatter Implementations

        /// <summary> Start the JSON formatter.</summary>
        protected override void OnStart()
        {
            JsonStream = new MemoryStream();
            // Writes only the opening brace of the root object; OnEnd appends the matching closing
            // brace, so every Start call must be balanced by an End call or the stream holds an
            // unterminated document.
            this.JsonStream.Write(Encoding.UTF8.GetBytes("{"), 0, 1);
        }

        private void WriteToJsonStream(string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            this.JsonStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary> Starts a list.</summary>
        /// <param name="listName">The name of the list.</param>
        protected override void OnStartList(string listName)
        {
            this.TakeCareOfCommaFromPreviousStackFrame();

            if (listName != "")
            {
                this.WriteUnicodeEscapedCharactersToJsonStream(listName);
                this.WriteToJsonStream(":");
            }

            this.WriteToJsonStream("[");
            this.CurrentStackFrame.FirstListItem = true;
        }

        /// <summary> Starts an object.</summary>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="cadEntityId">The ID of the object's base entity.</param>
        protected override void OnStartObject(string objectName, int? cadEntityId)
        {
            // The comma for this object is decided by the enclosing frame, not the new one, so it
            // must be settled before the new frame's FirstObjectProperty flag is reset below.
            FormatFrame previousFrame = this.TakeCareOfCommaFromPreviousStackFrame();

            this.CurrentStackFrame.FirstObjectProperty = true;
            // Inside a list an object has no key and is written as a bare brace. Anywhere else,
            // the root included, it is written as a quoted name followed by a colon.
            if (previousFrame != null && previousFrame.Type == FrameType.List)
            {
                this.WriteToJsonStream("{");
            }
            else
            {
                this.WriteUnicodeEscapedCharactersToJsonStream(objectName);
                this.WriteToJsonStream(": {");
            }
        }

        /// <summary>
        /// Adds a comma when necessary
        /// </summary>
        /// <returns>The previousframe</returns>
        private FormatFrame TakeCareOfCommaFromPreviousStackFrame()
        {
            FormatFrame previousFrame = this.PreviousStackFrame;

            // A null previous frame means the element is at the root, and no separator is written.
            if (previousFrame == null)
            {
                return null;
            }

            if (previousFrame.Type == FrameType.Object)
            {
                if (!previousFrame.FirstObjectProperty)
                {
                    this.WriteToJsonStream(",");
                }

                // The flag is cleared whether or not a comma was written, so only the first child
                // of each frame goes out without a leading comma.
                previousFrame.FirstObjectProperty = false;
            }
            else if (previousFrame.Type == FrameType.List)
            {
                if (!previousFrame.FirstListItem)
                {
                    this.WriteToJsonStream(",");
                }

                previousFrame.FirstListItem = false;
            }

            return previousFrame;
        }

        /// <summary> Adds an object property.</summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="nativeValue">The value.</param>
        /// <param name="textValue">The value as text.</param>
        protected override void OnAddObjectProperty(string propertyName, object nativeValue, string textValue)
        {
            // A caller-supplied property named "objectValue" becomes "objectValue2". This keeps it
            // from clashing with the reserved key written by the nameless overload below.
            if (propertyName == "objectValue")
            {
                propertyName += "2";
            }

            this.DoXmlAddObjectProperty(propertyName, nativeValue, textValue);
        }

        /// <summary> Adds an object property.</summary>
        /// <param name="nativeValue">The value.</param>
        /// <param name="textValue">The value as text.</param>
        protected override void OnAddObjectProperty(object nativeValue, string textValue)
        {
            this.DoXmlAddObjectProperty("objectValue", nativeValue, textValue);
        }

        private void DoXmlAddObjectProperty(string propertyName, object nativeValue, string textValue)
        {
            // The comma is tracked on the current frame here, because plain properties do not push
            // a frame of their own.
            if (!this.CurrentStackFrame.FirstObjectProperty)
            {
                this.WriteToJsonStream(",");
            }

            this.CurrentStackFrame.FirstObjectProperty = false;

            this.WriteUnicodeEscapedCharactersToJsonStream(propertyName);
            this.WriteToJsonStream(":");
            this.AddValue(nativeValue, textValue);
        }

        private string DescribeStack()
        {
            string strProperty = "";
            var stackArray = this.stack.ToArray();
            // Walks the frames from the last array index down to the first, producing a path such
            // as "parts.[3].length". Lists show their current count and objects show their name,
            // with dots between segments.
            for (int i = stackArray.Reverse().Count() - 1; i >= 0; i--)
            {
                var frame = stackArray[i];
                if (frame.Type == FrameType.List)
                {
                    strProperty += "[" + frame.CurrentListCount + "]";
                }
                else
                {
                    strProperty += frame.Name;
                }
                if (frame != stackArray[0])
                {
                    strProperty += ".";
                }
            }
            return strProperty;
        }

        private void AddValue(object nativeValue, string textValue)
        {
            Type nativeValueType = null;
            if (nativeValue != null)
            {
                nativeValueType = nativeValue.GetType();
            }
            // JSON has no representation for NaN or infinity, so such a float or double stops the
            // write. The exception carries the value and the stack path to it.
            if ((nativeValueType == typeof(float) && (float.IsNaN((float)nativeValue) || float.IsInfinity((float)nativeValue))) ||
                (nativeValueType == typeof(double) && (double.IsNaN((double)nativeValue) || double.IsInfinity((double)nativeValue))))
            {
                string propertyName = DescribeStack();
                throw new NaNInJsonException("Error when creating published data, could not write " + Convert.ToString(nativeValue, CultureInfo.InvariantCulture) + " value for identifier: \n" + propertyName + "\n\n");
            }

            // Numeric primitives are written unquoted through the serializer, so the output does
            // not depend on the current culture's decimal separator.
            if (nativeValueType != null && (nativeValueType == typeof(float) || 
                                            nativeValueType == typeof(double) || 
                                            nativeValueType == typeof(sbyte) || 
                                            nativeValueType == typeof(byte) || 
                                            nativeValueType == typeof(short) || 
                                            nativeValueType == typeof(ushort) || 
                                            nativeValueType == typeof(int) || 
                                            nativeValueType == typeof(uint) || 
                                            nativeValueType == typeof(long) || 
                                            nativeValueType == typeof(ulong) || 
                                            nativeValueType == typeof(decimal)))
            {
                this.WriteToJsonStream(Encode(nativeValue));
            }
            else if (nativeValueType != null && nativeValueType == typeof(bool))
            {
                string booleanString = (bool)nativeValue == true ? "true" : "false";
                this.WriteToJsonStream(booleanString);
            }
            else if (textValue == null)
            {
                this.WriteToJsonStream("null");
            }
            else
            {
                this.WriteUnicodeEscapedCharactersToJsonStream(textValue);
            }
        }

        private void WriteUnicodeEscapedCharactersToJsonStream(string textValue)
        {
            if (textValue == null)
            {
                this.WriteToJsonStream("null");
                return;
            }
            var safe = Encode(textValue);
            for (int i = 0; i < safe.Length; i++)
            {
                char character = safe[i];
                string escapedCharacter = character > 127 ? string.Format(CultureInfo.InvariantCulture, "\\u{0:x4}", (ushort)character) : character.ToString(CultureInfo.InvariantCulture);
                this.WriteToJsonStream(escapedCharacter);
            }
        }

        private static string Encode(object value)
        {
            string encoded = null;

            using (MemoryStream stream = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(value.GetType());
                ser.WriteObject(stream,value);
                encoded = Encoding.UTF8.GetString(stream.ToArray());
            }
            
            return encoded;
        }

        /// <summary>
        /// Adds a bare list item.
        /// </summary>
        /// <param name="nativeValue">The value.</param>
        /// <param name="textValue">The value as text.</param>
        protected override void OnAddBareListItem(object nativeValue, string textValue)
        {
            if (!this.CurrentStackFrame.FirstListItem)
            {
                this.WriteToJsonStream(",");
            }

            this.CurrentStackFrame.FirstListItem = false;
            this.AddValue(nativeValue, textValue);
        }

        /// <summary>
        /// Writes a nested array. Warning: This method is non standard and breaks the contract of the base.  This adds
        /// a nested array of the given values as a single list element
        /// </summary>
        /// <param name="collection">The collection of values to be written as an array</param>
        /// <param name="isLastNestedArray">A bool for knowing if we need to add a comma or not</param>
        public override void WriteNestedArray(string[] collection, bool isLastNestedArray)
        {
            // Elements are inserted verbatim without escaping, so each string must already be
            // valid JSON.
            if (CurrentStackFrameType != FrameType.List)
            {
                throw new InvalidOperationException("WriteNestedArray is only intended for use within arrays.");
            }
            string returnString = "[";

            for (var i = 0; i < collection.Length; i++)
            {
                var element = collection[i];
                returnString += element;
                if (i < collection.Length-1)
                {
                    returnString += ",";
                }
            }
            returnString += "]";

            // The caller manages commas here instead of the frame's FirstListItem flag. Mixing
            // this call with ordinary list items in the same list can produce doubled or missing
            // commas.
            if (!isLastNestedArray)
            {
                returnString += ",";
            }

            
            this.WriteToJsonStream(returnString);
        }

        /// <summary> Ends an object. </summary>
        /// <param name="objectName">The name of the object.</param>
        protected override void OnEndObject(string objectName)
        {
            this.WriteToJsonStream("}");
        }

        /// <summary> Ends a list. </summary>
        /// <param name="listName">The name of the list.</param>
        protected override void OnEndList(string listName)
        {
            this.WriteToJsonStream("]");
        }

        /// <summary>
        /// Gets JSON representation of the formatter state.
        /// </summary>
        /// <returns>The JSON string</returns>
        protected override string OnEnd()
        {
            // Closes the root brace opened in OnStart. Pretty-printing runs on the complete
            // compact text.
            this.JsonStream.Write(Encoding.UTF8.GetBytes("}"), 0, 1);

            string rawJson = Encoding.UTF8.GetString(this.JsonStream.ToArray());

            if (this.prettyPrint)
            {
                rawJson = new JsonPrettyPrinter(new JsonPPStrategyContext()).PrettyPrint(rawJson);
            }

            // The stream is released and cleared, so a later write without a new OnStart call
            // fails.
            this.JsonStream.Dispose();
            this.JsonStream = null;
            return rawJson;
        }
        #endregion
    }
}
