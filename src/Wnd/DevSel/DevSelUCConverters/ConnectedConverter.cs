/*
 * Converts a device's Connected flag into a Visibility: true shows the element, and false hides it
 * with Visibility.Hidden, which keeps its layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;


namespace LogStormStudio.Wnd.DevSel.DevSelUCConverters
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class ConnectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is not a bool.
            bool connected = (bool)value;
            return (connected ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// The reverse conversion always yields false, whatever the input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
