/*
 * Lets the user pick a device from a periodically refreshed list, connect or disconnect it, and
 * choose the supply voltage stored in mw.registry. After Loaded, a one-second timer calls
 * mw.mainCtrl.cmdEnc.ScanDev whenever the previous answer has been handled. UpdateDeviceList
 * receives each answer through msgDevScanHandler and rebuilds the bound list through the
 * dispatcher. The Scanning flag is shared by the timer, the scan answer and Connect/Disconnect,
 * which stop the timer and wait for it to clear before changing the connection. Voltage edits only
 * set VoltageChanged; leaving with a connected device and a changed voltage reconnects it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

using LogStormStudio.Ctrl.NamedPipes;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace LogStormStudio.Wnd.DevSel
{
    public partial class DevSelUC : UserControl
    {
        /// <summary>
        /// Resolved when the control is constructed, so the application's main window must already
        /// be a MainWnd by then.
        /// </summary>
        MainWnd mw = (MainWnd)App.Current.MainWindow;

        /// <summary>
        /// Same collection instance as DevListCtrl.ItemsSource, so Add and Clear on it update the
        /// list view directly; as a bound ObservableCollection it is changed on the UI thread,
        /// hence the Dispatcher.Invoke calls in UpdateDeviceList.
        /// </summary>
        ObservableCollection<LogStormDevice> _LogStormDeviceList;

        System.Timers.Timer timer;
        /// <summary>
        /// True from a ScanDev request until UpdateDeviceList has handled the answer; the timer
        /// skips requests while it is set, and Connect/Disconnect wait for it to clear.
        /// </summary>
        bool Scanning;
        uint LastNrDev = 0;
        public bool Connected = false;
        /// <summary>
        /// In-use flags from the previous scan, compared entry by entry for the first NrDev
        /// devices.
        /// </summary>
        bool[] LastInUse = new bool[128];
        /// <summary>
        /// Keeps supplyComboBox_SelectionChanged from writing the registry before Loaded.
        /// </summary>
        bool LoadingWnd = true;
        bool DontCallParent = false;
        /// <summary>
        /// Set when the user picks a supply setting that differs from the stored one; cleared only
        /// by a successful Connect.
        /// </summary>
        bool VoltageChanged = false;

        public DevSelUC()
        {
            InitializeComponent();
            LoadingWnd = true;
            _LogStormDeviceList = (ObservableCollection<LogStormDevice>)DevListCtrl.ItemsSource;
            // No row is selected until Add selects one.
            DevListCtrl.SelectedIndex = -1;

            for (int i = 0; i < 128; i++)
            {
                LastInUse[i] = false;
            }

            // Scanning and the scan-answer subscription start only in OnLoaded, not in the
            // constructor.
            Loaded += OnLoaded;

        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadingWnd = false;
            // Runs after LoadingWnd is cleared, so a selection change it causes goes through
            // supplyComboBox_SelectionChanged, which writes the matching values back to the
            // registry.
            SetSupplyVoltage();

            // Subscribed before StartScan sends the first ScanDev, so that answer reaches
            // UpdateDeviceList; UserControl_Unloaded removes the subscription again.
            mw.mainCtrl.msgDisp.msgDevScanHandler.handler += UpdateDeviceList;
            StartScan();
        }

        void SetSupplyVoltage()
        {
            // Inverse of supplyComboBox_SelectionChanged: 3300 maps to index 5 when external and
            // to index 0 otherwise. A voltage not listed leaves the current selection unchanged.
            switch (mw.registry.SelectedVoltage)
            {
                case 1250:
                    supplyComboBox.SelectedIndex = 1;
                    break;

                case 1500:
                    supplyComboBox.SelectedIndex = 2;
                    break;

                case 1800:
                    supplyComboBox.SelectedIndex = 3;
                    break;

                case 2500:
                    supplyComboBox.SelectedIndex = 4;
                    break;

                case 3300:
                    if (mw.registry.ExternalVoltage)
                    {
                       supplyComboBox.SelectedIndex = 5;
                    }
                    else
                    {
                        supplyComboBox.SelectedIndex = 0;
                    }
                    break;
            }
        }

        void StartScan()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            timer.Start();
            // Set before the immediate ScanDev, so a tick that comes before the answer does not
            // send a second request.
            Scanning = true;
            mw.mainCtrl.cmdEnc.ScanDev();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop(); 
            mw.mainCtrl.msgDisp.msgDevScanHandler.handler -= UpdateDeviceList;
        }

        private void OnTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Only one scan is outstanding at a time: a tick while an answer is pending does
            // nothing.
            if (!Scanning)
            {
                Scanning = true;
                mw.mainCtrl.cmdEnc.ScanDev();
            }
        }


        /// <summary>
        /// Rebuilds the list only when the device count or any in-use flag differs from the
        /// previous answer. For example, two devices last seen as [free, used] and now reported as
        /// [free, free] make same false, and the list is rebuilt; an identical count and flags just
        /// clear Scanning. Both paths end by clearing Scanning, so the timer can send the next
        /// ScanDev.
        /// </summary>
        public void UpdateDeviceList(UInt32 NrDev, byte[] Type, UInt32[] ID, byte[] SerNum, bool[] InUse)
        {
            bool same = false;

            if (LastNrDev == NrDev)
            {
                same = true;

                for (int i = 0; i < NrDev; i++)
                {
                    if (LastInUse[i] != InUse[i])
                    {
                        same = false;
                    }

                    // LastInUse is refreshed only here, which happens only when the count matches
                    // the previous one.
                    LastInUse[i] = InUse[i];
                    
                }
            }

            LastNrDev = NrDev;

            if (same)
            {
                Scanning = false;
                return;
            }

            String typeStr = "";
            String serNumStr = "";
            bool inUse = false;

            // Invoke is synchronous, so the list is empty and Connected is false before any row of
            // this answer is added.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => { this._LogStormDeviceList.Clear(); Connected = false; }));          
            
            for (int i = 0; i < NrDev; i++)
             {

                // Type code 2 is Ethernet, 1 is PCIe, and every other code is shown as USB.
                switch (Type[i])
                {
                    case 2:
                        typeStr = "Ethernet";
                        break;

                    case 1:
                        typeStr = "PCIe";
                        break;

                    default:
                        typeStr = "USB";
                        break;
                }

                // SerNum holds the serial numbers back to back, SERNUM_LENGTH bytes each. Device i
                // starts at byte i * SERNUM_LENGTH, so device 2 starts at 2 * SERNUM_LENGTH.
                serNumStr = ASCIIEncoding.ASCII.GetString(SerNum, i * (int)Registry.SERNUM_LENGTH, (int)Registry.SERNUM_LENGTH);

                inUse = InUse[i];

                // Because Invoke waits for the lambda to finish, it reads this iteration's
                // serNumStr, typeStr and inUse before the loop overwrites them. A row counts as
                // connected when its serial number equals the one stored in the registry.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                bool connected = String.Compare(serNumStr, mw.registry.SelectedDevice) == 0;
                                Add(connected, serNumStr, typeStr, "Log Storm", inUse);
                            }));
            }
            Scanning = false;
        }

        /// <summary>
        /// Selects the first row and any connected row. Connected ends up true when any row added
        /// since the list was cleared is connected.
        /// </summary>
        public void Add(bool connected, String serialNumber, String linkType, String deviceName, bool inUse)
        {

            _LogStormDeviceList.Add(new LogStormDevice() { Connected = connected, SerialNumber = serialNumber, LinkType = linkType, DeviceName = deviceName, State = inUse ? "Used" : "Free"});
            Connected |= connected;
            // For example, adding free A, then connected B, then free C selects row 0 after A and
            // row 1 after B, and keeps row 1 after C.
            if (_LogStormDeviceList.Count == 1 || _LogStormDeviceList[_LogStormDeviceList.Count -1].Connected)
            {
                DevListCtrl.SelectedIndex = _LogStormDeviceList.Count - 1;
            }
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            // A voltage change made while connected is applied by disconnecting and then
            // connecting the selected device before the window closes.
            if ((Connected) && (VoltageChanged))
            {
                Disconnect();
                Connect();
            }

            ExitUC();
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            Connect();
        }

        private void Connect()
        {
            if (DevListCtrl.SelectedIndex >= 0)
            {
                // Does nothing when the selected row is already connected.
                if (_LogStormDeviceList[DevListCtrl.SelectedIndex].Connected == false)
                {
                    // Stop scanning and wait for a pending answer, so the list is not rebuilt
                    // while connecting. The wait lets the dispatcher run the answer's list updates,
                    // so the selection is re-checked afterwards because a rebuild may have cleared it.
                    timer.Stop();
                    while(Scanning) { Thread.Sleep(1); Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() => { })); }
                    if (DevListCtrl.SelectedIndex >= 0)
                    {
                        // Stored before the dialog runs and reset to empty on failure, so after
                        // this call the registry keeps only the serial number of a successful
                        // connection.
                        mw.registry.SelectedDevice = _LogStormDeviceList[DevListCtrl.SelectedIndex].SerialNumber;

                        if (ConnectWnd() == 0)
                        {
                            _LogStormDeviceList[DevListCtrl.SelectedIndex].Connected = true;
                            mw.DeviceConnected(true);
                            Connected = true;
                            // Requests a fresh scan right away, so the in-use state updates
                            // without waiting for the next tick.
                            mw.mainCtrl.cmdEnc.ScanDev();
                            timer.Start();
                            VoltageChanged = false;
                        }
                        else
                        {
                            mw.registry.SelectedDevice = "";
                        }
                    }
                }
            }
        }

        private void buttonDisConnect_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        private void Disconnect()
        {
            if (DevListCtrl.SelectedIndex >= 0)
            {
                // Only a connected selected row can be disconnected; the result of DisconnectWnd
                // is not checked.
                if (_LogStormDeviceList[DevListCtrl.SelectedIndex].Connected == true)
                {
                    timer.Stop();
                    while (Scanning) { Thread.Sleep(1); Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() => { })); }
                    DisconnectWnd();
                    // Clears the flag on every row, not just the selected one.
                    DisconnectAllDevices();
                    mw.registry.SelectedDevice = "";
                    mw.DeviceConnected(false);
                    Connected = false;
                    mw.mainCtrl.cmdEnc.ScanDev();
                    timer.Start();
                }
            }

        }

        void DisconnectAllDevices()
        {
            for (int i = 0; i < _LogStormDeviceList.Count; i++)
            {
                _LogStormDeviceList[i].Connected = false;
            }
        }

        /// <summary>
        /// Returns the first dialog's result, where 0 means connected. When that succeeds and the
        /// dialog reports an installed license, a second connect dialog is shown and its result is
        /// ignored.
        /// </summary>
        private int ConnectWnd()
        {
            int ret = 0;
            bool hasLicense = false;

            DevConnectWnd devConnect = new DevConnectWnd(true);
            devConnect.Owner = (Window)this.Parent;
            ret = devConnect.ShowWindow();
            if (ret == 0)
            {
                hasLicense = devConnect.InstalledLicense();
            }

            if (ret == 0)
            {
                if (hasLicense)
                {
                    devConnect = new DevConnectWnd(true);
                    devConnect.Owner = (Window)this.Parent;
                    devConnect.ShowWindow();
                }
 
            }
            return ret;
        }

        private int DisconnectWnd()
        {
            DevConnectWnd devConnect = new DevConnectWnd(false);
            devConnect.Owner = (Window)this.Parent;
            return devConnect.ShowWindow();
        }

        void ExitUC()
        {
            // Closes only a parent whose direct base type is named Window, such as a class derived
            // straight from Window. A plain Window parent has ContentControl as its base type and
            // is not closed.
            Type type = this.Parent.GetType();
            Type baseType = type.BaseType;

            if (baseType.Name == "Window")
            {
                Window window = (Window)this.Parent;
                window.Close();
            }
        }

        private void supplyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!LoadingWnd)
            {
                ushort lastSelectedVoltage = mw.registry.SelectedVoltage;
                bool lastExternal = mw.registry.ExternalVoltage;

                // Index 0 is 3300 from the internal supply; indexes 1 to 5 are 1250, 1500, 1800,
                // 2500 and 3300 from an external supply. Any other index leaves the registry as it
                // was.
                switch (supplyComboBox.SelectedIndex)
                {
                    case 0:
                        mw.registry.SelectedVoltage = 3300;
                        mw.registry.ExternalVoltage = false;
                        break;

                    case 1:
                        mw.registry.SelectedVoltage = 1250;
                        mw.registry.ExternalVoltage = true;
                        break;

                    case 2:
                        mw.registry.SelectedVoltage = 1500;
                        mw.registry.ExternalVoltage = true;
                        break;

                    case 3:
                        mw.registry.SelectedVoltage = 1800;
                        mw.registry.ExternalVoltage = true;
                        break;

                    case 4:
                        mw.registry.SelectedVoltage = 2500;
                        mw.registry.ExternalVoltage = true;
                        break;

                    case 5:
                        mw.registry.SelectedVoltage = 3300;
                        mw.registry.ExternalVoltage = true;
                        break;

                }
                // Only a real change to either value sets VoltageChanged; picking the current
                // setting again leaves the flag as it was.
                if ((lastSelectedVoltage != mw.registry.SelectedVoltage) || (lastExternal != mw.registry.ExternalVoltage))
                {
                    VoltageChanged = true;
                }
            }


        }
    }
}
