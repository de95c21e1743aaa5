/*
 * Holds entries in an ordinary in-memory Dictionary until an Add pushes the count past a set
 * limit. It then copies every entry into a DiskDictionary and sends every later call there. The
 * switch is one-way, because removing entries afterwards never moves them back to memory. Each
 * member delegates to whichever store the dict field holds at the time of the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.HybridDictionary.HomeGrown
{
    public class HybridDictionary<T_KEY, T_VALUE>
        : IDictionary<T_KEY, T_VALUE> 
        where T_KEY : IComparable<T_KEY>
    {
        /// <summary>
        /// Either the in-memory Dictionary or, once the limit has been passed, the DiskDictionary.
        /// </summary>
        IDictionary<T_KEY, T_VALUE> dict;
        long threshold;
        bool switchedToDisk;

        public HybridDictionary(long maxInMemory)
        {
            threshold = long.MaxValue;
            threshold = maxInMemory;
            dict = new Dictionary<T_KEY, T_VALUE>();
        }
        /// <summary>
        /// With long.MaxValue as the limit, an int Count can never exceed it, so this instance
        /// stays in memory.
        /// </summary>
        public HybridDictionary()
        {
            threshold = long.MaxValue;
            dict = new Dictionary<T_KEY, T_VALUE>();
        }
        ~HybridDictionary()
        {
        }

        public void Add(T_KEY key, T_VALUE value)
        {
            dict.Add(key, value);
            // The check runs after the insert, so the limit is the most entries kept in memory.
            // For example, with maxInMemory 3 the fourth Add makes Count 4 and triggers the
            // switch. Only the Add overloads run this check; the indexer setter inserts without
            // it.
            if (dict.Count > threshold && switchedToDisk == false)
            {
                switchedToDisk = true;
                switchToDisk();
            }
        }

        public bool Remove(T_KEY key)
        {
            return dict.Remove(key);
        }

        public bool ContainsKey(T_KEY key)
        {
            return dict.ContainsKey(key);
        }

        public void switchToDisk()
        {
            IDictionary<T_KEY, T_VALUE> diskDict = new DiskDictionary<T_KEY, T_VALUE>();
            foreach (var kvp in dict)
            {
                diskDict.Add(kvp.Key, kvp.Value);
            }
            // The in-memory dictionary is emptied and replaced only after every entry has been
            // copied, so if copying throws, the in-memory entries are still in place.
            dict.Clear();
            dict = null;
            dict = diskDict;
            diskDict = null;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var kvp in dict)
                yield return kvp;
            yield break;
        }

        public void Clear()
        {
            dict.Clear();
        }

        public bool TryGetValue(T_KEY key, out T_VALUE value)
        {
            return dict.TryGetValue(key, out value);
        }

        public ICollection<T_KEY> Keys
        {
            // Before the switch this is the Dictionary's live view; after it, the disk store's
            // copied list.
            get { return dict.Keys; }
        }

        public ICollection<T_VALUE> Values
        {
            get { return dict.Values; }
        }

        public T_VALUE this[T_KEY key]
        {
            get
            {
                return dict[key]; ;
            }
            set
            {
                dict[key] = value;
            }
        }
        public void Add(KeyValuePair<T_KEY, T_VALUE> item)
        {
            // Goes through Add(key, value) so that pair inserts also count toward the switch.
            Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<T_KEY, T_VALUE> item)
        {
            return dict.Contains(item);
        }

        public void CopyTo(KeyValuePair<T_KEY, T_VALUE>[] array, int arrayIndex)
        {
            dict.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return dict.Count; }
        }
        int ICollection<KeyValuePair<T_KEY, T_VALUE>>.Count
        {
            get { return dict.Count; }
        }
        public bool IsReadOnly
        {
            get { return dict.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<T_KEY, T_VALUE> item)
        {
            return dict.Remove(item);
        }



        IEnumerator<KeyValuePair<T_KEY, T_VALUE>> IEnumerable<KeyValuePair<T_KEY, T_VALUE>>.GetEnumerator()
        {
            foreach (var kvp in dict)
                yield return kvp;
            yield break;
        }
    }
}
