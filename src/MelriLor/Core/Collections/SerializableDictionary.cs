/*
 * Implements IDictionary over two parallel lists, m_keys and m_values, so Unity can serialize the
 * pairs. The entry at index i of one list belongs with index i of the other, and every method
 * keeps both lists the same length. Lookups use IndexOf, so they take linear time and rely on the
 * key's equality, and entries stay in insertion order. The nested Enumerator walks the indices
 * through At.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core.Collections
{
    [System.Serializable]
    public class SerializableDictionary<K, V> : IEnumerable, IDictionary<K, V>
    {
        class Enumerator : IEnumerator<KeyValuePair<K, V>>, IEnumerator
        {
            private SerializableDictionary<K, V> m_dictionary;
            /// <summary>
            /// Starts before the first entry; reading Current before MoveNext uses index -1, and
            /// the list throws.
            /// </summary>
            private int m_index = -1;

            public Enumerator(SerializableDictionary<K, V> dictionary)
            {
                m_dictionary = dictionary;
            }

            object IEnumerator.Current
            {
                // Reads the live lists, so adding or removing entries during enumeration shifts
                // what later steps see.
                get { return m_dictionary.At(m_index); }
            }

            public bool MoveNext()
            {
                ++m_index;

                if (m_index < m_dictionary.Count)
                    return true;

                return false;
            }

            public void Reset()
            {
                m_index = -1;
            }

            public void Dispose()
            {
            }

            public KeyValuePair<K, V> Current
            {
                get { return m_dictionary.At(m_index); }
            }
        }

        #region fields

        /// <summary>
        /// Each key appears at most once, because every insertion path checks IndexOf first.
        /// </summary>
        [SerializeField]
        public List<K> m_keys = new List<K>();
        [SerializeField]
        public List<V> m_values = new List<V>();

        #endregion

        #region implementation
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public KeyValuePair<K, V> At(int index)
        {
            return new KeyValuePair<K, V>(m_keys[index], m_values[index]);
        }

        #endregion

        #region IDictionary<K,V>

        public V this[K key]
        {
            get
            {
                int index = m_keys.IndexOf(key);

                if (index != -1)
                    return m_values[index];

                throw new KeyNotFoundException();
            }
            // An unknown key is appended to the end of both lists; a known key only has its value
            // replaced.
            set
            {
                int index = m_keys.IndexOf(key);

                if (index != -1)
                {
                    m_values[index] = value;
                }
                else
                {
                    m_keys.Add(key);
                    m_values.Add(value);
                }
            }
        }

        /// <summary>
        /// Unlike Dictionary, adding an existing key replaces its value instead of throwing.
        /// </summary>
        public void Add(K key, V value)
        {
            int index = m_keys.IndexOf(key);

            if (index == -1)
            {
                m_keys.Add(key);
                m_values.Add(value);
            }
            else
            {
                m_values[index] = value;
            }
        }

        public bool Remove(K key)
        {
            int index = m_keys.IndexOf(key);

            if (index != -1)
            {
                // Both lists drop the same index, so later entries move down by one and stay
                // paired.
                m_keys.RemoveAt(index);
                m_values.RemoveAt(index);

                return true;
            }

            return false;
        }

        public bool ContainsKey(K key)
        {
            return !(m_keys.IndexOf(key) == -1);
        }

        public bool TryGetValue(K key, out V value)
        {
            int index = m_keys.IndexOf(key);

            if (index != -1)
            {
                value = m_values[index];
                return true;
            }

            value = default(V);
            return false;
        }

        /// <summary>
        /// The backing list itself is returned, so changes made through it change the dictionary
        /// and can break the key and value pairing.
        /// </summary>
        public ICollection<K> Keys
        {
            get { return m_keys; }
        }

        public ICollection<V> Values
        {
            get { return m_values; }
        }

        #endregion

        #region ICollection<KeyValuePair<K,V>>

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            m_keys.Clear();
            m_values.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            int index = m_keys.IndexOf(item.Key);

            // Compares the values with V's default equality, which also takes null values.
            if (index != -1)
                return EqualityComparer<V>.Default.Equals(item.Value, m_values[index]);

            return false;
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            // Writes Count entries starting at arrayIndex; an array that is too short raises the
            // array's own index error.
            for (int i = 0; i < m_keys.Count; ++i)
            {
                array[arrayIndex + i] = At(i);
            }
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            if (Contains(item))
                return Remove(item.Key);

            return false;
        }

        public int Count
        {
            get { return m_keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
        #endregion

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return new Enumerator(this);
        }
    }
}
