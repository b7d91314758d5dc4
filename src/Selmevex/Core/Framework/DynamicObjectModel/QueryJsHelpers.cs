using System.Linq;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// What a templated cell holds: "{{{ statement }}}", then any of the options AUTOSIZE (fit the
    /// column to its values), GROUP=TypeName (fill the cell from that type's objects; GROUP=ITEMS
    /// from the ITEMS records) and ITEMS="expression" (the records of a custom collection).
    /// </summary>
    public class TemplatedMScriptFieldInfo
    {
        public string Statement { get; set; }

        public bool AutosizeColumnOption { get; set; }

        public DynamicObjectTypeId ForcedGrouping { get; set; } = DynamicObjectTypeId.InvalidId;

        public string ItemsCollectionValue { get; set; }
    }

    public static class QueryJsHelpers
    {
        private static readonly Regex Template = new Regex(@"^\s*\{\{\{(?<statement>.*?)\}\}\}(?<options>.*)$", RegexOptions.Singleline);

        /// <summary>
        /// The template of a cell's text, or null where the text is not a template.
        /// </summary>
        public static TemplatedMScriptFieldInfo GetTemplatedFieldInfo(string cellValue, QueryJsExpressionValueParser itemsParser)
        {
            var match = cellValue == null ? Match.Empty : Template.Match(cellValue);
            if (!match.Success)
            {
                return null;
            }
            string options = match.Groups["options"].Value;
            string itemsValue = itemsParser.Parse(options, out string rest);
            var words = rest.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            var info = new TemplatedMScriptFieldInfo
            {
                Statement = match.Groups["statement"].Value.Trim(),
                AutosizeColumnOption = words.Contains("AUTOSIZE"),
                ItemsCollectionValue = itemsValue,
            };
            string group = words.FirstOrDefault(w => w.StartsWith("GROUP="))?.Substring("GROUP=".Length);
            if (group != null)
            {
                info.ForcedGrouping = group == itemsParser.Name ? DynamicObjectTypeId.CustomCollection
                    : StandardDynamicObjectTypes.TypeByName(group)?.Id ?? throw new QueryJsException("Unknown type '" + group + "' in GROUP=", 0);
            }
            return info;
        }
    }

    /// <summary>
    /// Reads the value of an option NAME="expression" (quotes inside doubled or escaped).
    /// </summary>
    public class QueryJsExpressionValueParser
    {
        public QueryJsExpressionValueParser(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The option's expression, or null; rest is the text without the option.
        /// </summary>
        public string Parse(string text, out string rest)
        {
            var match = Regex.Match(text, Regex.Escape(Name) + @"=""(?<value>(?:[^""\\]|\\.|"""")*)""");
            rest = match.Success ? text.Remove(match.Index, match.Length) : text;
            return match.Success ? Regex.Unescape(match.Groups["value"].Value.Replace("\"\"", "\"")) : null;
        }
    }

    /// <summary>
    /// Finds the collection an expression is filled from.
    /// </summary>
    public static class QueryJsObjectCollectionSearchVisitor
    {
        /// <summary>
        /// The type of the first Type.Attribute in the expression (the workspace, which is one
        /// object, aside); InvalidId where there is none.
        /// </summary>
        public static DynamicObjectTypeId DetectObjectType(QueryJsAstNode node)
        {
            switch (node)
            {
                case QueryJsAttributeNode attribute:
                    var type = StandardDynamicObjectTypes.TypeByName(attribute.TypeName);
                    return type == null || type == StandardDynamicObjectTypes.WorkspaceType ? DynamicObjectTypeId.InvalidId : type.Id;
                case QueryJsUnaryNode unary:
                    return DetectObjectType(unary.Operand);
                case QueryJsBinaryNode binary:
                    var left = DetectObjectType(binary.Left);
                    return left != DynamicObjectTypeId.InvalidId ? left : DetectObjectType(binary.Right);
                default:
                    return DynamicObjectTypeId.InvalidId;
            }
        }
    }
}
