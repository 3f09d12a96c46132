/*
 * Fills the decoded-file cache with I2C transfers. SetFiles records the transfer and data file
 * paths. ReadLines, the override the base cache uses to load a range, reads those lines and stores
 * each transfer under its line number.
 */
using LogStormStudio.Decoders;
using LogStormStudio.Decoders.I2C;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Cache key: transfer line in the _i2ct file
    /// Cache item: I2CTransfer
    /// </summary>
    class I2CFileCache : DecodedFileCache<I2CTransfer>
    {
        public void SetFiles(ref string transferFile, ref string dataFile)
        {
            this.transferFile = transferFile;
            this.dataFile = dataFile;
        }

        protected override int ReadLines(long cacheFirstLineNr, long cacheLastLineNr)
        {
            I2CReadBinFiles readBinFiles = new I2CReadBinFiles();
            int err = readBinFiles.OpenFiles(transferFile, dataFile);
            // If opening fails, nothing is read and that error is returned.
            if (err == 0)
            {
                readBinFiles.SetStartEnd(cacheFirstLineNr, cacheLastLineNr);

                long lineNrInFile = 0;
                I2CTransfer tmp = null;
                // At least one Read is done before EOF is checked; a read error stops the loop and
                // is returned.
                do
                {
                    // A new object per line: the cache keeps each one.
                    I2CTransfer transfer = new I2CTransfer();
                    err = readBinFiles.Read(ref transfer, ref lineNrInFile);
                    if (err != 0)
                    {
                        break;
                    }
                    // A line that is already cached keeps its entry, so each line number is stored
                    // only once.
                    if (!FindValue(lineNrInFile, out tmp))
                    {
                        Add(lineNrInFile, transfer);
                    }
                } while (!readBinFiles.EOF());
            }

            // The files are closed on every path, including a failed open.
            readBinFiles.CloseFiles();

            return err;
        }
    }
}
