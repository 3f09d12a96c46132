/*
 * Exports decoded I2C transfers as a CSV file with one row per transfer. The transfers are read
 * through I2CReadBinFiles from a transfer-info file and a data-info file. Go opens both inputs and
 * the CSV, writes a header, and takes the transfer count from the transfer-info file size. It then
 * reads and formats transfers with MakeDataString until end of file or an error, and closes the
 * CSV and the inputs after the loop. Data bytes are stored as 9-bit groups (eight data bits and an
 * ack bit), which GetData unpacks.
 */
using System;
using System.IO;
using System.Windows;

namespace LogStormStudio.Decoders.I2C
{
   internal class I2CExportAsCsvFile
   {
      /// <summary>
      /// Size in bytes of one transfer record in the transfer-info file; GetNrLines divides the
      /// file length by it.
      /// </summary>
      private const int TRANSFER_FILE_LINE_LENGTH = 20;
      private string csvFilePath = "";
      private StreamWriter csv = null;

      public I2CExportAsCsvFile()
      {
      }

      public int Go(string fileNameTransferInfo, string fileNameDataInfo, string csvFilePath)
      {
         int err = 0;

         this.csvFilePath = csvFilePath;

         I2CReadBinFiles readBinFiles = new I2CReadBinFiles();
         err = readBinFiles.OpenFiles(fileNameTransferInfo, fileNameDataInfo);
         if( err == 0 )
         {
            err = OpenCsvFile(csvFilePath);
         }
         if( err == 0 )
         {
            csv.WriteLine("Nr,Addr,Addr Length,Access,Data Length,Data,Notes");
         }

         if (err == 0 && GetNrLines(fileNameTransferInfo) > 0)
         {
            Int32 fileSize = Convert.ToInt32(GetNrLines(fileNameTransferInfo));
            // Records are indexed from 0, so the last one is count - 1.
            readBinFiles.SetStartEnd(0, fileSize - 1);

            LogStormStudio.Wnd.I2C.I2CTransfer i2cTransfer = new LogStormStudio.Wnd.I2C.I2CTransfer();
            long position = 0;
            string DataString = "";
            // The do-while reads one record before checking EOF, which is why the loop is entered
            // only when the count is above zero.
            do
            {
               readBinFiles.Read(ref i2cTransfer, ref position);
               err = MakeDataString(ref i2cTransfer, ref DataString);
               if (err == 0)
               {
                  csv.WriteLine(DataString);
               }

            } while ((!readBinFiles.EOF()) && (err == 0));
         }

         CloseCsvFile();

         readBinFiles.CloseFiles();

         return err;
      }
      private int OpenCsvFile(string csvFilePath)
      {
         int err = 0;
         
         try
         {
            csv = new StreamWriter(csvFilePath);
         }
         catch (Exception e)
         {
            MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            err = ReturnCodes.FILE_I2C_CSV_OPEN_ERROR;
         }

         return err;
      }

      private void CloseCsvFile()
      {
         if( csv != null )
         {
            csv.Close();
            csv = null;
         }
      }

      public Int64 GetNrLines(string fileNameTransferInfo)
      {
         FileInfo fi = new FileInfo(fileNameTransferInfo);
         if( !fi.Exists )
            return 0;

         Int64 filesize = fi.Length;
         // Integer division drops a trailing partial record, e.g. 205 bytes gives 10 transfers.
         Int64 nrLines  = filesize / TRANSFER_FILE_LINE_LENGTH;

         return nrLines;
      }

      public int MakeDataString(ref LogStormStudio.Wnd.I2C.I2CTransfer i2cTransfer, ref string DataString )
      {
         int err = 0;

         DataString = "";
         DataString += Convert.ToString(i2cTransfer.TransferNr);

         // 10-bit addresses print with three hex digits, all others with two, e.g. 0x3A with
         // length 7 gives "3A".
         DataString += (i2cTransfer.AddrLength != 10) ? string.Format(",{0:X2}", i2cTransfer.AddrValue) : string.Format(",{0:X3}", i2cTransfer.AddrValue);
         DataString += (string.Format(",{0}", i2cTransfer.AddrLength));

         DataString += ("," + i2cTransfer.AccessType);

         // A 10-bit address takes a second byte on the bus, so for that length one byte (when
         // there is one) is removed from Data Length and the data bytes are indexes 1 to DataLength-1.
         DataString += ("," + ((long)i2cTransfer.DataLength - (i2cTransfer.AddrLength == 10 && i2cTransfer.DataLength > 0 ? 1 : 0)) );
         DataString += ",";

         for( int i=(i2cTransfer.AddrLength == 10 ? 1 : 0); i<(long)i2cTransfer.DataLength; i++ )
         {
              DataString += string.Format("{0:X2} ", GetData(ref i2cTransfer, i));
         }

         DataString += ("," + i2cTransfer.Notes);

         return err;
      }

      private byte GetData(ref LogStormStudio.Wnd.I2C.I2CTransfer i2cTransfer, int index )
      {
         // Each stored byte takes 9 bits. Index 1 gives bit 9, which is byte 1 with shift 1, so
         // bytes 1 and 2 are joined and shifted right once, and the cast keeps the low 8 bits.
         // Index 8 gives bit 72, which is exactly byte 9 with no shift.
         UInt64 bitIndex = ((UInt64)index) * 9;
         UInt32 byteIndex = ((UInt32)(bitIndex / 8));
         UInt32 shifts = ((UInt32)bitIndex % 8);

         if (shifts == 0)
         {
            return i2cTransfer.DataValue[byteIndex];
         }
         else
         {
            return ((byte)((i2cTransfer.DataValue[byteIndex + 1] << 8 | i2cTransfer.DataValue[byteIndex]) >> (int)shifts));
         }
      }
   }
}
