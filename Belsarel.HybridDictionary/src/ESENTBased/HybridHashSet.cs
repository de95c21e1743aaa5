/*
 * Keeps a set of keys in an in-memory HashSet until its count passes a limit. It then opens an
 * ESENT PersistentDictionary under the temp path, storing false as each value, and adds new keys
 * there while existing ones stay in memory. Membership checks try memory first and then disk,
 * enumeration yields memory keys before disk keys, and Count adds a counter of disk inserts to the
 * memory count. Construction deletes stale folders the way HybridDictionary does, and Dispose
 * closes the store and deletes its folder.
 */
namespace Belsarel.HybridDictionary.ESENTBased
{
    using Microsoft.Isam.Esent.Collections.Generic;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    public class HybridHashSet<T_KEY> : IEnumerable<T_KEY>, ICollection<T_KEY>, IDisposable where T_KEY : IComparable<T_KEY>
    {
        private HashSet<T_KEY> _inMemory;
        /// <summary>
        /// Only the keys matter; Add stores false as each value.
        /// </summary>
        private PersistentDictionary<T_KEY, bool> _onDisk;
        private bool _disposed;
        private long _MaxInMemory;
        private bool _switchedToDisk;
        private string _OndiskName;
        private string _patternName;
        private TimeSpan _cleanUpTimeSpan;
        private string _basePath;
        /// <summary>
        /// Counts the keys that Add put on disk. Remove and Clear throw, so nothing takes keys out,
        /// and the counter stays equal to the number of disk entries without querying the store.
        /// </summary>
        private int _counterOndisk;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HybridHashSet(long maxInMemory)
        {
            this._MaxInMemory = long.MaxValue;
            this._patternName = "belsareltmp";
            this._cleanUpTimeSpan = new TimeSpan(24, 0, 0);
            this._MaxInMemory = maxInMemory;
            this.initiate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HybridHashSet()
        {
            // With long.MaxValue the HashSet's int count can never pass the limit, so only an
            // explicit switchToDisk call moves this instance to disk.
            this._MaxInMemory = long.MaxValue;
            this._patternName = "belsareltmp";
            this._cleanUpTimeSpan = new TimeSpan(24, 0, 0);
            this.initiate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void initiate()
        {
            this._inMemory = new HashSet<T_KEY>();
            this._basePath = Path.GetTempPath();
            this.cleanUpTempFiles();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cleanUpTempFiles()
        {
            string[] directories = Directory.GetDirectories(this._basePath);
            foreach (string str in directories)
            {
                // Each entry is a full path, so the pattern may match anywhere in it. Only folders
                // untouched for more than 24 hours are deleted.
                if (str.Contains(this._patternName))
                {
                    DateTime lastAccessTime = Directory.GetLastAccessTime(str);
                    if ((DateTime.Now - lastAccessTime) > this._cleanUpTimeSpan)
                    {
                        try
                        {
                            // Failures, such as a folder another instance still holds open, are
                            // ignored.
                            Directory.Delete(str, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void switchToDisk()
        {
            if (!this._switchedToDisk)
            {
                // The name uses the same pattern as the dictionary, so cleanup in either class
                // also removes the other's stale folders; a new GUID keeps it unique.
                this._OndiskName = Path.Combine(this._basePath, string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}.db", new object[] { this._patternName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, Guid.NewGuid().ToString("N") }));
                this._onDisk = new PersistentDictionary<T_KEY, bool>(this._OndiskName);
                this._switchedToDisk = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(T_KEY key)
        {
            if (this._switchedToDisk)
            {
                // Once on disk, a key already in memory is passed to HashSet.Add again, which
                // ignores it, so memory does not grow after the switch. A key already on disk is
                // ignored too, as a set does.
                if (this._inMemory.Contains(key))
                {
                    this._inMemory.Add(key);
                }
                else if (!this._onDisk.ContainsKey(key))
                {
                    this._onDisk.Add(key, false);
                    this._counterOndisk++;
                }
            }
            else
            {
                this._inMemory.Add(key);
            }
            // Duplicate adds before the switch do not raise the HashSet count, so they never
            // trigger it. With a limit of 3, the fourth distinct key is kept in memory and causes
            // the switch, and the fifth goes to disk.
            if ((this._inMemory.Count > this._MaxInMemory) && !this._switchedToDisk)
            {
                this.switchToDisk();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Unsupported, so _counterOndisk never needs resetting.
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(T_KEY key)
        {
            if (this._switchedToDisk)
            {
                // Keys stored before the switch stay in memory, so memory is tried first.
                if (this._inMemory.Contains(key))
                {
                    return true;
                }
                return this._onDisk.ContainsKey(key);
            }
            return this._inMemory.Contains(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(T_KEY[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this._switchedToDisk)
                {
                    // For example, 4 keys in memory and 10 disk inserts give 14.
                    return (this._inMemory.Count + this._counterOndisk);
                }
                return this._inMemory.Count;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                throw new NotSupportedException();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(T_KEY item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<T_KEY> GetEnumerator()
        {
            foreach (T_KEY element in this._inMemory)
            {
                yield return element;
            }
            if (this._onDisk != null)
            {
                using (IEnumerator<KeyValuePair<T_KEY, bool>> diskEnumerator = this._onDisk.GetEnumerator())
                {
                    while (diskEnumerator.MoveNext())
                    {
                        KeyValuePair<T_KEY, bool> current = diskEnumerator.Current;
                        // Only the key is yielded; the stored false is dropped.
                        yield return current.Key;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Uses the generic iterator, so both enumerators yield keys in the same order.
            return this.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this._inMemory.Clear();
                this._inMemory = null;
                // The finalizer leaves the disk store, which may be finalized already, to the
                // stale-folder cleanup.
                if (disposing && this._onDisk != null)
                {
                    this._onDisk.Dispose();
                    this._onDisk = null;
                    try
                    {
                        // Deleted recursively, so the database files go with the folder; errors
                        // are ignored and leave the folder for the stale-folder cleanup.
                        if (Directory.Exists(this._OndiskName))
                        {
                            Directory.Delete(this._OndiskName, true);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                this._disposed = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~HybridHashSet()
        {
            // Passes false so that only the memory set is released.
            this.Dispose(false);
        }
    }
}
