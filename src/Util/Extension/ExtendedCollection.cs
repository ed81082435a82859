using System.Collections.Generic;

namespace Util.Extension {
    public static class ExtendedCollection {
        /// <summary>
        /// The value under key; a missing key throws with the key in the message.
        /// </summary>
        public static V CheckedAt<K, V> (this IDictionary<K, V> dict, K key) {
            V value;
            if (!dict.TryGetValue (key, out value)) {
                throw new KeyNotFoundException ("no entry for " + key);
            }
            return value;
        }

        /// <summary>
        /// The element at index; an index out of range throws with the index and count.
        /// </summary>
        public static T CheckedAt<T> (this IList<T> list, int index) {
            if (index < 0 || index >= list.Count) {
                throw new System.ArgumentOutOfRangeException ("index", index + " is outside 0.." + (list.Count - 1));
            }
            return list [index];
        }

        /// <summary>
        /// Adds the entry; a key already present throws with the key in the message.
        /// </summary>
        public static void CheckedAdd<K, V> (this IDictionary<K, V> dict, K key, V value) {
            if (dict.ContainsKey (key)) {
                throw new System.ArgumentException ("entry already present for " + key);
            }
            dict.Add (key, value);
        }
    }
}
