using System;
using System.Collections.Generic;
using System.Linq;
using LogStormStudio.Wnd.SPI;
using System.IO;
using System.Windows;

namespace LogStormStudio.Decoders.SPI
{
    /// <summary>
    /// Writes one CSV row per transfer entry read from the two binary files, under a header with
    /// one Data column per selected serial line.
    /// </summary>
    class SpiExportAsCsvFile
    {
        // Length of Transfer-Entry in 16-bit values
        private const int TRANSFER_FILE_LINE_LENGTH = 20;

        private MainWnd mw;

        private StreamWriter csv;
        private string csvFilePath = "";
        
        private List<UInt32> seriaLines;

        bool slaveSelectLinesEnable;
        List<UInt32> slaveSelectLines;

        /// <summary>Constructor</summary>
        public SpiExportAsCsvFile()
        {
            // The main window must be a MainWnd; its group list supplies the serial line names for
            // the header.
            mw = (MainWnd)Application.Current.MainWindow;
        }

        /// <summary>
        /// Generate CSV file
        /// </summary>
        /// <param name="fileNameTransferInfo"></param>
        /// <param name="fileNameDataInfo"></param>
        /// <returns></returns>
        public int Go(string fileNameTransferInfo, string fileNameDataInfo, string csvFilePath, List<UInt32> seriaLines, bool slaveSelectLinesEnable, List<UInt32> slaveSelectLines)
        {
            // rc stays 0 only while every step succeeds, and each later step is skipped once it is
            // nonzero. The closing steps below run whatever rc is.
            int rc = 0;

            this.csvFilePath = csvFilePath;
            this.seriaLines = seriaLines;
            this.slaveSelectLinesEnable = slaveSelectLinesEnable;
            this.slaveSelectLines = slaveSelectLines;

            // Open binary files
            SpiReadBinFiles spiRbf = new SpiReadBinFiles();
            rc = spiRbf.OpenFiles(fileNameTransferInfo, fileNameDataInfo);

            if (rc == 0)
            {
                // Open and create CSV file
                rc = OpenCsvFile(csvFilePath);
            }

            // Write header into CSV file
            if (rc == 0)
            {
                csv.WriteLine(MakeHeaderString());
            }

            // Without transfers only the header is written.
            if (rc == 0 && GetNrLines(fileNameTransferInfo) > 0)
            {
                int nrLines = Convert.ToInt32(GetNrLines(fileNameTransferInfo));

                // Setup
                spiRbf.SetStartEnd(0, nrLines - 1);                                 // Start at first and stop at last Transfer Entry
                spiRbf.SetSerialLines(ref seriaLines);                      // Only selected Serial Lines (group)
                spiRbf.SetSlaveSelectLines(slaveSelectLinesEnable, ref slaveSelectLines);   // Only selected Slave Select Lines

                // Loop over file contents
                SpiTransfer spiTransfer = new SpiTransfer();
                Int64 offset = 0;
                String valueLine = "";
                // The body runs once before EOF is tested. The loop also ends at the first nonzero
                // rc from MakeDataString.
                do
                {
                    // Read file for one line
                    spiRbf.Read(ref spiTransfer, ref offset);

                    //
                    // Write Transfer data file
                    //
                    rc = MakeDataString(ref spiTransfer, ref valueLine);
                    if (rc == 0)
                    {
                        csv.WriteLine(valueLine);
                    }

                }
                while (!spiRbf.EOF() && (rc == 0));
            }
            // This also runs when opening failed, because CloseCsvFile does nothing if csv was
            // never created.
            CloseCsvFile();

            // Close binary files
            spiRbf.CloseFiles();

            return rc;
        }

        /// <summary>
        /// Open and Create CSV file
        /// </summary>
        /// <param name="csvFilePath"></param>
        /// <returns></returns>
        private int OpenCsvFile(string csvFilePath)
        {
            int rc = 0;

            try
            {
                // Open and create CSV file
                csv = new StreamWriter(csvFilePath);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // The message box is shown here, and the caller only gets this code.
                rc = ReturnCodes.FILE_SPI_CSV_OPEN_ERROR;
            }

            return rc;
        }

        /// <summary>
        /// Close CSV file
        /// </summary>
        private void CloseCsvFile()
        {
            if (csv != null)
            {
                // Close CSV file
                csv.Close();
                // Clearing csv makes a second close a no-op.
                csv = null;
            }
        }

        /// <summary>
        /// Get amount of transfer entries from input file
        /// </summary>
        /// <param name="fileNameTransferInfo"></param>
        /// <returns></returns>
        private Int64 GetNrLines(string fileNameTransferInfo)
        {
            // Transfer input file
            FileInfo tif = new FileInfo(fileNameTransferInfo);

            // File exists?
            if (!tif.Exists)
            {
                return 0;
            }

            // Calculate amount of lines in file
            Int64 nrLines = tif.Length / TRANSFER_FILE_LINE_LENGTH;

            // Integer division drops any trailing partial entry, e.g. 2010 bytes / 20 = 100
            // entries.
            return nrLines;
        }

        /// <summary>
        /// Make the header string
        /// </summary>
        /// <returns></returns>
        private String MakeHeaderString()
        {
            // The column order here must match MakeDataString: Nr, length, slaves, then one Data
            // column per entry of seriaLines, in the same order.
            string hdrValueString = "Nr,Length (bits), Selected Slaves";
            string name;

            for (int i = 0; i < seriaLines.Count; i++)
            {
                hdrValueString += ",Data";
                name = FindSerialLineName(seriaLines[i]);
                // A line that is in no group gets a bare "Data" column.
                if (name != "")
                {
                    hdrValueString += " (" + name + ")";
                }
            }

            return hdrValueString;
        }

        /// <summary>
        /// Convert data from one transfer entry into humanreadable text
        /// </summary>
        /// <param name="spiTransfer"></param>
        /// <param name="DataString"></param>
        /// <returns></returns>
        private int MakeDataString(ref SpiTransfer spiTransfer, ref string DataString)
        {
            int rc = 0;
            uint dataByteLength = 0;

            DataString = "";

            DataString += spiTransfer.TransferNr;
            DataString += "," + spiTransfer.DataLength;

            // List or "-"
            DataString += "," + ((spiTransfer.SerialLines == "-") ? "" : (spiTransfer.SerialLines));

            DataString += ",";

            //
            // Amount of bytes
            // Needs to be round-up8
            dataByteLength = (spiTransfer.DataLength + 7) / 8;

            for (int i = 0; i < seriaLines.Count; i++)
            {
                for (int j = 0; j < dataByteLength; j++)
                {
                    DataString += string.Format("{0:X2}", spiTransfer.DataValue[i + (j * seriaLines.Count)]);
                    if (j < dataByteLength - 1)
                    {
                        // Bytes of one line are separated by spaces, not commas, so they stay in
                        // one CSV field, e.g. "A5 0F".
                        DataString += " ";
                    }
                }
                if (i < seriaLines.Count - 1)
                {
                    DataString += ",";
                }
            }

            return rc;
        }

        /// <summary>
        /// Returns the name of the first group whose Probes flag is set for this line, or "" if
        /// there is none. Groups with shorter Probes arrays are skipped by the bounds check.
        /// </summary>
        string FindSerialLineName(UInt32 serialLineNr)
        {
            //
            // Find name of Serial Line
            //
            for (int i = 0; i < mw.configStore.groupList.Count; i++)
            {
                if (serialLineNr < mw.configStore.groupList[i].Probes.Length)
                {
                    if (mw.configStore.groupList[i].Probes[serialLineNr] == true)
                    {
                        return mw.configStore.groupList[i].Name;
                    }
                }
            }

            return "";
        }
    }
}
