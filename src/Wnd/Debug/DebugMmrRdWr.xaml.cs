using System;
using System.Windows;
using System.Windows.Threading;

namespace LogStormStudio.Wnd.Debug
{
    /// <summary>
    /// Reads and writes a device register through the core (MMR_ACCESS) and shows the value the
    /// core answers with.
    /// </summary>
    public partial class DebugMmrRdWr : Window
    {
        /// <summary>
        /// main windows pointer
        /// </summary>
        MainWnd mw;

        /// <summary>
        /// if forceClose is true then the window will be closed otherwise it will be hidden
        /// </summary>
        bool forceClose = false;

        /// <summary>
        /// constructor - called from the MainCtrl constructor, before mw.mainCtrl is assigned
        /// </summary>
        public DebugMmrRdWr()
        {
            InitializeComponent();
            mw = (MainWnd)Application.Current.MainWindow;
        }

        /// <summary>
        /// close the window
        /// </summary>
        public void ForceClose()
        {
            // The flag must be set before closing; otherwise Window_Closing cancels the close and
            // the window is only hidden.
            forceClose = true;
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(delegate
                {
                    this.Close();
                }));
        }

        /// <summary>
        /// mw.mainCtrl exists once the window is shown, so the answer handler is attached here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mw.mainCtrl.msgDisp.msgMmrReadHandler.handler += MmrReadMsg;
        }

        /// <summary>
        /// just make hide
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!forceClose)
            {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
            }
        }

        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            Access(false);
        }

        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            Access(true);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Text that is no hex number does nothing; a read sends data 0.
        /// </summary>
        private void Access(bool write)
        {
            uint addr;
            uint data;
            try
            {
                addr = Convert.ToUInt32(addrTextBox.Text, 16);
                data = write ? Convert.ToUInt32(dataTextBox.Text, 16) : 0;
            }
            catch (Exception)
            {
                return;
            }

            valueLabel.Content = "-";
            mw.mainCtrl.cmdEnc.MmrAccess(write, addr, data);
        }

        /// <summary>
        /// Runs in the message thread, so the value is shown through the dispatcher.
        /// </summary>
        private void MmrReadMsg(Int32 Value)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                valueLabel.Content = "0x" + Value.ToString("X8");
            }));
        }
    }
}
