/*
 * Talks to a local program over two one-way named pipes. One pipe sends to the program and one
 * receives from it, and both are named with a tick value that must match the server side. Init
 * opens both client ends and wraps them in a BinaryWriter and a BinaryReader. Write and Read can
 * only be used after that. They move raw bytes and report pipe errors as ReturnCodes values, with
 * 0 meaning success. DeInit closes and nulls everything so that Init can run again.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Windows;

namespace LogStormStudio.Ctrl.NamedPipes
{
    public class NamedPipes
    {
        private NamedPipeClientStream pipeGuiToApp;
        private NamedPipeClientStream pipeAppToGui;

        private BinaryWriter wrt;
        private BinaryReader rdr;

        public int Init(uint Ticks)
        {
            return OpenClient(Ticks);
        }

        //------------------------------------

        public void DeInit() 
        {
            // Closes the writer and reader before the pipes. Each step is null-checked, so DeInit
            // can run repeatedly or after an Init that stopped partway.
            if (wrt != null)
            {
                wrt.Close();
                wrt = null;
            }

            if (rdr != null)
            {
                rdr.Close();
                rdr = null;
            }

            if (pipeGuiToApp != null) 
            {
                pipeGuiToApp.Close();
                pipeGuiToApp = null;
            }

            if (pipeAppToGui != null)  
            {
                pipeAppToGui.Close();
                pipeAppToGui = null;
            }
        }

        //------------------------------------

        public int Write(byte[] buffer)
        {
            // Only IOException becomes PIPE_TX_ERR. wrt is set only by a successful Init.
            try
            {
                wrt.Write(buffer);
            }
            catch (System.IO.IOException)
            {
                return ReturnCodes.PIPE_TX_ERR;
            }

            return 0;
        }

        //------------------------------------

        public int Read(ref byte[] buffer)
        {
            try
            {
                // ReadBytes waits for 1024 bytes and returns fewer only when the stream ends,
                // possibly none. The caller's array is replaced, not filled. Any exception, not
                // just an I/O one, maps to PIPE_RX_ERR.
                buffer = rdr.ReadBytes(1024);
            }
            catch (System.Exception)
            {
                return ReturnCodes.PIPE_RX_ERR;
            }

            return 0;
        }

        //------------------------------------

        private int OpenClient(uint Ticks)
        {
            // If either pipe is still set, an earlier Init has not been undone by DeInit.
            if (pipeGuiToApp != null)
            {
                return ReturnCodes.PIPE_ALREADY_OPEN;
            }


            if (pipeAppToGui != null)
            {
                return ReturnCodes.PIPE_ALREADY_OPEN;
            }


            // "." means the local machine. The name must equal the one the serving program created
            // for the same Ticks value.
            pipeGuiToApp = new NamedPipeClientStream(
                ".", "LogStormPipeGuiToApp_" + Ticks, PipeDirection.Out);

            try
            {
                // Waits up to 10000 ms. Any failure, not only a timeout, is reported as
                // PIPE_CONNECTION_TIMEOUT.
                pipeGuiToApp.Connect(10000);
            }
            catch (System.Exception)
            {
                pipeGuiToApp.Close();
                pipeGuiToApp = null;
                return ReturnCodes.PIPE_CONNECTION_TIMEOUT;
            }


            pipeAppToGui = new NamedPipeClientStream(
                ".", "LogStormPipeAppToGui_" + Ticks, PipeDirection.In);

            try
            {
                pipeAppToGui.Connect(10000);
            }
            catch (System.Exception)
            {
                // pipeGuiToApp stays open on this path, so DeInit is needed before a retry.
                // Without it, Init returns PIPE_ALREADY_OPEN.
                pipeAppToGui.Close();
                pipeAppToGui = null;
                return ReturnCodes.PIPE_CONNECTION_TIMEOUT;
            }

            wrt = new BinaryWriter(pipeGuiToApp);
            rdr = new BinaryReader(pipeAppToGui);


            return 0;
        }
    }
}
