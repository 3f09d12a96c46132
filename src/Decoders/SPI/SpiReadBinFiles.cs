/*
 * Reads decoded SPI transfers from two binary files: a transfer file of fixed 20-byte records and
 * a data file that the records point into. OpenFiles opens both files and counts the records, and
 * SetStartEnd seeks to the first record of a range. The serial and slave-select line lists must be
 * set before Read is called. Each Read consumes one record, loads that transfer's data bytes and
 * fills the SpiTransfer with its number, bit length, raw bytes, a per-line hex preview and the
 * names of the selected slave lines. EOF turns true once the record at endLine has been read, and
 * CloseFiles releases both streams.
 */
using LogStormStudio.Wnd.SPI;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LogStormStudio.Decoders.SPI
{
    public class SpiReadBinFiles
    {
        /// <summary>
        /// Each record holds five 4-byte fields: start offset, data offset, length in bits, end
        /// offset and slave-select bits.
        /// </summary>
        private const int TRANSFER_FILE_LINE_LENGTH = 20;

        MainWnd mw;
        string fileNameTransferInfo;
        string fileNameDataInfo;
        System.IO.FileStream fst;
        System.IO.FileStream fsd;
        byte[] _TmpData = new byte[4];
        long startLine;
        long endLine;
        long _lineNr = -1;

        uint _TmpStartOfTransfer;
        uint _TmpDataOffset;
        uint _TmpDataLengthBits;
        uint _TmpDataLengthBytes;
        uint _TmpEndOfTransfer;
        uint _TmpSlaveSelectBits;

        long NrOfLines;
        List<uint> serialLines;
        bool slaveSelectLinesEnable;
        List<uint> slaveSelectLines;

        public SpiReadBinFiles()
        {
            mw = (MainWnd)Application.Current.MainWindow;
        }

        public int OpenFiles(string fileNameTransferInfo, string fileNameDataInfo)
        {
            this.fileNameTransferInfo = fileNameTransferInfo;
            this.fileNameDataInfo = fileNameDataInfo;

            try
            {
                fst = new System.IO.FileStream(fileNameTransferInfo, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                // Both files open with FileShare.ReadWrite, so they can be read while they are
                // still being written.
                fsd = new System.IO.FileStream(fileNameDataInfo, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);

                NrOfLines = GetNrLines(fileNameTransferInfo);
            }
            catch (System.IO.IOException)
            {
                // Same return code that Read uses for an IOException.
                return -2147348479;
            }

            return 0;
        }

        public void CloseFiles()
        {
            if (fsd != null)
            {
                fsd.Close();
                fsd = null;
            }

            if (fst != null)
            {
                fst.Close();
                fst = null;
            }
        }

        public void SetStartEnd(long startLine, long endLine)
        {
            this.startLine = startLine;
            this.endLine = endLine;

            // Starting one before startLine lets the first Read increment to startLine; with
            // startLine 0, the first transfer is numbered 1.
            _lineNr = startLine - 1;

            // Records have a fixed length, so record 3 starts at byte 60.
            fst.Position = startLine * TRANSFER_FILE_LINE_LENGTH;
        }

        public void SetSerialLines(ref List<uint> serialLines)
        {
            this.serialLines = serialLines;
        }

        public void SetSlaveSelectLines(bool slaveSelectLinesEnable, ref List<uint> slaveSelectLines)
        {
            this.slaveSelectLinesEnable = slaveSelectLinesEnable;
            this.slaveSelectLines = slaveSelectLines;
        }

        public int Read(ref SpiTransfer spiTransfer, ref long lineNr)
        {
            try
            {
                _lineNr++;

                // Transfer numbers are one-based, while record numbers are zero-based.
                spiTransfer.TransferNr = Convert.ToUInt32(_lineNr) + 1;

                fst.Read(_TmpData, 0, _TmpData.Length);
                try
                {
                    _TmpStartOfTransfer = BitConverter.ToUInt32(_TmpData, 0);
                }
                catch (FormatException)
                {
                    return ReturnCodes.FILE_SPI_SOT_OFFSET_STRING_FORMAT_ERROR;
                }

                fst.Read(_TmpData, 0, _TmpData.Length);
                try
                {
                    _TmpDataOffset = BitConverter.ToUInt32(_TmpData, 0);
                }
                catch (FormatException)
                {
                    return -2147147771;
                }

                fst.Read(_TmpData, 0, _TmpData.Length);
                try
                {
                    _TmpDataLengthBits = BitConverter.ToUInt32(_TmpData, 0);
                }
                catch (FormatException)
                {
                    return ReturnCodes.FILE_SPI_DATA_LENGTH_STRING_FORMAT_ERROR;
                }

                fst.Read(_TmpData, 0, _TmpData.Length);
                try
                {
                    _TmpEndOfTransfer = BitConverter.ToUInt32(_TmpData, 0);
                }
                catch (FormatException)
                {
                    return ReturnCodes.FILE_SPI_EOT_OFFSET_STRING_FORMAT_ERROR;
                }

                // A short read means the record lies past the end of the file.
                if (fst.Read(_TmpData, 0, _TmpData.Length) != _TmpData.Length)
                {
                    return ReturnCodes.FILE_SPI_TRANSFER_READ_ERROR;
                }
                try
                {
                    _TmpSlaveSelectBits= BitConverter.ToUInt32(_TmpData, 0);
                }
                catch (FormatException)
                {
                    return ReturnCodes.FILE_SPI_SLAVE_SELECT_STRING_FORMAT_ERROR;
                }

                spiTransfer.DataLength = _TmpDataLengthBits;
                // Rounds bits up to whole bytes: 12 bits give 2 bytes, 8 bits give 1 and 0 bits
                // give 0.
                _TmpDataLengthBytes = (_TmpDataLengthBits + 7) / 8;

                // The buffer holds every serial line's bytes; for example, 2 bytes on 3 lines need
                // 6.
                spiTransfer.DataValue = new byte[_TmpDataLengthBytes * serialLines.Count];

                // The data offset is an absolute byte position in the data file.
                fsd.Position = _TmpDataOffset;

                if (fsd.Read(spiTransfer.DataValue, 0, (int)(_TmpDataLengthBytes * serialLines.Count)) != spiTransfer.DataValue.Length)
                {
                    return ReturnCodes.FILE_SPI_DATA_READ_ERROR;
                }

                MakeDataField(ref spiTransfer);
                MakeSerialLinesField(_TmpSlaveSelectBits, ref spiTransfer);

                // lineNr is written only when the whole record and its data were read.
                lineNr = _lineNr;
            }
            catch (System.IO.IOException)
            {
                return -2147348479;
            }

            return 0;
        }

        public bool EOF()
        {
            // endLine is inclusive: EOF reports true right after the record at endLine is read.
            if (_lineNr == endLine)
            {
                return true;
            }

            return false;
        }

        private long GetNrLines(string fileNameTransferInfo)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileNameTransferInfo);

            if (!fileInfo.Exists)
            {
                return 0;
            }

            // A partial trailing record is not counted: a 45-byte file holds 2 records.
            return fileInfo.Length / TRANSFER_FILE_LINE_LENGTH;
        }

        private void MakeDataField(ref SpiTransfer spiTransfer)
        {
            // The preview shows at most 8 bytes per line and appends "..." when there are more.
            uint maxBytes = 8;
            uint totalDataBytes = (spiTransfer.DataLength + 7) / 8;
            string dataLine = "";

            if (totalDataBytes < maxBytes)
            {
                maxBytes = totalDataBytes;
            }

            for (int i = 0; i < serialLines.Count; i++)
            {
                dataLine = FindSerialLineName(serialLines[i]) + " = ";

                for (int j = 0; j < maxBytes; j++)
                {
                    dataLine += string.Format("{0:X2} ", spiTransfer.DataValue[i + j * serialLines.Count]);

                }

                if (totalDataBytes > 8)
                {
                    dataLine += "...";
                }

                spiTransfer.dataPreview.Add(new UniqueListItemObject(dataLine));
            }
        }

        private void MakeSerialLinesField(uint slaveSelectBits, ref SpiTransfer spiTransfer)
        {
            string txtSlaveSelect = "";
            string txtSerialLineName = "";

            /* Make slave select 'nice' string, and also collect the actual values */
            if (slaveSelectLinesEnable)
            {
                for (int line = 0; line < slaveSelectLines.Count; line++)
                {
                    if ((slaveSelectBits & 1) != 0)
                    {
                        if (txtSlaveSelect != "")
                        {
                            txtSlaveSelect += "; ";
                        }

                        txtSerialLineName = FindSerialLineName(slaveSelectLines[line]);

                        if (txtSerialLineName == "")
                        {
                            // A probe that belongs to no group is shown by its number.
                            txtSerialLineName = "probe_" + slaveSelectLines[line];
                        }

                        txtSlaveSelect += txtSerialLineName;
                    }

                    slaveSelectBits = slaveSelectBits >> 1;
                }
            }

            if (txtSlaveSelect == "")
            {
                // "-" is shown when no slave line is selected or when slave-select lines are
                // disabled.
                txtSlaveSelect = "-";
            }

            spiTransfer.SerialLines = txtSlaveSelect;
        }

        private string FindSerialLineName(uint serialLineNr)
        {
            // Returns the name of the first group whose Probes array marks this probe, or an empty
            // string when none does.
            for (int i = 0; i < mw.configStore.groupList.Count; i++)
            {
                if (serialLineNr < mw.configStore.groupList[i].Probes.Length)
                {
                    if (mw.configStore.groupList[i].Probes[serialLineNr])
                    {
                        return mw.configStore.groupList[i].Name;
                    }
                }
            }

            return "";
        }
    }
}
