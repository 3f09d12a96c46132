using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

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

    /// <summary>
    /// Sensitivity[N] is an element of a uint[], reached through the IList indexer, whose type the
    /// binding sees as object: without a converter the combo's int index is handed on unconverted
    /// and the array refuses it, so the choice never reaches the store. This gives the element as
    /// the index and the index back as a uint.
    /// </summary>
    public class SensitivityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToInt32(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToUInt32(value);
        }
    }
}
