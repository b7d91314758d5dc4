/*
 * Defines the expression tree nodes: literal values, Type.Attribute reads, record-state names, and
 * unary and binary operators. Each node keeps its index in the expression text, which errors
 * report. ToString rebuilds the expression text and wraps every binary node in parentheses so that
 * the grouping survives.
 */
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// A node of a parsed expression. ToString gives the expression text back.
    /// </summary>
    public abstract class QueryJsAstNode
    {
        protected QueryJsAstNode(int sourceIndex)
        {
            SourceIndex = sourceIndex;
        }

        public int SourceIndex { get; }
    }

    /// <summary>
    /// A string, number, true, false or null.
    /// </summary>
    public class QueryJsLiteralNode : QueryJsAstNode
    {
        public QueryJsLiteralNode(object value, int sourceIndex) : base(sourceIndex)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString()
        {
            switch (Value)
            {
                case null:
                    return "null";
                case string text:
                    // Backslashes are doubled first, because escaping quotes first would then
                    // double the backslash just added before each quote. For example, the text a"b
                    // comes out as "a\"b".
                    return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case bool flag:
                    return flag ? "true" : "false";
                default:
                    // Any other value must be a boxed double for this cast. Invariant culture
                    // writes 2.5 as 2.5 whatever the current culture.
                    return ((double)Value).ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// TypeName.AttributeName, such as Occurrence.Name.
    /// </summary>
    public class QueryJsAttributeNode : QueryJsAstNode
    {
        public QueryJsAttributeNode(string typeName, string attributeName, int sourceIndex) : base(sourceIndex)
        {
            TypeName = typeName;
            AttributeName = attributeName;
        }

        public string TypeName { get; }

        public string AttributeName { get; }

        public override string ToString() => TypeName + "." + AttributeName;
    }

    /// <summary>
    /// A name of the interpreter's record state: RecordNumber or RecordCount.
    /// </summary>
    public class QueryJsIdentifierNode : QueryJsAstNode
    {
        public QueryJsIdentifierNode(string name, int sourceIndex) : base(sourceIndex)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class QueryJsUnaryNode : QueryJsAstNode
    {
        public QueryJsUnaryNode(string op, QueryJsAstNode operand, int sourceIndex) : base(sourceIndex)
        {
            Operator = op;
            Operand = operand;
        }

        public string Operator { get; }

        public QueryJsAstNode Operand { get; }

        /// <summary>
        /// No space or parentheses are added, so - on 3 prints -3, and ! on a binary node prints
        /// !(a == b).
        /// </summary>
        public override string ToString() => Operator + Operand;
    }

    public class QueryJsBinaryNode : QueryJsAstNode
    {
        public QueryJsBinaryNode(string op, QueryJsAstNode left, QueryJsAstNode right, int sourceIndex) : base(sourceIndex)
        {
            Operator = op;
            Left = left;
            Right = right;
        }

        public string Operator { get; }

        public QueryJsAstNode Left { get; }

        public QueryJsAstNode Right { get; }

        /// <summary>
        /// Every binary node is parenthesised, so a tree for a - (b - c) prints (a - (b - c)) and
        /// keeps a grouping that flat text would lose.
        /// </summary>
        public override string ToString() => "(" + Left + " " + Operator + " " + Right + ")";
    }
}
