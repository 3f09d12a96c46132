using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LogStormStudio;
using LogStormStudio.Ctrl.OutputFiles;
using LogStormStudio.Decoders.SPI;



namespace LogStormStudio.Wnd.SPI
{
    /// <summary>
    /// Interaction logic for SpiTransfersListView.xaml
    /// </summary>
    public partial class SpiTransfersListView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The listView and noTransferTextBlock fields are null until InitializeComponent loads the
        /// XAML.
        /// </summary>
        public SpiTransfersListView()
        {
            InitializeComponent();
        }
    }

    // Display control for "no SPI transfers available"
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NoTransferConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            VirtualizingCollection<SpiTransfer> v = value as VirtualizingCollection<SpiTransfer>;
            return v != null && v.Count == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// One-way only; nothing flows back from the notice's visibility.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
