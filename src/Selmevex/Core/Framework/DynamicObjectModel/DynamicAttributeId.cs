/*
 * Wraps an int attribute id with value equality, so ids compare with == and work as dictionary
 * keys. The hash is the value itself, and a default-constructed id has value 0.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// Identifies an attribute of a dynamic object type.
    /// </summary>
    public struct DynamicAttributeId
    {
        public DynamicAttributeId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static bool operator ==(DynamicAttributeId a, DynamicAttributeId b) => a.Value == b.Value;

        public static bool operator !=(DynamicAttributeId a, DynamicAttributeId b) => a.Value != b.Value;

        public override bool Equals(object obj) => obj is DynamicAttributeId other && other.Value == Value;

        public override int GetHashCode() => Value;
    }
}
