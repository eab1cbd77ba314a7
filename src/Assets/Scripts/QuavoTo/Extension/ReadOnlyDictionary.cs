/*
 * Wraps a dictionary behind IReadOnlyDictionary so that holders can read entries but not add or
 * remove them. Every member forwards to the stored instance, which is kept by reference. Changes
 * made later through the original reference therefore show through this view.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo.Extension
{
    /**
     * Read-only view of a dictionary (GNUIBase.Data: the parameters given to Initialize)
     **/
    public class ReadOnlyDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> m_Dictionary;

        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // A null source becomes an empty private dictionary, so Count is 0 and lookups miss
            // instead of throwing NullReferenceException; GNUIBase.Data relies on this when a UI
            // was initialized without parameters.
            m_Dictionary = dictionary ?? new Dictionary<TKey, TValue>();
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!m_Dictionary.TryGetValue(key, out value))
                {
                    // Unlike TryGetValue, the indexer throws for a missing key, with a message
                    // that names the key; use ContainsKey or TryGetValue to read optional
                    // parameters.
                    throw new KeyNotFoundException("The key '" + key + "' was not given to this UI");
                }
                return value;
            }
        }

        public int Count
        {
            get { return m_Dictionary.Count; }
        }

        public IEnumerable<TKey> Keys
        {
            get { return m_Dictionary.Keys; }
        }

        public IEnumerable<TValue> Values
        {
            get { return m_Dictionary.Values; }
        }

        public bool ContainsKey(TKey key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return m_Dictionary.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return m_Dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
