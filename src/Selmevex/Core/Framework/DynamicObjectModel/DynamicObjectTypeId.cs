namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// Identifies a dynamic object type. InvalidId stands for no type, CustomCollection for the
    /// records of an ITEMS expression.
    /// </summary>
    public struct DynamicObjectTypeId
    {
        public static readonly DynamicObjectTypeId InvalidId = new DynamicObjectTypeId(0);

        public static readonly DynamicObjectTypeId CustomCollection = new DynamicObjectTypeId(-1);

        public DynamicObjectTypeId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static bool operator ==(DynamicObjectTypeId a, DynamicObjectTypeId b) => a.Value == b.Value;

        public static bool operator !=(DynamicObjectTypeId a, DynamicObjectTypeId b) => a.Value != b.Value;

        public override bool Equals(object obj) => obj is DynamicObjectTypeId other && other.Value == Value;

        public override int GetHashCode() => Value;
    }
}
