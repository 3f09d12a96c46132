using System.Windows.Controls;
using System.Windows;

namespace LogStormStudio.Uc.ConfigTrigger
{
    /// <summary>
    /// Interaction logic for ConfigTriggerPattern.xaml
    /// </summary>
    public partial class ConfigTriggerPattern : UserControl
    {
        public ConfigTriggerPattern()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared by all the combo boxes. SelectionChanged also fires for selections set from code,
        /// so filling the boxes that way marks the project modified too.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWnd mainWnd = (MainWnd)(Application.Current.MainWindow);
            mainWnd.ProjectModified(true);
        }
    }
}
