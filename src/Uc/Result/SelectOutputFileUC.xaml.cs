/*
 * Lets the user pick an output file from a combo box and tells the main window's controller to
 * switch to it; it can also return the combo's entries as text, in order.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using LogStormStudio.Ctrl.Configuration;
using System.Windows;

namespace LogStormStudio.Uc.Result
{
    /// <summary>
    /// Interaction logic for Select Output Files UserControl.xaml
    /// </summary>
    public partial class SelectOutputFileUC : UserControl
    {
        public SelectOutputFileUC()
        {
            InitializeComponent();
        }

        private void selectOutputFileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWnd mainWnd = (MainWnd)App.Current.MainWindow;

            // The selected index is passed 1-based: the first entry gives 1, and no selection (-1)
            // gives 0.
            mainWnd.mainCtrl.ChangeFiles((uint)(selectOutputFileComboBox.SelectedIndex + 1) );
        }

        public List<string> GetOutputFilesList()
        {
            List<string> outputFilesList = new List<string>();

            for(int i=0; i<selectOutputFileComboBox.Items.Count; i++)
            {
                outputFilesList.Add(selectOutputFileComboBox.Items[i].ToString());
            }

            return outputFilesList;
        }
    }
}
