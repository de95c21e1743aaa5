/*
 * Tests two hybrid dictionary families, one ESENT-based and one home-grown, that keep entries in
 * memory up to a size limit and then continue in an on-disk store. Private fields are read by
 * reflection to see where entries live and which folder backs the disk store. Disposal and
 * construction are checked for removing those folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Esent = Belsarel.HybridDictionary.ESENTBased;
using HomeGrown = Belsarel.HybridDictionary.HomeGrown;

namespace Belsarel.Tests.HybridDictionary
{
    public class HybridDictionaryTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// call then fails.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void EsentDictionarySwitchesToDiskAndSeesBothStores()
        {
            // With a limit of 3, k0 to k3 stay in memory and k4 and k5 go to disk, so the switch
            // happens once the count passes the limit. Lookups, Count and the duplicate check
            // still see both stores.
            var d = new Esent.HybridDictionary<string, int>(3);
            for (int i = 0; i < 6; i++) d.Add("k" + i, i);
            var memory = Field<Dictionary<string, int>>(d, "_inMemory");
            string folder = Field<string>(d, "_OndiskName");
            Assert.Equal(new[] { "k0", "k1", "k2", "k3" }, memory.Keys.OrderBy(k => k));
            Assert.NotEmpty(Directory.GetFiles(folder));

            Assert.Equal(6, d.Count);
            Assert.Equal(5, d["k5"]);
            Assert.True(d.TryGetValue("k1", out int v) && v == 1);
            Assert.True(d.ContainsKey("k4"));
            Assert.False(d.ContainsKey("zz"));
            Assert.Throws<KeyNotFoundException>(() => d["zz"]);
            Assert.Throws<ArgumentException>(() => d.Add("k5", 0));

            // Overwriting a key held in memory moves it out of the memory dictionary, yet the new
            // value is still found.
            d["k0"] = 100;
            Assert.False(memory.ContainsKey("k0"));
            Assert.Equal(100, d["k0"]);

            Assert.True(d.Remove("k1"));
            Assert.True(d.Remove("k5"));
            Assert.Equal(4, d.Count);
            Assert.Equal(new[] { "k0", "k2", "k3", "k4" },
                ((IEnumerable<KeyValuePair<string, int>>)d).Select(p => p.Key).OrderBy(k => k));
            // Keys and the pair overload of Add are not supported; enumerating the dictionary as
            // pairs still covers both stores.
            Assert.Throws<NotSupportedException>(() => d.Keys);
            Assert.Throws<NotSupportedException>(() => d.Add(new KeyValuePair<string, int>("x", 1)));

            // Dispose removes the disk folder.
            d.Dispose();
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void EsentHashSetAcrossTheSwitch()
        {
            // With a limit of 2, duplicates added both before and after the switch are counted
            // once, giving five.
            var s = new Esent.HybridHashSet<string>(2);
            foreach (string x in new[] { "a", "b", "c", "d", "e", "b", "e" }) s.Add(x);
            string folder = Field<string>(s, "_OndiskName");
            Assert.True(Directory.Exists(folder));
            Assert.Equal(5, s.Count);
            Assert.True(s.Contains("a") && s.Contains("e"));
            Assert.False(s.Contains("z"));
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, s.Select(x => x).OrderBy(x => x));
            s.Dispose();
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void HomeGrownMovesToDiskDictionaryPastThreshold()
        {
            var d = new HomeGrown.HybridDictionary<int, string>(2);
            for (int i = 0; i < 5; i++) d.Add(i, "v" + i);
            // Past a limit of 2 the inner dict field holds a DiskDictionary, which still supports
            // indexing, overwriting, removal and Keys.
            Assert.Equal("DiskDictionary`2", Field<object>(d, "dict").GetType().Name);
            Assert.Equal(5, d.Count);
            Assert.Equal("v3", d[3]);
            d[3] = "x";
            Assert.Equal("x", d[3]);
            Assert.True(d.Remove(0));
            Assert.Equal(new[] { 1, 2, 3, 4 }, d.Keys.OrderBy(k => k));

            // Dictionaries that move to disk in the same millisecond keep stores of their own.
            var many = Enumerable.Range(0, 20).Select(i => new HomeGrown.HybridDictionary<int, string>(0)).ToList();
            for (int i = 0; i < many.Count; i++) many[i].Add(i, "v");
            Assert.All(Enumerable.Range(0, 20), i => Assert.Equal(new[] { i }, many[i].Keys));
        }

        [Fact]
        public void NewInstanceRemovesStaleFolders()
        {
            // The stale folder's last access is set two days back. Constructing an ESENT
            // dictionary deletes such folders with this prefix and leaves the recent one alone.
            string stale = Path.Combine(Path.GetTempPath(), "belsareltmp-stale-" + Guid.NewGuid().ToString("N"));
            string fresh = Path.Combine(Path.GetTempPath(), "belsareltmp-fresh-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stale);
            Directory.CreateDirectory(fresh);
            Directory.SetLastAccessTime(stale, DateTime.Now.AddDays(-2));
            using (new Esent.HybridDictionary<string, string>(10))
            {
                Assert.False(Directory.Exists(stale));
                Assert.True(Directory.Exists(fresh));
            }
            Directory.Delete(fresh);
        }
    }
}
