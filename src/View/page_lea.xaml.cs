/*
 * Drives the LE audio connection page. The mode radio buttons set a connection mode on the local
 * device and decide which device panels are shown. The buttons send scan, connect, disconnect,
 * status, select and active-audio commands, and the public Update methods turn reply payloads into
 * rows of four observable collections bound to list boxes. The local handle comes from
 * MainWindow's device map when a CONNECTED notice arrives or the page is entered, and every
 * library call here uses it. Select stores a device in MainWindow.selectConnDevice for other
 * pages; choosing None or disconnecting clears all lists and that selection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DalvaTro.Logger;
using System.Threading;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    /// <summary>
    /// Page_LEA.xaml 的互動邏輯
    /// </summary>
    public partial class Page_LEA : UserControl, INotifyPropertyChanged, IUiCallback
    {

        /// <summary>
        /// Shared main window; it holds the connection parameters, the device map and the
        /// selected-device slot that this page reads and writes.
        /// </summary>
        private MainWindow root = MainWindow.Current;
        private FileLogger gLogger = FileLogger.Instance;

        private String TAG = "LEA_UI";
        /// <summary>
        /// Handle of the locally attached device, set by UpdateUi on CONNECTED or by
        /// registerUiResultCallback. Until then it is zero, the int default, and every LibControl
        /// call on this page uses it.
        /// </summary>
        private int local_handle;
        /// <summary>
        /// These hold the scan results, the devices in the remote device list, the single device
        /// picked with Select, and the single active audio device. Each one is bound to its list
        /// box when it is first filled.
        /// </summary>
        private ObservableCollection<LEScanResult> scanDataCollection = new ObservableCollection<LEScanResult>();
        private ObservableCollection<LEConnectDeviceInfo> connDataCollection = new ObservableCollection<LEConnectDeviceInfo>();
        private ObservableCollection<LEConnectDeviceInfo> selectDataCollection = new ObservableCollection<LEConnectDeviceInfo>();
        private ObservableCollection<LEConnectDeviceInfo> activeDataCollection = new ObservableCollection<LEConnectDeviceInfo>();
        /// <summary>
        /// Scan row picked in scanListBox, kept by scanListBox_SelectionChanged for
        /// btnLEConnect_Click.
        /// </summary>
        private LEScanResult selectScanItem;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by the constructor to the newest instance, so other code can reach this page and its
        /// public Update methods.
        /// </summary>
        public static Page_LEA LEAPage;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Page_LEA()
        {
            InitializeComponent();
            LEAPage = this;
            this.DataContext = this;

            // Registers UpdateUi under TAG so the main window can report connect and disconnect,
            // then applies whichever mode radio is checked; local_handle is still zero at this
            // point.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
            GridConnType.IsEnabled = true;
            RadioConnectionType_Checked(null, null);
        }

        public void UpdateUi(MainWindow.SituationType type)
        {
            if (type == MainWindow.SituationType.CONNECTED)
            {
                gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                // The key is the VID followed by the PID, each as four uppercase hex digits: VID
                // 0x1234 and PID 0xAB give "123400AB".
                String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                local_handle = root.device_map[key].handle;
                // Re-sends the checked mode with the new handle, and refreshes the panels and the
                // device list.
                GridConnType.IsEnabled = true;
                RadioConnectionType_Checked(null, null);
            }
            else if (type == MainWindow.SituationType.DISCONNECTED)
            {
                // On disconnect the mode choice is locked and Local/Remote is checked. The
                // multi-device panels are hidden, and all four lists and the shared selection are
                // cleared.
                GridConnType.IsEnabled = false;
                RadioLocalRemote.IsChecked = true;
                EnableLeaUiSettings(false);
            }

        }

        public void registerUiResultCallback()
        {

            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[key].handle;
            gLogger.log(2, "tag = " + TAG + ", " + "step = Change GAME_CHAT_UI page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = Leave GAME_CHAT_UI page");
        }

        /// <summary>
        /// Enabling shows every device panel plus the Select and Active buttons for multi-device
        /// mode. Disabling hides the panels and empties all four collections and
        /// MainWindow.selectConnDevice.
        /// </summary>
        void EnableLeaUiSettings(bool isEnable)
        {
            // Radio Checked events can fire while InitializeComponent is still building the tree,
            // before this grid exists; returning early skips that case.
            if (GridLEMultiDevices == null)
            {
                return;
            }

            if (isEnable)
            {
                GridLEMultiDevices.Visibility = System.Windows.Visibility.Visible;
                MultiDeviceBorder.Visibility = System.Windows.Visibility.Visible;
                GridLEMultiDevices.IsEnabled = true;

                ScanDeviceBorder.Visibility = System.Windows.Visibility.Visible;
                GridLEScanDevices.Visibility = System.Windows.Visibility.Visible;
                GridLEScanDevices.IsEnabled = true;

                SelectedDeviceBorder.Visibility = System.Windows.Visibility.Visible;
                GridSelectedDevices.Visibility = System.Windows.Visibility.Visible;
                btnSelectLEDevice.Visibility = System.Windows.Visibility.Visible;
                btnActiveLEDevice.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                GridLEMultiDevices.Visibility = System.Windows.Visibility.Hidden;
                MultiDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridLEMultiDevices.IsEnabled = false;
                scanDataCollection.Clear();
                connDataCollection.Clear();
                selectDataCollection.Clear();
                activeDataCollection.Clear();
                root.selectConnDevice = null;

                ScanDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridLEScanDevices.Visibility = System.Windows.Visibility.Hidden;
                GridLEScanDevices.IsEnabled = false;

                SelectedDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridSelectedDevices.Visibility = System.Windows.Visibility.Hidden;
            }

        }

        /// <summary>
        /// Works like EnableLeaUiSettings, except that enabling hides the Select and Active buttons
        /// and leaves the selected-device panel as it was; the disabling branch is the same.
        /// </summary>
        void EnableLocalCoexistUiSettings(bool isEnable)
        {
            if (GridLEMultiDevices == null)
            {
                return;
            }

            if (isEnable)
            {
                GridLEMultiDevices.Visibility = System.Windows.Visibility.Visible;
                MultiDeviceBorder.Visibility = System.Windows.Visibility.Visible;
                GridLEMultiDevices.IsEnabled = true;

                ScanDeviceBorder.Visibility = System.Windows.Visibility.Visible;
                GridLEScanDevices.Visibility = System.Windows.Visibility.Visible;
                GridLEScanDevices.IsEnabled = true;

                btnSelectLEDevice.Visibility = System.Windows.Visibility.Hidden;
                btnActiveLEDevice.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                GridLEMultiDevices.Visibility = System.Windows.Visibility.Hidden;
                MultiDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridLEMultiDevices.IsEnabled = false;
                scanDataCollection.Clear();
                connDataCollection.Clear();
                selectDataCollection.Clear();
                activeDataCollection.Clear();
                root.selectConnDevice = null;

                ScanDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridLEScanDevices.Visibility = System.Windows.Visibility.Hidden;
                GridLEScanDevices.IsEnabled = false;

                SelectedDeviceBorder.Visibility = System.Windows.Visibility.Hidden;
                GridSelectedDevices.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        #region helper

        /// <summary>
        /// Handles every mode radio, and is also called with null arguments by the constructor and
        /// UpdateUi. The first checked radio, in the order None, Local/Remote, LE multi-device,
        /// Coexist, decides the mode sent to the local device and the panel layout. Each branch
        /// then re-queries the device list, which first waits 1.5 seconds.
        /// </summary>
        private void RadioConnectionType_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while the radios are not yet created, as can happen during
            // InitializeComponent.
            if (RadioLocalRemote == null || RadioLEMultiDevices == null || RadioCoexist == null)
            {
                return;
            }

            if (RadioNone.IsChecked == true)
            {
                gLogger.log(2, "tag = " + TAG + ", " + "step = RadioLocalRemote checked");
                LibControl.SetConnectiontMode(local_handle, LibControl.ConnectionMode.CONNMODE_NONE);
                EnableLocalCoexistUiSettings(false);

                GetRemoteDeviceList();
            }
            else if (RadioLocalRemote.IsChecked == true)
            {
                gLogger.log(2, "tag = " + TAG + ", " + "step = RadioLocalRemote checked");
                LibControl.SetConnectiontMode(local_handle, LibControl.ConnectionMode.CONNMODE_PURE_LOCAL_BASED);
                EnableLocalCoexistUiSettings(true);

                GetRemoteDeviceList();
            }
            else if (RadioLEMultiDevices.IsChecked == true)
            {
                gLogger.log(2, "tag = " + TAG + ", " + "step = RadioLEMultiDevices checked");
                LibControl.SetConnectiontMode(local_handle, LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED);
                EnableLeaUiSettings(true);

                GetRemoteDeviceList();
                // Only multi-device mode also asks the device which audio device is active.
                LibControl.GetAudioActiveDevice(local_handle);
            }
            else if (RadioCoexist.IsChecked == true)
            {
                gLogger.log(2, "tag = " + TAG + ", " + "step = RadioCoexist checked");
                LibControl.SetConnectiontMode(local_handle, LibControl.ConnectionMode.CONNMODE_LE_COEXIST);
                EnableLocalCoexistUiSettings(true);
                GetRemoteDeviceList();
            }

        }

        
        private void btnScanStart_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = btnScanStart_Click");
            // Empties the earlier results and rebinds the list, so rows added by
            // UpdateLEAScanResult appear in a fresh list.
            scanDataCollection.Clear();
            scanListBox.ItemsSource = scanDataCollection;
            LibControl.ScanParam scanParam;
            scanParam.timeout = 10;
            LibControl.ScanRemoteDevice(local_handle, scanParam);

        }

        private void btnScanStop_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = btnScanStop_Click");
            LibControl.StopScanRemoteDevice(local_handle);

        }
        
        private void btnLEConnect_Click(object sender, RoutedEventArgs e)
        {
            // selectScanItem stays null until a row is picked in scanListBox.
            if (selectScanItem == null)
            {
                MessageBox.Show("Please select a device to connect");
                return;
            }

            gLogger.log(2, "tag = " + TAG + ", " + "step = btnConnect_Click");
            LibControl.ConnParam connParam;
            // The connect request echoes the type, address and link type reported in the scan
            // result.
            connParam.type = selectScanItem.type;
            connParam.le_address = new byte[6];
            connParam.le_address = selectScanItem.le_address;
            connParam.link_type = selectScanItem.link_type;
            LibControl.ConnectRemoteDevice(local_handle, connParam);
            
        }
        
        private void btnLESelect_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = btnLESelect_Click");
            if (connectedListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a device");
                return;
            }

            // Partner devices cannot be selected; only a device with another role becomes the
            // target.
            if (((LEConnectDeviceInfo)connectedListBox.SelectedItem).role == GardavexDeviceRole.PARTNER)
            {
                MessageBox.Show("Please select an agent device");
                return;
            }

            // The selected list holds at most one device. Storing it in
            // MainWindow.selectConnDevice makes Page_LogDump, in LE multi-connection mode, send
            // its commands to this device's handle id the next time it refreshes its handle.
            selectDataCollection.Clear();
            selectedListBox.ItemsSource = selectDataCollection;
            selectDataCollection.Add((LEConnectDeviceInfo)connectedListBox.SelectedItem);

            root.selectConnDevice = (LEConnectDeviceInfo)connectedListBox.SelectedItem;

            // Resets the DFU page's UI when that page has been created.
            if(Page_DFU.dfuPage != null)
            {
                Page_DFU.dfuPage.ResetDFUUI();
            }
        }
        
        private void btnLEActive_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = btnLEActive_Click");
            if (connectedListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a device");
                return;
            }

            // The active list is replaced with the chosen device at once, before any reply. Unlike
            // Select, a partner device is accepted here.
            activeDataCollection.Clear();
            activeListBox.ItemsSource = activeDataCollection;
            activeDataCollection.Add((LEConnectDeviceInfo)connectedListBox.SelectedItem);

            // Builds the same type, address and link-type parameters as the other commands, and
            // sends them to set the audio active device.
            LibControl.ConnParam connParam;
            connParam.type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).type;
            connParam.le_address = new byte[6];
            connParam.le_address = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).le_address;
            connParam.link_type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).link_type;
            LibControl.SetAudioActiveDevice(local_handle, connParam);
        }

        private void btnLEDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (connectedListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a device to disconnect");
                return;
            }

            gLogger.log(2, "tag = " + TAG + ", " + "step = btnDisconnect_Click");
            LibControl.ConnParam connParam;
            // The device is identified by the type, address and link type taken from the device
            // list row.
            connParam.type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).type;
            connParam.le_address = new byte[6];
            connParam.le_address = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).le_address;
            connParam.link_type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).link_type;
            LibControl.DisconnectRemoteDevice(local_handle, connParam);
        }

        private void btnGetDeviceStatus_Click(object sender, RoutedEventArgs e)
        {
            if (connectedListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a device to query");
                return;
            }

            gLogger.log(2, "tag = " + TAG + ", " + "step = btnGetDeviceStatus_Click");
            LibControl.ConnParam connParam;
            connParam.type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).type;
            connParam.le_address = new byte[6];
            connParam.le_address = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).le_address;
            connParam.link_type = ((LEConnectDeviceInfo)connectedListBox.SelectedItem).link_type;
            LibControl.QueryRemoteDeviceStatus(local_handle, connParam);
        }

        private void btnGetDeviceList_Click(object sender, RoutedEventArgs e)
        {
            GetRemoteDeviceList();
        }

        /// <summary>
        /// Parses one scan report from extra3. Byte 0 is the link type, byte 1 the address type,
        /// bytes 2 to 7 the address, byte 8 the RSSI, and bytes 9 onward the name. extra3 must be
        /// at least 9 bytes long; a 12-byte payload gives a 3-byte name.
        /// </summary>
        public void UpdateLEAScanResult(Page_Connection.MsgInfo info)
        {
            LEScanResult tempRec = new LEScanResult();
            tempRec.le_address = new byte[6];
            byte[] name = new byte[info.extra3.Length - 9];
            Array.Copy(info.extra3, 2, tempRec.le_address, 0, 6);
            Array.Copy(info.extra3, 9, name, 0, name.Length);

            tempRec.type = info.extra3[1];
            tempRec.rssi = info.extra3[8];
            tempRec.link_type = info.extra3[0];
            byte[] address = new byte[6];
            Array.Copy(info.extra3, 2, address, 0, 6);
            // The address is shown with its bytes reversed: stored 11 22 33 44 55 66 displays as
            // "665544332211".
            Array.Reverse(address);
            tempRec.address_str = BitConverter.ToString(address).Replace("-", "");
            // Name bytes are read as ASCII, and trailing NUL padding is trimmed.
            tempRec.device_name = Encoding.ASCII.GetString(name).Trim('\0');
            // Enum.Parse on the numeric string maps the link type to its GardavexLinkType name; a
            // value with no defined member comes back as its digits.
            tempRec.link_type_str = ((GardavexLinkType)Enum.Parse(typeof(GardavexLinkType), tempRec.link_type.ToString())).ToString();
            
            // A report that equals an existing row under LEScanResult's equality is not added
            // again, but the status message is still sent.
            if(!scanDataCollection.Contains(tempRec))
            {
                scanDataCollection.Add(tempRec);
            }

            MessageAreaManager msgMgr = MessageAreaManager.Inst;
            msgMgr.SendMessage(1, "StatusCode = " + info.statusCode.ToString() + ", message= device:" + tempRec.device_name + " address: " + tempRec.address_str);
        }

        /// <summary>
        /// Pauses the calling thread for 1.5 seconds before asking for the device list; every mode
        /// change goes through here.
        /// </summary>
        public void GetRemoteDeviceList()
        {
            Thread.Sleep(1500);
            gLogger.log(2, "tag = " + TAG + ", " + "step = GetRemoteDeviceList");
            LibControl.QueryRemoteDeviceList(local_handle);

        }

        /// <summary>
        /// Rebuilds the connected-device list from scratch. extra1 gives the count, which is stored
        /// in MainWindow.remote_dev_count, and each entry is fetched by index with
        /// GetRemoteDeviceListResult. With a count of zero the list is left empty.
        /// </summary>
        public void UpdateRemoteDeviceList(Page_Connection.MsgInfo info)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = UpdateRemoteDeviceList");
            connDataCollection.Clear();
            connectedListBox.ItemsSource = connDataCollection;

            int total = (int)info.extra1;
            root.remote_dev_count = total;
            for (int i = 0; i < total; i++)
            {
                LibControl.RemoteDeviceStatus status = new LibControl.RemoteDeviceStatus();
                LibControl.GetRemoteDeviceListResult(local_handle, i, out status);

                LEConnectDeviceInfo item = new LEConnectDeviceInfo();
                item.type = status.type;
                item.le_address = status.le_address;
                item.device_handle_id = status.device_handle_id;
                item.group_id = status.group_id;
                item.role = (GardavexDeviceRole)status.role;
                // Only a connect value of 1 counts as connected; any other value gives false.
                item.is_connect = (status.connect == 1) ? true : false;
                item.link_type = status.link_type;
                item.link_type_str = ((GardavexLinkType)Enum.Parse(typeof(GardavexLinkType), item.link_type.ToString())).ToString();
                // Uses the same reversed hex address as scan results; le_address must hold at
                // least 6 bytes.
                byte[] address = new byte[6];
                Array.Copy(item.le_address, 0, address, 0, 6);
                Array.Reverse(address);
                item.address_str = BitConverter.ToString(address).Replace("-", "");
                connDataCollection.Add(item);

                gLogger.log(2, "tag = " + TAG + ", " + "variable = address_str: " + item.address_str);
                gLogger.log(2, "tag = " + TAG + ", " + "variable = group_id: " + item.group_id.ToString());
                gLogger.log(2, "tag = " + TAG + ", " + "variable = role: " + item.role.ToString());
                gLogger.log(2, "tag = " + TAG + ", " + "variable = is_connect: " + item.is_connect.ToString());
                gLogger.log(2, "tag = " + TAG + ", " + "variable = link_type: " + item.link_type.ToString());

                // Sends one status line per device to the message area.
                MessageAreaManager msgMgr = MessageAreaManager.Inst;
                msgMgr.SendMessage(1, "StatusCode = " + info.statusCode.ToString() + ", message= address: " + item.address_str);
            }
        }

        /// <summary>
        /// extra1 carries a group id, and the first non-partner device in connDataCollection with
        /// that group becomes the only active row. If nothing matches, including when the list is
        /// still empty, the active list stays as it was.
        /// </summary>
        public void UpdateAudioActiveDevice(Page_Connection.MsgInfo info)
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = UpdateAudioActiveDevice");
            int groupId = (int)info.extra1;

            foreach (LEConnectDeviceInfo item in connDataCollection)
            {
                if (item.role != GardavexDeviceRole.PARTNER && item.group_id == groupId)
                {
                    activeDataCollection.Clear();
                    activeListBox.ItemsSource = activeDataCollection;
                    activeDataCollection.Add(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads a connection payload laid out differently from scan reports: byte 0 is the type
        /// and bytes 1 to 6 are the address, which is then used to query the library for that
        /// device's status.
        /// </summary>
        private void UpdateRemoteDeviceStatus(Page_Connection.MsgInfo info, bool isConnect)
        {
            if (isConnect)
            {
                LibControl.ConnParam connParam = new LibControl.ConnParam();
                connParam.le_address = new byte[6];
                connParam.type = info.extra3[0];
                Array.Copy(info.extra3, 1, connParam.le_address, 0, 6);
                LibControl.RemoteDeviceStatus status = new LibControl.RemoteDeviceStatus();
                LibControl.GetRemoteDeviceStatus(local_handle, connParam, out status);
            }
        }
        #endregion

        private void scanListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast gives null when the selection is cleared, and that disables Connect.
            selectScanItem = (LEScanResult)scanListBox.SelectedItem;

            if (selectScanItem != null)
            {
                btnLEConnect.IsEnabled = true;                
            }
            else
            {
                btnLEConnect.IsEnabled = false;
            }
        }

        private void connListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Select, Disconnect and Active need a row in the connected list.
            if (connectedListBox.SelectedItem != null)
            {
                btnSelectLEDevice.IsEnabled = true;
                btnLEDisconnect.IsEnabled = true;
                btnActiveLEDevice.IsEnabled = true;                
            }
            else
            {
                btnSelectLEDevice.IsEnabled = false;
                btnLEDisconnect.IsEnabled = false;
                btnActiveLEDevice.IsEnabled = false;
            }
        }
    }
}
