/*
 * Exercises the element library through its Factory. Each named element type (ICDE) is built by
 * name and fed raw text through standardize, then checked for the text it returns and the State it
 * leaves behind; later calls and the per-state counts build on that state. The format tests build
 * delimited and fixed-width layouts of elements and round-trip them through toXml and
 * Factory.makeFormat. They also split raw lines with processLine and feed per-column statistics
 * objects through updateStats after each line. One test moves the working directory and drops an
 * extra config file beside the library to check that the factory still builds its types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belsarel.IElements;
using Xunit;

namespace Belsarel.Tests.Elements
{
    /// <summary>
    /// Checks single elements on their own; a fresh instance is made per case because an element
    /// keeps its chosen rep, last state and running counts between calls.
    /// </summary>
    public class ElementTests
    {
        static ICDE Make(string name) { return Factory.makeCDE(name); }

        /// <summary>
        /// Runs one input through every rep of the named type and compares the results with byRep
        /// by position. The expected strings must therefore be listed in the order AllReps yields
        /// the reps, with exactly one per rep. For example, Time has three reps, so "1:45 PM" must
        /// give "13:45:00", "13:45" and "1:45 PM" in that order.
        /// </summary>
        static void AssertReps(string name, string input, params string[] byRep)
        {
            ICDE cde = Make(name);
            // The count is checked first so that a type gaining or losing a rep fails here instead
            // of indexing past the end of byRep.
            Assert.Equal(byRep.Length, cde.AllReps.Count());
            int i = 0;
            foreach (string rep in cde.AllReps.ToList())
            {
                cde.setRep(rep);
                Assert.Equal(byRep[i++], cde.standardize(input));
                // Each rep must also leave the state ok, so a rep that returns text but flags the
                // value as invalid still fails.
                Assert.Equal(CDEState.ok, cde.State);
            }
        }

        [Fact]
        public void EveryTypeStandardizesInEachRep()
        {
            AssertReps("Date", "3/5/2001", "03-05-2001", "2001-03-05", "20010305", "Mar 5, 2001", "March 5, 2001");
            AssertReps("Time", "1:45 PM", "13:45:00", "13:45", "1:45 PM");
            AssertReps("DateTime", "3/5/2001 13:45:10", "2001-03-05 13:45:10", "03-05-2001 13:45:10", "2001-03-05T13:45:10");
            // Decimal reps differ only in output layout: grouping commas are kept in the second,
            // and two fixed decimals are written in the third, so "-1,234.5" becomes "-1234.50".
            AssertReps("Decimal", "-1,234.5", "-1234.5", "-1,234.5", "-1234.50");
            AssertReps("Gender", "Female", "female", "F", "woman", "girl");
            AssertReps("PhysicianNPI", "1234567893", "1234567893");
            AssertReps("ZipCode", "90210-1234", "90210", "90210-1234");
            // Every String rep trims the outer spaces, then keeps, upper-cases or lower-cases the
            // text.
            AssertReps("String", " Hello World ", "Hello World", "HELLO WORLD", "hello world");
        }

        /// <summary>
        /// Each row is a layout the type must accept in its default rep, so the expected text shows
        /// that default output. For example, "12:05:09 am" gives "00:05:09" because twelve in the
        /// morning maps to hour zero, and "5.3.2001" is read day first as 5 March.
        /// </summary>
        [Theory]
        [InlineData("Date", "5.3.2001", "2001-03-05")]
        [InlineData("Date", "5 March 2001", "2001-03-05")]
        [InlineData("Date", "2001-03-05", "2001-03-05")]
        [InlineData("Date", "20010305", "2001-03-05")]
        [InlineData("Date", "MAR 5, 2001", "2001-03-05")]
        [InlineData("Date", "march 5, 2001", "2001-03-05")]
        [InlineData("Date", "03-05-2001", "2001-03-05")]
        [InlineData("Time", "13:45", "13:45:00")]
        [InlineData("Time", "12:05:09 am", "00:05:09")]
        [InlineData("DateTime", "2001-03-05T01:02:03", "2001-03-05 01:02:03")]
        [InlineData("DateTime", "3/5/2001 1:02 PM", "2001-03-05 13:02:00")]
        [InlineData("Decimal", "+42", "42")]
        [InlineData("Decimal", ".5", "0.5")]
        [InlineData("Gender", " Male", "M")]
        [InlineData("Gender", "m", "M")]
        [InlineData("Gender", "BOY", "M")]
        [InlineData("ZipCode", "10001", "10001")]
        public void AcceptedLayouts(string name, string input, string expected)
        {
            ICDE cde = Make(name);
            Assert.Equal(expected, cde.standardize(input));
            Assert.Equal(CDEState.ok, cde.State);
        }

        /// <summary>
        /// Each row must be rejected with empty text and the invalid state, never a partly
        /// converted value. The rows include an impossible day (30 February), hour 25, a 24-hour
        /// time with a PM marker, a DateTime with no time part, and a Decimal with only two digits
        /// after its grouping comma.
        /// </summary>
        [Theory]
        [InlineData("Date", "2/30/2001")]
        [InlineData("Date", "Foo 5, 2001")]
        [InlineData("Time", "25:00")]
        [InlineData("Time", "13:00 PM")]
        [InlineData("DateTime", "3/5/2001")]
        [InlineData("Decimal", "12a")]
        [InlineData("Decimal", "1,23")]
        [InlineData("Gender", "x")]
        [InlineData("PhysicianNPI", "12345")]
        [InlineData("ZipCode", "12345")]
        [InlineData("ZipCode", "1000")]
        public void InvalidValuesGiveEmptyTextAndInvalidState(string name, string input)
        {
            ICDE cde = Make(name);
            Assert.Equal("", cde.standardize(input));
            Assert.Equal(CDEState.invalid, cde.State);
        }

        [Fact]
        public void EmptyValuesAndCounts()
        {
            // Counts accumulate on one instance across standardize calls, including this first
            // empty call. "" counts as empty, "1" and "2" as ok and "x" as invalid, giving 2, 1
            // and 1.
            ICDE cde = Make("Decimal");
            // Empty input has its own state, separate from invalid, although both return empty
            // text.
            Assert.Equal("", cde.standardize(""));
            Assert.Equal(CDEState.empty, cde.State);
            cde.standardize("1");
            cde.standardize("2");
            cde.standardize("x");
            Assert.Equal(2, cde.getCount(CDEState.ok));
            Assert.Equal(1, cde.getCount(CDEState.empty));
            Assert.Equal(1, cde.getCount(CDEState.invalid));
            Assert.True(cde.IsNumeric);
            Assert.False(cde.IsDateTime);
            // All three date and time types report IsDateTime, while Decimal reports IsNumeric
            // instead.
            Assert.True(Make("Time").IsDateTime && Make("Date").IsDateTime && Make("DateTime").IsDateTime);
        }

        [Fact]
        public void PresetsAndFactory()
        {
            // Without setRep a Date starts in its YYYY-MM-DD rep. The minimum and maximum presets
            // each pick one named rep per type, here HH:MM for Time and 1234567890 for
            // PhysicianNPI.
            ICDE date = Make("Date");
            Assert.Equal("YYYY-MM-DD", date.getRep());
            ICDE time = Make("Time");
            time.setRep(RepPreset.minimum);
            Assert.Equal("HH:MM", time.getRep());
            ICDE npi = Make("PhysicianNPI");
            npi.setRep(RepPreset.maximum);
            Assert.Equal("1234567890", npi.getRep());
            // Assert.Throws matches the exact type, so an unknown rep name must raise
            // System.Exception itself and not a subclass; the same holds for the unknown type name
            // below.
            Assert.Throws<Exception>(() => date.setRep("nope"));

            // The names must come back in exactly this alphabetical order.
            Assert.Equal(new[] { "Date", "DateTime", "Decimal", "Gender", "PhysicianNPI", "String", "Time", "ZipCode" }, Factory.getCDENames());
            // Every dictionary key must equal the Name of the element it maps to.
            Assert.All(Factory.getCDEDictionary(), p => Assert.Equal(p.Key, p.Value.Name));
            var ex = Assert.Throws<Exception>(() => Make("Colour"));
            // The failure message must name the type that was asked for.
            Assert.Contains("Colour", ex.Message);
        }
    }

    /// <summary>
    /// Covers both format kinds: type discovery, layout settings, XML round trips, line splitting
    /// and per-column statistics.
    /// </summary>
    public class FormatTests
    {
        [Fact]
        public void DiscoverElementsPicksTypePerColumn()
        {
            // discoverElements takes one sample value and one label per column, and each value
            // decides its column's type; here "hello" matches none of the other types and ends up
            // as String.
            var f = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            f.discoverElements(new[] { "13:45", "3/5/2001", "2001-03-05 13:45:00", "-12.5", "hello" }, new[] { "a", "b", "c", "d", "e" });
            Assert.Equal(new[] { "Time", "Date", "DateTime", "Decimal", "String" }, f.getElements().Select(e => e.Name));
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, f.getElements().Select(e => e.Label));
            Assert.Equal(new[] { "Time", "Date", "DateTime", "Decimal", "String" }, f.getDistinctCDENames());
            // One value with zero labels throws, so the two arrays must be the same length.
            Assert.Throws<Exception>(() => f.discoverElements(new[] { "1" }, new string[0]));
        }

        [Fact]
        public void DelimitedRoundTripsThroughXml()
        {
            var f = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            // Every setting made here must survive toXml and makeFormat, including element order,
            // reps, labels and the IDs of the format and of each element.
            f.FieldDelimiter = '|';
            f.TextQualifier = '"';
            f.HasHeader = true;
            ICDE date = Factory.makeCDE("Date");
            date.setRep("Jan 1, 2000");
            date.Label = "Born";
            f.addElement(date);
            ICDE g = Factory.makeCDE("Gender");
            g.Label = "Sex";
            f.addElement(g);

            var back = (IDelimitedFormat)Factory.makeFormat(f.toXml());
            Assert.Equal('|', back.FieldDelimiter);
            Assert.Equal('"', back.TextQualifier);
            Assert.True(back.HasHeader);
            Assert.Equal(f.ID, back.ID);
            Assert.Equal(new[] { "Date", "Gender" }, back.getElements().Select(e => e.Name));
            // Gender was never given a rep, so its default, M/F, is what the XML carries.
            Assert.Equal(new[] { "Jan 1, 2000", "M/F" }, back.getElements().Select(e => e.getRep()));
            Assert.Equal(new[] { "Born", "Sex" }, back.getElements().Select(e => e.Label));
            Assert.Equal(date.ID, back.getElement(0).ID);
        }

        [Fact]
        public void DelimitedProcessLine()
        {
            var f = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            f.addElement(Factory.makeCDE("Date"));
            f.addElement(Factory.makeCDE("Gender"));
            // processLine returns both the raw field texts and the standardized ones, in element
            // order.
            Assert.Equal(ReadResult.OK, f.processLine("3/5/2001,male", out List<string> raw, out List<string> std));
            Assert.Equal(new[] { "3/5/2001", "male" }, raw);
            Assert.Equal(new[] { "2001-03-05", "M" }, std);
            Assert.Equal(ReadResult.EMPTY, f.processLine("", out raw, out std));
            // A line with more fields than elements is BAD, and std comes back null rather than
            // partly filled.
            Assert.Equal(ReadResult.BAD, f.processLine("3/5/2001,male,extra", out raw, out std));
            Assert.Null(std);

            var one = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            one.addElement(Factory.makeCDE("String"));
            // An empty line is EMPTY even for a single-column format, so it is not read as one
            // empty field.
            Assert.Equal(ReadResult.EMPTY, one.processLine("", out raw, out std));
        }

        [Fact]
        public void FixedWidthRoundTripAndProcessLine()
        {
            // The XML starts with zero-based positions and no padding character. Each element is
            // then added with a position, width, justification and pad character, and the base is
            // switched to one before the round trip.
            var f = (IFixedWidthFormat)Factory.makeFormat("<format type=\"fixedWidth\" id=\"x\" name=\"n\" assembly=\"Elements_1.0.dll\"><fixedWidthFormat paddingChar=\"none\" positionBase=\"zero\"><fixedWidthElements/></fixedWidthFormat></format>");
            ICDE zip = Factory.makeCDE("ZipCode");
            zip.Label = "Zip";
            f.addElement(zip, 1, 5, Justification.left, ' ');
            ICDE amt = Factory.makeCDE("Decimal");
            amt.setRep("1234.50");
            f.addElement(amt, 6, 6, Justification.right, '0');
            f.positionBase = PositionBase.one;

            var back = (IFixedWidthFormat)Factory.makeFormat(f.toXml());
            Assert.Equal(PositionBase.one, back.positionBase);
            Assert.Equal(new[] { "ZipCode", "Decimal" }, back.getElements().Select(e => e.Name));
            // ZipCode keeps its default rep, xxxxx, since only the Decimal rep was set.
            Assert.Equal(new[] { "xxxxx", "1234.50" }, back.getElements().Select(e => e.getRep()));
            Assert.Equal("Zip", back.getElement(0).Label);

            // With one-based positions, characters 1 to 5 give "10001" and characters 6 to 11 give
            // "000012". The right-justified zero padding is stripped to "12", which the 1234.50
            // rep writes as "12.00".
            Assert.Equal(ReadResult.OK, back.processLine("10001000012", out List<string> raw, out List<string> std));
            Assert.Equal(new[] { "10001", "12" }, raw);
            Assert.Equal(new[] { "10001", "12.00" }, std);
            Assert.Equal(ReadResult.EMPTY, back.processLine("", out raw, out std));
            // A line shorter than the layout is BAD.
            Assert.Equal(ReadResult.BAD, back.processLine("10001", out raw, out std));
            // Fixed-width formats throw when asked to use a header row.
            Assert.Throws<Exception>(() => back.HasHeader = true);
        }

        [Fact]
        public void FactoryFindsTheLibraryFromAnyFolderPastLookAlikeFiles()
        {
            // A config file named after the library is written beside the assembly, and the
            // working directory is moved to the temp folder. The factory must still build elements
            // and formats despite the extra file and the moved directory; both changes are undone
            // in finally.
            string config = Path.Combine(Path.GetDirectoryName(typeof(Factory).Assembly.Location), "Elements_1.0.dll.config");
            string cwd = Directory.GetCurrentDirectory();
            File.WriteAllText(config, "<configuration/>");
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                Assert.Equal("10001", Factory.makeCDE("ZipCode").standardize("10001"));
                // The format's type string must equal the enum name after a full XML round trip.
                Assert.Equal(FormatType.delimited.ToString(), Factory.makeFormat(Factory.makeFormat(FormatType.delimited).toXml()).type);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                File.Delete(config);
            }
        }

        [Fact]
        public void StatisticsOverNumericAndDateColumns()
        {
            var f = (IDelimitedFormat)Factory.makeFormat(FormatType.delimited);
            f.addElement(Factory.makeCDE("Decimal"));
            f.addElement(Factory.makeCDE("Date"));
            // One statistics object is attached per element, and updateStats is called after each
            // processLine to fold that line into the totals.
            var stats = f.getElements().Select(e => { var s = Factory.makeCDEStatistics(); s.attach(e); return s; }).ToList();
            foreach (string line in new[] { "2,3/5/2001", "4,1/1/1999", "x,", "9,12/31/2010" })
            {
                f.processLine(line, out List<string> raw, out List<string> std);
                f.updateStats(stats);
            }
            // In the Decimal column "x" is invalid, leaving 2, 4 and 9. Their sum is 15 and their
            // mean is 5; the deviations -3, -1 and 4 square to 26, and 26 divided by n-1 = 2 gives
            // 13. So StdDev is the sample deviation, sqrt(13).
            ICDEStatistics n = stats[0], d = stats[1];
            Assert.True(n.IsNumeric);
            Assert.Equal(4, n.TotalCount);
            Assert.Equal(3, n.getCount(CDEState.ok));
            Assert.Equal(1, n.getCount(CDEState.invalid));
            Assert.Equal(15, n.Sum);
            Assert.Equal(2, n.Min);
            Assert.Equal(9, n.Max);
            Assert.Equal(5, n.Mean);
            Assert.Equal(Math.Sqrt(13), n.StdDev.Value, 10);
            Assert.Equal("15", n.SumString);
            // In the Date column the line "x," gives an empty date, and the mean has no string
            // form for dates. Min and max compare as dates, so 1/1/1999 is the minimum and is
            // written in the default YYYY-MM-DD rep.
            Assert.Equal("", d.MeanString);
            Assert.Equal(1, d.getCount(CDEState.empty));
            Assert.Equal(new DateTime(1999, 1, 1), d.MinDateTime);
            Assert.Equal(new DateTime(2010, 12, 31), d.MaxDateTime);
            Assert.Equal("1999-01-01", d.MinString);
        }
    }
}
