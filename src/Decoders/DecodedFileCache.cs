using System.IO;

using LogStormStudio.Ctrl.OutputFiles;

namespace LogStormStudio.Decoders
{
    /// <summary>
    /// Cache key: transfer line in a decoded transfer file (_i2ct, _spit)
    /// Cache item: the transfer row of the decoder's view, read by ReadLines
    /// </summary>
    abstract class DecodedFileCache<T> : FileCacheBase<long, T>
    {
        protected string transferFile = "";
        protected string dataFile = "";
        public const int FILE_READ_SIZE = 64;
        /// <summary>
        /// Each transfer record is 5 words of 4 bytes.
        /// </summary>
        private const int FILE_LINE_LENGTH = 20;

        /// <summary>
        /// Returns 0 on success or a negative code from ReadLines. A line past the end of the
        /// file leaves transfer unset.
        /// </summary>
        public int GetLine(
            long lineNr,
            out T transfer
            )
        {
            int err = 0;
            // Check if item is in cache
            if (FindValue(lineNr, out transfer) == true)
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

            FindValue(lineNr, out transfer);
            return err;
        }

        public long GetNrLines()
        {
            FileInfo fileInfo = new FileInfo(transferFile);
            if (!fileInfo.Exists)
            {
                return 0;
            }
            long nrLines = fileInfo.Length / FILE_LINE_LENGTH;
            return nrLines;
        }

        /// <summary>
        /// Reads lines first to last into the cache, a new row object per line.
        /// </summary>
        protected abstract int ReadLines(long cacheFirstLineNr, long cacheLastLineNr);

        /// <summary>
        /// Reads the lines around lineNr, half a window before and after, clipped to the file.
        /// </summary>
        private int LoadCache(
            long lineNr)
        {
            const long firstLineNr = 0;
            long lastLineNr = GetNrLines() - 1;

            // Calculate first line to load
            long cacheFirstLineNr = lineNr - FILE_READ_SIZE / 2;

            if (cacheFirstLineNr < firstLineNr)
            {
                cacheFirstLineNr = firstLineNr;
            }

            // Calculate last line to load
            long cacheLastLineNr = lineNr + FILE_READ_SIZE / 2;

            if (cacheLastLineNr > lastLineNr)
            {
                cacheLastLineNr = lastLineNr;
            }

            if (cacheLastLineNr < cacheFirstLineNr)
            {
                return 0;
            }

            return ReadLines(cacheFirstLineNr, cacheLastLineNr);
        }
    }
}
