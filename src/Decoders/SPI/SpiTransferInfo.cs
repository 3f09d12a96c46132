using System.Collections;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// Collects one SPI transfer and writes it as a 20-byte record of five little-endian words:
    /// start offset, data offset, length in bits, end offset and slave-select mask.
    /// </summary>
    internal class SpiTransferInfo
    {
        SpiFileTransfer spiFileTransfer = null;
        uint nrSerialLines;

        bool Valid = false;

        uint StartOffset = 0;
        /// <summary>
        /// The data file starts with the 4-byte transfer number, so the first data is at 4.
        /// </summary>
        uint DataOffset = 4;
        uint DataLength = 0;
        uint EndOffset = 0;

        /// <summary>
        /// Bit n is set when slave select line n went active at the start of the transfer.
        /// </summary>
        public BitArray ActiveSlaveSelectBits;

        public SpiTransferInfo(ref SpiFileTransfer spiFileTransfer, uint nrSerialLines, uint nrSlaveSelectLines)
        {
            this.spiFileTransfer = spiFileTransfer;
            this.nrSerialLines = nrSerialLines;
            ActiveSlaveSelectBits = new BitArray((int)nrSlaveSelectLines);
        }

        public void Clear()
        {
            Valid = false;
            StartOffset = 0;
            DataLength = 0;
            EndOffset = 0;
            ActiveSlaveSelectBits.SetAll(false);
        }

        public void StartOfTransfer(uint offset)
        {
            StartOffset = offset;
            Valid = true;
        }

        public void EndOfTransfer(uint offset)
        {
            EndOffset = offset;
        }

        /// <summary>
        /// Counts one bit.
        /// </summary>
        public void IncrDataCntr()
        {
            DataLength++;
        }

        /// <summary>
        /// Writes the record of a started transfer that holds data, moves the data offset past
        /// its data and clears the transfer, the slave select bits included.
        /// </summary>
        public int TransferDone()
        {
            int rc = 0;

            if (Valid && DataLength != 0)
            {
                rc = spiFileTransfer.Write(StartOffset);

                if (rc == 0)
                    rc = spiFileTransfer.Write(DataOffset);

                if (rc == 0)
                    rc = spiFileTransfer.Write(DataLength);

                if (rc == 0)
                    rc = spiFileTransfer.Write(EndOffset);

                if (rc == 0)
                    rc = spiFileTransfer.Write(MakeSlaveSelectMask());

                // ceil(bits / 8) bytes per serial line, e.g. 12 bits on 2 lines take 4 bytes.
                DataOffset += ((DataLength + 7) / 8) * nrSerialLines;
            }

            Clear();

            return rc;
        }

        private uint MakeSlaveSelectMask()
        {
            uint mask = 0;

            for (int line = 0; line < ActiveSlaveSelectBits.Count; line++)
            {
                if (ActiveSlaveSelectBits[line])
                {
                    mask |= (1u << line);
                }
            }

            return mask;
        }
    }
}
