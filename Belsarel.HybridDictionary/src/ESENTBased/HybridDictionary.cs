/*
 * Keeps key-value pairs in an in-memory Dictionary until its count passes a limit. It then opens
 * an ESENT PersistentDictionary in a folder under the temp path and sends new keys there, while
 * the keys already in memory stay where they are. After the switch, lookups and removes try memory
 * first and then disk, Count adds both stores, and enumeration yields the memory pairs before the
 * disk pairs. Each instance deletes stale folders of earlier instances when it is built, and
 * Dispose closes the disk store and deletes its files.
 */
namespace Belsarel.HybridDictionary.ESENTBased
{
    using Microsoft.Isam.Esent.Collections.Generic;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The IComparable constraint on T_KEY matches the one PersistentDictionary puts on its keys.
    /// The KeyValuePair-based ICollection members, Keys, Values and IsReadOnly throw
    /// NotSupportedException.
    /// </summary>
    public class HybridDictionary<T_KEY, T_VALUE> : ICollection<KeyValuePair<T_KEY, T_VALUE>>, IDictionary<T_KEY, T_VALUE>, IDisposable where T_KEY : IComparable<T_KEY>
    {
        private Dictionary<T_KEY, T_VALUE> _inMemory;
        private PersistentDictionary<T_KEY, T_VALUE> _onDisk;
        private bool _disposed;
        /// <summary>
        /// Number of in-memory entries allowed before Add switches to disk; the switch happens only
        /// when the count goes above it.
        /// </summary>
        private long _MaxInMemory;
        /// <summary>
        /// Set once by switchToDisk and never cleared; while it is false, _onDisk is null and only
        /// the memory store is used.
        /// </summary>
        private bool _switchedToDisk;
        /// <summary>
        /// Folder path of the disk store, kept so that Dispose can delete its files.
        /// </summary>
        private string _OndiskName;
        /// <summary>
        /// Marks folders as made by this library, so that cleanup can tell them from other temp
        /// folders.
        /// </summary>
        private string _patternName;
        /// <summary>
        /// Minimum time since last access before cleanup deletes a matching folder.
        /// </summary>
        private TimeSpan _cleanUpTimeSpan;
        private string _basePath;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HybridDictionary(long maxInMemory)
        {
            this._MaxInMemory = long.MaxValue;
            this._patternName = "belsareltmp";
            this._cleanUpTimeSpan = new TimeSpan(24, 0, 0);
            this._MaxInMemory = maxInMemory;
            this.initiate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HybridDictionary()
        {
            // The parameterless constructor keeps long.MaxValue, which the int count of a
            // Dictionary can never exceed, so such an instance moves to disk only through an
            // explicit switchToDisk call.
            this._MaxInMemory = long.MaxValue;
            this._patternName = "belsareltmp";
            this._cleanUpTimeSpan = new TimeSpan(24, 0, 0);
            this.initiate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void initiate()
        {
            this._inMemory = new Dictionary<T_KEY, T_VALUE>();
            this._basePath = Path.GetTempPath();
            // Cleanup runs on every construction, so each new instance scans the whole temp folder
            // once.
            this.cleanUpTempFiles();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cleanUpTempFiles()
        {
            // GetDirectories returns full paths, so the pattern may match anywhere in the path. A
            // matching folder last accessed 25 hours ago is deleted with all its contents, and one
            // accessed 23 hours ago is kept.
            string[] directories = Directory.GetDirectories(this._basePath);
            foreach (string str in directories)
            {
                if (str.Contains(this._patternName))
                {
                    DateTime lastAccessTime = Directory.GetLastAccessTime(str);
                    if ((DateTime.Now - lastAccessTime) > this._cleanUpTimeSpan)
                    {
                        try
                        {
                            // A folder that is still open or locked makes Delete throw; the error
                            // is dropped so that construction goes on.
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
        public void Add(T_KEY key, T_VALUE value)
        {
            // After the switch, keys that are not in memory go to the disk store, so the memory
            // store stops growing.
            if (this._switchedToDisk)
            {
                if (this._inMemory.ContainsKey(key))
                {
                    this._inMemory.Add(key, value);
                }
                else
                {
                    this._onDisk.Add(key, value);
                }
            }
            else
            {
                this._inMemory.Add(key, value);
            }
            // The check runs after the insert, so the entry that crosses the limit stays in
            // memory. With a limit of 2, the third key is stored in memory and triggers the
            // switch, and the fourth goes to disk.
            if ((this._inMemory.Count > this._MaxInMemory) && !this._switchedToDisk)
            {
                this.switchToDisk();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(T_KEY key)
        {
            // A key found in memory is removed there and the disk store is not consulted.
            if (this._switchedToDisk)
            {
                if (this._inMemory.ContainsKey(key))
                {
                    return this._inMemory.Remove(key);
                }
                return this._onDisk.Remove(key);
            }
            return this._inMemory.Remove(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(T_KEY key)
        {
            if (this._switchedToDisk)
            {
                if (this._inMemory.ContainsKey(key))
                {
                    return true;
                }
                return this._onDisk.ContainsKey(key);
            }
            return this._inMemory.ContainsKey(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void switchToDisk()
        {
            if (!this._switchedToDisk)
            {
                // The time gives the name its order and a new GUID keeps it unique between
                // instances and processes. It starts with the pattern so that cleanup in later
                // instances can find it once it is stale.
                this._OndiskName = Path.Combine(this._basePath, string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}.db", new object[] { this._patternName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, Guid.NewGuid().ToString("N") }));
                // The flag is set only after PersistentDictionary has opened its folder, so if the
                // constructor throws, the instance stays memory-only and a later Add or
                // switchToDisk call tries again.
                this._onDisk = new PersistentDictionary<T_KEY, T_VALUE>(this._OndiskName);
                this._switchedToDisk = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator GetEnumerator()
        {
            // The using block disposes the disk enumerator when the caller disposes this iterator,
            // even after stopping early.
            foreach (KeyValuePair<T_KEY, T_VALUE> element in this._inMemory)
            {
                yield return element;
            }
            // Tests for null rather than the flag; the two agree until Dispose sets _onDisk to
            // null.
            if (this._onDisk != null)
            {
                using (IEnumerator<KeyValuePair<T_KEY, T_VALUE>> diskEnumerator = this._onDisk.GetEnumerator())
                {
                    while (diskEnumerator.MoveNext())
                    {
                        KeyValuePair<T_KEY, T_VALUE> current = diskEnumerator.Current;
                        yield return current;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Clear empties both stores but keeps the switch, so later new keys still go to disk.
            this._inMemory.Clear();
            if (this._onDisk != null)
            {
                this._onDisk.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(T_KEY key, out T_VALUE value)
        {
            if (this._switchedToDisk)
            {
                // Memory is tried first because keys stored before the switch remain there.
                if (this._inMemory.TryGetValue(key, out value))
                {
                    return true;
                }
                return this._onDisk.TryGetValue(key, out value);
            }
            return this._inMemory.TryGetValue(key, out value);
        }

        public ICollection<T_KEY> Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                throw new NotSupportedException();
            }
        }

        public ICollection<T_VALUE> Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                throw new NotSupportedException();
            }
        }

        public T_VALUE this[T_KEY key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A key in neither store reaches the disk indexer, so its missing-key behaviour
                // decides the outcome; before the switch the Dictionary indexer throws
                // KeyNotFoundException.
                if (this._switchedToDisk)
                {
                    T_VALUE found;
                    if (this._inMemory.TryGetValue(key, out found))
                    {
                        return found;
                    }
                    return this._onDisk[key];
                }
                return this._inMemory[key];
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // After the switch, setting a key moves it: the memory copy is removed and the
                // value is written to disk. Only Add checks the limit, so the setter never
                // triggers the switch.
                if (this._switchedToDisk)
                {
                    if (this._inMemory.ContainsKey(key))
                    {
                        this._inMemory.Remove(key);
                    }
                    this._onDisk[key] = value;
                }
                else
                {
                    this._inMemory[key] = value;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(KeyValuePair<T_KEY, T_VALUE> item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(KeyValuePair<T_KEY, T_VALUE> item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(KeyValuePair<T_KEY, T_VALUE>[] array, int arrayIndex)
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
                    // The disk count is taken from PersistentDictionary on each call.
                    return (this._inMemory.Count + this._onDisk.Count);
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
        public bool Remove(KeyValuePair<T_KEY, T_VALUE> item)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator<KeyValuePair<T_KEY, T_VALUE>> IEnumerable<KeyValuePair<T_KEY, T_VALUE>>.GetEnumerator()
        {
            // Same order as the non-generic enumerator: memory pairs first, then disk pairs.
            foreach (KeyValuePair<T_KEY, T_VALUE> element in this._inMemory)
            {
                yield return element;
            }
            if (this._onDisk != null)
            {
                using (IEnumerator<KeyValuePair<T_KEY, T_VALUE>> diskEnumerator = this._onDisk.GetEnumerator())
                {
                    while (diskEnumerator.MoveNext())
                    {
                        KeyValuePair<T_KEY, T_VALUE> current = diskEnumerator.Current;
                        yield return current;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is suppressed because the managed dispose path has already closed the
            // disk store and deleted its files.
            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool disposing)
        {
            // Both the Dispose call and the finalizer come here, and the flag makes a second call
            // do nothing. Calls to the dictionary after this fail because the memory store is
            // null. The finalizer leaves the disk store, which may be finalized already, to the
            // stale-folder cleanup.
            if (!this._disposed)
            {
                this._inMemory.Clear();
                this._inMemory = null;
                if (disposing && this._onDisk != null)
                {
                    this._onDisk.Dispose();
                    this._onDisk = null;
                    // DeleteFiles removes the database files ESENT wrote, and then the empty
                    // folder is deleted. A failure there is ignored and leaves the folder to the
                    // stale-folder cleanup.
                    PersistentDictionaryFile.DeleteFiles(this._OndiskName);
                    try
                    {
                        Directory.Delete(this._OndiskName);
                    }
                    catch
                    {
                    }
                }
                this._disposed = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~HybridDictionary()
        {
            // Passes false so that only the memory store is released.
            this.Dispose(false);
        }
    }
}
