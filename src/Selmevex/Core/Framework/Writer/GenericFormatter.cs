/*
 * Every public call is forwarded to the matching abstract On... method, which a concrete format
 * implements to write its text. Start must come first. End calls OnEnd before it clears the stack,
 * so OnEnd can still read the root frame. Each End... call runs its On... method before it pops,
 * so the frame being closed is still on top during that call. Opening an object or a list, and
 * adding a bare item, each count one more item in the list frame that encloses them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// Keeps the stack of open objects and lists; a format writes each step in its On... methods.
    /// Start pushes the root object, and each StartObject or StartList pushes its frame before
    /// the format is called, so the enclosing frame is PreviousStackFrame then.
    /// </summary>
    public abstract class GenericFormatter : IGenericFormatter
    {
        public enum FrameType
        {
            Object,
            List,
        }

        protected readonly Stack<FormatFrame> stack = new Stack<FormatFrame>();

        public abstract bool SupportsLists { get; }

        public abstract bool IncludeExtraInformation { get; }

        public abstract string TableHeaderName { get; }

        public abstract string TableValuePropertyName { get; }

        public abstract string XmlValuePropertyName { get; }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException on an empty stack, and the stack is empty
        /// before Start and after End.
        /// </summary>
        protected FormatFrame CurrentStackFrame => stack.Peek();

        /// <summary>
        /// Skip(1) passes over the top frame. When only the root frame is on the stack, this gives
        /// null.
        /// </summary>
        protected FormatFrame PreviousStackFrame => stack.Skip(1).FirstOrDefault();

        public FrameType CurrentStackFrameType => CurrentStackFrame.Type;

        public void Start()
        {
            stack.Clear();
            stack.Push(new FormatFrame(FrameType.Object, ""));
            OnStart();
        }

        public string End()
        {
            string result = OnEnd();
            stack.Clear();
            return result;
        }

        public void StartObject(string objectName, int? cadEntityId = null)
        {
            // The item is counted in the enclosing frame before the new frame is pushed. For the
            // third object in a list, the list's count goes from 2 to 3, so OnStartObject sees
            // PreviousStackFrame.CurrentListCount == 3.
            CountListItem();
            stack.Push(new FormatFrame(FrameType.Object, objectName));
            OnStartObject(objectName, cadEntityId);
        }

        public void EndObject(string objectName)
        {
            OnEndObject(objectName);
            // The frame on top is popped without being checked against objectName, so Start and
            // End calls must nest in the order they were opened.
            stack.Pop();
        }

        public void StartList(string listName)
        {
            CountListItem();
            stack.Push(new FormatFrame(FrameType.List, listName));
            OnStartList(listName);
        }

        public void EndList(string listName)
        {
            OnEndList(listName);
            stack.Pop();
        }

        public void AddObjectProperty(string name, object value, string displayValue)
        {
            OnAddObjectProperty(name, value, displayValue);
        }

        public void AddObjectProperty(string name, object value)
        {
            // Convert.ToString with the invariant culture writes 1.5 as "1.5" whatever the
            // machine's locale, and it gives an empty string for null.
            OnAddObjectProperty(name, value, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void AddObjectValue(object nativeValue, string textValue)
        {
            // This goes to the OnAddObjectProperty overload that takes no name, and it counts no
            // list item.
            OnAddObjectProperty(nativeValue, textValue);
        }

        public void AddBareListItem(object nativeValue, string textValue)
        {
            // Unlike a named property, a bare item counts toward its list. In a list of bare
            // items, CurrentListCount is 3 while the third item is being written.
            CountListItem();
            OnAddBareListItem(nativeValue, textValue);
        }

        public void AddBareListItem(object value)
        {
            AddBareListItem(value, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public abstract void WriteNestedArray(string[] collection, bool isLastNestedArray);

        protected abstract void OnStart();

        protected abstract string OnEnd();

        protected abstract void OnStartObject(string objectName, int? cadEntityId);

        protected abstract void OnEndObject(string objectName);

        protected abstract void OnStartList(string listName);

        protected abstract void OnEndList(string listName);

        protected abstract void OnAddObjectProperty(string propertyName, object nativeValue, string textValue);

        protected abstract void OnAddObjectProperty(object nativeValue, string textValue);

        protected abstract void OnAddBareListItem(object nativeValue, string textValue);

        private void CountListItem()
        {
            // Nothing is counted when the top frame is an object. The Count check keeps a call
            // made before Start from reaching Peek on an empty stack.
            if (stack.Count > 0 && CurrentStackFrame.Type == FrameType.List)
            {
                CurrentStackFrame.CurrentListCount++;
            }
        }
    }
}
