/*
 * Holds one I2C transfer while it is decoded, packs it into a fixed 20-byte record of five 32-bit
 * fields, and unpacks such records again. Start, address bits, read/write, acknowledge, stop and
 * error code share one bit-packed Info word, while the start offset, data offset, data length and
 * stop offset have their own fields. On the write side, a start or an error marks the transfer
 * valid and the setters fill it. TransferDone then writes the record through the shared
 * I2CFileTransfer and advances the running data offset. On the read side, DecodeBytes fills the
 * same fields from a stored record.
 */
using System;

namespace LogStormStudio.Decoders.I2C
{
    class I2CTransferInfo
    {
        // info structure
        public const uint POS_STOP = 4;

        /// <summary>
        /// Info layout: bit 4 stop, bits 5 and 6 ack valid and ack, bits 7 and 8 read/write valid
        /// and value, bits 9-15 the 7-bit address, bit 16 start, bit 17 repeated start, bits 24-31
        /// error code.
        /// </summary>
        public const uint POS_ADDR_ACK_VALID = 5;
        public const uint POS_ADDR_ACK = 6;
        public const uint POS_RdnWr_VALID = 7;
        public const uint POS_RdnWr = 8;
        public const uint POS_7_BIT_ADDR = 9;

        public const uint POS_START = 16;
        public const uint POS_REPEATED_START = 17;

        public const uint POS_ERROR_CODE = 24;

        // window sizes
        public const uint WIDTH_7_BIT_ADDR = 7;

        // file structure
        public const uint I2C_TRANSFER_NR_WIDTH = 4;
        /// <summary>
        /// Five 4-byte fields per record, in the order TransferDone writes them and DecodeBytes
        /// reads them.
        /// </summary>
        public const uint I2C_TRANSFER_FILE_LINE_WIDTH = 4 * 5;

        I2CFileTransfer i2cFileTransfer = null;

        /// <summary>
        /// Set by a start, a repeated start or an error; TransferDone writes nothing while it is
        /// false.
        /// </summary>
        bool Valid = false;

        public uint StartConditionOffset;

        uint Info = 0; 
        public uint DataOffset = 4;   // can't be 0 -> 0 is use to reflect unset field

        public uint DataLength;

        public uint StopConditionOffset = 0;

        bool switchFile = false;

        // --------------------------------------------------------
        // write functions
        // --------------------------------------------------------

        public I2CTransferInfo()
        {
            // No writer is attached, so only DecodeBytes and the getters can be used; TransferDone
            // on a valid transfer, and Done, dereference the writer.
            i2cFileTransfer = null;
        }

        public I2CTransferInfo(ref I2CFileTransfer i2cFileTransfer)
        {
            this.i2cFileTransfer = i2cFileTransfer;
        }

        public void Clear()
        {
            // DataOffset is left alone so it keeps running from one transfer to the next; Valid is
            // reset separately.
            StartConditionOffset = 0;
            Info = 0;
            DataLength = 0;
            StopConditionOffset = 0;
            switchFile = false;
        }

        public void SetStart()
        {
            // Assignment rather than OR wipes every other Info bit, so the address, direction,
            // ack, stop and error of the previous transfer do not carry into this one.
            Info = (1 << (int)POS_START);
            Valid = true;
        }

        public bool Start()
        {
            return (Info & (1 << (int)POS_START)) != 0;
        }

        public void SetRepeatedStart()
        {
            Info = (1 << (int)POS_REPEATED_START);
            Valid = true;
        }

        public bool RepeatedStart()
        {
            return (Info & (1 << (int)POS_REPEATED_START)) != 0;
        }

        public void AddAddrBit(byte bitVal, byte pos)
        {
            // pos 0-6 lands in bits 9-15, the range Addr7Bit reads; only 1 bits are written, so
            // the address depends on Info having been cleared by SetStart or SetRepeatedStart.
            if (bitVal == 1)
                Info |= (uint)(1 << (int)(POS_7_BIT_ADDR + pos));
        }
        public uint Addr7Bit()
        {
            return ((Info >> (int)POS_7_BIT_ADDR) & 0x7f);
        }

        public void SetRdnWr(byte bitVal)
        {
            // The valid bit tells a recorded write (value 0) apart from a direction that was never
            // seen, since both leave the value bit at 0.
            Info |= (1 << (int)POS_RdnWr_VALID);
            
            if (bitVal == 1)
            {
                Info |= (1 << (int)POS_RdnWr);
            }
            else
            {
                Info &= (uint)~(1u << (int)POS_RdnWr);
            }
        }

        public bool RdnWrValid()
        {
            return (Info & (1 << (int)POS_RdnWr_VALID)) != 0;
        }

        public bool Read()
        {
            return (Info & (1 << (int)POS_RdnWr)) != 0;
        }

        public void SetAck(byte bitVal)
        {
            Info |= (1 << (int)POS_ADDR_ACK_VALID);

            if (bitVal == 1)
            {
                Info |= (1 << (int)POS_ADDR_ACK);
            }
            else
            {
                Info &= (uint)~(1u << (int)POS_ADDR_ACK);
            }
        }

        public bool AckValid()
        {
            return ((Info & (1 << (int)POS_ADDR_ACK_VALID)) != 0);
        }

        public bool Ack()
        {
            // Returns true when the stored bit is 0, as in I2C, where a low level acknowledges.
            return ((Info & (1 << (int)POS_ADDR_ACK)) == 0);
        }

        public void IncrDataCntr()
        {
            DataLength++;
        }

        public void SetStop()
        {
            Info |= (1 << (int)POS_STOP);
        }

        public bool Stop()
        {
            return (Info & (1 << (int)POS_STOP)) != 0;
        }

        public void SetErrorCode(byte error)
        {
            // The error byte is ORed into bits 24-31, so a second call mixes with the first code;
            // it also marks the transfer valid, so an error without a start is still written.
            Info |= (uint)(error << (int)POS_ERROR_CODE);

            Valid = true;
        }

        public uint ErrCode()
        {
            return ((Info >> (int)POS_ERROR_CODE) & 0xff);
        }
 
        public int TransferDone()
        {
            if (Valid == false)
                return 0;

            // Without a stop or an error, the stop offset is written as 0, so the record shows
            // that the transfer had no end.
            if (Stop() == false && ErrCode() == 0)
                StopConditionOffset = 0;

            int nextFile = 0;

            // Only this first Write's result decides whether the remaining four fields are
            // written; their own results are not checked.
            nextFile = i2cFileTransfer.Write(StartConditionOffset);

            if (nextFile == 0)
                i2cFileTransfer.Write(Info);

            if (nextFile == 0)
                i2cFileTransfer.Write(DataOffset);

            if (nextFile == 0)
                i2cFileTransfer.Write(DataLength);

            if (nextFile == 0)
                i2cFileTransfer.Write(StopConditionOffset);


            // update offset for next data
            if (switchFile)
            {
                // After a file switch, the data offset restarts at 4 for the new file instead of
                // advancing.
                nextFile = i2cFileTransfer.NextFile();
                DataOffset = 4;
            }
            else
                UpdateDataOffset();

            Valid = false;

            Clear();

            return nextFile;
        }

        public void SwitchFile()
        {
            switchFile = true;
        }

        private void UpdateDataOffset()
        {
            // 9 bits for one data transfer
            // ceiling function in integer arithmetic
            ulong dataBits = (ulong)DataLength * 9;
            // Each data byte takes 9 bits including its ack, rounded up to whole bytes: DataLength
            // 3 gives 27 bits, (27+7)/8 = 4 bytes, so DataOffset goes from 4 to 8.
            uint dataBytes = (uint)((dataBits + 8 - 1) / 8);

            DataOffset += dataBytes;
        }

        public void Done()
        {
            // Flushes any pending valid transfer before the writer is closed.
            TransferDone();
            // close file
            i2cFileTransfer.Close();
        }

        // ----------------------------------------------------------------
        // read functions
        // ----------------------------------------------------------------
        public int DecodeBytes(byte[] data)
        {
            int result = 0;
            
            // Clear resets switchFile but leaves Valid unchanged.
            Clear();

            // data must hold at least 20 bytes; the fields are read in the order TransferDone
            // writes them, using the machine's byte order.
            StartConditionOffset = BitConverter.ToUInt32(data, 0);
            Info = BitConverter.ToUInt32(data, 4);
            DataOffset = BitConverter.ToUInt32(data, 8);
            DataLength = BitConverter.ToUInt32(data, 12);
            StopConditionOffset = BitConverter.ToUInt32(data, 16);

            return result;
        }
    }
}
