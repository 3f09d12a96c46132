/*
 * Decodes an unsigned 32-bit error code at byte offset 4 of a message and passes it to the
 * handler, if one is set.
 */
using System;
using C5;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
	public class MsgMsgErrHandler
	{
    public delegate void Handler (UInt32 Err);

		public Handler handler = null;
				
    public void Process(ref Byte[] msg)
    {
    UInt32  error = BitConverter.ToUInt32(msg, 4);

			if (handler != null)
			{
				handler(error);
			}
    }
	}
}
