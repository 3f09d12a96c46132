/*
 * Shows a modal device-selection dialog centered over the main window. ShowWindow refuses while
 * the main window's registry reports running. Otherwise it blocks in ShowDialog and returns 0 or
 * -1 from the embedded devSelUC's Connected flag after the dialog closes. Window_Loaded positions
 * the dialog once its own size is known.
 */
using System.Windows;
using System.Windows.Controls;

namespace LogStormStudio.Wnd.DevSel
{
    /// <summary>
    /// Interaction logic for DevSelWnd.xaml
    /// </summary>
    public partial class DevSelWnd : Window
    {
        /// <summary>
        /// Resolved when the object is created, so the application's main window must already exist
        /// and be a MainWnd.
        /// </summary>
        MainWnd mw = (MainWnd)Application.Current.MainWindow;

        public DevSelWnd()
        {
            InitializeComponent();
        }

        public int ShowWindow()
        {
            if ( mw.registry.Running )
            {
                MessageBox.Show( "Unable to change device while running.", "", MessageBoxButton.OK, MessageBoxImage.Information );
                return -1;
            }
            ShowDialog();
            return (devSelUC.Connected ? 0 : -1);
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            SetPosition();
        }

        private void SetPosition()
        {
            // When the main window is maximized its Left and Top are not used, so the dialog is
            // centered from the origin. For example, a 1920-wide main window and a 400-wide dialog
            // give Left 760.
            if ( mw.WindowState == WindowState.Maximized )
            {
                Left = (mw.ActualWidth - ActualWidth) / 2;
                Top = (mw.ActualHeight - ActualHeight) / 2;
            }
            else
            {
                Left = mw.Left + (mw.ActualWidth - ActualWidth) / 2;
                Top = mw.Top + (mw.ActualHeight - ActualHeight) / 2;
            }

        }


    }


}
