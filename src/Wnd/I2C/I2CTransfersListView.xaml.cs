/*
 * Hosts the I2C transfer list control. A converter turns a bound collection into a Visibility, so
 * a "no transfers" element appears only when the collection is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Uc.Result;


namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Interaction logic for I2CTransfersListView.xaml
    /// </summary>
    public partial class I2CTransfersListView : UserControl
    {
        public I2CTransfersListView()
        {
            InitializeComponent();
        }
    }

    // Display control for "no I2C transfers available"
    [ValueConversion( typeof (bool), typeof (System.Windows.Media.Brush))]
    public class NoTransferConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Also used by the SPI transfer list.
            System.Collections.ICollection v = value as System.Collections.ICollection;
            // Null or non-collection values give Hidden, like a non-empty collection. Hidden keeps
            // the element's layout space instead of collapsing it.
            return v != null && v.Count == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // One-way only; nothing is converted back.
            return null;
        }
    }
}
