/*
 * Packs SPI bits sampled on several serial lines into one byte per line and writes those bytes to
 * spiFileData. Each AddDataBit call sets bit pos for every line whose bit is set; after eight
 * calls the bytes are written and cleared. TransferDone flushes a partly filled byte, advances
 * TransferNr and, when SwitchFile was called, moves spiFileData on to the next file.
 */
using LogStormStudio.Ctrl.OutputFiles;
using System.Collections;

namespace LogStormStudio.Decoders.SPI
{
    internal class SpiDataInfo
    {
        SpiFileData spiFileData;
        uint nrSerialLines;
        bool msBitFirst;
        byte[] Data;
        byte DataLevel;
        bool switchFile = false;

        uint TransferNr = 1;

        public SpiDataInfo(ref SpiFileData spiFileData, uint nrSerialLines, bool msBitFirst)
        {
            this.spiFileData = spiFileData;
            this.nrSerialLines = nrSerialLines;
            this.msBitFirst = msBitFirst;
            Data = new byte[nrSerialLines];

            Clear();
        }

        public void Clear()
        {
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0;
            }
            DataLevel = 0;
        }

        public void AddDataBit(ref BitArray dataBits, byte pos)
        {
            for (int i = 0; i < dataBits.Count; i++)
            {
                if (dataBits[i])
                {
                    // Bit i of dataBits goes to Data[i], so dataBits must not hold more bits than
                    // there are serial lines.
                    Data[i] |= (byte)(1 << pos);
                }
            }

            DataLevel++;

            // DataLevel counts calls, not bit positions; the caller chooses pos for each call.
            if (DataLevel == 8)
            {
                Save();
                Clear();
            }
        }

        public void SwitchFile()
        {
            switchFile = true;
        }

        private void Save()
        {
            WriteDataToFile();
        }

        public int TransferDone()
        {
            int res = 0;

            if (DataLevel != 0)
            {
                WriteDataToFile();
            }

            Clear();

            TransferNr++;

            if (switchFile)
            {
                //Nieuwe bestanden
                for (int i = 0; i < Data.Length; i++)
                {
                    // NextFile is called once per serial line, and the result of the last call is
                    // returned.
                    res = spiFileData.NextFile(TransferNr);
                }
                switchFile = false;
            }

            return res;
        }

        public int Done()
        {
            return TransferDone();
        }

        private byte SwapByte(byte data)
        {
            byte tmp = 0;

            for (int i = 0; i < 8; i++)
            {
                // Reverses the bit order: 0x01 becomes 0x80, and 0x06 becomes 0x60.
                tmp |= (byte)((data & 1 << i) != 0 ? (1 << 7-i) : 0);
            }

            return tmp;
        }

        int WriteDataToFile()
        {
            for (int i = 0; i < Data.Length; i++)
            {
                // One byte per line is written in line order, so a transfer's bytes are
                // interleaved by line.
                spiFileData.Write(msBitFirst ? SwapByte(Data[i]) : Data[i]);
            }

            return 0;
        }
    }
}
