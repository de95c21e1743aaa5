/*
 * Unit tests that pin down the behaviour of the small utility classes: a phrase-and-keyword
 * categorizer, base-36 conversion and serial numbers, fixed-width text tables, day and quarter
 * parsing, binary serialization and cloning, a running average, a self-syncing DataTable, string
 * helpers, and a few environment probes. Each fact builds its own instances. The facts that read
 * the clock, temp files, hardware or network depend on the machine running them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Belsarel.Utilities;
using Belsarel.Utilities.Binary;
using Belsarel.Utilities.Misc;
using Belsarel.Utilities.SerialNumber;
using Belsarel.Utilities.Strings;
using Belsarel.Utilities.Time;
using Xunit;

namespace Belsarel.Tests.Utilities
{
    public class CategorizerTests
    {
        [Fact]
        public void CategorizesByPhraseAndKeywords()
        {
            var c = new Categorizer();
            // An untrained categorizer must report failure even when the keyword equals the
            // phrase.
            Assert.False(c.categorize("x", new[] { "x" }, out string result, out double score));

            c.train("red apple", new[] { "apple", "fruit" }, "food");
            c.train("blue car", new[] { "car", "wheel" }, "vehicle");

            // An exact phrase match learned in train wins outright and is reported with an
            // infinite score, even with no keywords.
            Assert.True(c.categorize("blue car", new string[0], out result, out score));
            Assert.Equal("vehicle", result);
            Assert.Equal(double.PositiveInfinity, score);

            // With no phrase match, keywords vote: "wheel" and "car" point to vehicle and "apple"
            // to food, so vehicle wins with a score of 2, its count of matching keywords.
            Assert.True(c.categorize("something", new[] { "wheel", "car", "apple" }, out result, out score));
            Assert.Equal("vehicle", result);
            Assert.Equal(2, score);

            // When nothing matches, the out result is null.
            Assert.False(c.categorize("nothing", new[] { "zzz" }, out result, out score));
            Assert.Null(result);
        }
    }

    public class SmallUtilityTests
    {
        [Fact]
        public void BaseConverterRoundTripAndBadDigit()
        {
            var b = new BaseConverter();
            // 1295 is 36*36-1, the largest two-digit base-36 value, so both digits are the top
            // digit Z; zero gives "0" rather than an empty string.
            Assert.Equal("ZZ", b.ToBase36(1295));
            Assert.Equal("0", b.ToBase36(0));
            Assert.Equal(123456789UL, b.FromBase36(b.ToBase36(123456789)));
            // Lowercase digits are rejected with an exception rather than case-folded.
            Assert.Throws<ArgumentOutOfRangeException>(() => b.FromBase36("a"));
        }

        [Fact]
        public void DateTimeSerialNumberIsBase36OfNow()
        {
            ISerialNumber sn = new DateTimeSerialNumber();
            // The serial is expected to be a decimal number beginning with the local yyyyMMdd
            // date, encoded in base 36, so decoding it and taking its first eight decimal digits
            // gives today's date.
            ulong n = new BaseConverter().FromBase36(sn.Generate());
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), n.ToString().Substring(0, 8));
        }

        [Fact]
        public void TextTableLayoutAndWrongColumnCount()
        {
            var t = new TextTable(2);
            // A negative width left-aligns and a positive one right-aligns, with no separator
            // between columns: "ab" padded to five and "1.50" right-aligned in six give "ab
            // 1.50".
            t.setColWidth(0, -5);
            t.setColWidth(1, 6);
            t.setColFormat(1, "F2");
            t.addRow(new object[] { "ab", 1.5 });
            Assert.Equal("ab     1.50" + Environment.NewLine, t.ToString());
            // A row whose length differs from the column count passed to the constructor throws
            // exactly Exception, because Assert.Throws rejects subclasses.
            Assert.Throws<Exception>(() => t.addRow(new object[] { 1 }));
        }

        [Fact]
        public void DayOfWeekTimeMiscAndQuarter()
        {
            // Parsing accepts longer abbreviations such as "THURS" as well as exact forms.
            Assert.True(DayOfWeekUtil.tryParse("THURS", out DayOfWeek? d));
            Assert.Equal(DayOfWeek.Thursday, d);
            Assert.False(DayOfWeekUtil.tryParse("xyz", out d));
            Assert.Equal("WED", DayOfWeekUtil.ToString(DayOfWeek.Wednesday, DayOfWeekUtil.Style.abbreviation, DayOfWeekUtil.Case.upper));

            Assert.Equal("Aug", Belsarel.Utilities.Time.Misc.getMonthFromDate(new DateTime(2020, 8, 1)));
            Assert.Equal(TimeSpan.FromSeconds(90), Belsarel.Utilities.Time.Misc.seconds(90));
            var dt = new DateTime(2001, 2, 3, 4, 5, 6);
            // Converting to the JavaScript UTC value and back must return the same whole-second
            // DateTime.
            Assert.Equal(dt, Belsarel.Utilities.Time.Misc.fromJavascriptUTC(Belsarel.Utilities.Time.Misc.ToJavascriptUTC(dt)));

            // Quarter parsing accepts ordinal words, and ToString renders "Q" plus the number.
            Assert.True(Quarter.tryParse("THIRD", out Quarter q));
            Assert.Equal(Quarter.Values.Q3, q.val);
            Assert.Equal("Q3", q.ToString());
            Assert.False(Quarter.tryParse("fifth", out q));
            // May falls in the second quarter, the one covering months 4 to 6.
            Assert.Equal(Quarter.Values.Q2, Quarter.fromMonth(5).val);
            // The date-string overload parses the date first, so November gives Q4.
            Assert.True(Quarter.tryParseFromDate("2020-11-02", out Quarter.Values v));
            Assert.Equal(Quarter.Values.Q4, v);
        }

        /// <summary>
        /// The binary formatter needs [Serializable]; the nested list lets the clone test see
        /// whether references are shared.
        /// </summary>
        [Serializable]
        class Payload { public int n; public List<string> items = new List<string>(); }

        [Fact]
        public void BinaryRoundTrips()
        {
            var p = new Payload { n = 7 };
            p.items.Add("a");
            var back = (Payload)BinarySerializer.byteArrayToObject(BinarySerializer.objectToByteArray(p));
            Assert.Equal(7, back.n);
            // A null byte array yields null rather than an exception.
            Assert.Null(BinarySerializer.byteArrayToObject(null));

            // GetTempFileName gives a unique existing path for save to write to.
            string f = Path.GetTempFileName();
            BinaryDiskObject.save(f, p);
            Assert.Equal("a", ((Payload)BinaryDiskObject.load(f)).items[0]);

            // Adding to the clone's list leaves the original with its single item, so the list was
            // copied rather than shared.
            var clone = DeepCloner.Clone(p);
            clone.items.Add("b");
            Assert.Single(p.items);
            // The test expects ArgumentException when the type argument is an interface, even
            // though the value is an int.
            Assert.Throws<ArgumentException>(() => DeepCloner.Clone<IComparable>(1));
        }

        [Fact]
        public void RunningAverage()
        {
            var r = new RunningAvg();
            foreach (var x in new double[] { 2, 6, 7 }) r.add(x);
            // (2 + 6 + 7) / 3 = 5, compared to 10 decimal places.
            Assert.Equal(5, r.Avg, 10);
        }

        /// <summary>
        /// The table calls updateRow to write each object's data into its DataRow; here that is the
        /// "v" column.
        /// </summary>
        class Row : UpdatingDataTableObject
        {
            public string val;
            public override void updateRow(DataRow row) { row["v"] = val; }
        }

        [Fact]
        public void UpdatingDataTableAddsUpdatesAndRemoves()
        {
            var t = new UpdatingDataTable<int>();
            t.Columns.Add("v");
            t.update(new Dictionary<int, UpdatingDataTableObject> { { 1, new Row { val = "a" } }, { 2, new Row { val = "b" } } });
            Assert.Equal(2, t.Rows.Count);
            // The second dictionary holds only key 2, so row 1 is dropped and row 2 now shows "c":
            // update makes the table mirror the dictionary.
            t.update(new Dictionary<int, UpdatingDataTableObject> { { 2, new Row { val = "c" } } });
            Assert.Equal(1, t.Rows.Count);
            Assert.Equal("c", t.Rows[0]["v"]);
        }

        [Fact]
        public void StringFcnsMiscAndHardware()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", StringFcns.MD5_hash("abc"));
            // Every wrapped line must fit within the width.
            foreach (string line in StringFcns.WordWrap("the quick brown fox jumps over the lazy dog", 10).Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                Assert.True(line.Length <= 10, line);
            // Breaks fall at the last space that fits: "the quick" is 9 characters, and adding "
            // brown" would make 15.
            Assert.Equal("the quick" + Environment.NewLine + "brown", StringFcns.WordWrap("the quick brown", 10));
            // Only the first 2 of 3 items are joined with ", ", with nothing added for the rest.
            Assert.Equal("a, b", StringFcns.buildExampleList(new[] { "a", "b", "c" }, 2));
            // Sizes under a kilobyte print as raw bytes; larger ones print with two decimals and a
            // unit based on Constants.MB.
            Assert.Equal("512 bytes", Belsarel.Utilities.Misc.Misc.formatFileSize(512));
            Assert.Equal("1.50 MB", Belsarel.Utilities.Misc.Misc.formatFileSize((long)(1.5 * Constants.MB)));
            // The machine ID must be non-empty and stable across calls.
            Assert.False(string.IsNullOrEmpty(Hardware.getMachineID()));
            Assert.Equal(Hardware.getMachineID(), Hardware.getMachineID());
        }

        [Fact]
        public void AssemblyVersionsAreTheCallers()
        {
            // CallingAssemblyVersion must resolve to this test assembly, since the call is made
            // from here.
            Assert.Equal(typeof(SmallUtilityTests).Assembly.GetName().Version.ToString(), Belsarel.Utilities.Misc.Assembly.CallingAssemblyVersion);
            Assert.Equal(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), Belsarel.Utilities.Misc.Assembly.EntryAssemblyVersion);
        }

        [Fact]
        public void ConnectionStringColorsAndExceptions()
        {
            // The connection string must carry the model's metadata resource path and the server
            // host.
            string cs = SQL.makeConnectionString("Model", "host1", "db1", "u", "p");
            Assert.Contains("res://*/Model.csdl", cs);
            Assert.Contains("host1", cs);
            // The menu gradient starts at the system "control" colour.
            Assert.Equal(System.Drawing.Color.FromName("control"), new CustomProfessionalColors().MenuStripGradientBegin);
            Assert.Equal(4, new Belsarel.Utilities.AXLibrary.AXTokenException(4, "m").Index);
            Assert.IsAssignableFrom<Belsarel.Utilities.AXLibrary.AXException>(new Belsarel.Utilities.AXLibrary.AXParenException("m"));
            // getLocalIP returns "?" when it finds no address, and otherwise a parseable IP.
            string ip = Networking.getLocalIP();
            Assert.True(ip == "?" || System.Net.IPAddress.TryParse(ip, out _), ip);
        }
    }
}
