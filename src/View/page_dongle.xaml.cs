/*
 * Shows and changes the LE Audio dongle stream mode (None, CIS or BIS) through three radio buttons
 * and a read button. Each CONNECTED notice and each showing of the page picks the target handle:
 * the dongle's own handle, or the selected device's handle in LE multi-connection mode. The read
 * button sends a request. LeADSModeUpdateUi takes a reply message whose extra1 holds the mode,
 * checks the matching radio and sets IsLeADInitialized. Only once that flag is true does checking
 * a radio send a set request. Set confirmations and failures re-enable the button through the
 * dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DalvaTro.Logger;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    public partial class Page_Dongle : UserControl, INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Captured once when the page is built, so the window that is current at construction is
        /// used for the page's whole life.
        /// </summary>
        private MainWindow root = MainWindow.Current;
        private FileLogger gLogger = FileLogger.Instance;
        /// <summary>
        /// Set by the constructor, so it refers to the most recently built page.
        /// </summary>
        public static Page_Dongle donglePage;
        /// <summary>
        /// Used both as the key under which UpdateUi is registered and as the prefix of every log
        /// line.
        /// </summary>
        private String TAG = "DONGLE_UI";
        /// <summary>
        /// True only while updateLeADSModeUi checks a radio from a reply, so that
        /// LeAD_SMode_RadioButton_Checked does not send the reported mode back as a set request.
        /// </summary>
        private bool is_update_result = false;
        /// <summary>
        /// Handle that every request from this page goes to; local_handle keeps the dongle's own
        /// handle from the device map.
        /// </summary>
        private int handle = 0;
        private int local_handle = 0;
        private bool _is_lea_dongle_smode_initialized = false;

        #region Notify
        /// ====================== Notify to UI ====================================

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bound by the view. It is cleared on each CONNECTED notice and set once a valid mode has
        /// been read; while it is false the radio handler sends nothing. The setter raises
        /// PropertyChanged even when the value does not change.
        /// </summary>
        public bool IsLeADInitialized
        {
            get { return _is_lea_dongle_smode_initialized; }
            set
            {
                _is_lea_dongle_smode_initialized = value;
                NotifyPropertyChanged("IsLeADInitialized");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Constructor
        public Page_Dongle()
        {
            InitializeComponent();

            donglePage = this;

            this.DataContext = this; // for UI of Binding

            // Registered under TAG; the main window calls UpdateUi with connection situations.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));

        }
        #endregion Constructor

        #region Get Device info response/timeout notify
        /// <summary>
        /// Runs when a request fails or times out, and only re-enables the read button so the user
        /// can try again.
        /// </summary>
        public void FailOrTimeoutUpdateUI(Page_Connection.MsgInfo info)
        {
            setUiBtnEnableStatus(true);
        }
        #endregion

        #region Update UI
        /// <summary>
        /// Update Ui 
        /// </summary>
        /// <param name="type">situation type</param>
        public void UpdateUi(MainWindow.SituationType type)
        {
            // Only CONNECTED is handled; every other situation leaves the page as it is.
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    {
                        gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                        btnGetLeAD_SMode.IsEnabled = true;
                        // Clearing the flag makes radio clicks do nothing until the new
                        // connection's mode has been read.
                        IsLeADInitialized = false;

                        
                        // The map key is the vendor and product ID as four upper-case hex digits
                        // each, e.g. vid 0x1234 and pid 0x00AB give "123400AB".
                        String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                        local_handle = root.device_map[key].handle;
                        this.handle = local_handle;
                       
                        // In LE multi-connection mode, commands go to the selected device's handle
                        // instead of the dongle's own handle.
                        if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                        {
                            // With no device selected, the dongle handle is kept and the method
                            // returns before the break.
                            if (root.selectConnDevice == null)
                            {
                                this.handle = local_handle;
                                return;
                            }
                            this.handle = root.selectConnDevice.device_handle_id;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        public void registerUiResultCallback()
        {
            // Repeats the handle choice from UpdateUi so the handle matches the selection at the
            // moment the page is shown. Unlike UpdateUi, when no device is selected it falls
            // through to the log line instead of returning.
            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[key].handle;
            this.handle = local_handle;

            if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice == null)
                {
                    this.handle = local_handle;
                }
                else
                {
                    this.handle = root.selectConnDevice.device_handle_id;
                }
            }

            gLogger.log(2, "tag = " + TAG + ", step = Change Dongle page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave Dongle page");
        }
        #endregion

        #region LeAD STream mdoe
        private void btnGetLeADSMode_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetLeADSMode_Click");
            LibControl.GetLeaDongleStreamModeEx(handle);
        }

        private void setUiBtnEnableStatus(Boolean enable)
        {
            // Posted at Background priority so it can be called from any thread; the button
            // changes only after the caller has returned.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                btnGetLeAD_SMode.IsEnabled = enable;  
            }));
        }

        /// <summary>
        /// Only modes 0 (None), 1 (CIS) and 2 (BIS) are accepted; any other value leaves the radios
        /// and the initialized flag unchanged, and a FAIL text is sent instead. Both texts go to
        /// device number 1 of the message area; that number is not a message type.
        /// </summary>
        public void LeADSModeUpdateUi(Page_Connection.MsgInfo info)
        {
            byte mode = (byte)info.extra1;
            if (mode != 0 && mode != 1 && mode != 2)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of LEA dongle stream mode is invalid: " + (mode).ToString() + " (valid: 0 ~ 2)");
            }
            else
            {
                // The radios change later on the dispatcher, after IsLeADInitialized is already
                // true, so it is is_update_result that stops those checks from sending a set.
                updateLeADSModeUi(mode);
                IsLeADInitialized = true;
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            }
  
            // Re-enabled after both valid and invalid replies.
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Only confirms the set; the radios already show the mode the user picked, so nothing else
        /// needs updating.
        /// </summary>
        public void SetLeADSModeUpdateUi(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        private void updateLeADSModeUi(byte mode)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Raised around the checks so that the Checked events they fire synchronously
                // return early in LeAD_SMode_RadioButton_Checked. It is cleared in the same
                // dispatcher action, after those handlers have run.
                is_update_result = true;
                switch (mode)
                {
                    case 0:
                        rdbLeADongleSMode_None.IsChecked = true;
                        break;
                    case 1:
                        rdbLeADongleSMode_CIS.IsChecked = true;
                        break;
                    case 2:
                        rdbLeADongleSMode_BIS.IsChecked = true;
                        break;
                }
                is_update_result = false;
            }));
        }

        /// <summary>
        /// Runs for each radio that becomes checked, whether by a click or by a reply. A reply
        /// before initialization is stopped by the first guard; a reply after it is stopped by
        /// is_update_result.
        /// </summary>
        private void LeAD_SMode_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLeADInitialized)
            {
                return;
            }

            gLogger.log(2, "tag = " + TAG + ", LeAD_SMode_RadioButton_Checked: " + ((RadioButton)sender).Content.ToString() + ", IsLeADInitialized = " + IsLeADInitialized.ToString());

            if (is_update_result) return;

            // The button stays disabled until SetLeADSModeUpdateUi or FailOrTimeoutUpdateUI runs.
            setUiBtnEnableStatus(false);

            // The mode comes from whichever radio is now checked: CIS gives 1, BIS gives 2, and
            // None leaves 0.
            byte mode = 0;

            if ((bool)rdbLeADongleSMode_CIS.IsChecked)
            {
                mode = 1;
            }
            else if ((bool)rdbLeADongleSMode_BIS.IsChecked)
            {
                mode = 2;
            }

            LibControl.SetLeaDongleStreamModeEx(handle, mode);

        }
        #endregion
    }
}
