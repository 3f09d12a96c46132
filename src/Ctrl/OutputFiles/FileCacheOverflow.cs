/*
 * Reads overflow records from a binary file of fixed 10-byte records and caches them by zero-based
 * record index. On a miss, GetLine loads a window of up to 65 records around the requested one and
 * then looks the record up in the cache again.
 */
using System;

using System.IO;

namespace LogStormStudio.Ctrl.OutputFiles
{
    /// <summary>
    /// One decoded record: lineNr is the stored 4-byte value plus one, and overflowNr is the stored
    /// 6-byte value.
    /// </summary>
    public class OverflowInfo
    {
        public UInt32 lineNr;
        public UInt64 overflowNr;
    }

    public class FileCacheOverflow : FileCacheBase<long, OverflowInfo>
    {
        /// <summary>
        /// Total window size; LoadCache reads half of it before and half after the requested
        /// record.
        /// </summary>
        public const int FILE_READ_SIZE = 64;
        private const int FILE_LINE_LENGTH = 10;

        private string fileNameOverflow = "";

        public void SetFile(ref string fileNameOverflow)
        {
            this.fileNameOverflow = fileNameOverflow;
        }

        public int GetLine(long lineNr, out OverflowInfo overflowInfo)
        {
            int err = 0;

            if (this.FindValue(lineNr, out overflowInfo))
                return err;

            err = LoadCache(lineNr);
            if (err != 0)
                return err;

            // When the line is beyond the end of the file, the lookup finds nothing and
            // overflowInfo stays null even though 0 is returned.
            this.FindValue(lineNr, out overflowInfo);

            return err;
        }

        /// <summary>
        /// Counts whole records only: a 105-byte file gives 10 and the trailing partial record is
        /// ignored; a missing file gives 0.
        /// </summary>
        public long GetNrLines()
        {
            FileInfo fileOverflow = new FileInfo(fileNameOverflow);
            if (!fileOverflow.Exists)
                return 0;

            long overflowLines = fileOverflow.Length / FILE_LINE_LENGTH;

            return overflowLines;
        }

        long OffsetFromLineNr(long lineNr)
        {
            long overflowLinePos = lineNr * FILE_LINE_LENGTH;

            return overflowLinePos;
        }

        private int LoadCache(long lineNr)
        {
            int err = 0;
            long firstLine = 0;
            // For an empty file lastLine is -1, so readLines comes out 0 or less and the loop
            // reads nothing.
            long lastLine = GetNrLines() - 1;
            // Worked window: lineNr 90 in a 100-record file gives startLine 58 and endLine 99 (122
            // clamped), so 42 records are read from byte 580.
            long startLine = lineNr - (FILE_READ_SIZE / 2);
            long endLine = lineNr + (FILE_READ_SIZE / 2);
            if (startLine < firstLine)
                startLine = firstLine;
            if (endLine > lastLine)
                endLine = lastLine;
            int readLines = Convert.ToInt32(endLine - startLine + 1);
            long startPos = startLine * FILE_LINE_LENGTH;

            try
            {
                // FileShare.ReadWrite lets the file be read while another writer still has it
                // open; FileNotFoundException derives from IOException, so a missing file returns
                // FILE_OVERFLOW_ACCESS_ERROR.
                using (FileStream file = new FileStream(this.fileNameOverflow, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    file.Position = startPos;

                    // Each record is 4 bytes of line number, then 6 bytes of overflow count; the
                    // 8-byte buffer is zeroed on allocation and only bytes 0 to 5 are written, so
                    // ToUInt64 yields the 48-bit little-endian value.
                    byte[] bLineNr = new byte[4];
                    byte[] bOverflowNr = new byte[8];
                    OverflowInfo overflowInfo = null;

                    for (long i = startLine; i < (startLine + readLines); i++)
                    {
                        file.Read(bLineNr, 0, 4);
                        file.Read(bOverflowNr, 0, 6);

                        overflowInfo = new OverflowInfo();

                        try
                        {
                            overflowInfo.lineNr = BitConverter.ToUInt32(bLineNr, 0) + 1;
                        }
                        catch (System.FormatException)
                        {
                            return ReturnCodes.FILE_OVERFLOW_LINE_NR_STRING_FORMAT_ERROR;
                        }

                        try
                        {
                            overflowInfo.overflowNr = BitConverter.ToUInt64(bOverflowNr, 0);
                        }
                        catch (System.FormatException)
                        {
                            return ReturnCodes.FILE_OVERFLOW_OVERFLOW_NR_STRING_FORMAT_ERROR;
                        }

                        //only add if not in the dictionary, other case a thread can update dictionary and give duplication keys values
                        OverflowInfo cachedOverflowInfo = new OverflowInfo();
                        cachedOverflowInfo = overflowInfo;
                        if (!this.FindValue(i, out cachedOverflowInfo))
                            this.Add(i, overflowInfo);
                    }

                    file.Close();
                }
            }
            catch (System.IO.IOException)
            {
                return ReturnCodes.FILE_OVERFLOW_ACCESS_ERROR;
            }

            return err;
        }
    }
}
