/*
 * Runs the LogCoreServer program as a child process per test and talks to it over the GUI's own
 * NamedPipes and MsgDisp, both tied to one shared ticks value. Link starts the server, opens the
 * pipes, queues pushed state words and frames commands; in Dispose it asks a live server to exit,
 * waits up to 5 s before killing it and deletes the temp folder. MsgDisp handlers only add to
 * BlockingCollections, and Take waits at most 10 s per message, so a silent server fails the test
 * instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;
using LogStormStudio.Ctrl.OutputFiles;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// The LogCoreServer stand-in started on a fresh ticks value, joined to the GUI's NamedPipes and
    /// MsgDisp as MainCtrl joins them (gaps.md E1, F). CmdEnc reads the WPF main window in its
    /// constructor, so the commands are framed here as CmdEnc frames them.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// Command IDs, placed in the top byte of a frame's first word.
        /// </summary>
        private const byte CMD_EXIT_APP = 0x01;
        private const byte CMD_SCAN_DEV = 0x02;
        private const byte CMD_CONNECT_DEV = 0x03;
        private const byte CMD_START = 0x04;
        private const byte CMD_STOP = 0x05;
        private const byte CMD_LOAD_PRJ_FILE = 0x07;
        private const byte CMD_WAIT_APP_MUTEX = 0x0E;

        /// <summary>
        /// The serial number scans report for the simulated device; connecting with any other text
        /// fails.
        /// </summary>
        private const string SERIAL = "LS000000001";

        // One server with the GUI's pipe ends, in a temp folder that is also its APPDATA.
        private class Link : IDisposable
        {
            /// <summary>
            /// Only the low 32 bits of the tick count; the same value goes to the server argument,
            /// to Init and into the crash mutex name, so both sides meet on the same names.
            /// </summary>
            public uint ticks = (uint)DateTime.Now.Ticks;
            public string dir = Path.Combine(Path.GetTempPath(), "ServerTests_" + Guid.NewGuid().ToString("N"));
            public Process server;
            public LogStormStudio.Ctrl.NamedPipes.NamedPipes namedPipes = new LogStormStudio.Ctrl.NamedPipes.NamedPipes();
            public MsgDisp msgDisp;
            public BlockingCollection<uint> states = new BlockingCollection<uint>();

            public Link()
            {
                Directory.CreateDirectory(dir);
                ProcessStartInfo startInfo = new ProcessStartInfo("dotnet");
                startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LogCoreServer.dll"));
                startInfo.ArgumentList.Add(ticks.ToString());
                // .NET takes ApplicationData from XDG_CONFIG_HOME on Linux, so the server's
                // application data, such as LoadPrjFile.log, lands inside dir.
                startInfo.Environment["XDG_CONFIG_HOME"] = dir;
                server = Process.Start(startInfo);

                // The server is started first; Init with the same ticks then joins its pipes, 0
                // being success.
                Assert.Equal(0, namedPipes.Init(ticks));
                msgDisp = new MsgDisp(ref namedPipes);
                // Every state word the server pushes is queued for StatesUntilIdle and the tests.
                msgDisp.msgGetStateHandler.handler += (uint state) => states.Add(state);
            }

            // One 1024-byte frame as CmdEnc builds it: ID << 24 | flags, then the payload at 4.
            public void Send(byte id, uint flags, string payload = "")
            {
                byte[] frame = new byte[1024];
                // For CMD_CONNECT_DEV with flags (3300 << 4) | 1 = 0xCE41 the word is 0x0300CE41,
                // stored in machine byte order.
                BitConverter.GetBytes(((uint)id << 24) | flags).CopyTo(frame, 0);
                // Payload bytes start at 4 and the rest of the frame stays zero; more than 1020
                // bytes would make CopyTo throw.
                Encoding.ASCII.GetBytes(payload).CopyTo(frame, 4);
                Assert.Equal(0, namedPipes.Write(frame));
            }

            public string WriteProject(string logCfg)
            {
                string fileName = Path.Combine(dir, "demo.lsp");
                File.WriteAllText(fileName, "# Logging Configuration #\n\n[LogCfg]\nPrjFileVer = 1.0\n" + logCfg);
                return fileName;
            }

            // Connects the simulated device and loads the project, as DevSelUC and LoadPrjFile do.
            public void ConnectAndLoad(string logCfg)
            {
                BlockingCollection<int> connects = new BlockingCollection<int>();
                BlockingCollection<bool> loads = new BlockingCollection<bool>();
                // Handlers are added with += and stay attached for the Link's life.
                msgDisp.msgDevConnectHandler.handler += (int status) => connects.Add(status);
                msgDisp.msgLoadPrjFileHandler.handler += (bool success) => loads.Add(success);

                // Bit 0 of the flags set connects; the scan test shows the same command with bit 0
                // clear releasing the device.
                Send(CMD_CONNECT_DEV, (3300 << 4) | 1, SERIAL);
                Assert.Equal(0, Take(connects));
                Send(CMD_LOAD_PRJ_FILE, 0, WriteProject(logCfg));
                Assert.True(Take(loads));
            }

            // State words until Idle, the first one included.
            public List<uint> StatesUntilIdle()
            {
                List<uint> list = new List<uint>();
                do
                {
                    list.Add(Take(states));
                } while ((list[list.Count - 1] & 0xFF) != 0);
                return list;
            }

            public string RunFile(string extension, int fileNr)
            {
                // The run's files sit in the only folder under dir/demo; Assert.Single fails if
                // there are none or several.
                string runDir = Assert.Single(Directory.GetDirectories(Path.Combine(dir, "demo")));
                return Path.Combine(runDir, "demo_" + fileNr + extension);
            }

            public void Dispose()
            {
                if (!server.HasExited)
                {
                    Send(CMD_EXIT_APP, 0);
                    msgDisp.StopMsgThread();
                }
                namedPipes.DeInit();
                // A server still running after 5 s is killed, so no server process outlives the
                // test.
                if (!server.WaitForExit(5000))
                {
                    server.Kill();
                }
                Directory.Delete(dir, true);
            }
        }

        private static T Take<T>(BlockingCollection<T> messages)
        {
            T message;
            // TryTake returns false after 10 s with no message, failing with that text.
            Assert.True(messages.TryTake(out message, 10000), "no message from the server");
            return message;
        }

        [Fact]
        public void Scan_ReportsSimulatedDevice_InUseOnlyAfterConnect()
        {
            using (Link link = new Link())
            {
                BlockingCollection<string> scans = new BlockingCollection<string>();
                BlockingCollection<int> connects = new BlockingCollection<int>();
                // Formats the count, the first device's type, its ID, the 11 serial bytes (the
                // length of SERIAL) and its in-use flag into one comparable string.
                link.msgDisp.msgDevScanHandler.handler += (uint nrDev, byte[] type, uint[] id, byte[] serNum, bool[] inUse) =>
                    scans.Add(nrDev + " " + type[0] + " " + id[0] + " " + Encoding.ASCII.GetString(serNum, 0, 11) + " " + inUse[0]);
                link.msgDisp.msgDevConnectHandler.handler += (int status) => connects.Add(status);

                link.Send(CMD_SCAN_DEV, 0);
                // One device, type 0, ID 1, not in use before any connect.
                Assert.Equal("1 0 1 " + SERIAL + " False", Take(scans));

                link.Send(CMD_CONNECT_DEV, (3300 << 4) | 1, "LS000000002");
                // An unknown serial gives a negative status.
                Assert.True(Take(connects) < 0);
                link.Send(CMD_CONNECT_DEV, (3300 << 4) | 1, SERIAL);
                Assert.Equal(0, Take(connects));
                link.Send(CMD_SCAN_DEV, 0);
                Assert.Equal("1 0 1 " + SERIAL + " True", Take(scans));

                // Bit 0 clear: the device is released, and the next scan reports it free.
                link.Send(CMD_CONNECT_DEV, 3300 << 4, SERIAL);
                Assert.Equal(0, Take(connects));
                link.Send(CMD_SCAN_DEV, 0);
                Assert.Equal("1 0 1 " + SERIAL + " False", Take(scans));
            }
        }

        [Fact]
        public void Start_PushesStatesToIdleWithFilesUpdated_SplitFilesReadBackThroughCaches()
        {
            using (Link link = new Link())
            {
                link.ConnectAndLoad("LoggingType = NrOfTriggers\nSplitSize = 4 Ks\n");
                link.Send(CMD_START, 0);

                // The run passes states 1 to 5 and ends on 0x100, whose low byte 0 is Idle.
                Assert.Equal(new List<uint> { 1, 2, 3, 0x103, 4, 5, 0x100 }, link.StatesUntilIdle());
                // The status file demo.sts beside the run files records three split files.
                Assert.Contains("OutputFiles = 3", File.ReadAllText(Path.Combine(Path.GetDirectoryName(link.RunFile(".dat", 1)), "demo.sts")));

                // As MainCtrl.ChangeFiles(2) sets up the caches for split size 4 Ks.
                FileCacheSample samples = new FileCacheSample();
                string datFile = link.RunFile(".dat", 2);
                samples.SetFile(ref datFile);
                // 4 Ks is 4000 samples per file, so file 2 is full with 4000 lines.
                samples.SetMaxSampleFileSize(4000);
                samples.SetFileIndex(2);
                SampleInfo sample;
                Assert.Equal(4000, samples.GetNrLines());
                Assert.Equal(0, samples.GetLine(1, out sample));
                Assert.Equal(4002UL, sample.sampleNr);
                Assert.Equal(4001U, sample.sample);
                Assert.Equal("----", sample.flags);

                datFile = link.RunFile(".dat", 1);
                samples = new FileCacheSample();
                samples.SetFile(ref datFile);
                // Only flags are checked here, so the max file size is not set; the reused cache
                // then switches to file 3.
                samples.SetFileIndex(1);
                Assert.Equal(0, samples.GetLine(0, out sample));
                Assert.Equal("R---", sample.flags);
                datFile = link.RunFile(".dat", 3);
                samples.SetFile(ref datFile);
                // 4000 + 4000 + 2000 samples over the three files.
                Assert.Equal(2000, samples.GetNrLines());

                FileCacheRun runs = new FileCacheRun();
                string runFile = link.RunFile(".run", 1);
                runs.SetFile(ref runFile);
                RunInfo run;
                Assert.Equal(1, runs.GetNrLines());
                Assert.Equal(0, runs.GetLine(0, out run));
                Assert.Equal(1U, run.lineNr);
                Assert.Equal(1UL, run.runNr);

                FileCacheOverflow overflows = new FileCacheOverflow();
                string overflowFile = link.RunFile(".ofw", 1);
                overflows.SetFile(ref overflowFile);
                // The overflow file is created even when empty: 0 records.
                Assert.True(File.Exists(overflowFile));
                Assert.Equal(0, overflows.GetNrLines());
            }
        }

        [Fact]
        public void Stop_EndsJobLoggingTillStopped_WithFilesUpdated()
        {
            using (Link link = new Link())
            {
                link.ConnectAndLoad("LoggingType = Stopped\n");
                link.Send(CMD_START, 0);
                // Drains state words until 0x103, the state the Start test sees while logging.
                while (Take(link.states) != 0x103)
                {
                }
                string datFile = link.RunFile(".dat", 1);
                // Waits up to 10 s for samples in file 1, so the stopped run has data to count.
                Assert.True(SpinWait.SpinUntil(() => new FileInfo(datFile).Length > 0, 10000));

                link.Send(CMD_STOP, 0);

                // After Stop only 5 and the Idle word 0x100 follow.
                Assert.Equal(new List<uint> { 5, 0x100 }, link.StatesUntilIdle());
                FileCacheSample samples = new FileCacheSample();
                samples.SetFile(ref datFile);
                Assert.True(samples.GetNrLines() > 0);
            }
        }

        [Fact]
        public void Start_ExternalClockMissing_ReportedThenStopEndsJob()
        {
            using (Link link = new Link())
            {
                BlockingCollection<uint> extStates = new BlockingCollection<uint>();
                link.msgDisp.msgExtStateHandler.handler += (uint state) => extStates.Add(state);
                link.ConnectAndLoad("ClockSource = External\n");
                link.Send(CMD_START, 0);

                // Bit 0 of the first external-state word is set: the missing clock is reported.
                Assert.Equal(1U, Take(extStates) & 1);
                // As MainCtrl.ExternalChanged answers.
                link.Send(CMD_STOP, 0);

                // Idle is reached as 0 right after 2, without passing state 3.
                Assert.Equal(new List<uint> { 1, 2, 0 }, link.StatesUntilIdle());
            }
        }

        [Fact]
        public void LoadPrjFile_SyntaxCheck_FailsWithReasonsInLog()
        {
            using (Link link = new Link())
            {
                BlockingCollection<bool> loads = new BlockingCollection<bool>();
                link.msgDisp.msgLoadPrjFileHandler.handler += (bool success) => loads.Add(success);

                // With flags 1, a valid SplitSize line loads.
                link.Send(CMD_LOAD_PRJ_FILE, 1, link.WriteProject("SplitSize = 4 Ks\n"));
                Assert.True(Take(loads));

                link.Send(CMD_LOAD_PRJ_FILE, 1, link.WriteProject("SplitSize 4 Ks\n"));
                Assert.False(Take(loads));
                // Where LoadPrjFile.DisplayLogFile reads it (%APPDATA% here).
                string log = File.ReadAllText(Path.Combine(link.dir, "ByteParadigm", "LogStormStudio", "LoadPrjFile.log"));
                Assert.Contains("Line 5", log);
            }
        }

        [Fact]
        public void WaitAppMutex_CrashMutexAbandonedWhenServerDies()
        {
            using (Link link = new Link())
            {
                ManualResetEventSlim appMutexStarted = new ManualResetEventSlim();
                link.msgDisp.msgWaitAppMutex.handler += () => appMutexStarted.Set();

                link.Send(CMD_WAIT_APP_MUTEX, 0);
                Assert.True(appMutexStarted.Wait(10000));

                // As CrashDetection.Detection waits on it.
                using (Mutex appMutex = new Mutex(false, "LogCoreCrashMutex_" + link.ticks))
                {
                    // The server holds the mutex while alive, so a 200 ms wait fails.
                    Assert.False(appMutex.WaitOne(200));
                    link.server.Kill();
                    link.server.WaitForExit();
                    // Killing the owner abandons the mutex, so the next wait throws
                    // AbandonedMutexException instead of returning.
                    Assert.Throws<AbandonedMutexException>(() => appMutex.WaitOne(10000));
                }
            }
        }

        [Fact]
        public void Exit_EndsReaderThreadAndServer()
        {
            using (Link link = new Link())
            {
                link.Send(CMD_EXIT_APP, 0);

                // StopMsgThread returns true here once Exit has been sent.
                Assert.True(link.msgDisp.StopMsgThread());
                Assert.True(link.server.WaitForExit(5000));
                // Exit code 0 shows the server left normally.
                Assert.Equal(0, link.server.ExitCode);
            }
        }
    }
}
