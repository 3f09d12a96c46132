/*
 * Decodes a signed 32-bit value at byte offset 4 of a message and passes it to the handler, if one
 * is set.
 */
using System;
using C5;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
	public class MsgMmrReadHandler
	{
    public delegate void Handler (Int32 Value);

		public Handler handler = null;
				
    public void Process(ref Byte[] msg)
    {
    Int32  val = BitConverter.ToInt32(msg, 4);

			if (handler != null)
			{
				handler(val);
			}
    }
	}
}
