/*
 * User control whose combo box is filled, when created, with the output file names from the main
 * window's select-output-file control.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace LogStormStudio.Wnd.I2C
{
   /// <summary>
   /// Interaction logic for OutputFileUC.xaml
   /// </summary>
   public partial class OutputFileUC : System.Windows.Controls.UserControl
   {
      private MainWnd mw;

      public OutputFileUC()
      {
          this.InitializeComponent();

          mw = (MainWnd)System.Windows.Application.Current.MainWindow;
          // If the main window or either control is not there yet, the combo box simply stays
          // empty.
          if ((mw != null) && (mw.mainCtrl != null) && (mw.mainCtrl.selectOutputFileUC != null))
          {
             List<string> outputFilesList = mw.mainCtrl.selectOutputFileUC.GetOutputFilesList();
             for( int i=0; i<outputFilesList.Count; i++ )
             {
                outputFileComboBox.Items.Add(outputFilesList[i]);
             }

          }
      }
   }
}
