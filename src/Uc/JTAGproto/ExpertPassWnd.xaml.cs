using System.Windows;

namespace LogStormStudio.Uc.JTAGproto
{
    /// <summary>
    /// Password prompt for the expert mode. No password exists, so every password is refused and
    /// nothing is unlocked.
    /// </summary>
    public partial class ExpertPassWnd : Window
    {
        public ExpertPassWnd()
        {
            InitializeComponent();
            passwordBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Invalid password.", "Expert Mode", MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
