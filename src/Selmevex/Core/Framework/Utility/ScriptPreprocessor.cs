using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Expands %NAME% in text with the value of the variable NAME (names compare without case);
    /// unknown names stay as they are.
    /// </summary>
    public class ScriptPreprocessor
    {
        private readonly IDictionary<string, string> variables;

        public ScriptPreprocessor(IDictionary<string, string> variables)
        {
            this.variables = new Dictionary<string, string>(variables, System.StringComparer.OrdinalIgnoreCase);
        }

        public string Process(string text)
        {
            return text == null ? null : Regex.Replace(text, "%([^%]+)%", m => variables.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
        }
    }
}
