/*
 * Writes result files into a temp folder in the server's layouts, text .dat lines and 10-byte
 * binary .run and .ofw records, and reads them back through a file cache, its provider and a
 * VirtualizingCollection. Sample numbers come back 1-based and continue across split files from
 * the file index and the maximum samples per file; the 0-based line numbers stored in records come
 * back 1-based. Each test works in its own folder, deleted in Dispose.
 */
using System;
using System.IO;
using System.Text;
using LogStormStudio.Ctrl.OutputFiles;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// Result files written here in the server's layouts (gaps.md E2) and read back as the result
    /// views read them: file cache, provider, VirtualizingCollection.
    /// </summary>
    public class ResultTests : IDisposable
    {
        private readonly string dir;

        public ResultTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "ResultTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // .dat: 5 upper-case hex digits, ' ', 4 flag chars, CR LF; line i holds value i * 3 and
        // flag 'R' on every 10th line.
        private string WriteDat(string name, int lines)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines; i++)
            {
                // For i = 160 this is 001E0 R---: 160 * 3 = 480 = 0x1E0, and 160 is a multiple of
                // 10; each line is 12 bytes.
                sb.Append(string.Format("{0:X5} {1}---\r\n", i * 3, i % 10 == 0 ? "R" : "-"));
            }
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
            return path;
        }

        // .run / .ofw: 10-byte records, u32 LE 0-based line then 6-byte LE number.
        private string WriteRecords(string name, params (uint line, ulong nr)[] records)
        {
            string path = Path.Combine(dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                foreach ((uint line, ulong nr) r in records)
                {
                    // BinaryWriter writes the uint as 4 little-endian bytes.
                    w.Write(r.line);
                    // Only the first 6 of the number's 8 bytes are kept, the low-order ones on a
                    // little-endian machine, so values above 0xFFFFFFFFFFFF would lose their top
                    // bits.
                    w.Write(BitConverter.GetBytes(r.nr), 0, 6);
                }
            }
            return path;
        }

        // As MainCtrl.ChangeFiles sets up the sample cache and DisplayControlSample binds it.
        private VirtualizingCollection<Sample> Samples(string path, uint fileSize, uint fileIndex)
        {
            FileCacheSample cache = new FileCacheSample();
            cache.SetFile(ref path);
            // Max file size and index fix the first sample number of this file: (index - 1) * size
            // + 1.
            cache.SetMaxSampleFileSize(fileSize);
            cache.SetFileIndex(fileIndex);
            SampleList list = new SampleList();
            return new VirtualizingCollection<Sample>(new FileCacheSampleProvider(ref cache, ref list));
        }

        [Fact]
        public void Samples_DatFile_RowsValuesEventsAndNumbers()
        {
            VirtualizingCollection<Sample> samples = Samples(WriteDat("P_1.dat", 250), 1000, 1);

            Assert.Equal(250, samples.Count);
            // Nr is 1-based: row 0 is sample 1.
            Assert.Equal(1UL, samples[0].Nr);
            Assert.Equal(0u, samples[0].Value);
            Assert.Equal("R---", samples[0].Events);
            // Past the first page and the cache window.
            Assert.Equal(250UL, samples[249].Nr);
            Assert.Equal((uint)(249 * 3), samples[249].Value);
            Assert.Equal("----", samples[249].Events);
            // Row 160: value 480 (0x1E0) and flag R, as 160 is a multiple of 10.
            Assert.Equal(0x1E0u, samples[160].Value);
            Assert.Equal("R---", samples[160].Events);
        }

        [Fact]
        public void Samples_SecondSplitFile_ContinuesSampleNumbers()
        {
            VirtualizingCollection<Sample> samples = Samples(WriteDat("P_2.dat", 5), 1000, 2);

            Assert.Equal(5, samples.Count);
            // (2 - 1) * 1000 + 1 = 1001, and row 4 is 1005.
            Assert.Equal(1001UL, samples[0].Nr);
            Assert.Equal(1005UL, samples[4].Nr);
            // Split size 1 Gs, file 6: five files before it hold more samples than a uint.
            Assert.Equal(5000000001UL, Samples(WriteDat("P_6.dat", 1), 1000000000, 6)[0].Nr);
        }

        [Fact]
        public void Collection_IndexOfFindsLoadedRowsOnly()
        {
            VirtualizingCollection<Sample> samples = Samples(WriteDat("P_1.dat", 250), 1000, 1);

            Sample row = samples[130];

            Assert.Equal(130, samples.IndexOf(row));
            // A Sample built here rather than returned by the collection gives -1.
            Assert.Equal(-1, samples.IndexOf(new Sample(131, 0, "----")));
        }

        [Fact]
        public void Collection_CountIsFetchedOnce()
        {
            string path = WriteDat("P_1.dat", 3);
            VirtualizingCollection<Sample> samples = Samples(path, 1000, 1);

            Assert.Equal(3, samples.Count);
            // The 12-byte line appended after the count was read does not change it: the count is
            // kept from the first call.
            File.AppendAllText(path, "00001 ----\r\n", Encoding.ASCII);
            Assert.Equal(3, samples.Count);
            // A new collection, as Invalidate makes, sees the new line.
            Assert.Equal(4, Samples(path, 1000, 1).Count);
        }

        [Fact]
        public void Runs_RunFile_LineAndRunNumbers()
        {
            string path = WriteRecords("P_1.run", (0, 1), (99, 2), (4000, 0x123456789ABCUL));
            FileCacheRun cache = new FileCacheRun();
            cache.SetFile(ref path);
            RunList list = new RunList();
            VirtualizingCollection<Run> runs = new VirtualizingCollection<Run>(new FileCacheRunProvider(ref cache, ref list));

            Assert.Equal(3, runs.Count);
            Assert.Equal(1UL, runs[0].LineNr);
            Assert.Equal(1UL, runs[0].RunNr);
            Assert.Equal(100UL, runs[1].LineNr);
            Assert.Equal(4001UL, runs[2].LineNr);
            Assert.Equal(0x123456789ABCUL, runs[2].RunNr);
        }

        [Fact]
        public void Overflows_OfwFile_CountLineAndOverflowNumbers()
        {
            string path = WriteRecords("P_1.ofw", (9, 1), (19, 2), (29, 3), (39, 0x0000FFFFFFFFFFFFUL));
            FileCacheOverflow cache = new FileCacheOverflow();
            cache.SetFile(ref path);
            OverflowList list = new OverflowList();
            VirtualizingCollection<Overflow> overflows = new VirtualizingCollection<Overflow>(new FileCacheOverflowProvider(ref cache, ref list));

            // 40 bytes are 4 records of 10 bytes.
            Assert.Equal(4, overflows.Count);
            Assert.Equal(10UL, overflows[0].LineNr);
            Assert.Equal(1UL, overflows[0].OverflowNr);
            Assert.Equal(40UL, overflows[3].LineNr);
            Assert.Equal(0x0000FFFFFFFFFFFFUL, overflows[3].OverflowNr);
        }
    }
}
