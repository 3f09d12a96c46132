// Plain stand-in for the LOG Storm USB device behind LogCoreServer.exe (not the real device): one
// simulated device whose job writes a counter over the 20 probes into the run folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace LogCoreServer
{
    /// <summary>
    /// The simulated device, the loaded project's [LogCfg] settings and the job thread that pushes
    /// the states (MSG 10) and writes .sts/.dat/.run/.ofw.
    /// </summary>
    class Device
    {
        private const string SERIAL = "LS000000001";
        private const uint DEVICE_ID = 1;
        private const int DEV_NOT_FOUND = unchecked((int)0x80060001);

        // State word: bits 0-7 state, 0x100 files updated, bits 16-31 overflows (always 0 here)
        private const uint STATE_IDLE = 0;
        private const uint STATE_PREFETCH = 1;
        private const uint STATE_WAIT_START = 2;
        private const uint STATE_RUNNING = 3;
        private const uint STATE_POSTFETCH = 4;
        private const uint STATE_DOWNLOADING = 5;
        private const uint STATUS_FILE_UPDATED = 0x100;

        // Samples of a job that is not "till stopped"
        private const ulong NR_OF_SAMPLES = 10000;
        // Pause after each state, so that the GUI shows it
        private const int STATE_DELAY = 300;

        private Server server;
        private bool connected;

        private string outputDir;
        private string projectName;
        private ulong splitSize;
        private bool tillStopped;
        private bool externalClock;

        private Thread jobThread;
        private volatile bool stopJob;
        private volatile uint state = STATE_IDLE;

        public Device(Server server)
        {
            this.server = server;
        }

        public uint State
        {
            get { return state; }
        }

        /// <summary>
        /// MSG 2 payload: count 1, then one 20-byte record (type 0 = USB, bit 7 of byte 3 = in use,
        /// ID, 11 serial chars).
        /// </summary>
        public byte[] Scan()
        {
            byte[] payload = new byte[4 + 20];

            payload[0] = 1;
            payload[4 + 3] = (byte)(connected ? 0x80 : 0);
            Array.Copy(BitConverter.GetBytes(DEVICE_ID), 0, payload, 4 + 4, 4);
            Encoding.ASCII.GetBytes(SERIAL, 0, SERIAL.Length, payload, 4 + 8);

            return payload;
        }

        /// <summary>
        /// 0 for the simulated serial, a negative code for any other. Never 1: no licence key is
        /// written to the device. The supply voltage does not matter to the simulation.
        /// </summary>
        public int Connect(string serial, bool connect)
        {
            if (serial != SERIAL)
            {
                return DEV_NOT_FOUND;
            }

            connected = connect;

            return 0;
        }

        /// <summary>
        /// Remembers the project: output folder = path without extension, project name = file name
        /// without extension, and from [LogCfg] SplitSize (default 1 Ms), LoggingType (Stopped or a
        /// fixed length) and ClockSource.
        /// </summary>
        public int LoadPrjFile(string fileName)
        {
            string[] lines;

            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (Exception)
            {
                return Server.PRJ_FILE_ERROR;
            }

            splitSize = 1000000;
            tillStopped = false;
            externalClock = false;

            bool logCfg = false;
            foreach (string line in lines)
            {
                string str = line.Trim();
                int eq = str.IndexOf('=');

                if (str.StartsWith("["))
                {
                    logCfg = (str == "[LogCfg]");
                }
                else if (logCfg && !str.StartsWith("#") && (eq > 0))
                {
                    string[] values = str.Substring(eq + 1).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (values.Length == 0)
                    {
                        continue;
                    }

                    switch (str.Substring(0, eq).Trim())
                    {
                        case "LoggingType":
                            tillStopped = (values[0] == "Stopped");
                            break;

                        case "ClockSource":
                            externalClock = (values[0] == "External");
                            break;

                        case "SplitSize":
                            if (!UInt64.TryParse(values[0], out splitSize) || (splitSize == 0))
                            {
                                return Server.PRJ_FILE_ERROR;
                            }
                            string unit = (values.Length > 1) ? values[1] : "Ms";
                            splitSize *= (unit == "Ks") ? 1000UL : (unit == "Gs") ? 1000000000UL : 1000000UL;
                            break;
                    }
                }
            }

            outputDir = Path.ChangeExtension(fileName, null);
            projectName = Path.GetFileNameWithoutExtension(fileName);

            return 0;
        }

        /// <summary>
        /// Without a connected device or a loaded project the job ends at once (state 1, then 0).
        /// </summary>
        public void Start()
        {
            if ((jobThread != null) && jobThread.IsAlive)
            {
                return;
            }

            if (!connected || (outputDir == null))
            {
                Push(STATE_PREFETCH);
                Push(STATE_IDLE);
                return;
            }

            stopJob = false;
            jobThread = new Thread(Job);
            jobThread.Start();
        }

        public void Stop()
        {
            stopJob = true;
        }

        /// <summary>
        /// Ends a running job and releases the device.
        /// </summary>
        public void Exit()
        {
            stopJob = true;
            if (jobThread != null)
            {
                jobThread.Join();
            }
            connected = false;
        }

        private void Push(uint word)
        {
            state = word;
            server.Send(Server.MSG_GET_STATE, word);
        }

        private void PushAndWait(uint word)
        {
            Push(word);
            Thread.Sleep(STATE_DELAY);
        }

        /// <summary>
        /// Sample i = i &amp; 0xFFFFF, one .dat line each ("R---" on the first, "----" after), a new
        /// split file every splitSize samples; NR_OF_SAMPLES samples, or until STOP when logging
        /// till stopped.
        /// </summary>
        private void Job()
        {
            PushAndWait(STATE_PREFETCH);
            PushAndWait(STATE_WAIT_START);

            if (externalClock)
            {
                // The simulated device has no external clock: report it; the GUI answers STOP.
                server.Send(Server.MSG_EXT_STATE, 1);
                while (!stopJob)
                {
                    Thread.Sleep(10);
                }
                Push(STATE_IDLE);
                return;
            }

            PushAndWait(STATE_RUNNING);

            Stopwatch time = Stopwatch.StartNew();
            string runDir = Path.Combine(outputDir, "Run_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            Directory.CreateDirectory(runDir);

            ulong sample = 0;
            uint fileNr = 1;
            WriteStatus(runDir, time, sample, fileNr);
            StreamWriter dat = NewSplitFiles(runDir, fileNr);
            Push(STATE_RUNNING | STATUS_FILE_UPDATED);

            while (!stopJob && (tillStopped || (sample < NR_OF_SAMPLES)))
            {
                if ((sample > 0) && ((sample % splitSize) == 0))
                {
                    dat.Close();
                    fileNr++;
                    dat = NewSplitFiles(runDir, fileNr);
                }

                dat.Write(((uint)sample & 0xFFFFF).ToString("X5") + " " + ((sample == 0) ? "R---" : "----") + "\r\n");
                sample++;

                if (tillStopped && ((sample % 1000) == 0))
                {
                    dat.Flush();
                    Thread.Sleep(100);
                }
            }
            dat.Close();

            if (!stopJob)
            {
                PushAndWait(STATE_POSTFETCH);
            }
            PushAndWait(STATE_DOWNLOADING);
            WriteStatus(runDir, time, sample, fileNr);
            Push(STATE_IDLE | STATUS_FILE_UPDATED);
        }

        /// <summary>
        /// Creates split file n: the .dat (returned for writing), the .run (one record, line 0 run
        /// 1, in file 1 only) and an empty .ofw. Readers may open them at any time.
        /// </summary>
        private StreamWriter NewSplitFiles(string runDir, uint fileNr)
        {
            string name = Path.Combine(runDir, projectName + "_" + fileNr);
            byte[] runRecord = new byte[10];

            if (fileNr == 1)
            {
                runRecord[4] = 1;
            }
            WriteFile(name + ".run", (fileNr == 1) ? runRecord : new byte[0]);
            WriteFile(name + ".ofw", new byte[0]);

            return new StreamWriter(new FileStream(name + ".dat", FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.ASCII);
        }

        private void WriteStatus(string runDir, Stopwatch time, ulong samples, uint outputFiles)
        {
            string text = "[Status]\r\n" +
                "Time = " + time.Elapsed.ToString(@"hh\:mm\:ss") + "\r\n" +
                "Samples = " + samples + "\r\n" +
                "Runs = 1\r\n" +
                "Overflows = 0\r\n" +
                "OutputFiles = " + outputFiles + "\r\n";

            WriteFile(Path.Combine(runDir, projectName + ".sts"), Encoding.ASCII.GetBytes(text));
        }

        private void WriteFile(string fileName, byte[] data)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                file.Write(data, 0, data.Length);
            }
        }
    }
}
