/*
 * Runs a WPF page that reads a connected device's type, TWS connection status and MMI state, and
 * sends accept, reject and end commands for phone calls. Button handlers disable the Initialize
 * button and call LibControl with the stored handle. The ...UpdateUI methods take a
 * Page_Connection.MsgInfo whose extra fields carry the reported values, set bindable properties
 * and re-enable the button. The page is its own DataContext, so each property setter raises
 * PropertyChanged to refresh the XAML bindings. The handle is chosen when a CONNECTED situation
 * arrives and again in registerUiResultCallback, and it must be set before any button sends a
 * command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows.Threading;

using DalvaTro;
using DalvaTro.View;
using DalvaTro.Logger;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    /// <summary>
    /// Interaction logic for Page_HandlePhone.xaml
    /// </summary>
    public partial class Page_HandlePhone : UserControl, System.ComponentModel.INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other code can reach the page
        /// statically.
        /// </summary>
        public static Page_HandlePhone handlephonePage;
        private MainWindow root = MainWindow.Current;
        private FileLogger gLogger = FileLogger.Instance;

        private string TAG = "HANDLE_PHONE_UI";

        /// <summary>
        /// Holds the last reported TWS status after the cast from a reply; only TwsStatusUpdateUI
        /// reads it.
        /// </summary>
        private GardavexConnectionStatus _twsConnectionStatus;

        /// <summary>
        /// Every LibControl command from this page goes to this handle; local_handle keeps the
        /// handle of the device found by VID/PID.
        /// </summary>
        private int handle;
        private int local_handle;

        //For Binding _text
        private string _device_type;
        private string _tws_connection_status;
        private string _mmi_state;
        private bool _is_incoming_call;
        private bool _is_call_active;
        /// <summary>
        /// Starts true; UpdateUi sets it to false on CONNECTED, and DeviceTypeUpdateUI sets it from
        /// the reported device type.
        /// </summary>
        private bool _is_earbuds_device = true;

        #region Constructor and destructor.

        public Page_HandlePhone()
        {
            InitializeComponent();

            handlephonePage = this;
            this.DataContext = this;

            // Registered under TAG, so MainWindow calls UpdateUi whenever the situation changes.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(this.UpdateUi));
        }

        #endregion

        /// <summary>
        /// Only CONNECTED does any work: it clears every displayed value so nothing from a previous
        /// device remains, enables Initialize and chooses the target handle.
        /// </summary>
        public void UpdateUi(MainWindow.SituationType type)
        {
            if(type == MainWindow.SituationType.CONNECTED)
            {
                this.gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");

                DeviceType = "";
                TwsConnectionStatus = "";
                MmiState = "";
                IsEarbudsDevice = false;
                IsIncomingCall = false;
                IsCallActive = false;
                btnInitialize.IsEnabled = true;

                // Record local device's handle for future use.
                String uniqueKey = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");

                // The key is VID and PID as four-digit uppercase hex each, e.g. vid 0x1A2B and pid
                // 0xC3 give "1A2B00C3"; the indexer throws KeyNotFoundException if device_map has
                // no such entry.
                local_handle = root.device_map[uniqueKey].handle;
                this.handle = local_handle;


                // The mode is read on the local handle. Only in this mode can a selected remote
                // device's handle replace it; in any other mode the local handle stays.
                if ((int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED == LibControl.GetConnectiontMode(handle)) // super mutt mode
                {
                    if (null == root.selectConnDevice)
                    {
                        this.handle = local_handle;
                    }
                    else
                    {
                        this.handle = root.selectConnDevice.device_handle_id;
                    }
                }
                


            }
            else
            {
                // Do nothing 
            }

        }
        /// <summary>
        /// Repeats UpdateUi's handle selection when the page is entered, so a selectConnDevice
        /// chosen after connection is picked up.
        /// </summary>
        public void registerUiResultCallback()
        {
            // Record local device's handle for future use.
            String uniqueKey = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[uniqueKey].handle;
            this.handle = local_handle;

            if ((int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED == LibControl.GetConnectiontMode(handle)) // super mutt mode
            {
                if (null == root.selectConnDevice)
                {
                    this.handle = local_handle;
                }
                else
                {
                    this.handle = root.selectConnDevice.device_handle_id;
                }
            }

            gLogger.log(2, "tag = " + TAG + ", step = Change HandlePhone page");

        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave HandlePhone page");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public String DeviceType
        {
            get
            {
                return _device_type;
            }

            set
            {
                _device_type = value;
                NotifyPropertyChanged("DeviceType");
            }
        }

        public String TwsConnectionStatus
        {
            get
            {
                return _tws_connection_status;
            }

            set
            {
                _tws_connection_status = value;
                NotifyPropertyChanged("TwsConnectionStatus");
            }
        }

        public bool IsEarbudsDevice
        {
            get
            {
                return _is_earbuds_device;
            }

            set
            {
                _is_earbuds_device = value;
                NotifyPropertyChanged("IsEarbudsDevice");
            }
        }

        public String MmiState
        {
            get
            {
                return _mmi_state;
            }

            set
            {
                _mmi_state = value;
                NotifyPropertyChanged("MmiState");
            }
        }

        public bool IsIncomingCall
        {
            get
            {
                return _is_incoming_call;
            }

            set
            {
                _is_incoming_call = value;
                NotifyPropertyChanged("IsIncomingCall");
            }
        }

        public bool IsCallActive
        {
            get
            {
                return _is_call_active;
            }

            set
            {
                _is_call_active = value;
                NotifyPropertyChanged("IsCallActive");
            }
        }

        /// <summary>
        /// extra1 is cast through int to the enum. Every value other than HEADSET, including an
        /// undefined number, counts as earbuds, and ToString of an undefined value yields its
        /// number as text.
        /// </summary>
        public void DeviceTypeUpdateUI(Page_Connection.MsgInfo info)
        {
            GardavexDeviceType deviceType = (GardavexDeviceType)((int)info.extra1);

            if(deviceType == GardavexDeviceType.HEADSET)
            {
                IsEarbudsDevice = false;
            }
            else
            {
                IsEarbudsDevice = true;
            }

            DeviceType = deviceType.ToString();
        }

        public void TwsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Only CONNECTED is shown as "CONNECTED"; every other value, defined or not, is shown
            // as "DISCONNECTED".
            this._twsConnectionStatus = (GardavexConnectionStatus)(int)info.extra1;
  
            if (_twsConnectionStatus == GardavexConnectionStatus.CONNECTED)
            {
                TwsConnectionStatus = "CONNECTED";
            }
            else
            {
                TwsConnectionStatus = "DISCONNECTED";
            }
        }

        /// <summary>
        /// The reply to GetMmiStateEx, the last of the four Initialize requests, so it reports
        /// initialization success and re-enables the button. For example, HFP_INCOMING sets
        /// IsIncomingCall true and IsCallActive false.
        /// </summary>
        public void MmiStateUpdateUI(Page_Connection.MsgInfo info)
        {
            int mmiVal = (int)info.extra1;

            MmiState = ((GardavexMmiState)mmiVal).ToString();

            if (mmiVal == (int)GardavexMmiState.HFP_INCOMING)
            {
                IsIncomingCall = true;
                IsCallActive = false;
            }
            else if(mmiVal == (int)GardavexMmiState.HFP_CALLACTIVE)
            {
                IsIncomingCall = false;
                IsCallActive = true;
            }
            else
            {
                IsIncomingCall = false;
                IsCallActive = false;
            }

            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: INITIALIZED");
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// The call flags are set to the result of the command. A HandlePhoneType other than the
        /// three handled changes no flag and sends no message, yet the button is still re-enabled.
        /// </summary>
        public void HandlePhoneStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            HandlePhoneType hpType = (HandlePhoneType)(int)info.extra1;

            if (hpType == HandlePhoneType.ACCEPT)
            {
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: ACCEPT CALL");
                IsIncomingCall = false;
                IsCallActive = true;
            }
            else if (hpType == HandlePhoneType.REJECT)
            {
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: REJECT CALL");
                IsIncomingCall = false;
                IsCallActive = false;
            }
            else if(hpType == HandlePhoneType.END)
            {
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: END CALL");
                IsIncomingCall = false;
                IsCallActive = false;
            }

            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// In this message extra1 names the notifying module and extra2 carries its value. Modules
        /// other than MMI state are ignored. Unlike MmiStateUpdateUI, it leaves the button's
        /// enabled state unchanged.
        /// </summary>
        public void NotifyFromDeviceUpdateUI(Page_Connection.MsgInfo info)
        {
            if (info.extra1 == (int)GardavexNotifyModuleId.NOTIFY_MMI_STATE)
            {
                int mmiVal = (int)info.extra2;

                MmiState = ((GardavexMmiState)mmiVal).ToString();

                MessageAreaManager.Inst.SendMessage(1, "NOTIFY_MMI_STATE: " + ((GardavexMmiState)mmiVal).ToString());

                if (mmiVal == (int)GardavexMmiState.HFP_INCOMING)
                {
                    IsIncomingCall = true;
                    IsCallActive = false;
                    MessageAreaManager.Inst.SendMessage(1, "INCOMING CALL!!!");
                }
                else if (mmiVal == (int)GardavexMmiState.HFP_CALLACTIVE)
                {
                    IsIncomingCall = false;
                    IsCallActive = true;
                }
                else
                {
                    IsIncomingCall = false;
                    IsCallActive = false;
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Re-enables Initialize so that a failed or timed-out request does not leave it disabled.
        /// </summary>
        public void FailOrTimeoutUpdateUI(Page_Connection.MsgInfo info)
        {
            setUiBtnEnableStatus(true);
        }

        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnInitialize_Click");

            // Stays disabled until MmiStateUpdateUI, HandlePhoneStatusUpdateUI or
            // FailOrTimeoutUpdateUI re-enables it.
            setUiBtnEnableStatus(false);

            // The four requests are issued in this order; only the MMI state reply re-enables the
            // button and reports success.
            LibControl.CheckRemoteStatusEx(this.handle);

            LibControl.GetDeviceTypeEx(this.handle);

            LibControl.GetTwsConnectStatusEx(this.handle);

            LibControl.GetMmiStateEx(this.handle);            
        }

        private void btnAcceptCall_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnAcceptCall_Click");

            setUiBtnEnableStatus(false);

            // Both flags are cleared before the command, so the display shows no call until
            // HandlePhoneStatusUpdateUI applies the result.
            IsIncomingCall = false;
            IsCallActive = false;
            LibControl.HandlePhoneEx(this.handle, (int)HandlePhoneType.ACCEPT);
        }

        private void btnRejectCall_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnRejectCall_Click");

            setUiBtnEnableStatus(false);

            // Same sequence as accept: both flags are cleared first and HandlePhoneStatusUpdateUI
            // sets the final state.
            IsIncomingCall = false;
            IsCallActive = false;
            LibControl.HandlePhoneEx(this.handle, (int)HandlePhoneType.REJECT);
        }

        private void btnEndCall_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnEndCall_Click");

            setUiBtnEnableStatus(false);
            // An END result leaves both flags false, matching what is set here.
            IsIncomingCall = false;
            IsCallActive = false;
            LibControl.HandlePhoneEx(this.handle, (int)HandlePhoneType.END);
        }
        /// <summary>
        /// BeginInvoke queues the change on the UI thread at Background priority, so callers on
        /// other threads can use it. The change takes effect later, not before this method returns,
        /// and only btnInitialize is affected.
        /// </summary>
        private void setUiBtnEnableStatus(bool enable)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() =>
                {
                    btnInitialize.IsEnabled = enable;
                }));
        }
    }
}
