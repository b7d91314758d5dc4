using System;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// Evaluates parsed expressions against the object in ObjectContext. Type.Attribute reads the
    /// attribute from the context object when it is of that type; from a component occurrence it
    /// also reaches the occurrence's Component and Instance, from a child occurrence the entity it
    /// refers to, and Workspace reaches the product's workspace. Where the type does not apply
    /// the value is null.
    /// </summary>
    public class QueryJsInterpreter
    {
        private readonly ICadProduct product;

        public QueryJsInterpreter(ICadProduct product)
        {
            this.product = product;
        }

        private Type[] allowedReturnTypes;

        public object ObjectContext { get; set; }

        /// <summary>
        /// The objects a template group is filled from, while it is filled.
        /// </summary>
        public object[] Records { get; set; }

        public int RecordCount { get; set; }

        /// <summary>
        /// The 1-based number of the record in ObjectContext.
        /// </summary>
        public int RecordNumber { get; set; }

        /// <summary>
        /// The types an expression may give; null allows any.
        /// </summary>
        public void SetAllowedReturnTypes(Type[] types) => allowedReturnTypes = types;

        /// <summary>
        /// Starts the rows of the current record over. The language has no nested tables, so a
        /// record fills one row.
        /// </summary>
        public void ResetTableData()
        {
        }

        /// <summary>
        /// Moves to the next row of the current record; false when the record has no more.
        /// </summary>
        public bool NextTableRecord() => false;

        /// <summary>
        /// The value of the expression; one of a type that is not allowed throws.
        /// </summary>
        public object Interpret(QueryJsAstNode node)
        {
            object value = Evaluate(node);
            if (value != null && allowedReturnTypes != null && !allowedReturnTypes.Contains(value.GetType()))
            {
                throw new QueryJsException("The value of '" + node + "' is a " + value.GetType().Name + ", which is not allowed here", node.SourceIndex);
            }
            return value;
        }

        private object Evaluate(QueryJsAstNode node)
        {
            switch (node)
            {
                case QueryJsIdentifierNode identifier:
                    return identifier.Name == nameof(RecordNumber) ? RecordNumber
                         : identifier.Name == nameof(RecordCount) ? (object)RecordCount
                         : throw new QueryJsException("Unknown name '" + identifier.Name + "'", node.SourceIndex);
                case QueryJsLiteralNode literal:
                    return literal.Value;
                case QueryJsAttributeNode attribute:
                    return ReadAttribute(attribute);
                case QueryJsUnaryNode unary:
                    return Unary(unary);
                case QueryJsBinaryNode binary:
                    return Binary(binary);
                default:
                    throw new QueryJsException("Unknown expression", node.SourceIndex);
            }
        }

        private object ReadAttribute(QueryJsAttributeNode node)
        {
            var type = StandardDynamicObjectTypes.TypeByName(node.TypeName)
                ?? throw new QueryJsException("Unknown type '" + node.TypeName + "'", node.SourceIndex);
            var attribute = type.Attributes.FirstOrDefault(a => a.DisplayName == node.AttributeName)
                ?? throw new QueryJsException("Unknown attribute '" + node + "'", node.SourceIndex);
            var target = Resolve(type);
            return target == null || target.IsAttributeDeleted(attribute.Id) ? null : target.GetAttributeValue(attribute.Id);
        }

        private IDynamicObject Resolve(DynamicObjectType type)
        {
            if (type == StandardDynamicObjectTypes.WorkspaceType)
            {
                return product.Workspace;
            }
            if (ObjectContext is IDynamicObject context && context.ObjectType is DynamicObjectType contextType && contextType.IsOrDerivesFrom(type))
            {
                return context;
            }
            if (ObjectContext is ICadComponentOccurrence occurrence)
            {
                return type == StandardDynamicObjectTypes.ComponentType ? occurrence.DagComponent
                     : type == StandardDynamicObjectTypes.InstanceType ? (IDynamicObject)occurrence.Instance
                     : null;
            }
            if (ObjectContext is ICadChildOccurrence child && child.ReferencedEntity.ObjectType == type)
            {
                return child.ReferencedEntity;
            }
            return null;
        }

        private object Unary(QueryJsUnaryNode node)
        {
            object value = Evaluate(node.Operand);
            return node.Operator == "!" ? !AsBool(value, node) : -AsNumber(value, node);
        }

        private object Binary(QueryJsBinaryNode node)
        {
            switch (node.Operator)
            {
                case "||":
                    return AsBool(Evaluate(node.Left), node) || AsBool(Evaluate(node.Right), node);
                case "&&":
                    return AsBool(Evaluate(node.Left), node) && AsBool(Evaluate(node.Right), node);
            }
            object left = Evaluate(node.Left), right = Evaluate(node.Right);
            switch (node.Operator)
            {
                case "==":
                    return AreEqual(left, right);
                case "!=":
                    return !AreEqual(left, right);
                case "+":
                    return left is string || right is string
                        ? AsText(left) + AsText(right)
                        : AsNumber(left, node) + AsNumber(right, node);
                case "-":
                    return AsNumber(left, node) - AsNumber(right, node);
                default:
                    int order = IsNumber(left) && IsNumber(right)
                        ? Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture))
                        : string.CompareOrdinal(AsText(left), AsText(right));
                    return node.Operator == "<" ? order < 0
                         : node.Operator == "<=" ? order <= 0
                         : node.Operator == ">" ? order > 0
                         : order >= 0;
            }
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null && right == null;
            }
            if (IsNumber(left) && IsNumber(right))
            {
                return Convert.ToDouble(left, CultureInfo.InvariantCulture) == Convert.ToDouble(right, CultureInfo.InvariantCulture);
            }
            return AsText(left) == AsText(right);
        }

        private static bool IsNumber(object value) => value is double || value is int || value is uint || value is long || value is float || value is decimal || value is short;

        private static string AsText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        private static bool AsBool(object value, QueryJsAstNode node)
        {
            return value is bool flag ? flag : throw new QueryJsException("A true or false value is expected from '" + node + "'", node.SourceIndex);
        }

        private static double AsNumber(object value, QueryJsAstNode node)
        {
            return IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : throw new QueryJsException("A number is expected in '" + node + "'", node.SourceIndex);
        }
    }
}
