// Plain stand-in for the C5 collection library's TreeDictionary: hands the work to the BCL's
// SortedDictionary.
using System.Collections.Generic;

namespace C5
{
    public class TreeDictionary<K, V>
    {
        private SortedDictionary<K, V> dictionary = new SortedDictionary<K, V>();

        public void Clear()
        {
            dictionary.Clear();
        }

        public bool Remove(K key)
        {
            return dictionary.Remove(key);
        }

        public bool Find(ref K key, out V value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public bool Find(K key, out V value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public void Add(K key, V value)
        {
            dictionary.Add(key, value);
        }
    }
}
