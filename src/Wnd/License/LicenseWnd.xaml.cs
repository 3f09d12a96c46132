/*
 * Lists the installed licenses in a window and lets the user add one from a file. The constructor,
 * and each confirmed install, call PopulateList. PopulateList has AddLicense fill the
 * serial-number to key dictionary, then rebuilds the bound collection from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace LogStormStudio.Wnd.License
{
    /// <summary>
    /// Interaction logic for LicenseWnd.xaml
    /// </summary>
    public partial class LicenseWnd : Window
    {
        /// <summary>
        /// Exposed through LicenseCollection for binding; the same instance is cleared and
        /// refilled, so bindings see the change without being given a new collection.
        /// </summary>
        private ObservableCollection<LicenseInfo> _LicenseCollection = new ObservableCollection<LicenseInfo>();
        public ObservableCollection<LicenseInfo> LicenseCollection { get { return _LicenseCollection; } }

        /// <summary>
        /// Maps serial number to license key. AddLicense.GetKeys fills it through ref on each
        /// refresh.
        /// </summary>
        private Dictionary<string, string> dic = new Dictionary<string, string>();

        public LicenseWnd()
        {
            InitializeComponent();
            PopulateList();
        }

        private void PopulateList()
        {
            AddLicense al = new AddLicense();

            al.GetKeys(ref dic);

            _LicenseCollection.Clear();
            foreach (string key in dic.Keys)
            {
                // Each dictionary entry becomes one row, so a serial number appears at most once.
                _LicenseCollection.Add(new LicenseInfo() { SerialNumber = key, LicenseKey = dic[key] });
            }
        }

        private void installLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select license file";
            dlg.FileName = "";
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Log Storm License Files (*.txt)|*.txt|All Files (*.*)|*.*";

            bool? result = dlg.ShowDialog();

            // ShowDialog returns false or null when the dialog is cancelled, so only a confirmed
            // file is installed and the list reloaded.
            if (result == true)
            {
                AddLicense al = new AddLicense();
                al.InstallLicense(dlg.FileName);

                PopulateList();
            }
        }

        private void doneButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    public class LicenseInfo
    {
        public string SerialNumber { get; set; }
        public string LicenseKey { get; set; }
    }
}
