/*
 * Runs a background thread that reads messages from the named pipe and dispatches each to a
 * handler by the id in its fourth byte. The handler objects are created in the constructor before
 * the thread starts, and their Process methods run on that thread, not on the UI thread. Reading
 * stops after an exit message, an unreadable message or a nonzero return code; StopMsgThread only
 * waits for that to happen and sends no signal of its own.
 */
using System;
using System.Linq;
using System.Threading;

namespace LogStormStudio.Ctrl.NamedPipes.MsgDisp
{
    public class MsgDisp
    {
		/*Messages Id*/
		private const byte MSG_DEV_EXIT = 1;
		private const byte MSG_DEV_SCAN_ID = 2;
		private const byte MSG_DEV_CONNECT_ID = 3;
		private const byte MSG_MMR_READ_ID = 6;
		private const byte MSG_LOAD_PRJ_FILE = 7;
		private const byte MSG_GET_STATE = 10;
		private const byte MSG_EXT_STATE = 11;
		private const byte MSG_WAIT_APP_MUTEX = 14;

		private const byte APP_EXT_STATE = 128;

        NamedPipes _np;
        bool AppExit;
        Thread msgThread;

        /*Will receive the messages*/
        public MsgDevScanHandler msgDevScanHandler;
        public MsgDevConnectHandler msgDevConnectHandler;
        public MsgMmrReadHandler msgMmrReadHandler;
        public MsgLoadPrjFile msgLoadPrjFileHandler;
        public MsgGetStateHandler msgGetStateHandler;
        public MsgExtStateHandler msgExtStateHandler;
        public MsgMsgErrHandler msgMsgErrHandler;
		public MsgWaitAppMutex msgWaitAppMutex;

        /// <summary>
        /// Returns 0 when the message was handled or was the exit message; the ref AppExit is the
        /// caller's flag, so setting it here ends ReadMsg's loop.
        /// </summary>
        public int MsgIdDecoder(ref byte[] msg, ref bool AppExit)
        {
            int ret = 0;

            byte MsgId;
            try
            {
                // The header is written least-significant byte first with the id in its top byte,
                // so the id sits at byte 3; on a little-endian machine ToChar puts byte 3 in the
                // low half and the cast keeps it. A header of 0x0B000000 gives id 11.
                MsgId = (byte)BitConverter.ToChar(msg, 3);
            }
            catch(Exception)
            {
                // ToChar throws when the buffer is null or too short to hold bytes 3 and 4; this
                // is treated as the end of input.
                AppExit = true;
                return ReturnCodes.PIPE_RX_EMPTY_MSG;
            }
            MsgId = (byte)((uint)MsgId & 0xff);

            switch(MsgId)
            {
                case MSG_DEV_EXIT:
                    AppExit = true;
                    break;

                case MSG_DEV_SCAN_ID:
                    this.msgDevScanHandler.Process(ref msg);
                    break;

                case MSG_DEV_CONNECT_ID:
                    this.msgDevConnectHandler.Process(ref msg);
                    break;

                case MSG_MMR_READ_ID:
                    this.msgMmrReadHandler.Process(ref msg);
                    break;
                    
				case MSG_LOAD_PRJ_FILE:
					this.msgLoadPrjFileHandler.Process(ref msg);
					break;

				case MSG_GET_STATE:
					this.msgGetStateHandler.Process(ref msg);
					break;

				case MSG_EXT_STATE:
					this.msgExtStateHandler.Process(ref msg);
					break;

				case MSG_WAIT_APP_MUTEX:
					this.msgWaitAppMutex.Process(ref msg);
					break;

                default:
                    ret = ReturnCodes.PIPE_RX_INVALID_MSGID; 
                    break;
            }

            return ret;
        }

        public MsgDisp(ref NamedPipes np)
        {
            _np = np;

            // Handlers are assigned before the read thread starts, so a message never reaches a
            // null handler.
            if(this.msgDevScanHandler == null)
                this.msgDevScanHandler = new MsgDevScanHandler();

            if(this.msgDevConnectHandler == null)
                this.msgDevConnectHandler = new MsgDevConnectHandler();

            if(this.msgMmrReadHandler == null)
                this.msgMmrReadHandler = new MsgMmrReadHandler();

            if(this.msgLoadPrjFileHandler == null)
                this.msgLoadPrjFileHandler = new MsgLoadPrjFile();

            if(this.msgGetStateHandler == null)
                this.msgGetStateHandler = new MsgGetStateHandler();

            if(this.msgExtStateHandler == null)
                this.msgExtStateHandler = new MsgExtStateHandler();

            if(this.msgMsgErrHandler == null)
                this.msgMsgErrHandler = new MsgMsgErrHandler();

			if (this.msgWaitAppMutex == null)
				this.msgWaitAppMutex = new MsgWaitAppMutex();

            msgThread = new Thread(this.ReadMsg);
            msgThread.IsBackground = true;
            msgThread.Start();
        }

        public void ReadMsg()
        {
            int err = 0;
            // One receive buffer is reused for every message; handlers get it by ref, and the next
            // Read overwrites it once Process returns.
            byte[] recBuf = new byte[1024];

            // Ends when an exit message sets AppExit or when Read or MsgIdDecoder returns a
            // nonzero code; that code is not passed on.
            while(!AppExit && err == 0)
            {
                err = _np.Read(ref recBuf);
                if(err == 0)
                    err = MsgIdDecoder(ref recBuf, ref AppExit);
            }
        }

        public bool StopMsgThread()
        {
            bool msgThreadEnded = false;
            const int time2Wait = 3000;

            // Waits up to 3 s. A false return means the thread did not end; it is a background
            // thread, so it does not keep the process alive.
            msgThreadEnded = msgThread.Join(time2Wait);

            return msgThreadEnded;
        }
    }
}
