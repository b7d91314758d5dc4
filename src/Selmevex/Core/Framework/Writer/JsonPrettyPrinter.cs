/*
 * The pretty printer makes one pass over the characters and keeps only the nesting depth and
 * whether it is inside a string. Outside strings it drops whitespace and breaks the line after
 * each opening bracket and comma and before each closing bracket. JsonPPStrategyContext supplies
 * the line break and the indent unit, and NewLine reads them.
 */
using System.Text;

namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// How pretty-printed JSON is laid out.
    /// </summary>
    public class JsonPPStrategyContext
    {
        public string Indent { get; set; } = "  ";

        public string NewLine { get; set; } = "\r\n";
    }

    /// <summary>
    /// Lays out compact JSON text one member or item a line, indented by depth. Strings are
    /// copied as they are; empty objects and lists stay on one line.
    /// </summary>
    public class JsonPrettyPrinter
    {
        private readonly JsonPPStrategyContext context;

        public JsonPrettyPrinter(JsonPPStrategyContext context)
        {
            this.context = context;
        }

        public string PrettyPrint(string json)
        {
            // The capacity of twice the input length is only a first guess; StringBuilder grows
            // past it when needed.
            var output = new StringBuilder(json.Length * 2);
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    output.Append(c);
                    // The escaped character is copied at once, so \" does not end the string and
                    // the second backslash of \\ does not escape a quote that follows it.
                    if (c == '\\' && i + 1 < json.Length)
                    {
                        output.Append(json[++i]);
                    }
                    else if (c == '"')
                    {
                        inString = false;
                    }
                    continue;
                }
                switch (c)
                {
                    case '"':
                        inString = true;
                        output.Append(c);
                        break;
                    case '{':
                    case '[':
                        output.Append(c);
                        // Only a closing bracket directly after the opener counts as empty. With a
                        // space between them, as in "{ }", the brackets are not joined and land on
                        // separate lines.
                        if (i + 1 < json.Length && (json[i + 1] == '}' || json[i + 1] == ']'))
                        {
                            output.Append(json[++i]);
                        }
                        else
                        {
                            NewLine(output, ++depth);
                        }
                        break;
                    case '}':
                    case ']':
                        // The depth drops before the line break, so a closing bracket lines up
                        // with its opener. For {"a":1} the output is "{", then a line "  "a": 1",
                        // then "}" at column 0.
                        NewLine(output, --depth);
                        output.Append(c);
                        break;
                    case ',':
                        output.Append(c);
                        NewLine(output, depth);
                        break;
                    case ':':
                        output.Append(": ");
                        break;
                    // Whitespace outside strings is dropped, so input that is already indented is
                    // laid out afresh and its indentation is not doubled.
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                        break;
                    default:
                        output.Append(c);
                        break;
                }
            }
            return output.ToString();
        }

        private void NewLine(StringBuilder output, int depth)
        {
            output.Append(context.NewLine);
            // At depth 2 the default two-space indent gives four spaces. A depth of 0 or less
            // writes the line break with no indent.
            for (int i = 0; i < depth; i++)
            {
                output.Append(context.Indent);
            }
        }
    }
}
