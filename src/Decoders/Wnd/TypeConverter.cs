/*
 * WPF value converter that turns a decoder type number into its display name: 0 gives "I2C", 1
 * gives "SPI" and any other number an empty string.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace LogStormStudio.Decoders.Wnd
{
   [ValueConversion(typeof(Boolean),typeof(Brush))]
	public class TypeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
         // The bound value must be a boxed int, or this cast throws.
         int nr = (int)value;

         string decoderType = "";
         switch (nr)
         {
            case 0:
               decoderType = "I2C";
               break;

            case 1:
               decoderType = "SPI";
               break;
         }

         return decoderType;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
