/*
 * Window that hides instead of closing, so it can be shown again; only ForceClose actually closes
 * it. Done reports the static ConfigGroups.done flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LogStormStudio.Uc.ConfigGroups
{
    /// <summary>
    /// Interaction logic for ConfigGroupsWnd.xaml
    /// </summary>
    public partial class ConfigGroupsWnd : Window
    {
        private bool forceClose = false;

        public ConfigGroupsWnd()
        {
            InitializeComponent();
        }

        public void ForceClose()
        {
            forceClose = true;
            this.Close();
        }

        public bool Done()
        {
            return ConfigGroups.done;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and queuing Hide at background priority lets this handler
            // return before the window is hidden; Escape goes through this same path.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate
                {
                    this.Hide();
                    return null;
                }), null);
            // The close goes ahead only after ForceClose has set forceClose.
            e.Cancel = !forceClose;
        }
    }
}
