using System;
using System.Collections.Generic;
using System.IO;

using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.SPI;

namespace LogStormStudio.Wnd.SPI
{
    /// <summary>
    /// Cache key: transfer line in the _spit file
    /// Cache item: SpiTransfer
    /// </summary>
    class SpiFileCache : FileCacheBase<long, SpiTransfer>
    {
        private string transferFile = "";
        private string dataFile = "";
        private List<uint> serialLines;
        private bool slaveSelectEnable;
        private List<uint> slaveSelectLines;
        public const int FILE_READ_SIZE = 64;
        /// <summary>
        /// Each transfer record is 5 words of 4 bytes.
        /// </summary>
        private const int FILE_LINE_LENGTH = 20;

        public void SetFiles(ref string transferFile, ref string dataFile, List<uint> serialLines, bool slaveSelectEnable, List<uint> slaveSelectLines)
        {
            this.transferFile = transferFile;
            this.dataFile = dataFile;
            this.serialLines = serialLines;
            this.slaveSelectEnable = slaveSelectEnable;
            this.slaveSelectLines = slaveSelectLines;
        }

        /// <summary>
        /// Returns 0 on success or a negative code from LoadCache. A line past the end of the
        /// file leaves transfer null.
        /// </summary>
        public int GetLine(
            long lineNr,
            out SpiTransfer transfer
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
        /// Reads the lines around lineNr, half a window before and after, clipped to the file.
        /// </summary>
        private int LoadCache(
            long lineNr)
        {
            int err = 0;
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
                return err;
            }

            SpiReadBinFiles readBinFiles = new SpiReadBinFiles();
            err = readBinFiles.OpenFiles(transferFile, dataFile);
            if (err == 0)
            {
                readBinFiles.SetStartEnd(cacheFirstLineNr, cacheLastLineNr);
                readBinFiles.SetSerialLines(ref serialLines);
                readBinFiles.SetSlaveSelectLines(slaveSelectEnable, ref slaveSelectLines);

                long lineNrInFile = 0;
                SpiTransfer tmp = null;
                do
                {
                    // A new object per line: Read adds to its preview list, and the cache keeps each one.
                    SpiTransfer transfer = new SpiTransfer();
                    err = readBinFiles.Read(ref transfer, ref lineNrInFile);
                    if (err != 0)
                    {
                        break;
                    }
                    if (!FindValue(lineNrInFile, out tmp))
                    {
                        Add(lineNrInFile, transfer);
                    }
                } while (!readBinFiles.EOF());
            }

            readBinFiles.CloseFiles();

            return err;
        }
    }
}
