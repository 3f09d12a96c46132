/*
 * Packs decoded I2C data bytes and their acknowledge bits into a continuous stream of 9-bit groups
 * and writes it byte by byte to an I2CFileData. AddDataBit sets bits of the current byte, and
 * SetAck adds that byte plus its ack bit to a 16-bit cache, writing out every full byte.
 * TransferDone writes any leftover bits as one last byte, resets the state and counts the
 * transfer. If SwitchFile was called, TransferDone then moves output to the next file.
 */
namespace LogStormStudio.Decoders.I2C
{
   class I2CDataInfo
   {
      //
      // One "I2C transfer" is defined as the sequence:
      // S AD W A <data bytes w/ optional A bits> P
      //

      private I2CFileData i2cFileData;

      //
      // Extracted data

      private byte   Data;
      
      private ushort Cache;
      private byte   CacheLevel;

      private byte Ack;

      private uint   TransferNr = 1;

      private bool   switchFile;

      public I2CDataInfo(ref I2CFileData i2cFileData)
      {
         this.i2cFileData = i2cFileData;
         Clear();
      }

      public void Clear()
      {
         Data  = 0;

         Cache = 0;
         CacheLevel = 0;

         Ack = 0;
      }

      public void AddDataBit(byte bitVal, byte pos)
      {
         if( bitVal == 1 )
         {
            // Bits are only ever OR-ed in, so Data must be zero before each new byte; AddToCache
            // resets it after moving the byte into the cache.
            Data |= (byte)(1<<pos);
         }
      }

      public void SetAck(byte bitVal)
      {
         Ack = bitVal;

         Save();
      }

      public void SwitchFile()
      {
         switchFile = true;
      }

      private void AddToCache()
      {
         // The byte goes in at the current fill level and its ack bit just above it. Example: at
         // level 0 the data fills bits 0-7 and the ack bit 8, giving level 9; Save writes one
         // byte, leaving level 1. The next byte then fills bits 1-8 and its ack bit 9. Save always
         // brings the level back below 8, so at most 7 + 9 = 16 bits are held and the ushort does
         // not overflow.
         Cache |= (ushort)(Data * (ushort)(1 << CacheLevel));
         CacheLevel += 8;
         Data = 0;

         Cache |= (ushort)(Ack * (ushort)(1 << CacheLevel));
         CacheLevel++;
      }

      private byte GetByteFromCache()
      {
         byte data = (byte)(Cache & 0xFF);
         Cache = (ushort)(Cache >> 8);

         CacheLevel -= 8;

         return data;
      }

      private int Save()
      {
         int err = 0;

         AddToCache();

         while (CacheLevel >= 8)
         {
            i2cFileData.Write(GetByteFromCache());
         }

         return err;
      }

      public int TransferDone()
      {
         int err = 0;

         if (CacheLevel != 0)
         {
            i2cFileData.Write(GetByteFromCache());
         }

         Clear();

         TransferNr++;

         if (switchFile)
         {
            err = i2cFileData.NextFile(TransferNr);
            switchFile = false;
         }

         return err;
      }

      public int Done()
      {
         return TransferDone();
      }
   }
}
