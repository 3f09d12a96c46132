/*
 * Decodes a device scan reply received over the named pipe into fixed 16-entry arrays and passes
 * them to the registered handler. Process reads the device count from the header, clamps it,
 * unpacks one 20-byte record per device using memcpy for the serial number, and then invokes the
 * delegate.
 */
using System;


namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
    public class MsgDevScanHandler
    {
        public delegate void Handler(uint NrDev, byte[] Type, uint[] ID, byte[] SerNum, bool[] InUse);
        public Handler handler = null;

        public void Process(ref byte[] msg)
        {
            int NrDev;

            byte[] DevType = new byte[16];
            uint[] DevID = new uint[16];
            // Serial numbers are packed back to back, 11 bytes per device, so device i occupies
            // bytes i*11 to i*11+10.
            byte[] DevSerNum = new byte[11 * 16];
            bool[] DevInUse = new bool[16];


            if (msg == null || msg.Length < 8) NrDev = 0;
            else NrDev = System.BitConverter.ToInt32(msg, 4);

            if (NrDev < 0) NrDev = 0;
            else
            {
                // Limit the count to the array capacity and to the records present in the message
                if (NrDev > DevType.Length) NrDev = DevType.Length;
                // Each record is 20 bytes after the 8-byte header; a 68-byte message gives
                // (68-8)/20 = 3 records, and a partial trailing record is ignored.
                int recordsInMsg = (msg.Length - 8) / (8 + 4 + 8);
                if (NrDev > recordsInMsg) NrDev = recordsInMsg;

                for (int i = 0; i < NrDev; i++)
                {
                    //--------        8 bytes  ---- ----------   n * 20 bytes   ----------------
                    //| Command | Nr of Devs | Dev Type + In Use | ID | Serial Number |
                    //--------   ---- ----------   ---- ----------   ---- ----------   ----------------

                    DevType[i] = msg[8 + (i * (8 + 4 + 8))];
                    DevID[i] = System.BitConverter.ToUInt32(msg, 8 + 4 + (i * (8 + 4 + 8)));
                    memcpy(ref DevSerNum, i * 11, ref msg, 8 + 8 + (i * (8 + 4 + 8)), 11);
                    // Bit 7 of the fourth byte of each record carries the in-use flag.
                    DevInUse[i] = ((msg[8 + 3 + (i * (8 + 4 + 8))]) & 0x80) == 0x80;
                }
            }

            // Entries past NrDev keep their default zero or false values.
            if (handler != null) handler((uint)NrDev, DevType, DevID, DevSerNum, DevInUse);
        }

        void memcpy(ref byte[] Dst, int DstPos, ref byte[] Src, int SrcPos, int Len)
        {
            for (uint i = 0; i < Len; i++)
            {
                Dst[DstPos + i] = Src[SrcPos + i];
            }
        }
    }
}
