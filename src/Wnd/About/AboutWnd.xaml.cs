/*
 * About window that shows the version text and opens the website and support links through the
 * shell; closing it with left Ctrl held first opens the expert password dialog.
 */
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;

using LogStormStudio.Uc.JTAGproto;


namespace LogStormStudio.Wnd.About
{
    /// <summary>
    /// Interaction logic for AboutWnd.xaml
    /// </summary>
    public partial class AboutWnd : Window
    {
        public AboutWnd()
        {
            InitializeComponent();

            Version version = new Version();
            versionTextBlock.Text += version.Get();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Left Ctrl must be down at the moment of the click. The dialog is modal, so this
            // window closes only after the dialog is dismissed.
            if((Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                ExpertPassWnd enable = new ExpertPassWnd();
                enable.ShowDialog();
            }
            Close();
        }

        private void webSiteLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(webSiteLink.NavigateUri.ToString()) { UseShellExecute = true });
        }

        private void supportLink_Click(object sender, RoutedEventArgs e)
        {
            string uriToLaunch = string.Format("mailto:{0}", supportLink.NavigateUri.ToString());
            Process.Start(new ProcessStartInfo(uriToLaunch) { UseShellExecute = true });
        }
    }
}
