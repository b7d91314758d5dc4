using System.Collections;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Lists of values by key, the keys in the order they were first added.
    /// </summary>
    public class ListMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, List<TValue>>>
    {
        private readonly Dictionary<TKey, List<TValue>> lists;
        private readonly List<TKey> keys;

        public ListMap(int initialCapacity = 0)
        {
            lists = new Dictionary<TKey, List<TValue>>(initialCapacity);
            keys = new List<TKey>(initialCapacity);
        }

        public void Add(TKey key, TValue value)
        {
            if (!lists.TryGetValue(key, out List<TValue> list))
            {
                lists[key] = list = new List<TValue>();
                keys.Add(key);
            }
            list.Add(value);
        }

        public bool ContainsKey(TKey key) => lists.ContainsKey(key);

        /// <summary>
        /// The values of the key; empty for a key never added.
        /// </summary>
        public List<TValue> GetList(TKey key) => lists.TryGetValue(key, out List<TValue> list) ? list : new List<TValue>();

        public IEnumerator<KeyValuePair<TKey, List<TValue>>> GetEnumerator()
        {
            foreach (var key in keys)
            {
                yield return new KeyValuePair<TKey, List<TValue>>(key, lists[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
