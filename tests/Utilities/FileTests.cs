/*
 * Tests the file utilities: delimiter and qualifier discovery and line parsing, labels for
 * discovered columns, and a checker that gathers every file and folder problem into one message.
 * They also test a reader that shows a fixed number of lines from a byte window and scrolls by
 * line, page or byte position. The reader tests build files with known line widths, so byte
 * offsets and percentages can be worked out exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Belsarel.Utilities;
using Belsarel.Utilities.IO;
using Xunit;

namespace Belsarel.Tests.Utilities
{
    public class FileParserTests
    {
        [Theory]
        [InlineData("a,b,c\n1,2,3\n4,5,6", ',', '\0', 3)]
        [InlineData("a|b\n1|2\n", '|', '\0', 2)]
        [InlineData("a\tb\tc\td\n1\t2\t3\t4", '\t', '\0', 4)]
        [InlineData("\"a,b\",c\n\"1,2\",3", ',', '"', 2)]
        public void DiscoverFindsDelimiterQualifierAndColumns(string sample, char delim, char qual, int cols)
        {
            // discover gives the column count, delimiter and qualifier; the cases expect '\0' when
            // no qualifier is used.
            Assert.True(FileParser.discover(sample, out int n, out char d, out char q));
            Assert.Equal(delim, d);
            Assert.Equal(qual, q);
            Assert.Equal(cols, n);
        }

        [Fact]
        public void DiscoverFalseOnEmpty()
        {
            Assert.False(FileParser.discover("", out int n, out char d, out char q));
        }

        [Fact]
        public void ParseCountAndTestFormat()
        {
            // Empty fields are kept, and a qualifier lets a field hold the delimiter.
            Assert.Equal(new[] { "a", "", "b" }, FileParser.parseLine("a,,b", ',', FileParser.EMPTY_CHAR));
            Assert.Equal(new[] { "x,y", "z" }, FileParser.parseLine("\"x,y\",z", ',', '"'));
            Assert.Equal(3, FileParser.countFields("1|2|3", '|', FileParser.EMPTY_CHAR));
            Assert.True(FileParser.testFormat("h\n1,2\n3,4", ',', FileParser.EMPTY_CHAR, 5));
            // Three fields on the last row against two elsewhere make the format test fail.
            Assert.False(FileParser.testFormat("h\n1,2\n3,4,5", ',', FileParser.EMPTY_CHAR, 5));
        }

        [Fact]
        public void DiscoveryInfoLabels()
        {
            var header = new List<string> { "id", "name" };
            var data = new List<string> { "1", "x" };
            Assert.Equal(header, new FileDiscoveryInfo("f", ',', '\0', header, data, true).colLabels);
            // Without the header, labels are Col followed by a zero-based index.
            Assert.Equal(new[] { "Col 0", "Col 1" }, new FileDiscoveryInfo("f", ',', '\0', header, data, false).colLabels);
        }
    }

    public class FileDirCheckerTests
    {
        [Fact]
        public void ChecksEachKindOfEntry()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "f.txt");
            File.WriteAllText(file, "x");
            string msg;

            var ok = new FileDirChecker();
            ok.addFileToCheck("input file", file);
            ok.addDirToCheck("folder", dir);
            // When every check passes, the result is true and the message is empty.
            Assert.True(ok.checkWithMsg(out msg));
            Assert.Equal("", msg);

            var bad = new FileDirChecker();
            bad.addFileToCheck("input file", Path.Combine(dir, "missing.txt"));
            bad.addFileToCheck("output file", null);
            bad.addDirToCheck("folder", Path.Combine(dir, "nodir", "x"));
            // All three problems are reported together: a missing file by its name, a null path as
            // a prompt, and a missing folder by its full path.
            Assert.False(bad.checkWithMsg(out msg));
            Assert.Contains("Could not find input file \"missing.txt\"", msg);
            Assert.Contains("Please specify the output file.", msg);
            Assert.Contains("Could not find folder \"" + Path.Combine(dir, "nodir", "x") + "\"", msg);

            var unreadable = new FileDirChecker();
            File.WriteAllText(Path.Combine(dir, "l.txt"), "x");
            // FileShare.None refuses any other open while the using block lasts, so the checker
            // reports that it could not open the file.
            using (File.Open(Path.Combine(dir, "l.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                unreadable.addFileToCheck("locked file", Path.Combine(dir, "l.txt"));
                Assert.False(unreadable.checkWithMsg(out msg));
                Assert.Contains("Could not open locked file", msg);
            }
        }
    }

    public class WindowedFileReaderTests
    {
        static string MakeFile(string newline, int lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Each line is "line" plus three digits, 7 bytes, then the newline, so line i starts
            // at byte i * (7 + newline length).
            File.WriteAllText(path, string.Join(newline, Enumerable.Range(0, lines).Select(i => "line" + i.ToString("D3"))) + newline);
            return path;
        }

        static List<Line> Visible(WindowedFileReader r)
        {
            var list = new List<Line>();
            // Walks the reader's current window of lines.
            var e = r.GetEnumerator();
            while (e.MoveNext()) list.Add(e.Current);
            return list;
        }

        [Theory]
        [InlineData("\r\n")]
        [InlineData("\n")]
        public void ScrollsThroughFileLargerThanWindow(string newline)
        {
            int width = 7 + newline.Length;
            string path = MakeFile(newline, 200);
            // Ten visible lines, with a third argument of 400, well below the file's 1600 or 1800
            // bytes.
            var r = new WindowedFileReader(path, 10, 400);
            Assert.True(r.checkWindow(WindowedFileReader.WindowPosition.BeginningOfFile));
            Assert.False(r.checkWindow(WindowedFileReader.WindowPosition.EndOfFile));
            var v = Visible(r);
            Assert.Equal(10, v.Count);
            Assert.Equal("line000", v[0].text);
            Assert.Equal(width, v[1].pos);

            r.lineDown();
            Assert.Equal("line001", Visible(r)[0].text);
            // A page moves nine lines, so the old last line ends up on top: line001, then line010,
            // then line019; pageUp goes back nine.
            r.pageDown();
            Assert.Equal("line010", Visible(r)[0].text);
            r.pageDown();
            Assert.Equal("line019", Visible(r)[0].text);
            r.pageUp();
            Assert.Equal("line010", Visible(r)[0].text);
            r.lineUp();
            Assert.Equal("line009", Visible(r)[0].text);

            // setPos takes a byte offset: 150 line widths in shows line150, and FileFraction 75 is
            // 150 of 200 equal-width lines.
            r.setPos(150 * width);
            v = Visible(r);
            Assert.Equal("line150", v[0].text);
            Assert.Equal(150L * width, v[0].pos);
            Assert.Equal(75, r.FileFraction);
            // 41 steps from line150 pass 190, the last start that fills ten lines, so the window
            // reaches the end and FileFraction is 100.
            for (int i = 0; i < 41; i++) r.lineDown();
            Assert.True(r.checkWindow(WindowedFileReader.WindowPosition.EndOfFile));
            v = Visible(r);
            Assert.Equal("line199", v.Last().text);
            Assert.Equal(100, r.FileFraction);
        }

        [Fact]
        public void StepsAndPagesLineByLineAcrossWindowsOfAUtf8File()
        {
            var lines = Enumerable.Range(0, 5000).Select(i => i == 1234 ? "" : "é" + i + new string('ü', i % 5)).ToList();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
            var r = new WindowedFileReader(path, 10, 3000);
            // pos adds each line's UTF-8 byte count plus one for the newline, giving the expected
            // offset of line i; 4990 is the last start that still fills ten lines.
            for (int i = 0, pos = 0; i < 4990; pos += Encoding.UTF8.GetByteCount(lines[i++]) + 1, r.lineDown())
            {
                Assert.Equal(lines[i], Visible(r)[0].text);
                Assert.Equal(pos, Visible(r)[0].pos);
                Assert.True(r.FileFraction < 100, "line " + i);
            }
            Assert.Equal(lines.Skip(4990), Visible(r).Select(l => l.text));
            Assert.Equal(100, r.FileFraction);
            for (int i = 4990 - 9; i >= 0; i -= 9)
            {
                r.pageUp();
                Assert.Equal(lines[i], Visible(r)[0].text);
            }
        }

        [Fact]
        public void ShortFilesByteOrderMarksAndLinesLongerThanTheBuffer()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, "");
            // An empty file, or one shorter than the window, is shown whole, at 100 percent.
            Assert.Equal(100, new WindowedFileReader(path, 10).FileFraction);
            File.WriteAllText(path, "a\nb\n");
            Assert.Equal(100, new WindowedFileReader(path, 10).FileFraction);

            File.WriteAllText(path, string.Join("\n", Enumerable.Range(0, 100).Select(i => "line" + i.ToString("D3"))) + "\n", new UTF8Encoding(true));
            var r = new WindowedFileReader(path, 10, 400);
            // The three-byte byte order mark counts in offsets, so line001 starts at 3 + 8.
            Assert.Equal(3 + 8, Visible(r)[1].pos);
            for (int i = 0; i < 40; i++) r.lineDown();
            Assert.Equal("line040", Visible(r)[0].text);

            string line = new string('x', 1500000);
            File.WriteAllText(path, "a\n" + line + "\nb\n");
            // A single line of 1,500,000 characters comes back whole as the second line with a 4
            // MiB third argument.
            Assert.Equal(line, Visible(new WindowedFileReader(path, 10, 4 * 1024 * 1024))[1].text);
        }
    }
}
