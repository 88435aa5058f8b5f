/*
 * Pins down the Alpha.Generic helpers and the file log by example: string extensions, hashing, the
 * sign rule of ModeN, CommandMapper's separate tables for actions and functions, the thread-safe
 * collections under parallel writers, and FileLog's encoding and reopening. The tests that run
 * many threads at once check only counts, sums or sorted contents, because the order of concurrent
 * writes is not fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alpha.Generic;
using Alpha.Log;
using Xunit;

namespace Alpha.Tests
{
    public class StringHelperTests
    {
        [Fact]
        public void BuildersAppendConditionsAndIndentedLines()
        {
            StringBuilder where = new StringBuilder();
            where.AppendAND("a = 1");
            where.AppendAND("b = 2");
            // AND goes only between conditions, so the first condition gets no leading separator.
            Assert.Equal("a = 1 AND b = 2", where.ToString());

            StringBuilder code = new StringBuilder();
            code.AppendLineWithTab("x");
            code.AppendLineWithNTab("y", 2);
            // A negative tab count gives no indent instead of throwing.
            code.AppendLineWithNTab("z", -1);
            Assert.Equal("\tx" + Environment.NewLine + "\t\ty" + Environment.NewLine + "z" + Environment.NewLine, code.ToString());
        }

        [Fact]
        public void CountCharGivesTheIndexesOfTheChar()
        {
            // The result is the positions of the char, not a count: in 'a,b,c' the commas sit at 1
            // and 3.
            Assert.Equal(new List<int> { 1, 3 }, "a,b,c".CountChar(','));
            // The second argument is the index to start from; starting at 2, only the comma at 3
            // is found.
            Assert.Equal(new List<int> { 3 }, "a,b,c".CountChar(',', 2));
            // Null input gives an empty list instead of throwing.
            Assert.Empty(((string)null).CountChar(','));
            // A start index of 3 in 'a,b', whose length is 3, is past the end and yields no
            // positions.
            Assert.Empty("a,b".CountChar(',', 3));
        }

        [Fact]
        public void ChecksClassifyStrings()
        {
            Assert.True(((string)null).IsNullOrEmptyAfterTrim());
            Assert.True("".IsNullOrEmptyAfterTrim());
            Assert.True(" \t".IsNullOrEmptyAfterTrim());
            Assert.False(" a ".IsNullOrEmptyAfterTrim());
            // A string of whitespace counts as 'not null but empty', while null does not.
            Assert.True(" ".IsNotNullButEmpty());
            Assert.False(((string)null).IsNotNullButEmpty());
            Assert.True("0123".ContainsNumberOnly());
            Assert.False("12a".ContainsNumberOnly());
            // An empty string does not count as a number.
            Assert.False("".ContainsNumberOnly());
            Assert.True("24360a7e-13CA-4165-A5F8-D5962BF665AE".IsGuid());
            // The match must cover the whole string, so both a prefix and a trailing newline fail;
            // hex digits may be upper or lower case.
            Assert.False("id=24360A7E-13CA-4165-A5F8-D5962BF665AE".IsGuid());
            Assert.False("24360A7E-13CA-4165-A5F8-D5962BF665AE\n".IsGuid());
            Assert.True("abcXYZ09".IsAlNum());
            Assert.False("ab_c".IsAlNum());
            // Only ASCII letters and digits count here; Chinese characters are rejected.
            Assert.False("中文".IsAlNum());
            Assert.True("post42".MatchPattern(@"^[a-z]+\d+$"));
            // Empty input is rejected even by a pattern that matches anything.
            Assert.False("".MatchPattern(".*"));
        }

        [Fact]
        public void IllegalWordsAreRemovedOrReplacedInOrder()
        {
            // Each listed word is deleted where it occurs, and the spaces around '*' stay, leaving
            // two spaces.
            Assert.Equal("select  from t", "select <b>* from t".RemoveIllegalWords(new[] { "<b>", "*" }));
            // With no list given, a built-in set is used; on this input everything between 'x' and
            // '1=1' goes, and so does '--;', leaving 'x1=1 drop'.
            Assert.Equal("x1=1 drop", "x' or 1=1--; drop".RemoveIllegalWords());
            // Replacements run in order on the running result, so cat first becomes dog and that
            // dog then becomes bird.
            Assert.Equal("a bird", "a cat".ReplaceIllegalWords(new Dictionary<string, string> { { "cat", "dog" }, { "dog", "bird" } }));
        }

        [Fact]
        public void HashesAreHexOfUtf8()
        {
            // Hashes are taken over the UTF-8 bytes; MD5 comes out as lowercase hex and SHA-256 as
            // uppercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".MD5Hash());
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", "abc".Sha256Hash());
            // A multi-byte character checks that UTF-8, and not another encoding, is what gets
            // hashed.
            Assert.Equal("aed1dfbc31703955e64806b799b67645", "中".MD5Hash());
        }

        [Fact]
        public void RandomStringsAreAlphanumeric()
        {
            string first = StringHelper.GetRandomStr(40);
            Assert.Equal(40, first.Length);
            Assert.True(first.IsAlNum());
            // Two draws of 40 characters are expected to differ.
            Assert.NotEqual(first, StringHelper.GetRandomStr(40));
        }
    }

    public class HashHelperTests
    {
        [Fact]
        public void GetMaskSetsTheLowestBits()
        {
            // GetMask(n) sets the n lowest bits: 1 gives 0x1 and 10 gives 0x3FF.
            Assert.Equal(0x1, HashHelper.GetMask(1));
            Assert.Equal(0x3FF, HashHelper.GetMask(10));
            Assert.Equal(unchecked((int)0xFFFFFFFF), HashHelper.GetMask(32));
            // Counts outside 1 to 32 give all bits set (-1), the same result as 32.
            Assert.Equal(-1, HashHelper.GetMask(0));
            Assert.Equal(-1, HashHelper.GetMask(33));
        }

        [Fact]
        public void GetHashCodeIsStable()
        {
            // Null and empty strings both hash to 0.
            Assert.Equal(0u, HashHelper.GetHashCode((string)null));
            Assert.Equal(0u, HashHelper.GetHashCode(""));
            // Two full rounds and one char left; the same value as the lookup2 hash of these bytes.
            Assert.Equal(1913349936u, HashHelper.GetHashCode("abcdefghijklmnopqrstuvwxy"));
            // Changing a single character in the middle changes the hash.
            Assert.NotEqual(HashHelper.GetHashCode("abcdefghijklm"), HashHelper.GetHashCode("abcdefghijkXm"));
        }
    }

    public class AlgorithmHelperTests
    {
        [Fact]
        public void ModeNKeepsTheSignOfM()
        {
            // The result takes the sign of m: 7 gives 1 and -7 gives -1 for a divisor of 3, which
            // is what C#'s % operator gives.
            Assert.Equal(1, 7.ModeN(3));
            Assert.Equal(-1, (-7).ModeN(3));
            // A zero divisor throws DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => 1.ModeN(0));
        }
    }

    public class CommandMapperTests
    {
        [Fact]
        public void CommandsRunByNameFromTheirOwnTable()
        {
            CommandMapper mapper = new CommandMapper();
            List<string> calls = new List<string>();
            int notFound = 0;
            mapper.CommandNotFound += (sender, e) => notFound++;
            // A second Add under the same name replaces the first, so 'replaced' is never
            // recorded.
            mapper.Add("save", () => calls.Add("replaced"));
            mapper.Add("save", () => calls.Add("action"));
            // Actions with and without a parameter live in separate tables, so both 'save' entries
            // are kept.
            mapper.Add("save", parameter => calls.Add("action " + parameter));
            mapper.AddFunc("count", () => 2);
            mapper.AddFunc("count", parameter => (int)parameter * 2);

            mapper.Execute("save");
            mapper.Execute("save", 5);
            // Execute looks only at the action tables, so both 'missing' and 'count', which is
            // only a function, raise CommandNotFound; that brings notFound to 2.
            mapper.Execute("missing");
            mapper.Execute("count", 1);
            Assert.Equal(new[] { "action", "action 5" }, calls);
            Assert.Equal(2, notFound);
            Assert.Equal(2, mapper.ExecuteFunc("count"));
            Assert.Equal(6, mapper.ExecuteFunc("count", 3));
            // ExecuteFunc looks only at the function tables, so a name that has only actions gives
            // null.
            Assert.Null(mapper.ExecuteFunc("save"));
        }
    }

    public class ThreadSafeCollectionTests
    {
        [Fact]
        public void WritesFromSeveralThreadsAreAllKept()
        {
            ThreadSafeDictionary<int, int> dictionary = new ThreadSafeDictionary<int, int>();
            ThreadSafeList<int> list = new ThreadSafeList<int>();
            ThreadSafeQueue<int> queue = new ThreadSafeQueue<int>();
            // 20000 parallel writes put 20 values on each of 1000 keys; Add on an existing key
            // must not throw, and the count stays at 1000.
            Parallel.For(0, 20000, i =>
            {
                dictionary.Add(i % 1000, i);
                list.Add(i);
                queue.Enqueue(i);
            });
            Assert.Equal(1000, dictionary.Count);
            // The list is sorted first because parallel adds leave no fixed order; every number
            // must appear exactly once.
            Assert.Equal(Enumerable.Range(0, 20000), list.OrderBy(i => i));

            long total = 0;
            // Each DeQueue must return a distinct item; a lost or doubled item would in general
            // change the sum of 0 to 19999.
            Parallel.For(0, 20000, i => Interlocked.Add(ref total, queue.DeQueue()));
            Assert.Equal(Enumerable.Range(0, 20000).Sum(i => (long)i), total);
            Assert.Empty(queue);
        }

        [Fact]
        public void ReadsDuringWritesFindTheKeysThatStay()
        {
            ThreadSafeDictionary<int, int> dictionary = new ThreadSafeDictionary<int, int>();
            dictionary.Add(0, 0);
            int misses = 0;
            Thread writer = new Thread(() =>
            {
                // The writer stops as soon as a miss is seen, so a failing run ends quickly.
                for (int i = 1; i < 2000000 && misses == 0; i++)
                {
                    dictionary.Add(i, i);
                    dictionary.Remove(i);
                }
            });
            writer.Start();
            while (writer.IsAlive)
            {
                int value;
                // Key 0 is never removed, so both lookups must find it while other keys are being
                // added and removed.
                if (!dictionary.TryGetValue(0, out value) || !dictionary.ContainsKey(0))
                {
                    Interlocked.Increment(ref misses);
                }
            }
            Assert.Equal(0, misses);
        }
    }

    public class FileLogTests
    {
        [Fact]
        public void LogWritesGb2312AndReopensAfterClose()
        {
            using (new WorkingFolder())
            {
                ILog log = LogManager.GetLog();
                // Close ends the file, and the next Log reopens it and appends to it; the byte
                // check below expects both lines in one file.
                log.Log("第一行");
                log.Close();
                Assert.False(log.IsOpen);
                log.Log("第二行");
                Assert.True(log.IsOpen);
                log.Close();
                // The file is compared byte for byte with the gb2312 bytes of both lines, each
                // ended by Environment.NewLine.
                byte[] expected = Encoding.GetEncoding("gb2312").GetBytes("第一行" + Environment.NewLine + "第二行" + Environment.NewLine);
                Assert.Equal(expected, File.ReadAllBytes("app.log"));
            }
        }

        [Fact]
        public void LinesLoggedWhileAnotherThreadClosesAreAllWritten()
        {
            using (new WorkingFolder())
            {
                ILog log = LogManager.GetLog();
                Thread closer = new Thread(() =>
                {
                    for (int i = 0; i < 2000; i++)
                    {
                        // Closing 2000 times while 20000 lines are logged checks that a Close in
                        // the middle of a Log loses no line.
                        log.Close();
                    }
                });
                closer.Start();
                Parallel.For(0, 20000, i => log.Log("line " + i));
                closer.Join();
                log.Close();
                // Both sides are sorted before comparing because parallel logging gives no fixed
                // line order.
                Assert.Equal(Enumerable.Range(0, 20000).Select(i => "line " + i).OrderBy(line => line), File.ReadAllLines("app.log").OrderBy(line => line));
            }
        }
    }
}
