/*
 * Parses a query expression into a tree of QueryJs nodes by recursive descent over one string.
 * Parse resets the shared source and position, then ParseLevel walks BinaryLevels from the loosest
 * row to the tightest and hands operands to ParseUnary and ParsePrimary. Every helper reads and
 * advances the same position. Each node and each QueryJsException carries the source index where
 * it starts, which FormatErrorAtSourceIndex can show as a caret.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// Parses attribute expressions such as Occurrence.Name == "Bolt" &amp;&amp; !(Component.Layer == "A").
    /// Operators, loosest first: ||, &amp;&amp;, == != &lt; &lt;= &gt; &gt;=, + -, then ! and unary -.
    /// Operands: "strings" (or 'strings'), numbers, true, false, null, Type.Attribute, the names
    /// RecordNumber and RecordCount, and parentheses.
    /// </summary>
    public class QueryJsParser
    {
        /// <summary>
        /// The expression with a caret under the character at the index.
        /// </summary>
        public static string FormatErrorAtSourceIndex(string source, int sourceIndex)
        {
            // The caret lands under the character at the index: for "a ==" and index 4 it goes
            // after four spaces, one past the end. A negative index is clamped to zero.
            return source + "\n" + new string(' ', System.Math.Max(0, sourceIndex)) + "^";
        }

        /// <summary>
        /// ParseLevel(i) parses its operands at level i+1, so a later row binds tighter: a+1==b
        /// parses as (a+1)==b. Within a row, MatchOperator takes the first match, so "&lt;=" must
        /// come before "&lt;".
        /// </summary>
        private static readonly string[][] BinaryLevels =
        {
            new[] { "||" },
            new[] { "&&" },
            new[] { "==", "!=", "<=", ">=", "<", ">" },
            new[] { "+", "-" },
        };

        /// <summary>
        /// The text and read index that every helper shares; Parse resets both.
        /// </summary>
        private string source;
        private int position;

        public QueryJsAstNode Parse(string expression)
        {
            // A null expression is read as empty, which fails in ParsePrimary with "Unexpected end
            // of expression" at index 0.
            source = expression ?? "";
            position = 0;
            var node = ParseLevel(0);
            SkipSpace();
            // Text left after a whole expression is an error: for "a.b c", the error points at c.
            if (position < source.Length)
            {
                throw new QueryJsException("Unexpected '" + source[position] + "'", position);
            }
            return node;
        }

        private QueryJsAstNode ParseLevel(int level)
        {
            // Past the last binary row, operands come from the unary and primary rules.
            if (level == BinaryLevels.Length)
            {
                return ParseUnary();
            }
            var left = ParseLevel(level + 1);
            // The loop makes each row left-associative, so a-b-c becomes (a-b)-c.
            while (true)
            {
                SkipSpace();
                // Records where the operator starts, so the binary node points at it rather than
                // at its left operand.
                int start = position;
                string op = MatchOperator(BinaryLevels[level]);
                if (op == null)
                {
                    return left;
                }
                left = new QueryJsBinaryNode(op, left, ParseLevel(level + 1), start);
            }
        }

        /// <summary>
        /// Returns the first operator that matches at the position and moves past it. If none
        /// matches, it returns null and leaves the position as it was.
        /// </summary>
        private string MatchOperator(string[] operators)
        {
            foreach (string op in operators)
            {
                // Two-character operators stand before their one-character starts ("<=" before "<").
                if (string.CompareOrdinal(source, position, op, 0, op.Length) == 0)
                {
                    position += op.Length;
                    return op;
                }
            }
            return null;
        }

        private QueryJsAstNode ParseUnary()
        {
            SkipSpace();
            int start = position;
            // The check on the next character keeps "!=" from being read as a negation. A "!=" in
            // operand position then fails in ParsePrimary with "Unexpected '!'".
            if (Peek() == '!' && PeekAt(1) != '=')
            {
                position++;
                return new QueryJsUnaryNode("!", ParseUnary(), start);
            }
            // The unary operators nest: "--x" becomes two minus nodes around x.
            if (Peek() == '-')
            {
                position++;
                return new QueryJsUnaryNode("-", ParseUnary(), start);
            }
            return ParsePrimary();
        }

        private QueryJsAstNode ParsePrimary()
        {
            SkipSpace();
            int start = position;
            char c = Peek();
            // Parentheses only group, and no node is made for them. A missing ')' is reported
            // where the parser stopped.
            if (c == '(')
            {
                position++;
                var inner = ParseLevel(0);
                SkipSpace();
                Expect(')');
                return inner;
            }
            if (c == '"' || c == '\'')
            {
                return new QueryJsLiteralNode(ReadString(c), start);
            }
            // Reads a run of digits and dots. ".5" is accepted. "1.2.3" is read whole and then
            // fails TryParse at its start. No exponent is read: in "1e5" the number is 1, and
            // Parse then rejects 'e'.
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(PeekAt(1))))
            {
                while (char.IsDigit(Peek()) || Peek() == '.')
                {
                    position++;
                }
                string number = source.Substring(start, position - start);
                // The invariant culture makes '.' the decimal point whatever the user's culture.
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    throw new QueryJsException("Invalid number '" + number + "'", start);
                }
                return new QueryJsLiteralNode(value, start);
            }
            if (IsIdentifierStart(c))
            {
                string name = ReadIdentifier();
                // The keywords are case-sensitive: "True" becomes an identifier.
                switch (name)
                {
                    case "true":
                        return new QueryJsLiteralNode(true, start);
                    case "false":
                        return new QueryJsLiteralNode(false, start);
                    case "null":
                        return new QueryJsLiteralNode(null, start);
                }
                // Spaces are allowed around the dot, as in "Component . Name".
                SkipSpace();
                if (Peek() != '.')
                {
                    // A bare name such as RecordNumber is kept as it is. The parser does not check
                    // the name.
                    return new QueryJsIdentifierNode(name, start);
                }
                position++;
                SkipSpace();
                if (!IsIdentifierStart(Peek()))
                {
                    // After "Type." and any spaces, a non-letter fails at that position.
                    throw new QueryJsException("Attribute name expected", position);
                }
                return new QueryJsAttributeNode(name, ReadIdentifier(), start);
            }
            // At the end, Peek gives '\0', so the message tells an early end apart from a stray
            // character.
            throw new QueryJsException(position < source.Length ? "Unexpected '" + c + "'" : "Unexpected end of expression", position);
        }

        private string ReadString(char quote)
        {
            // The start is the opening quote's index, so that errors point to it.
            int start = position++;
            var text = new StringBuilder();
            while (position < source.Length && source[position] != quote)
            {
                // A backslash takes the next character as it is: 'a\'b' reads a'b and "\n" reads
                // n. A backslash as the last character is kept, and the string is then
                // unterminated.
                if (source[position] == '\\' && position + 1 < source.Length)
                {
                    position++;
                }
                text.Append(source[position++]);
            }
            if (position == source.Length)
            {
                throw new QueryJsException("Unterminated string", start);
            }
            position++;
            return text.ToString();
        }

        private string ReadIdentifier()
        {
            int start = position;
            // The rest of a name may hold letters, digits and underscores.
            while (position < source.Length && (IsIdentifierStart(source[position]) || char.IsDigit(source[position])))
            {
                position++;
            }
            return source.Substring(start, position - start);
        }

        private static bool IsIdentifierStart(char c) => char.IsLetter(c) || c == '_';

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw new QueryJsException("'" + c + "' expected", position);
            }
            position++;
        }

        private void SkipSpace()
        {
            while (position < source.Length && char.IsWhiteSpace(source[position]))
            {
                position++;
            }
        }

        private char Peek() => PeekAt(0);

        /// <summary>
        /// Past the end, it returns '\0', which no rule here accepts.
        /// </summary>
        private char PeekAt(int offset) => position + offset < source.Length ? source[position + offset] : '\0';
    }
}
