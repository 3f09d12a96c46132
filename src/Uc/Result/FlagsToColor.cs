using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LogStormStudio.Uc.Result
{
   // Converter for visualizing a flags string as run, start, stop or overflow.
   // Returns the first flag that is set:
   //   "Run"   if character 0 is "R"
   //   "Start" if character 1 is "S"
   //   "Stop"  if character 2 is "T"
   //   "Ovflw" if character 3 is "O"
   //   "-"     if none of the above


   [ValueConversion(typeof(object), typeof(int))]
   public class FlagsToColor : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         string flag = (string)System.Convert.ChangeType( value, typeof( string ));

         // Each check reads one position further, so a string that matches nothing earlier needs
         // four characters. For example, "-S" returns Start, but "--" throws from Substring.
         if( flag.Substring(0,1) == "R" ) {
            return "Run";
         }

         if( flag.Substring(1,1) == "S" ) {
            return "Start";
         }

         if( flag.Substring(2,1) == "T" ) {
            return "Stop";
         }

         if( flag.Substring(3,1) == "O" ) {
            return "Ovflw";
         }

         return "-";
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new NotSupportedException("ConvertBack not supported");
      }
   }
}
