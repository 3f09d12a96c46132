/*
 * Defines the row type of the device list. LogStormDevice raises PropertyChanged only for
 * Connected and State, so bound views refresh when those two change; the auto-properties are read
 * only when a row is bound. LogStormDeviceList is an empty ObservableCollection of these rows.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LogStormStudio.Wnd.DevSel
{
    public class LogStormDevice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private bool connected;
        public bool Connected
        {
            get { return connected; }
            set
            {
                connected         = value;
                NotifyPropertyChanged("Connected");
            }
        }
        public String SerialNumber { get; set; }
        public String LinkType { get; set; }
        public String DeviceName { get; set; }
        public UInt32 SupplyVoltage { get; set; }        
        /// <summary>
        /// New rows show Free until State is set.
        /// </summary>
        string state = "Free";
        public String State
        {
            get { return state; }
            set
            {
                state = value;
                NotifyPropertyChanged("State");
            }
        }
    }

    public class LogStormDeviceList : ObservableCollection<LogStormDevice>
    { }
}
