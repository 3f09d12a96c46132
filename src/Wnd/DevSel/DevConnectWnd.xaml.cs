using System;
using System.Windows;
using System.Windows.Threading;

namespace LogStormStudio.Wnd.DevSel
{
    /// <summary>
    /// Modal window shown while the core connects or disconnects the selected device. It sends
    /// CONNECT_DEV when loaded and closes on the core's answer.
    /// </summary>
    public partial class DevConnectWnd : Window
    {
        MainWnd mw = (MainWnd)Application.Current.MainWindow;

        /// <summary>
        /// true connects, false disconnects
        /// </summary>
        bool connect;

        /// <summary>
        /// The core's answer: 0 connected, 1 connected and a license key was written to the
        /// device, anything else failed. It stays -1 if the window is closed before the answer.
        /// </summary>
        int status = -1;

        public DevConnectWnd(bool connect)
        {
            InitializeComponent();
            this.connect = connect;
            messageTextBlock.Text = connect ? "Connecting..." : "Disconnecting...";
        }

        /// <summary>
        /// Returns 0 when connected (with or without a newly installed license), otherwise the
        /// status of the core.
        /// </summary>
        public int ShowWindow()
        {
            ShowDialog();
            if (status == 0 || status == 1)
            {
                return 0;
            }
            return status;
        }

        /// <summary>
        /// True when the core wrote a license key into the device; the caller then connects once
        /// more.
        /// </summary>
        public bool InstalledLicense()
        {
            return (status == 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed before the command is sent, so the answer cannot be missed.
            mw.mainCtrl.msgDisp.msgDevConnectHandler.handler += DevConnectMsg;
            mw.mainCtrl.cmdEnc.ConnectDev(connect, mw.registry.SelectedVoltage);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mw.mainCtrl.msgDisp.msgDevConnectHandler.handler -= DevConnectMsg;
        }

        /// <summary>
        /// Runs in the message thread, so the window is closed through the dispatcher.
        /// </summary>
        private void DevConnectMsg(int Status)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                status = Status;
                Close();
            }));
        }
    }
}
