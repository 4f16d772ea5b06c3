/*
 * Reads and switches environment detection on or off, and shows the detection readings as bound
 * text. The target handle is picked on each CONNECTED notice and each time the page is shown: the
 * dongle's handle, or the selected device's handle in LE multi-connection mode. The two buttons
 * only send requests. The update methods take reply messages, set the On/Off radios or fetch the
 * readings with the same handle, post a SUCCESS or FAIL text, and re-enable both buttons. Choosing
 * a radio sends the matching on/off value at once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DalvaTro.Logger;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    /// <summary>
    /// Environment detection
    /// </summary>
    public partial class Page_ED : UserControl, INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Captured when the page is built; the window that is current then is used for the page's
        /// whole life.
        /// </summary>
        private MainWindow root = MainWindow.Current;
        private FileLogger gLogger = FileLogger.Instance;
        /// <summary>
        /// Holds the most recently constructed page.
        /// </summary>
        public static Page_ED edPage;
        private String TAG = "ED_UI";
        /// <summary>
        /// Handle every request goes to; local_handle keeps the dongle's own handle from the device
        /// map.
        /// </summary>
        private int handle = 0;
        private int local_handle = 0;
        /// <summary>
        /// Set once a valid on/off reply has been applied and cleared on each CONNECTED notice. It
        /// is exposed for binding; no method in this class reads it.
        /// </summary>
        private bool _is_environment_detection_status_initialized = false;
        /// <summary>
        /// Reading texts bound to the view. They are null until the first CONNECTED notice blanks
        /// them, and after that each holds a number's ToString.
        /// </summary>
        private String _level;
        private String _ff_gain;
        private String _fb_gain;
        private String _left_stationary_noise;
        private String _right_stationary_noise;

        #region Notify
        /// ====================== Notify to UI ====================================

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnvironmentDetectionStatusInitialized
        {
            get { return _is_environment_detection_status_initialized; }
            set
            {
                _is_environment_detection_status_initialized = value;
                NotifyPropertyChanged("IsEnvironmentDetectionStatusInitialized");
            }
        }

        /// <summary>
        /// Each setter raises PropertyChanged with the property's own name, which must match the
        /// binding path in the view for the text to refresh.
        /// </summary>
        public string Level
        {
            get { return _level; }
            set
            {
                _level = value;
                NotifyPropertyChanged("Level");
            }
        }

        public string FF_Gain
        {
            get { return _ff_gain; }
            set
            {
                _ff_gain = value;
                NotifyPropertyChanged("FF_Gain");
            }
        }

        public string FB_Gain
        {
            get { return _fb_gain; }
            set
            {
                _fb_gain = value;
                NotifyPropertyChanged("FB_Gain");
            }
        }

        public string LeftStationaryNoise
        {
            get { return _left_stationary_noise; }
            set
            {
                _left_stationary_noise = value;
                NotifyPropertyChanged("LeftStationaryNoise");
            }
        }

        public string RightStationaryNoise
        {
            get { return _right_stationary_noise; }
            set
            {
                _right_stationary_noise = value;
                NotifyPropertyChanged("RightStationaryNoise");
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
        public Page_ED()
        {
            InitializeComponent();

            edPage = this;

            this.DataContext = this; // for UI of Binding

            // Registered under TAG, which is also the prefix of each log line.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));

       }
        #endregion Constructor

        #region Update UI
        /// <summary>
        /// Update Ui 
        /// </summary>
        /// <param name="type">situation type</param>
        public void UpdateUi(MainWindow.SituationType type)
        {
            // Only CONNECTED changes the page; other situations are ignored.
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    {
                        gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                        // Old readings are blanked so that a new connection does not show the
                        // previous device's values.
                        Level = "";
                        FF_Gain = "";
                        FB_Gain = "";
                        LeftStationaryNoise = "";
                        RightStationaryNoise = "";
                        // Both buttons are enabled directly here; everywhere else they change only
                        // through setUiBtnEnableStatus, together.
                        btnGetEnvironmentDetectionStatus.IsEnabled = true;
                        btnGetEnvironmentDetectionInfo.IsEnabled = true;
                        IsEnvironmentDetectionStatusInitialized = false;

                        // The key is vid and pid as four upper-case hex digits each, e.g. vid
                        // 0x0A12 and pid 0x0001 give "0A120001"; that entry's handle is the
                        // dongle's.
                        String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                        local_handle = root.device_map[key].handle;
                        this.handle = local_handle;
                        if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                        {
                            // With no device selected the dongle handle stays in place and the
                            // method returns early.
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

        /// <summary>
        /// Called when this page is shown; picks the dongle handle, or the selected device's handle
        /// in LE multi-connection mode.
        /// </summary>
        public void registerUiResultCallback()
        {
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

            gLogger.log(2, "tag = " + TAG + ", step = Change Environment Detection page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave Environment Detection page");
        }
        #endregion

        #region Environment Detection
        public void EnvironmentDetectionStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Only 0 (off) and 1 (on) are accepted. Any other value leaves the radios and the
            // initialized flag as they were and posts a FAIL text naming the value, to message
            // area number 1 like the other texts.
            byte onoff = (byte)info.extra1;

            if (onoff != 0 && onoff != 1)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of environment detection onoff is invalid: " + (onoff).ToString() + " (valid: 0 or 1)");
            }
            else
            {
                // The radios are set later on the dispatcher, so the flag below is already true
                // before they change.
                updateEnvironmentDetectionStatusUi(onoff);
                IsEnvironmentDetectionStatusInitialized = true;
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            }

            // Re-enabled whether the value was valid or not.
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Confirms a set request; the radios already show the user's choice, so only the text and
        /// the buttons change.
        /// </summary>
        public void SetEnvironmentDetectionStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void EnvironmentDetectionInfoUpdateUI(Page_Connection.MsgInfo info)
        {
            /// info
            LibControl.EnvironmentDetectionInfo edInfo = new LibControl.EnvironmentDetectionInfo();
            // The readings come from a second call with the current handle; of the message itself
            // only msgID is used.
            LibControl.GetEnvironmentDetectionInfoResultEx(handle, out edInfo);

            Level = edInfo.level.ToString();
            FF_Gain = edInfo.ff_gain.ToString();
            FB_Gain = edInfo.fb_gain.ToString();
            LeftStationaryNoise = edInfo.left_stationary_noise.ToString();
            RightStationaryNoise = edInfo.right_stationary_noise.ToString();


            // Unlike the status reply, this path has no FAIL case and always reports success.
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        private void updateEnvironmentDetectionStatusUi(byte onoff)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Both radios are set explicitly so that exactly one is checked; callers pass only
                // 0 or 1.
                if (onoff == 1)
                {
                    rdbEdOn.IsChecked = true;
                    rdbEdOff.IsChecked = false;
                }
                else if (onoff == 0)
                {
                    rdbEdOn.IsChecked = false;
                    rdbEdOff.IsChecked = true;
                }
            }));
        }

        private void setUiBtnEnableStatus(Boolean enable)
        {
            // Posted at Background priority so replies arriving on other threads can call it; the
            // two buttons always share one enabled state.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                btnGetEnvironmentDetectionStatus.IsEnabled = enable;
                btnGetEnvironmentDetectionInfo.IsEnabled = enable;
            }));
        }
        #endregion

        #region Environment Detection control
        private void btnGetEnvironmentDetectionStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetEnvironmentDetectionStatus_Click");
            LibControl.GetEnvironmentDetectionStatusEx(handle);
        }

        private void btnGetEnvironmentDetectionInfo_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetEnvironmentDetectionInfo_Click");
            // Two requests go out in this order: first the agent channel, then the detection info.
            LibControl.GetAgentChannelEx(handle);
            LibControl.GetEnvironmentDetectionInfoEx(handle);
        }

        /// <summary>
        /// Runs for whichever radio becomes checked, and sends its value right away.
        /// </summary>
        private void EnvironmentDetection_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = EnvironmentDetection_RadioButton_Checked: " + ((RadioButton)sender).Content.ToString());

            // rdbEdOn gives 1; rdbEdOff, or neither radio, gives 0.
            byte onoff = 0;
            if ((bool)rdbEdOn.IsChecked)
            {
                onoff = 1;
            }
            else if ((bool)rdbEdOff.IsChecked)
            {
                onoff = 0;
            }

            LibControl.SetEnvironmentDetectionStatusEx(handle, onoff);
        }
        #endregion
    }
}
