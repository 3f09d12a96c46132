/*
 * Serves fixed-size run records from a binary file through a cache keyed by record index. SetFile
 * names the file. GetLine first looks the index up in the cache. On a miss, LoadCache reads a
 * window of up to 65 records centred on it, adds any that are not yet cached, and GetLine looks
 * the index up again. Each record is 10 bytes, so the record count and file offsets follow
 * directly from the file length and the index.
 */
using System;
using System.Linq;
using System.IO;

namespace LogStormStudio.Ctrl.OutputFiles
{
    /// <summary>
    /// One decoded record: lineNr holds the record's 4-byte number plus one, and runNr holds its
    /// 6-byte run number widened to 64 bits.
    /// </summary>
    public class RunInfo
    {
        public uint lineNr;
        public UInt64 runNr;
    }
        /// <summary>
        /// Cache key: index in file
        /// Cache item: RunInfo
        /// </summary>
    public class FileCacheRun : FileCacheBase<long, RunInfo>
    {
        private string fileNameRun = "";
        /// <summary>
        /// Width of the load window: LoadCache reads up to half this many records before and after
        /// the requested one.
        /// </summary>
        public const int FILE_READ_SIZE = 64;
        private const int FILE_LINE_LENGTH = 10; // 4 bytes snapshotnr + 6 bytes runnr

        public void SetFile(ref string fileNameRun)
        {
            this.fileNameRun = fileNameRun;
        }

        public int GetLine(
            long lineNr,
            out RunInfo runInfo
            )
        {
            // Returns 0 on success, or the error code LoadCache gave.
            int err = 0;
            // Check if item is in cache
            if (FindValue(lineNr, out runInfo) == true)
            {
                // It is
                return err;
            }

            // It is not in cache. Load cache
            err = LoadCache(lineNr);
            if (err != 0)
            {
                return err;
            }

            FindValue(lineNr, out runInfo);
            return err;
        }
        public long GetNrLines()
        {
            FileInfo fileInfo = new FileInfo(fileNameRun);
            if (!fileInfo.Exists)
            {
                return 0;
            }
            // Integer division drops a trailing partial record, so a 105-byte file counts as 10
            // records.
            long nrLines = fileInfo.Length / FILE_LINE_LENGTH;
            return nrLines;
        }
        private long OffsetFromLineNr(long lineNr)
        {
            long offset = lineNr * FILE_LINE_LENGTH;
            return offset;
        }
        private int LoadCache(
            long lineNr)
        {
            int err = 0;
            const long firstLineNr = 0;
            long lastLineNr = GetNrLines() - 1;

            // Calculate first line to load
            long cacheFirstLineNr = lineNr - FILE_READ_SIZE / 2;

            // Example: a request for record 100 gives the window 68..132, which is 65 records; a
            // request for record 10 would start at -22 and is clamped to 0.
            if (cacheFirstLineNr < firstLineNr)
            {
                cacheFirstLineNr = firstLineNr;
            }

            // Calculate last line to load
            long cacheLastLineNr = lineNr + FILE_READ_SIZE / 2;

            // Near the end of the file the window shrinks; for an empty file the last index is -1,
            // so no record is read.
            if (cacheLastLineNr > lastLineNr)
            {
                cacheLastLineNr = lastLineNr;
            }

            // For a window of 0..42 this gives 43. It is zero or negative when the window is
            // empty, for example a request past the end, and the loop then does nothing.
            int cacheNrItems = (int)(cacheLastLineNr - cacheFirstLineNr + 1);

            // Calculate file offset from first line
            long fileOffset = OffsetFromLineNr(cacheFirstLineNr);

            // Now read from disk
            try
            {
                // FileShare.ReadWrite lets the file be opened while another handle writes to it. A
                // missing file raises FileNotFoundException, which is an IOException, so it maps
                // to FILE_RUN_ACCESS_ERROR.
                using (FileStream fs = new FileStream(this.fileNameRun, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Position = fileOffset;
                    byte[] byteSnapshotNr = new byte[4];
                    // The buffer has eight bytes so BitConverter can read a UInt64, but only six
                    // are filled per record. Bytes 6 and 7 are never written and stay zero, so the
                    // six bytes become the low part of the number, in the platform's byte order.
                    byte[] byteRunNr = new byte[8];
                    RunInfo rData = null;
                    for (long lineNrInFile = cacheFirstLineNr; lineNrInFile < cacheFirstLineNr + cacheNrItems; lineNrInFile++)
                    {
                        fs.Read(byteSnapshotNr, 0, 4);
                        fs.Read(byteRunNr, 0, 6);
                        rData = new RunInfo();
                        try
                        {
                            rData.lineNr = BitConverter.ToUInt32(byteSnapshotNr, 0) + 1; // Make first snapshot number "1"
                        }
                        catch (FormatException)
                        {
                            return ReturnCodes.FILE_RUN_LINE_NR_STRING_FORMAT_ERROR;
                        }
                        try
                        {
                            rData.runNr = BitConverter.ToUInt64(byteRunNr, 0);
                        }
                        catch (FormatException)
                        {
                            return ReturnCodes.FILE_RUN_RUN_NR_STRING_FORMAT_ERROR;
                        }
                        RunInfo cachedRunInfo = new RunInfo();
                        cachedRunInfo = rData;
                        // Records that are already cached are left as they are; only missing
                        // indices are added.
                        if (!FindValue(lineNrInFile, out cachedRunInfo))
                        {
                            Add(lineNrInFile, rData);
                        }
                    }
                    fs.Close();
                }
            }
            catch (IOException)
            {
                return ReturnCodes.FILE_RUN_ACCESS_ERROR;
            }
            return err;
        }
    }
}
