/*
 * Launches the bundled GTKWave viewer from the executable directory on a project .vcd file, its
 * .sav file and a bundled ini. It then blocks the calling thread until the process appears idle.
 * Go stores the main window that MakeFileName and MakeArguments read paths from, and it creates
 * the process that Cancel kills, so Go must run first. When the viewer exits with code 1, a
 * warning about too many samples is shown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading;

namespace LogStormStudio.Wnd.GTKWave {

    class StartGTKWave {

        MainWnd mw;
        Process gtkWave;

        public StartGTKWave(){ }

        public void Go(MainWnd mw, string fileName) {
            const int TIMEOUT_MS = 100;
            string msg;
            string caption;
            bool waitForStart = true;
            bool endWaitForStart = false;
            TimeSpan curTotalProcessorTime = new TimeSpan();
            TimeSpan prevTotalProcessorTime = new TimeSpan();

            // Stored before MakeFileName and MakeArguments run, since both read configuration
            // through it.
            this.mw = mw;

            gtkWave = new Process();

            gtkWave.StartInfo.FileName = MakeFileName();
            gtkWave.StartInfo.Arguments = MakeArguments(fileName);

            // Exited is raised only when EnableRaisingEvents is true.
            gtkWave.EnableRaisingEvents = true;
            gtkWave.Exited += new System.EventHandler(gtkWave_Exited);

            try {
                gtkWave.Start();
            }
            catch (System.Exception){
                msg = "Failed to start the wave viewer.\n";
                msg += "Please re-install LogStorm Studio to solve this problem.";
                caption = "Wave Viewer Error";
                MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Hand);               
            }

            // Wait until GtkWave is started
            while (waitForStart && !endWaitForStart) {
                try {
                    curTotalProcessorTime = gtkWave.TotalProcessorTime;

                    // Start-up counts as finished once processor time is nonzero and unchanged
                    // across one 100 ms sleep; for example, readings of 0.3 s and then 0.3 s end
                    // the wait.
                    if ((curTotalProcessorTime == prevTotalProcessorTime) && (curTotalProcessorTime != new TimeSpan())) {
                        waitForStart = false;
                    }               

                    prevTotalProcessorTime = curTotalProcessorTime; 

                    Thread.Sleep(TIMEOUT_MS);
                }
                catch (Exception) {
                    // Reading TotalProcessorTime throws for a process that never started or has
                    // already exited, so either case ends the wait instead of looping.
                    endWaitForStart = true;
                }
            }

        }

        public void Cancel() {
                gtkWave.Kill(); 
        }

        private string MakeFileName() {

            return mw.configStore.execDir + @"\GTKWave\bin\gtkwave.exe";
        }

        private string MakeArguments(string fileName) {
            string gtkDir = mw.configStore.logging.ProjectDir + @"\GTKWave\";            
            String str = "";

            // Each path is quoted so spaces in directories survive; a fileName of "run1" yields
            // run1.vcd and run1.sav in the project's GTKWave folder.
            str += "\"" + gtkDir + fileName + ".vcd\"";
            str += " ";

            str += "\"" + gtkDir + fileName + ".sav\"";
            str += " ";

            str += "\"" + mw.configStore.execDir + @"\GTKWave\bin\gtkwave.ini" + "\"";

            return str;
        }

        private void gtkWave_Exited(object sender, EventArgs e) {

          // Event processing
            if (gtkWave.ExitCode == 1) {
               // Exit code 1 is treated as the viewer rejecting an oversized sample set.
               MessageBox.Show("Number of samples too large for wave viewer. Please reduce the number of samples", "GTKWave Warning", 
               MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

    }
}
