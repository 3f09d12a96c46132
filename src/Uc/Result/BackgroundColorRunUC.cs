/*
 * Binding converter that turns a number into a background color name: odd values give "Gray" and
 * even ones give "White". Converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace LogStormStudio.Uc.Result
{
    [ValueConversion(typeof(Object), typeof(Int32))]
    public class BackgroundColorRunUC : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ChangeType throws for values that cannot become a UInt32, such as negatives. For
            // example, 7 yields "Gray" and 8 yields "White".
            UInt32 val = (UInt32)System.Convert.ChangeType(value, typeof(UInt32));

            if (val % 2 == 1)
            {
                return "Gray";
            }
            return "White";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack not supported");
        }
    }
}
