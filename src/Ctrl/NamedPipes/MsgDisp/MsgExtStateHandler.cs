/*
 * Reads a 32-bit state from byte offset 4 of a message and passes it to any registered handler.
 */
using System;


namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
    public class MsgExtStateHandler
	{
		public delegate void Handler(UInt32 State);
		public Handler  handler;

		public void Process(ref byte[] msg)
		{
			UInt32 State = BitConverter.ToUInt32(msg, 4);

			// notify subscribers
			if (handler != null)
			{
				handler(State);
			}
		}
    }
}
