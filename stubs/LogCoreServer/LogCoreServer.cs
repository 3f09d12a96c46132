// Plain stand-in for LogCoreServer.exe and the LOG Storm USB device it drives (not the real
// server): it speaks the GUI's pipe protocol and simulates one device (see Device.cs). It installs
// and reads no licence keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace LogCoreServer
{
    /// <summary>
    /// Started by the GUI as "LogCoreServer T" (T = the decimal ticks value). Creates both pipes,
    /// then answers each 1024-byte command frame in order until EXIT or the end of the GUI's pipe.
    /// </summary>
    class Server
    {
        // Command IDs (byte 3 of word 0)
        private const byte CMD_EXIT_APP = 0x01;
        private const byte CMD_SCAN_DEV = 0x02;
        private const byte CMD_CONNECT_DEV = 0x03;
        private const byte CMD_START = 0x04;
        private const byte CMD_STOP = 0x05;
        private const byte CMD_MMR_ACCESS = 0x06;
        private const byte CMD_LOAD_PRJ_FILE = 0x07;
        private const byte CMD_GET_STATE = 0x0A;
        private const byte CMD_WAIT_APP_MUTEX = 0x0E;
        private const byte CMD_SET_DEBUG_MODE = 0xF0;

        // Message IDs
        public const byte MSG_EXIT = 1;
        public const byte MSG_DEV_SCAN = 2;
        public const byte MSG_DEV_CONNECT = 3;
        public const byte MSG_MMR_READ = 6;
        public const byte MSG_LOAD_PRJ_FILE = 7;
        public const byte MSG_GET_STATE = 10;
        public const byte MSG_EXT_STATE = 11;
        public const byte MSG_WAIT_APP_MUTEX = 14;

        public const int FRAME_SIZE = 1024;
        public const int PRJ_FILE_ERROR = unchecked((int)0x80060002);
        // The GUI connects within 10 s per pipe; a server nobody connects to ends by itself.
        private const int CONNECT_TIMEOUT = 30000;

        private uint ticks;
        private NamedPipeServerStream pipeGuiToApp;
        private NamedPipeServerStream pipeAppToGui;
        private object writeLock = new object();
        private Mutex appMutex;
        private Device device;
        private Dictionary<uint, uint> mmr = new Dictionary<uint, uint>();

        static int Main(string[] args)
        {
            uint ticks;

            if ((args.Length < 1) || !UInt32.TryParse(args[0], out ticks))
            {
                Console.Error.WriteLine("usage: LogCoreServer <ticks>");
                return 1;
            }

            return new Server().Run(ticks);
        }

        private int Run(uint ticks)
        {
            this.ticks = ticks;
            device = new Device(this);

            // Both pipes exist before the GUI connects; it opens GuiToApp first, then AppToGui.
            pipeGuiToApp = new NamedPipeServerStream("LogStormPipeGuiToApp_" + ticks, PipeDirection.In, 1, PipeTransmissionMode.Byte);
            pipeAppToGui = new NamedPipeServerStream("LogStormPipeAppToGui_" + ticks, PipeDirection.Out, 1, PipeTransmissionMode.Byte);

            if (!pipeGuiToApp.WaitForConnectionAsync().Wait(CONNECT_TIMEOUT) ||
                !pipeAppToGui.WaitForConnectionAsync().Wait(CONNECT_TIMEOUT))
            {
                Close();
                return 2;
            }

            byte[] cmd = new byte[FRAME_SIZE];
            bool exit = false;

            while (!exit && ReadFrame(cmd))
            {
                exit = Decode(cmd);
            }

            // EXIT or the GUI gone: end the job, release the device, the mutex and the pipes.
            device.Exit();
            Close();
            return 0;
        }

        private void Close()
        {
            if (appMutex != null)
            {
                appMutex.ReleaseMutex();
                appMutex.Dispose();
            }

            lock (writeLock)
            {
                pipeAppToGui.Dispose();
            }
            pipeGuiToApp.Dispose();
        }

        /// <summary>
        /// Reads exactly one frame. False at the end of the GUI's pipe.
        /// </summary>
        private bool ReadFrame(byte[] cmd)
        {
            int pos = 0;

            try
            {
                while (pos < FRAME_SIZE)
                {
                    int n = pipeGuiToApp.Read(cmd, pos, FRAME_SIZE - pos);
                    if (n == 0)
                    {
                        return false;
                    }
                    pos += n;
                }
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles one command; true for EXIT. Unknown commands are ignored.
        /// </summary>
        private bool Decode(byte[] cmd)
        {
            uint flags = BitConverter.ToUInt32(cmd, 0) & 0xFFFFFF;

            switch (cmd[3])
            {
                case CMD_EXIT_APP:
                    device.Exit();
                    Send(MSG_EXIT, new byte[0]);
                    return true;

                case CMD_SCAN_DEV:
                    Send(MSG_DEV_SCAN, device.Scan());
                    break;

                case CMD_CONNECT_DEV:
                    string serial = Encoding.ASCII.GetString(cmd, 4, 11);
                    Send(MSG_DEV_CONNECT, (uint)device.Connect(serial, (flags & 1) != 0));
                    break;

                case CMD_START:
                    device.Start();
                    break;

                case CMD_STOP:
                    device.Stop();
                    break;

                case CMD_MMR_ACCESS:
                    uint addr = BitConverter.ToUInt32(cmd, 4);
                    uint value;
                    if ((flags & 1) != 0)
                    {
                        mmr[addr] = BitConverter.ToUInt32(cmd, 8);
                    }
                    mmr.TryGetValue(addr, out value);
                    Send(MSG_MMR_READ, value);
                    break;

                case CMD_LOAD_PRJ_FILE:
                    int end = Array.IndexOf(cmd, (byte)0, 4);
                    string fileName = Encoding.ASCII.GetString(cmd, 4, (end < 0 ? FRAME_SIZE : end) - 4);
                    int status = ((flags & 1) != 0) ? CheckPrjFile(fileName) : device.LoadPrjFile(fileName);
                    Send(MSG_LOAD_PRJ_FILE, (uint)status);
                    break;

                case CMD_GET_STATE:
                    // State pushes are always on, so only bit 0 (state now) needs an answer.
                    if ((flags & 1) != 0)
                    {
                        Send(MSG_GET_STATE, device.State);
                    }
                    break;

                case CMD_WAIT_APP_MUTEX:
                    // Owned by this thread until exit; the GUI sees it abandoned if the server dies.
                    if (appMutex == null)
                    {
                        appMutex = new Mutex(true, "LogCoreCrashMutex_" + ticks);
                    }
                    Send(MSG_WAIT_APP_MUTEX, new byte[0]);
                    break;

                case CMD_SET_DEBUG_MODE:
                    // No reply; the simulated device has no debug modes.
                    break;
            }

            return false;
        }

        /// <summary>
        /// Syntax check only: every line that is not empty or a # comment must be a [Section] or
        /// hold '='. The reasons for a failure go to LoadPrjFile.log, where the GUI reads them.
        /// </summary>
        private int CheckPrjFile(string fileName)
        {
            List<string> errors = new List<string>();

            try
            {
                string[] lines = File.ReadAllLines(fileName);

                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();

                    if ((line.Length > 0) && !line.StartsWith("#") && !line.StartsWith("[") && (line.IndexOf('=') < 0))
                    {
                        errors.Add("Line " + (i + 1) + ": '" + lines[i] + "' is neither a [Section] nor Key = value.");
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add("Cannot read " + fileName + ": " + ex.Message);
            }

            if (errors.Count == 0)
            {
                return 0;
            }

            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ByteParadigm", "LogStormStudio");
            Directory.CreateDirectory(logDir);
            File.WriteAllLines(Path.Combine(logDir, "LoadPrjFile.log"), errors);

            return PRJ_FILE_ERROR;
        }

        public void Send(byte id, uint value)
        {
            Send(id, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Sends one frame: id &lt;&lt; 24 as word 0, the payload from byte 4, zeros after it. Called
        /// from the command loop and the job thread, so the writes share one lock. A GUI that is
        /// gone is ignored here; the command loop then sees the end of its pipe.
        /// </summary>
        public void Send(byte id, byte[] payload)
        {
            byte[] frame = new byte[FRAME_SIZE];

            frame[3] = id;
            Array.Copy(payload, 0, frame, 4, payload.Length);

            lock (writeLock)
            {
                try
                {
                    pipeAppToGui.Write(frame, 0, FRAME_SIZE);
                    pipeAppToGui.Flush();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
