using System;
using System.Linq;
using System.Threading;
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;
using LogStormStudio.Ctrl.NamedPipes.CmdEnc;
using System.Windows.Threading;
using System.Windows;

namespace LogStormStudio.Ctrl
{
    /// <summary>
    /// Watches the core's named mutex. If the core ends without releasing it, the wait throws
    /// AbandonedMutexException, and the GUI shows a message and closes the main window.
    /// </summary>
    class CrashDetection
    {
        // Handle ID's
        private const int HANDLE_ID_CRASH = 0;
        private const int HANDLE_ID_STOP = 1;

        // Handles
        private WaitHandle[] CrashHandles = new WaitHandle[2];

        // Mutexes
        private Mutex GuiMutex;
        private Mutex AppMutex;

        // Dispatcher for the GUI Thread
        private Dispatcher disp;

        // Namped Pipe references
        private CmdEnc cmdEnc;
        private MsgDisp msgDisp;

        // PipeID
        private uint pipeId;

        // Event to handle reply from CMD WAIT_APP_MUTEX from core
        private AutoResetEvent appMutexStartedEvent;

        // Event to stop the CrashDetection thread
        private AutoResetEvent stopEvent;

        public CrashDetection(uint PipeId)
        {
            pipeId = PipeId;

            Init(PipeId);
        }

        /// <summary>
        /// Create GUI mutex
        /// It will be checked from the core threads
        /// </summary>
        private void Init(uint PipeId)
        {
            string mutexName = "LogGuiCrashMutex_" + PipeId;

            // The pipe id in the name keeps each GUI/core pair on its own mutexes. This thread
            // asks for initial ownership so the core can see it abandoned.
            GuiMutex = new Mutex(true, mutexName);

            appMutexStartedEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Start the crash detecion
        /// Called after named pipes has been created
        /// </summary>
        public void Start(Dispatcher Disp, CmdEnc cmdEnc, MsgDisp msgDisp)
        {
            disp = Disp;

            this.cmdEnc = cmdEnc;
            this.msgDisp = msgDisp;

            //
            // Wait until the core has created it's app mutex
            // If the core don't reply in time there is no mutex to watch, so no detection is started
            //
            if (!WaitAppMutex())
            {
                return;
            }

            //
            // Create application crash mutex
            //
            string mutexName = "LogCoreCrashMutex_" + pipeId;

            AppMutex = new Mutex(false, mutexName);

            //
            // Stop event
            //
            stopEvent = new AutoResetEvent(false);

            //
            // Setup Handles
            //
            CrashHandles[HANDLE_ID_CRASH] = AppMutex;
            CrashHandles[HANDLE_ID_STOP] = stopEvent;

            //
            // Start Crash Detection
            //
            Thread thread = new Thread(this.Detection);
            thread.Start();
        }

        /// <summary>
        /// Wait until the core has created it's mutex; false when no reply came within 10 s
        /// </summary>
        private bool WaitAppMutex()
        {
            const int time2Wait = 10000;

            // Expect reply
            msgDisp.msgWaitAppMutex.handler += new MsgWaitAppMutex.Handler(AppMutexStarted);

            // Send command
            cmdEnc.WaitAppMutex();

            // Wait for reply
            bool appMutexStarted = appMutexStartedEvent.WaitOne(time2Wait);

            // Unsubscribe reply from core
            msgDisp.msgWaitAppMutex.handler -= new MsgWaitAppMutex.Handler(AppMutexStarted);

            return appMutexStarted;
        }

        public void AppMutexStarted()
        {
            appMutexStartedEvent.Set();
        }

        /// <summary>
        /// this method will block until something bad happen on the core side
        /// </summary>
        public void Detection()
        {
            try
            {
                // Returns on Stop() or when the core releases its mutex normally. Only an
                // abandoned mutex reaches the catch.
                int index = WaitHandle.WaitAny(CrashHandles);

                switch (index)
                {
                    case HANDLE_ID_CRASH:
                        // The wait took ownership of the core's released mutex
                        AppMutex.ReleaseMutex();
                        break;
                    default:
                        break;
                }
            }
            catch (AbandonedMutexException)
            {
                string msgText = "LOG Storm Studio has encountered a problem and needs to close.\n";
                msgText += "We are sorry for the inconvenience.";

                MessageBox.Show(msgText, "LOG Storm Studio", MessageBoxButton.OK, MessageBoxImage.Error);

                // Shutdown the GUI
                disp.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                {
                    MainWnd mw = (MainWnd)Application.Current.MainWindow;

                    mw.Close();
                });
            }
        }

        /// <summary>
        /// Stop the Crash Detection thread
        /// </summary>
        public void Stop()
        {
            // If Start was never called or had no reply from the core there is no event to set.
            if (stopEvent != null)
            {
                stopEvent.Set();
            }
        }
    }
}
