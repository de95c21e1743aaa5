// Stand-in for ESENT's PersistentDictionary<TKey,TValue> and PersistentDictionaryFile
// (Microsoft.Isam.Esent.Collections.Generic), which no package registry reachable here serves and
// whose database engine is a Windows DLL. It keeps only the members this project calls. Entries live
// in bucket files under the directory it is given, chosen by the key's hash, so they take no memory
// and stay until PersistentDictionaryFile.DeleteFiles removes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Isam.Esent.Collections.Generic
{
    public class PersistentDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable where TKey : IComparable<TKey>
    {
        private const int NumBuckets = 256;
        private readonly string directory;
        private readonly BinaryFormatter formatter = new BinaryFormatter();
        private int count;

        public PersistentDictionary(string directory)
        {
            this.directory = directory;
            Directory.CreateDirectory(directory);
            foreach (string file in BucketFiles())
            {
                count += ReadBucket(file).Count;
            }
        }

        private IEnumerable<string> BucketFiles()
        {
            return Directory.GetFiles(directory, "bucket*" + PersistentDictionaryFile.Extension).OrderBy(f => f);
        }

        private string BucketOf(TKey key)
        {
            int bucket = (EqualityComparer<TKey>.Default.GetHashCode(key) & 0x7fffffff) % NumBuckets;
            return Path.Combine(directory, "bucket" + bucket.ToString("D3") + PersistentDictionaryFile.Extension);
        }

        private List<KeyValuePair<TKey, TValue>> ReadBucket(string file)
        {
            if (!File.Exists(file)) return new List<KeyValuePair<TKey, TValue>>();
            using (FileStream stream = File.OpenRead(file))
            {
                return (List<KeyValuePair<TKey, TValue>>)formatter.Deserialize(stream);
            }
        }

        private void WriteBucket(string file, List<KeyValuePair<TKey, TValue>> entries)
        {
            if (entries.Count == 0)
            {
                File.Delete(file);
                return;
            }
            using (FileStream stream = File.Create(file))
            {
                formatter.Serialize(stream, entries);
            }
        }

        private int IndexOf(List<KeyValuePair<TKey, TValue>> entries, TKey key)
        {
            return entries.FindIndex(e => EqualityComparer<TKey>.Default.Equals(e.Key, key));
        }

        public void Add(TKey key, TValue value)
        {
            string file = BucketOf(key);
            var entries = ReadBucket(file);
            if (IndexOf(entries, key) >= 0) throw new ArgumentException("An item with the same key has already been added.");
            entries.Add(new KeyValuePair<TKey, TValue>(key, value));
            WriteBucket(file, entries);
            count++;
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value)) throw new KeyNotFoundException();
                return value;
            }
            set
            {
                string file = BucketOf(key);
                var entries = ReadBucket(file);
                int i = IndexOf(entries, key);
                if (i >= 0) entries[i] = new KeyValuePair<TKey, TValue>(key, value);
                else { entries.Add(new KeyValuePair<TKey, TValue>(key, value)); count++; }
                WriteBucket(file, entries);
            }
        }

        public bool ContainsKey(TKey key)
        {
            return IndexOf(ReadBucket(BucketOf(key)), key) >= 0;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            var entries = ReadBucket(BucketOf(key));
            int i = IndexOf(entries, key);
            value = i >= 0 ? entries[i].Value : default(TValue);
            return i >= 0;
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public bool Remove(TKey key)
        {
            string file = BucketOf(key);
            var entries = ReadBucket(file);
            int i = IndexOf(entries, key);
            if (i < 0) return false;
            entries.RemoveAt(i);
            WriteBucket(file, entries);
            count--;
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            foreach (string file in BucketFiles()) File.Delete(file);
            count = 0;
        }

        public int Count { get { return count; } }

        public bool IsReadOnly { get { return false; } }

        public ICollection<TKey> Keys { get { return this.Select(e => e.Key).ToList(); } }

        public ICollection<TValue> Values { get { return this.Select(e => e.Value).ToList(); } }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var entry in this) array[arrayIndex++] = entry;
        }

        /// <summary>
        /// Entries come out bucket file by bucket file and, within a file, in the order they were
        /// added, not in key order as ESENT's dictionary gives them.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (string file in BucketFiles().ToList())
            {
                foreach (var entry in ReadBucket(file)) yield return entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This stub's Dispose does nothing, unlike ESENT's, which closes the dictionary's
        /// database. Here every change has already been written to its bucket file.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class PersistentDictionaryFile
    {
        internal const string Extension = ".edb";

        /// <summary>
        /// Deletes the dictionary's files in the directory, leaving the directory itself.
        /// </summary>
        public static void DeleteFiles(string directory)
        {
            if (!Directory.Exists(directory)) return;
            foreach (string file in Directory.GetFiles(directory, "bucket*" + Extension)) File.Delete(file);
        }
    }
}
