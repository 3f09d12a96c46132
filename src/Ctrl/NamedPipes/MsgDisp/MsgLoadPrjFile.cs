using System;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
  public class MsgLoadPrjFile
  {

    public delegate void Handler(bool Success);
    public Handler handler = null;

    /// <summary>
    /// The status is the 32-bit value after a 4-byte header; NO_ERR means the project file was
    /// accepted.
    /// </summary>
    public void Process(ref byte[] msg)
    {
      int Status;

    
      Status = BitConverter.ToInt32(msg, 4);

      if (handler != null)
      {
        handler(Status == ReturnCodes.NO_ERR);
      }

    }

  }
}
