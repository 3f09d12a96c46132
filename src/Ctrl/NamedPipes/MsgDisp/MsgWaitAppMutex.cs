using System;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
    /// <summary>
    /// Tells the handler that the core has created its crash mutex; the message has no payload.
    /// </summary>
    public class MsgWaitAppMutex
    {
        public delegate void Handler();
        public Handler handler;



        /// <summary>
        /// The delegate need to be set with a handler set before this function is used.
        /// </summary>
        public void Process(ref byte[] msg)
        {
            if (handler != null)
            {
                handler();
            }
        }
    }
}
