/*
 * Reads I2C transfers from two binary files: fixed-size records in a transfer-info file, each
 * pointing into a data file by offset and length. Callers open both files, set an inclusive record
 * range, call Read until EOF reports true, then close the files. The record cursor _lineNr and the
 * stream position of fst advance together, so Read relies on SetStartEnd having placed both.
 */
using System;
using System.IO;

using LogStormStudio.Wnd.I2C;

namespace LogStormStudio.Decoders.I2C
{
    class I2CReadBinFiles
    {
      /// <summary>
      /// Each record holds five 4-byte fields: skipped, info, data offset, data length, skipped. A
      /// 205-byte file therefore counts as 10 records.
      /// </summary>
      private const int TRANSFER_FILE_LINE_LENGTH = 20;

      private byte[] _TmpData = new byte[4];
      /// <summary>
      /// Index of the last record read; SetStartEnd puts it one below the start, so the first Read
      /// lands on the start record.
      /// </summary>
      private long _lineNr = -1;

      private String fileNameTransferInfo;
      private String fileNameDataInfo;
      private FileStream fst;
      private FileStream fsd;

      private long startLine;
      private long endLine;

      private UInt32 _TmpTransferInfo;

      private UInt32 _TmpDataOffset;

      private UInt32 _TmpDataLength;

      private Int64 NrOfLines;

      /// <summary>
      /// Opens both files read-only while allowing other handles to keep reading and writing them.
      /// Returns 0, or the error code if an IOException occurs.
      /// </summary>
      public int OpenFiles(String fileNameTransferInfo, String fileNameDataInfo)
      {
        this.fileNameTransferInfo = fileNameTransferInfo;
        this.fileNameDataInfo = fileNameDataInfo;

        try
        {
          fst = new FileStream(fileNameTransferInfo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          fsd = new FileStream(fileNameDataInfo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          NrOfLines = GetNrLines(fileNameTransferInfo);
        }
        catch (IOException)
        {
          return unchecked((int)0x80021001);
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

      /// <summary>
      /// Must be called after OpenFiles and before Read. For example, startLine 4 puts the stream
      /// at byte 80.
      /// </summary>
      public void SetStartEnd(long startLine, long endLine)
      {
        this.startLine = startLine;
        this.endLine = endLine;

        _lineNr = startLine - 1;
        fst.Position = startLine * TRANSFER_FILE_LINE_LENGTH;
      }

      /// <summary>
      /// Skips the first field, reads info, offset and length, then skips the last field, which
      /// leaves the stream at the start of the next record.
      /// </summary>
      public int Read(ref I2CTransfer i2cTransfer, ref long lineNr)
      {
 
        try
        {
          _lineNr += 1;    
          fst.Position += _TmpData.Length;

          fst.Read(_TmpData, 0, _TmpData.Length);
  
          try
          {
            _TmpTransferInfo = BitConverter.ToUInt32(_TmpData, 0);
          }
          catch (FormatException)
          {
            return ReturnCodes.FILE_I2C_TRANSFER_INFO_STRING_FORMAT_ERROR;
          }

          fst.Read(_TmpData, 0, _TmpData.Length);

          try
          {
            _TmpDataOffset = BitConverter.ToUInt32(_TmpData, 0);
          }
          catch (FormatException)
          {
            return ReturnCodes.FILE_I2C_DATA_OFFSET_STRING_FORMAT_ERROR;
          }
   
          // A short read means the record lies past the end of the file.
          if (fst.Read(_TmpData, 0, _TmpData.Length) != _TmpData.Length)
            return ReturnCodes.FILE_I2C_TRANSFER_READ_ERROR;

          try
          {
            _TmpDataLength = BitConverter.ToUInt32(_TmpData, 0);
          }
          catch (FormatException)
          {
            return ReturnCodes.FILE_I2C_DATA_LENGTH_STRING_FORMAT_ERROR;
          }

          fst.Position += _TmpData.Length;

          // Transfer numbers are 1-based, so record 0 is transfer 1.
          i2cTransfer.TransferNr = Convert.ToUInt32(_lineNr) + 1;
          
          DecodeInfoField(_TmpTransferInfo, ref i2cTransfer);
          
          // DataLength keeps the count of data bytes, while _TmpDataLength becomes the stored size
          // in bytes. For example, 3 data bytes take 27 bits, and (27 + 7) / 8 gives 4 stored
          // bytes.
          i2cTransfer.DataLength = _TmpDataLength;  

          // 8 bits data + 1 bit extra ACK/NAK

          _TmpDataLength = (uint)((_TmpDataLength * 9UL + 7) / 8);

          // Get the data
          i2cTransfer.DataValue = new byte[_TmpDataLength];

          // The offset is an absolute byte position in the data file; a short read of the packed
          // data returns an error.
          fsd.Position = _TmpDataOffset;
          if (fsd.Read(i2cTransfer.DataValue, 0, (int)_TmpDataLength) != _TmpDataLength)
            return ReturnCodes.FILE_I2C_DATA_READ_ERROR;

          // For a 10-bit address the low address byte comes from the first data byte, if any.
          if (i2cTransfer.AddrLength == 10 && i2cTransfer.DataLength > 0)
          {
            i2cTransfer.AddrValue = Make10BitAddr(i2cTransfer.AddrValue, i2cTransfer.DataValue[0]);
          }

          i2cTransfer.DataPreview = MakeDataField(ref i2cTransfer);

          lineNr = _lineNr;
        }
        catch (IOException)
        {
          return unchecked((int)0x80021001);
        }

        return 0;
      }

      /// <summary>
      /// Compares for equality, so endLine is inclusive. For example, start 4 and end 6 take three
      /// reads.
      /// </summary>
      public Boolean EOF()
      {
        return _lineNr == endLine;
      }

      /// <summary>
      /// A missing file counts as 0 records, and integer division ignores a partial trailing
      /// record.
      /// </summary>
      private Int64 GetNrLines(String fileNameTransferInfo)
      {
        System.IO.FileInfo fi = new System.IO.FileInfo(fileNameTransferInfo);
        if (fi.Exists == false)
        {
          return 0;
        }
        else
        {
          return fi.Length / TRANSFER_FILE_LINE_LENGTH;
        }
      }

      /// <summary>
      /// Bit layout: bit 16 is a start rather than a repeated start, bits 9-15 are the address, bit
      /// 8 is read, bit 7 marks the access type as valid, bit 4 is a stop, and bits 24-31 are an
      /// error code. An address matching 11110xx (for example 0x79 &amp; 0x7C = 0x78) marks 10-bit
      /// addressing.
      /// </summary>
      private void DecodeInfoField(UInt32 rawInfo, ref I2CTransfer i2cTransfer)
      {

        i2cTransfer.StartConditionType = (rawInfo & 0x10000) != 0 ? "Start" : "Repeated Start";

        i2cTransfer.AddrValue = (short)((rawInfo >> 9) & 0x7F);
        i2cTransfer.AddrLength = (short)(i2cTransfer.AddrValue & 0x7C) == 0x78 ? (byte)10 : (byte)7;
         
        i2cTransfer.AccessTypeValid = (rawInfo & 0x80) == 0 ? false : true;
        i2cTransfer.AccessType = (rawInfo & 0x100) != 0 ? "Read" : "Write";

        i2cTransfer.StopCondition = (rawInfo & 0x10) != 0 ? "Yes" : "No";

        switch (rawInfo >> 24 & 0xFF)
        {
          case 0x01: i2cTransfer.Notes = "Error: Unexpected start condition."; break;
          case 0x02: i2cTransfer.Notes = "Error: Unexpected stop condition."; break;
          case 0x03: i2cTransfer.Notes = "Error: Unexpected clock transition."; break;
          default: i2cTransfer.Notes = ""; break;
        }
      }

      /// <summary>
      /// The two low bits of the 7-bit field become bits 8-9 of the address. For example, 0x79 with
      /// data byte 0x34 gives 0x134.
      /// </summary>
      private Int16 Make10BitAddr(Int16 sevenBitAddr, byte firstDataByte)
      {
        return (Int16)((sevenBitAddr & 3) << 8 | firstDataByte);
      }

      /// <summary>
      /// Shows up to 8 data bytes in hex. For a 10-bit address the first byte holds the address, so
      /// it is skipped. "..." is appended when there are more than 8 bytes.
      /// </summary>
      private String MakeDataField(ref I2CTransfer i2cTransfer)
      {
        UInt32 length = 8;
        String str = "";

        if (i2cTransfer.DataLength < length) length = i2cTransfer.DataLength;

        int offset = i2cTransfer.AddrLength == 10 ? 1 : 0;
        for (int i = 0; i < length; i++)
        {
          if ((offset + i) >= i2cTransfer.DataLength) break;
          str += String.Format("{0:X2} ", GetData(ref i2cTransfer, offset + i));
        }

        if (i2cTransfer.DataLength > 8) str += "...";

        return str;
      }

      /// <summary>
      /// Byte i starts at bit 9 * i of the packed data. For example, index 1 starts at bit 9, so
      /// bytes 1 and 2 are joined and shifted right by 1. The byte cast drops the ninth bit of each
      /// slot.
      /// </summary>
      private byte GetData(ref I2CTransfer i2cTransfer, int index)
      {
      
        UInt64 bitIndex = (ulong)index * 9;
        UInt32 byteIndex = (uint)(bitIndex / 8);
        UInt32 rest = (uint)bitIndex % 8;

        // is there a 1-bit left shift required?
        if (rest == 0)
        {
          return i2cTransfer.DataValue[byteIndex];
        }
        else
        {
          return (byte)(((i2cTransfer.DataValue[byteIndex + 1] << 8 | i2cTransfer.DataValue[byteIndex]) >> (byte)rest));
        }

      }
    }
}
