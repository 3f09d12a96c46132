using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LogStormStudio.Ctrl
{
    /// <summary>
    /// Starts LogCoreServer.exe from the program folder with the ticks value as its only argument
    /// and keeps the process, so it can be killed if it does not exit on its own.
    /// </summary>
    public class LogCoreStartup
    {
        // The started server
        private Process logCoreServer;

        public LogCoreStartup()
        {
        }

        /// <summary>
        /// Does not wait for the server; NamedPipes.Init waits for its pipes.
        /// </summary>
        public int Run(uint ticks)
        {
            MainWnd mw = (MainWnd)Application.Current.MainWindow;
            string fileName = mw.configStore.execDir + "\\LogCoreServer.exe";

            if (!File.Exists(fileName))
            {
                return ReturnCodes.APP_STARTUP_FILE_NOT_FOUND;
            }

            logCoreServer = new Process();
            logCoreServer.StartInfo.FileName = fileName;
            logCoreServer.StartInfo.Arguments = ticks.ToString();
            logCoreServer.StartInfo.UseShellExecute = false;
            // The server is a background program, so no console window is shown for it.
            logCoreServer.StartInfo.CreateNoWindow = true;

            try
            {
                if (!logCoreServer.Start())
                {
                    return ReturnCodes.APP_STARTUP_FAILED;
                }
            }
            catch (Win32Exception)
            {
                return ReturnCodes.APP_STARTUP_FAILED;
            }
            catch (Exception)
            {
                return ReturnCodes.APP_STARTUP_UNKNOWN_ERR;
            }

            return ReturnCodes.NO_ERR;
        }

        /// <summary>
        /// Kills the server if it has not exited.
        /// </summary>
        public void KillApp()
        {
            if (!logCoreServer.HasExited)
            {
                logCoreServer.Kill();
            }
        }
    }
}
