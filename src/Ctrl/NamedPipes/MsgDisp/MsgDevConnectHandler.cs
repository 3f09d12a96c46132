/*
 * Reads a 32-bit status from byte offset 4 of a device-connect message and passes it to the
 * subscribed handler, if any.
 */
using System;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
  public class MsgDevConnectHandler
  {

    public delegate void Handler(int Status);
    public Handler handler = null;

    public void Process(ref byte[] msg)
    {
      int Status;

    
      Status = BitConverter.ToInt32(msg, 4);

      if (handler != null)
      {
        handler(Status);
      }

    }

  }
}
