using System;
using System.IO;

using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.I2C;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Cache key: transfer line in the _i2ct file
    /// Cache item: I2CTransfer
    /// </summary>
    class I2CFileCache : FileCacheBase<long, I2CTransfer>
    {
        private string transferFile = "";
        private string dataFile = "";
        public const int FILE_READ_SIZE = 64;
        /// <summary>
        /// Each transfer record is 5 words of 4 bytes.
        /// </summary>
        private const int FILE_LINE_LENGTH = 20;

        public void SetFiles(ref string transferFile, ref string dataFile)
        {
            this.transferFile = transferFile;
            this.dataFile = dataFile;
        }

        /// <summary>
        /// Returns 0 on success or a negative code from LoadCache. A line past the end of the
        /// file leaves transfer null.
        /// </summary>
        public int GetLine(
            long lineNr,
            out I2CTransfer transfer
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

            I2CReadBinFiles readBinFiles = new I2CReadBinFiles();
            err = readBinFiles.OpenFiles(transferFile, dataFile);
            if (err == 0)
            {
                readBinFiles.SetStartEnd(cacheFirstLineNr, cacheLastLineNr);

                long lineNrInFile = 0;
                I2CTransfer tmp = null;
                do
                {
                    // A new object per line: the cache keeps each one.
                    I2CTransfer transfer = new I2CTransfer();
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
