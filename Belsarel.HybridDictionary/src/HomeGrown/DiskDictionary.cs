/*
 * Keeps a dictionary's entries in an ESENT PersistentDictionary at a fresh path in the system temp
 * folder, passing each IDictionary member straight to that store. The constructor first sweeps the
 * temp folder for stale directories left by other instances and deletes them, then opens the
 * store. The finalizer disposes the store and removes its files. Keys and Values return list
 * copies rather than live views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Isam.Esent.Collections.Generic;

namespace Belsarel.HybridDictionary.HomeGrown
{
    class DiskDictionary<T_KEY, T_VALUE> 
        : IDictionary<T_KEY, T_VALUE> 
        where T_KEY : IComparable<T_KEY>
    {
        /// <summary>
        /// Location of the store: built once by the constructor and deleted by the finalizer.
        /// </summary>
        string dbPath;
        PersistentDictionary<T_KEY, T_VALUE> persistentDict;
        /// <summary>
        /// Marker placed in every store path; any temp directory whose path contains it is treated
        /// as a leftover of an instance.
        /// </summary>
        string tmpPrefix;
        /// <summary>
        /// Five minutes: leftovers last accessed within this span are left in place.
        /// </summary>
        TimeSpan maxTmpAge;

        public DiskDictionary()
        {
            tmpPrefix = "belsareltmp";
            maxTmpAge = new TimeSpan(0, 5, 0);
            // Cleanup other tmp directories.
            var tempPath = Path.GetTempPath();
            string[] dirs = Directory.GetDirectories(tempPath);
            foreach (var dir in dirs)
            {
                // A plain substring test on the full path, so the prefix may appear anywhere in
                // it.
                if (dir.Contains(tmpPrefix))
                {
                    DateTime lastAccess = Directory.GetLastAccessTime(dir);
                    // Example: a directory last accessed six minutes ago is over the five-minute
                    // limit and is deleted; one accessed two minutes ago is kept.
                    if (DateTime.Now - lastAccess > maxTmpAge)
                    {
                        try
                        {
                            // Recursive delete; any failure is swallowed so construction still
                            // goes on.
                            Directory.Delete(dir, true);
                        }
                        catch { }
                    }
                }
            }
            string fileNameFormat = "{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}.db";
            // The name carries local time down to the millisecond, with no zero padding, and a new
            // GUID, so instances created in the same millisecond get paths of their own.
            dbPath = Path.Combine(tempPath, string.Format(fileNameFormat, tmpPrefix, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, Guid.NewGuid().ToString("N")));
            // The store is opened only after the sweep, so the sweep can never delete the path it
            // is about to use.
            persistentDict = new PersistentDictionary<T_KEY, T_VALUE>(dbPath);
        }
        ~DiskDictionary()
        {
            // A constructor that threw left no store to delete.
            if (persistentDict == null)
                return;
            // Dispose runs first so the store no longer holds its files when DeleteFiles removes
            // them; the directory delete after that is best effort, with errors ignored.
            persistentDict.Dispose();
            PersistentDictionaryFile.DeleteFiles(dbPath);
            try
            {
                Directory.Delete(dbPath);
            }
            catch { }
        }

        public void Add(T_KEY key, T_VALUE value)
        {
            persistentDict.Add(key, value);
        }

        public void SetValue(T_KEY key, T_VALUE value)
        {
            persistentDict[key] = value;
        }
        public T_VALUE GetValue(T_KEY key)
        {
            return persistentDict[key];
        }

        public bool Remove(T_KEY key)
        {
            return persistentDict.Remove(key);
        }

        public bool ContainsKey(T_KEY key)
        {
            return persistentDict.ContainsKey(key);
        }

        public void Clear()
        {
            persistentDict.Clear();
        }

        public bool TryGetValue(T_KEY key, out T_VALUE value)
        {
            return persistentDict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Non-generic enumeration yields each pair boxed as an object.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var kvp in persistentDict)
                yield return kvp;
            yield break;
        }

        public int Count
        {
            get { return persistentDict.Count; }
        }
        
        public ICollection<T_KEY> Keys
        {
            // ToList copies the keys, so the caller gets a snapshot: later changes to the store
            // don't show in it, and editing it doesn't touch the store.
            get { return persistentDict.Keys.ToList(); }
        }

        public ICollection<T_VALUE> Values
        {
            get { return persistentDict.Values.ToList(); }
        }

        public T_VALUE this[T_KEY key]
        {
            get
            {
                return persistentDict[key]; ;
            }
            set
            {
                persistentDict[key] = value;
            }
        }
        public void Add(KeyValuePair<T_KEY, T_VALUE> item)
        {
            persistentDict.Add(item);
        }

        public bool Contains(KeyValuePair<T_KEY, T_VALUE> item)
        {
            return persistentDict.Contains(item);
        }

        public void CopyTo(KeyValuePair<T_KEY, T_VALUE>[] array, int arrayIndex)
        {
            persistentDict.CopyTo(array, arrayIndex);
        }
        
        public bool IsReadOnly
        {
            get { return persistentDict.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<T_KEY, T_VALUE> item)
        {
            return persistentDict.Remove(item);
        }



        IEnumerator<KeyValuePair<T_KEY, T_VALUE>> IEnumerable<KeyValuePair<T_KEY, T_VALUE>>.GetEnumerator()
        {
            foreach (var kvp in persistentDict)
                yield return kvp;
            yield break;
        }
    }
}
