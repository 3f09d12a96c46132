using System;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
    /// <summary>
    /// Reads a 32-bit status from a pipe message and passes it to the handler.
    /// </summary>
    public class MsgGetStateHandler
    {
        public delegate void Handler(UInt32 Status);
        public Handler handler;



        /// <summary>
        /// The delegate need to be set with a handler set before this function is used.
        /// </summary>
        public void Process(ref byte[] msg)
        {
            // The status is the four bytes at offset 4, in the machine's byte order; a message
            // shorter than 8 bytes throws.
            UInt32 status = BitConverter.ToUInt32(msg, 4);
            if (handler != null)
            {
                handler(status);
            }
        }
    }
}
