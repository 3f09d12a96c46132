/*
 * Fills the decoded-file cache with SPI transfers. SetFiles records the transfer and data file
 * paths together with the serial and slave-select line settings. ReadLines passes these to the
 * reader before reading a line range and stores each transfer under its line number.
 */
using System.Collections.Generic;

using LogStormStudio.Decoders;
using LogStormStudio.Decoders.SPI;

namespace LogStormStudio.Wnd.SPI
{
    /// <summary>
    /// Cache key: transfer line in the _spit file
    /// Cache item: SpiTransfer
    /// </summary>
    class SpiFileCache : DecodedFileCache<SpiTransfer>
    {
        private List<uint> serialLines;
        private bool slaveSelectEnable;
        private List<uint> slaveSelectLines;

        public void SetFiles(ref string transferFile, ref string dataFile, List<uint> serialLines, bool slaveSelectEnable, List<uint> slaveSelectLines)
        {
            this.transferFile = transferFile;
            this.dataFile = dataFile;
            // The caller's lists are kept, not copies, so later changes to them reach the next
            // ReadLines.
            this.serialLines = serialLines;
            this.slaveSelectEnable = slaveSelectEnable;
            this.slaveSelectLines = slaveSelectLines;
        }

        protected override int ReadLines(long cacheFirstLineNr, long cacheLastLineNr)
        {
            SpiReadBinFiles readBinFiles = new SpiReadBinFiles();
            int err = readBinFiles.OpenFiles(transferFile, dataFile);
            if (err == 0)
            {
                // The range and the line settings are given to the reader before its first Read.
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
                    // An existing entry for the line is kept, and the new object is dropped.
                    if (!FindValue(lineNrInFile, out tmp))
                    {
                        Add(lineNrInFile, transfer);
                    }
                } while (!readBinFiles.EOF());
            }

            // The files are closed even when opening failed. The result is 0 only when the files
            // opened and every Read returned 0.
            readBinFiles.CloseFiles();

            return err;
        }
    }
}
