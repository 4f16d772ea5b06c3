/*
 * Code-behind for a WPF page that drives one connected audio device. Each button or radio handler
 * sends one LibControl request for the shared handle field, and the public ...UpdateUI methods
 * take a Page_Connection.MsgInfo result, fill the bound properties and queue control changes on
 * the dispatcher. UpdateUi, registered with MainWindow under TAG in the constructor, resets the
 * page on CONNECTED and picks the handle that later requests use. Initialization is a chain:
 * btnInitialize sets _isInitializing, and TwsStatusUpdateUI later sets _isInitialized, which gates
 * every radio handler and most buttons. The _isUpdate* flags wrap programmatic radio changes so
 * their Checked handlers don't echo device values back.
 */
using System;
using DalvaTro.Logger;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using DalvaTro.Model;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    /// <summary>
    /// Interaction logic for Page_MMI.xaml
    /// </summary>
    public partial class Page_MMI : UserControl, System.ComponentModel.INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Key under which UpdateUi is registered with MainWindow, and the tag written into every
        /// log line from this page.
        /// </summary>
        string TAG = "MMI_UI";

        /// <summary>
        /// Read from MainWindow.Current when the field initializers run, before the constructor
        /// body; the constructor then calls registerUpdateUiCallback on it, so that window must
        /// already be set when the page is built.
        /// </summary>
        MainWindow root = MainWindow.Current;
        FileLogger gLogger = FileLogger.Instance;

        /// <summary>
        /// Set to the most recently constructed page in the constructor, so it refers to one
        /// instance at a time.
        /// </summary>
        public static Page_MMI mmiPage;

        /// <summary>
        /// _isInitialized turns true in TwsStatusUpdateUI and false on CONNECTED; while it is false
        /// every radio handler returns at once and setUiBtnEnableStatus leaves every request button
        /// but Initialize and Save ANC disabled.
        /// </summary>
        bool _isInitialized = false;
        /// <summary>
        /// Each _isUpdate* flag is true only while a queued update method sets the matching radio
        /// buttons from device data; the Checked handlers test it so those programmatic checks
        /// don't send a set request back to the device.
        /// </summary>
        bool _isUpdateAncFilter = false;
        bool _isUpdateAutoPlayPause = false;
        bool _isUpdateSmartSwitch = false;
        bool _isUpdateTouch = false;
        bool _isUpdateSidetone = false;
        bool _isUpdateAdvancedPassthru = false;

        /// <summary>
        /// _ancMode is the mode written into every ANC set request: 0 after any ANC radio pick, the
        /// dialog choice for an ANC filter radio, and 4 after the pass-through slider changes.
        /// </summary>
        int _ancMode = 0;
        /// <summary>
        /// Last filter index read from the device; setUiBtnEnableStatus derives IsAncFilter and
        /// IsPassthruFilter from it.
        /// </summary>
        int _ancFilterIndex = 0;
        /// <summary>
        /// _ancGain and _passthruGain hold the last gain read or sent, rounded to int, so a slider
        /// release that lands on the same value sends nothing.
        /// </summary>
        int _ancGain = 0;
        int _passthruGain = 0;
        /// <summary>
        /// Last sidetone level read from the device or taken from the slider; a slider release
        /// compares against it.
        /// </summary>
        short _sidetoneLevel = 0;
        /// <summary>
        /// True when the agent reported the RIGHT channel; BatteryStatusUpdateUI uses it to decide
        /// which side shows NA when no partner is connected.
        /// </summary>
        bool _isAgentRight = false;

        /// <summary>
        /// Set by TwsStatusUpdateUI; when true, DeviceInfoUpdateUI appends the partner's values and
        /// BatteryStatusUpdateUI shows numbers for both sides.
        /// </summary>
        bool _isPartnerExisit = false;

        /// <summary>
        /// True from a btnInitialize click until the TWS status result arrives, so that one result
        /// is reported as INITIALIZED instead of by its message id.
        /// </summary>
        bool _isInitializing = false;

        public Page_MMI()
        {
            InitializeComponent();
            mmiPage = this;
            // The page is its own DataContext, so the XAML bindings reach the notifying properties
            // below; registering UpdateUi under TAG lets MainWindow call it when the situation
            // changes.
            this.DataContext = this;
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
        }
        #region from StatusScenario
        /// <summary>
        /// Starts as true, so battery results are laid out for earbuds until a device type result
        /// reports HEADSET.
        /// </summary>
        bool _is_earbuds_device = true;
        string _device_type = "";
        string _tws_connection_status = "";
        string _agent_channel = "";
        string _partner_channel = "";

        /// <summary>
        /// Text above the first battery column; DeviceTypeUpdateUI switches it to Level for a
        /// headset and back to this text for anything else.
        /// </summary>
        string _left_channel_label = "LEFT CHANNEL";
        string _left_channel = "";
        string _right_channel = "";

        #endregion
        #region from DeviceInfoScenario

        string _vid = "";
        string _pid = "";
        string _mid = "";
        string _fw_version = "";
        string _device_mac = "";
        string _device_name = "";
        string _role = "";
        string _audio_channel = "";
        string _is_connectable = "";
        string _preferred_protocol = "";
        string _device_uid = "";
        #endregion
        #region from AncScenario
        /// <summary>
        /// These initial texts match the ones UpdateUi restores on CONNECTED.
        /// </summary>
        string _anc_gain_string = "Realtime ANC Gain: 0";
        string _passthru_gain_string = "Realtime Pass Through Gain: 0";
        bool _is_anc_filter = false;
        bool _is_passthru_filter = false;

        /// <summary>
        /// Turns true only after an ANC settings result has been applied; it gates ANC radio
        /// handling and the Save ANC button.
        /// </summary>
        bool _is_anc_initialized = false;
        #endregion
        #region from UiCallback
        /// <summary>
        /// Only CONNECTED does anything; every other situation falls through untouched. It writes
        /// sliders, the combo box and buttons directly rather than through the dispatcher, so it
        /// has to be called on the UI thread.
        /// </summary>
        public void UpdateUi(MainWindow.SituationType type)
        {
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                    // Every device-reported text goes back to empty, and labels and gain texts to
                    // their initial strings, so nothing read from a previous device stays on
                    // screen.
                    DeviceType = "";
                    AgentChannel = "";
                    PartnerChannel = "";
                    TwsConnectionStatus = "";

                    Vid = "";
                    Pid = "";
                    Mid = "";
                    FwVersion = "";
                    DeviceMac = "";
                    DeviceName = "";
                    Role = "";
                    AudioChannel = "";
                    IsConnectable = "";
                    PreferredProtocol = "";
                    DeviceUid = "";

                    LeftLevel = "";
                    RightLevel = "";

                    LeftChannelLabel = "LEFT CHANNEL";
                    AncGainString = "Realtime ANC Gain: 0";
                    PassThruGainString = "Realtime Pass Through Gain: 0";

                    SealingStatusString = "";
                    SidetoneLevelString = "Sidetone Level: 0";

                    // Position 0 is the first AI entry, the same position getAiUiIndex returns for
                    // unknown values.
                    cbAi.SelectedIndex = 0;

                    // Only Initialize is enabled; the other request controls wait for
                    // setUiBtnEnableStatus after initialization completes.
                    btnInitialize.IsEnabled = true;
                    btnIsTwsConnected.IsEnabled = false;
                    btnGetDeviceInfo.IsEnabled = false;
                    btnSetDeviceName.IsEnabled = false;
                    btnGetBatteryInfo.IsEnabled = false;
                    btnGetAncSetting.IsEnabled = false;
                    btnSaveAncSetting.IsEnabled = false;
                    btnGetAutoPlayPauseStatus.IsEnabled = false;
                    btnGetAutoPowerOffStatus.IsEnabled = false;
                    btnGetMultiAiStatus.IsEnabled = false;
                    rdbFindMeLeft.IsEnabled = false;
                    rdbFindMeRight.IsEnabled = false;
                    rdbFindMeDual.IsEnabled = false;
                    rdbFindMeStop.IsEnabled = false;
                    btnGetSealingStatus.IsEnabled = false;
                    btnGetSmartSwitchStatus.IsEnabled = false;
                    btnGetTouchStatus.IsEnabled = false;
                    btnGetSidetoneState.IsEnabled = false;
                    btnSetFactoryReset.IsEnabled = false;
                    btnGetVoicePromptsStatus.IsEnabled = false;

                    sliderAncGain.Value = 0;
                    sliderPassThruGain.Value = 0;
                    sliderSidetoneLevel.Value = 0;

                    btnGetAdvancedPassthroughStatus.IsEnabled = false;

                    // Checking ANC off in code fires ANC_RadioButton_Checked at once, and
                    // _isInitialized may still be true from the last device, so the guard flag is
                    // set first. The flag stays set here; only updateAncUi clears it, and until
                    // that runs IsAncInitialized, cleared below, also blocks ANC clicks.
                    if (rdbAncOff.IsChecked.Value == false)
                    {
                        _isUpdateAncFilter = true;
                        // IsChecked is a nullable bool that was false here, so negating it yields
                        // true.
                        rdbAncOff.IsChecked = !rdbAncOff.IsChecked;
                    }

                    _ancMode = 0;
                    _ancFilterIndex = 0;
                    _ancGain = 0;
                    _passthruGain = 0;

                    // Every per-feature Initialized flag is cleared, so Save ANC stays disabled
                    // and anything bound to these flags returns to its unread state until each
                    // status is read again.
                    IsAncInitialized = false;
                    IsAncFilter = false;
                    IsPassthruFilter = false;

                    IsAutoPlayPauseStatusInitialized = false;

                    IsAutoPowerOffStatusInitialized = false;

                    IsMultiAiStatusInitialized = false;

                    IsSmartSwitchStatusInitialized = false;

                    IsTouchStatusInitialized = false;

                    IsSidetoneStateInitialized = false;

                    IsVoicePromptsInitialized = false;

                    IsAdvancedPassthroughStatusInitialized = false;

                    // Both initialization flags clear, so radio handlers stop sending and the next
                    // TWS result is reported by message id unless Initialize runs again.
                    _isInitialized = false;
                    _isInitializing = false;

                    // The device map key joins VID and PID as four upper-case hex digits each; for
                    // example VID 0x1A2B and PID 0x000C give the key 1A2B000C.
                    string key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                    // The handle stored for that key is the default target for every later
                    // LibControl call on this page.
                    local_handle = root.device_map[key].handle;
                    handle = local_handle;
                    // In LE multi-connection mode, the selected connected device's handle is
                    // used when one is chosen. Otherwise the local handle is kept.
                    if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                    {
                        if (root.selectConnDevice == null)
                        {
                            handle = local_handle;
                        }
                        else
                        {
                            handle = root.selectConnDevice.device_handle_id;
                        }
                    }
                    break;

                default:
                    break;
            }
           
        }

        /// <summary>
        /// handle is the target of all requests and result reads; local_handle is the one taken
        /// from the device map. UpdateUi and registerUiResultCallback set both by the same steps.
        /// </summary>
        int handle, local_handle;
        /// <summary>
        /// Registers nothing: it recomputes the handle exactly as UpdateUi does, so the current
        /// root.selectConnDevice choice is picked up each time it runs, and then logs.
        /// </summary>
        public void registerUiResultCallback()
        {
            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[key].handle;
            handle = local_handle;
            if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice == null)
                {
                    handle = local_handle;
                }
                else
                {
                    handle = root.selectConnDevice.device_handle_id;
                }
            }
            gLogger.log(2, "tag = " + TAG + ", step = Change MMI page");
        }

        /// <summary>
        /// Only writes a log line; the handle, flags and displayed values keep their current state.
        /// </summary>
        public void unregisterUiResultCallback()
        {

            gLogger.log(2, "tag = " + TAG + ", step = Leave MMI page");
        }

        #endregion
        #region from StatusScenario
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; the name must match the property name
        /// exactly or bound controls won't refresh.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each property below stores its field and then notifies, even when the value hasn't
        /// changed, so assigning the same text again still refreshes the bindings.
        /// </summary>
        public string DeviceType
        {
            get { return _device_type; }
            set { _device_type = value; NotifyPropertyChanged("DeviceType"); }
        }

        public string TwsConnectionStatus
        {
            get { return _tws_connection_status; }
            set { _tws_connection_status = value; NotifyPropertyChanged("TwsConnectionStatus"); }
        }

        public bool IsEarbudsDevice
        {
            get { return _is_earbuds_device; }
            set { _is_earbuds_device = value; NotifyPropertyChanged("IsEarbudsDevice"); }
        }

        public string AgentChannel
        {
            get { return _agent_channel; }
            set { _agent_channel = value; NotifyPropertyChanged("AgentChannel"); }
        }

        public string PartnerChannel
        {
            get { return _partner_channel; }
            set { _partner_channel = value; NotifyPropertyChanged("PartnerChannel"); }
        }

        public string LeftChannelLabel
        {
            get { return _left_channel_label; }
            set { _left_channel_label = value; NotifyPropertyChanged("LeftChannelLabel"); }
        }

        public string LeftLevel
        {
            get { return _left_channel; }
            set { _left_channel = value; NotifyPropertyChanged("LeftLevel"); }
        }

        public string RightLevel
        {
            get { return _right_channel; }
            set { _right_channel = value; NotifyPropertyChanged("RightLevel"); }
        }

        #endregion

        #region from DeviceInfoScenario

        public string Vid
        {
            get { return _vid; }
            set { _vid = value; NotifyPropertyChanged("Vid"); }
        }

        public string Pid
        {
            get { return _pid; }
            set { _pid = value; NotifyPropertyChanged("Pid"); }
        }

        public string Mid
        {
            get { return _mid; }
            set { _mid = value; NotifyPropertyChanged("Mid"); }
        }

        public string FwVersion
        {
            get { return _fw_version; }
            set { _fw_version = value; NotifyPropertyChanged("FwVersion"); }
        }

        public string DeviceMac
        {
            get { return _device_mac; }
            set { _device_mac = value; NotifyPropertyChanged("DeviceMac"); }
        }

        public string DeviceName
        {
            get { return _device_name; }
            set { _device_name = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string Role
        {
            get { return _role; }
            set { _role = value; NotifyPropertyChanged("Role"); }
        }

        public string AudioChannel
        {
            get { return _audio_channel; }
            set { _audio_channel = value; NotifyPropertyChanged("AudioChannel"); }
        }

        public string IsConnectable
        {
            get { return _is_connectable; }
            set { _is_connectable = value; NotifyPropertyChanged("IsConnectable"); }
        }

        public string PreferredProtocol
        {
            get { return _preferred_protocol; }
            set { _preferred_protocol = value; NotifyPropertyChanged("PreferredProtocol"); }
        }

        public string DeviceUid
        {
            get { return _device_uid; }
            set { _device_uid = value; NotifyPropertyChanged("DeviceUid"); }
        }
        #endregion
        #region from AncScenario

        public string AncGainString
        {
            get { return _anc_gain_string; }
            set { _anc_gain_string = value; NotifyPropertyChanged("AncGainString"); }
        }

        public string PassThruGainString
        {
            get { return _passthru_gain_string; }
            set { _passthru_gain_string = value; NotifyPropertyChanged("PassThruGainString"); }
        }

        public bool IsAncFilter
        {
            get { return _is_anc_filter; }
            set { _is_anc_filter = value; NotifyPropertyChanged("IsAncFilter"); }
        }

        public bool IsPassthruFilter
        {
            get { return _is_passthru_filter; }
            set { _is_passthru_filter = value; NotifyPropertyChanged("IsPassthruFilter"); }
        }

        public bool IsAncInitialized
        {
            get { return _is_anc_initialized; }
            set { _is_anc_initialized = value; NotifyPropertyChanged("IsAncInitialized"); }
        }
        #endregion
        #region from SidetoneScenario

        string _sidetone_level_string = "Sidetone Level: 0";

        public string SidetoneLevelString
        {
            get { return _sidetone_level_string; }
            set { _sidetone_level_string = value; NotifyPropertyChanged("SidetoneLevelString"); }
        }
        #endregion
        #region from AutoPlayPauseScenario

        bool _is_auto_play_pause_status_initialized = false;

        public bool IsAutoPlayPauseStatusInitialized
        {
            get { return _is_auto_play_pause_status_initialized; }
            set { _is_auto_play_pause_status_initialized = value; NotifyPropertyChanged("IsAutoPlayPauseStatusInitialized"); }
        }
        #endregion
        #region from AutoPowerOffScenario

        bool _is_auto_power_off_status_initialized = false;

        public bool IsAutoPowerOffStatusInitialized
        {
            get { return _is_auto_power_off_status_initialized; }
            set { _is_auto_power_off_status_initialized = value; NotifyPropertyChanged("IsAutoPowerOffStatusInitialized"); }
        }
        #endregion
        #region from MultiAiScenario

        bool _is_multi_ai_status_initialized = false;

        public bool IsMultiAiStatusInitialized
        {
            get { return _is_multi_ai_status_initialized; }
            set { _is_multi_ai_status_initialized = value; NotifyPropertyChanged("IsMultiAiStatusInitialized"); }
        }
        #endregion
        #region from SealingScenario

        string _sealing_status_string = "";

        public string SealingStatusString
        {
            get { return _sealing_status_string; }
            set { _sealing_status_string = value; NotifyPropertyChanged("SealingStatusString"); }
        }
        #endregion
        #region from SmartSwitchScenario

        bool _is_smart_switch_status_initialized = false;

        public bool IsSmartSwitchStatusInitialized
        {
            get { return _is_smart_switch_status_initialized; }
            set { _is_smart_switch_status_initialized = value; NotifyPropertyChanged("IsSmartSwitchStatusInitialized"); }
        }
        #endregion

        #region from TouchScenario

        bool _is_touch_status_initialized = false;

        public bool IsTouchStatusInitialized
        {
            get { return _is_touch_status_initialized; }
            set { _is_touch_status_initialized = value; NotifyPropertyChanged("IsTouchStatusInitialized"); }
        }
        #endregion

        #region from SideToneScenario

        bool _is_sidetone_state_initialized = false;

        public bool IsSidetoneStateInitialized
        {
            get { return _is_sidetone_state_initialized; }
            set { _is_sidetone_state_initialized = value; NotifyPropertyChanged("IsSidetoneStateInitialized"); }
        }
        #endregion
        #region from VoicePromptsScenario

        bool _is_voice_prompts_initialized = false;

        public bool IsVoicePromptsInitialized
        {
            get { return _is_voice_prompts_initialized; }
            set { _is_voice_prompts_initialized = value; NotifyPropertyChanged("IsVoicePromptsInitialized"); }
        }
        #endregion

        #region from AdvancedPassthroughScenario

        bool _is_advanced_passsthrough_initialized = false;

        public bool IsAdvancedPassthroughStatusInitialized
        {
            get { return _is_advanced_passsthrough_initialized; }
            set { _is_advanced_passsthrough_initialized = value; NotifyPropertyChanged("IsAdvancedPassthroughStatusInitialized"); }
        }
        #endregion

        #region Update UI function from DeviceInfoScenario

        /// <summary>
        /// Reads the local and partner structures for the current handle, then builds each text as
        /// the local value, followed by a comma and the partner's value when a partner is
        /// connected; for example firmware A with partner B shows "A, B". Byte fields go through
        /// byteArrToString with a 64-byte limit.
        /// </summary>
        public void DeviceInfoUpdateUI(Page_Connection.MsgInfo info)
        {
            LibControl.DeviceInformation my_info = new LibControl.DeviceInformation();
            LibControl.DeviceInformation partner_info = new LibControl.DeviceInformation();

            LibControl.GetDeviceInfoResultEx(handle,out my_info, out partner_info);

            // Whether the partner part appears depends only on _isPartnerExisit from the last TWS
            // status result; the partner structure itself is not inspected.
            FwVersion = byteArrToString(my_info.firmware_version, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.firmware_version, 64)) : "");
            Vid = byteArrToString(my_info.device_vid, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_vid, 64)) : "");
            Pid = byteArrToString(my_info.device_pid, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_pid, 64)) : "");
            Mid = byteArrToString(my_info.device_mid, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_mid, 64)) : "");
            DeviceMac = byteArrToString(my_info.device_mac, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_mac, 64)) : "");
            DeviceName = byteArrToString(my_info.device_name, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_name, 64)) : "");
            Role = byteArrToString(my_info.role, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.role, 64)) : "");
            // Channel and protocol numbers are cast to enums and printed by member name; a number
            // with no matching member prints as its digits.
            AudioChannel = ((AudioChannel)my_info.channel).ToString() + (_isPartnerExisit ? (", " + ((AudioChannel)partner_info.channel).ToString()) : "");
            // Connectable prints TRUE only for 1; any other value prints FALSE.
            IsConnectable = ((my_info.connectable == 1) ? ("TRUE") : ("FALSE")) + (_isPartnerExisit ? (", " + ((partner_info.connectable == 1) ? ("TRUE") : ("FALSE"))) : "");
            PreferredProtocol = ((ConnectionProtocol)my_info.preferred_protocol).ToString() + (_isPartnerExisit ? (", " + ((ConnectionProtocol)partner_info.preferred_protocol).ToString()) : "");
            DeviceUid = byteArrToString(my_info.device_uid, 64) + (_isPartnerExisit ? (", " + byteArrToString(partner_info.device_uid, 64)) : "");
             
        MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " +info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }
        #endregion
        #region Update UI function from StatusScenario

        /// <summary>
        /// Any type other than HEADSET is laid out as earbuds, with separate left and right battery
        /// levels.
        /// </summary>
        public void DeviceTypeUpdateUI(Page_Connection.MsgInfo info)
        {
            GardavexDeviceType type = (GardavexDeviceType)((int)info.extra1);
            if (type == GardavexDeviceType.HEADSET)
            {
                LeftChannelLabel = "Level";
                IsEarbudsDevice = false;
            }
            else
            {
                LeftChannelLabel = "LEFT CHANNEL";
                IsEarbudsDevice = true;
            }

            DeviceType = type.ToString();
        }

        public void AgentChannelUpdateUI(Page_Connection.MsgInfo info)
        {
            GardavexAudioChannel channel = (GardavexAudioChannel)((int)info.extra1);

            // Only RIGHT makes the agent right; every other value, unknown ones included, labels
            // the agent LEFT and the partner RIGHT.
            _isAgentRight = (channel == GardavexAudioChannel.RIGHT);

            AgentChannel = _isAgentRight ? "RIGHT" : "LEFT";
            PartnerChannel = !_isAgentRight ? "RIGHT" : "LEFT";
        }

        /// <summary>
        /// This result completes initialization: it records whether a partner is connected, reports
        /// INITIALIZED when Initialize started the chain, and sets _isInitialized before the queued
        /// button update reads it, which enables the rest of the page.
        /// </summary>
        public void TwsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            GardavexConnectionStatus status = (GardavexConnectionStatus)((int)info.extra1);
            // Only CONNECTED counts as a partner being present; any other status shows
            // DISCONNECTED.
            _isPartnerExisit = (status == GardavexConnectionStatus.CONNECTED);
            if (_isPartnerExisit)
            {
                TwsConnectionStatus = "CONNECTED";
            }
            else
            {
                TwsConnectionStatus = "DISCONNECTED";
            }

            if (_isInitializing)
            {
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: INITIALIZED");
                _isInitializing = false;
            }
            else
            {
                MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            }

            _isInitialized = true;
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// extra1 is the left level and extra2 the right. For earbuds the agent's own side always
        /// shows its number and the other side shows NA without a partner; for example an agent on
        /// the right, no partner and extra2 80 show left NA and right 80.
        /// </summary>
        public void BatteryStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            int left = (int)info.extra1;
            int right = (int)info.extra2;

            //headset
            if (IsEarbudsDevice == false)
            {
                LeftLevel = left.ToString();
            }
            else
            {
                if (_isAgentRight)
                {
                    LeftLevel = _isPartnerExisit ? left.ToString() : "NA";
                    RightLevel = right.ToString();
                }
                else
                {
                    LeftLevel = left.ToString();
                    RightLevel = _isPartnerExisit ? right.ToString() : "NA";
                }
            }
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }
        #endregion
        #region Update UI function from AutoPlayPauseScenario

        /// <summary>
        /// Only 0 or 1 are accepted; anything else reports FAIL, re-enables the buttons and leaves
        /// the radios and IsAutoPlayPauseStatusInitialized unchanged.
        /// </summary>
        public void AutoPlayPauseStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            byte onoff = (byte)info.extra1;
            if (onoff != 0 && onoff != 1)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of autoPlayPause onoff is invalid: "+ onoff.ToString() + " (valid: 0 or 1)");
                setUiBtnEnableStatus(true);
                return;
            }
            // The radio change is queued on the dispatcher; setUiBtnEnableStatus queues its update
            // later at the same Background priority, so it runs after the radios are set.
            updateAutoPlayPauseStatusUi(onoff);

            IsAutoPlayPauseStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Set results carry no value to show; like the other Set handlers below, this one only
        /// reports success and re-enables the buttons.
        /// </summary>
        public void SetAutoPlayPauseStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }
        #endregion
        #region Update UI function from AutoPowerOffScenario

        public void AutoPowerOffStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // The interval is shown as plain text with no range check.
            int interval = (int)info.extra1;

            updateAutoPowerOffStatusUi(interval);

            IsAutoPowerOffStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SetAutoPowerOffStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }
        #endregion
        #region Update UI function from MultiAiScenario

        public void MultiAiStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // extra1 is cast to the AI enum and mapped to a combo position by getAiUiIndex.
            GardavexMultiAiInfo.AI ai = (GardavexMultiAiInfo.AI)((int)info.extra1);
            updateMultiAiStatusUi(ai);

            IsMultiAiStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SetMultiAiStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }
        #endregion
        #region Update UI function from AncScenario

        /// <summary>
        /// Reports the outcome of a request sent by FindMe_RadioButton_Checked; nothing else on the
        /// page changes.
        /// </summary>
        public void SetFindMeStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SmartSwitchStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Valid modes are 1, shown on the normal radio, and 2, shown on the low-latency radio;
            // anything else is reported as FAIL and nothing else changes.
            byte mode = (byte)info.extra1;
            if (mode != 1 && mode != 2)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of smartSwitch mode is invalid: " + mode.ToString() + " (valid: 1 or 2)");
                setUiBtnEnableStatus(true);
                return;
            }
            updateSmartSwitchStatusUi(mode);

            IsSmartSwitchStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SetSmartSwitchStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Sealing counts a side as ready only when its result is READY. Unlike the other result
        /// handlers, no success message is sent.
        /// </summary>
        public void SealingStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // extra1 holds the left result and extra2 the right; any value other than READY counts
            // as not ready.
            GardavexSealingInfo.ResultId left = (GardavexSealingInfo.ResultId)((int)info.extra1);
            GardavexSealingInfo.ResultId right = (GardavexSealingInfo.ResultId)((int)info.extra2);

            if (left == GardavexSealingInfo.ResultId.READY && right == GardavexSealingInfo.ResultId.READY)
            {
                SealingStatusString = "Both left and right are ready.";
            }
            else if (left == GardavexSealingInfo.ResultId.READY)
            {
                SealingStatusString = "Left is ready.";
            }
            else if (right == GardavexSealingInfo.ResultId.READY)
            {
                SealingStatusString = "Right is ready.";
            }
            else
            {
                SealingStatusString = "Both left and right are not ready.";
            }
            // The sealing text set above is the only report of this result.
            setUiBtnEnableStatus(true);
        }

        public void TouchStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Same rule as auto play/pause: only 0 or 1 pass, anything else reports FAIL and
            // leaves the touch radios as they are.
            byte onoff = (byte)info.extra1;
            if (onoff != 0 && onoff != 1)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of touch onoff is invalid: " + onoff.ToString() + " (valid: 0 or 1)");
                setUiBtnEnableStatus(true);
                return;
            }
            updateTouchStatusUi(onoff);

            IsTouchStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SetTouchStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SideToneStateUpdateUI(Page_Connection.MsgInfo info)
        {
            // Both checks must pass before anything changes: onoff must be 0 or 1 and the level
            // must lie between -40 and 24 inclusive; for example a level of -41 or 25 is rejected
            // with a FAIL message.
            byte onoff = (byte)info.extra1;
            short level = (short)info.extra2;
            if (onoff != 0 && onoff != 1)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of sidetone onoff is invalid: " + onoff.ToString() + " (valid: 0 or 1)");
                setUiBtnEnableStatus(true);
                return;
            }
            if (level < -40 || level > 24)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of sidetone level is invalid: " + level.ToString() + " (valid: -40~24)");
                setUiBtnEnableStatus(true);
                return;
            }

            updateSidetoneStateUi(onoff, level);

            IsSidetoneStateInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);

        }

        public void SetSideToneStateUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void VoicePromptsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // The number is cast to the language enum without a check; an unlisted value lands on
            // combo position 0 through getVoicePromptsUiIndex's default.
            int language = (int)info.extra1;
            updateVoicePromptsStatusUi((GardavexVoicePromptsInfo.Language)language);

            IsVoicePromptsInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }


        public void SetVoicePromptsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Reports the factory reset result; no page state or displayed value is cleared here.
        /// </summary>
        public void SetFactoryResetUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void AdvancedPassthroughStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Only 0 or 1 pass; anything else is reported as FAIL and the advanced pass-through
            // radios keep their state.
            byte onoff = (byte)info.extra1;

            if (onoff != 0 && onoff != 1)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: value of advancedPassthrough onoff is invalid: " + onoff.ToString() + " (valid: 0 or 1)");
                setUiBtnEnableStatus(true);
                return;
            }
            updateAdvancedPassthroughStatusUi(onoff);

            IsAdvancedPassthroughStatusInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void SetAdvancedPassthroughStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// The message only signals that ANC settings are ready; the values themselves are fetched
        /// with GetAncSettingsResultEx for the current handle and then applied.
        /// </summary>
        public void AncStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            LibControl.AncSettings setting = new LibControl.AncSettings();
            LibControl.GetAncSettingsResultEx(handle, out setting);

            updateAncUi(setting);
            // IsAncInitialized turns true here, before the queued updateAncUi has run;
            // setUiBtnEnableStatus, queued after it, then enables Save ANC.
            IsAncInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void NotifyFromDeviceUpdateUI(Page_Connection.MsgInfo info)
        {
            // Only sidetone level notifications are handled; every other module id returns without
            // a message or a button change.
            if (info.extra1 != (int)GardavexNotifyModuleId.NOTIFY_SIDETONE_LEVEL)
            {
                return;
            }

            short sidetone_level = (short)info.extra2;
            // Passing 255 as onoff matches neither 0 nor 1 in updateSidetoneStateUi, so the
            // sidetone radios stay as they are and only the level text, slider and _sidetoneLevel
            // change.
            updateSidetoneStateUi(255, sidetone_level);
            MessageAreaManager.Inst.SendMessage(1, "NOTIFY_SIDETONE_LEVEL: " + sidetone_level.ToString());
        }
        #endregion
        #region Utility function

        /// <summary>
        /// Decodes UTF-8 up to the first zero byte or up to size bytes, whichever comes first; for
        /// a field whose first zero is at index 5, bytes 0 to 4 are decoded. With no zero, all size
        /// bytes are decoded. A zero in the first byte gives index 0, which neither branch takes,
        /// so the result is empty.
        /// </summary>
        private string byteArrToString(byte[] arr, int size)
        {
            string str = "";
            int index = Array.IndexOf(arr, (byte)0);
            if (index == -1 || index >= size)
            {
                str = System.Text.Encoding.UTF8.GetString(arr, 0, size);
            }
            else if (0 < index && index < size)
            {
                str = System.Text.Encoding.UTF8.GetString(arr, 0, index);
            }

            return str;
        }
        #endregion
        #region Update UI function

        /// <summary>
        /// Applies ANC settings on the UI thread; the whole body runs with _isUpdateAncFilter set,
        /// so checking a filter radio here doesn't send the setting back to the device.
        /// </summary>
        private void updateAncUi(LibControl.AncSettings settings)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateAncFilter = true;

                int index = settings.filter_index;
                _ancFilterIndex = index;
                //anc index 0|1|2|3|7
                //pass index 4|5|6
                double anc_gain = settings.anc_gain;
                double passthru_gain = settings.passthrough_gain;
                // Index 7 selects the fourth ANC radio; an index outside 0 to 7 checks no radio
                // and the radios keep their previous state.
                if (index == 1)
                {
                    rdbAnc1.IsChecked = true;
                }
                else if (index == 2)
                {
                    rdbAnc2.IsChecked = true;
                }
                else if (index == 3)
                {
                    rdbAnc3.IsChecked = true;
                }
                else if (index == 7)
                {
                    rdbAnc4.IsChecked = true;
                }
                else if (index == 4)
                {
                    rdbPassthru1.IsChecked = true;
                }
                else if (index == 5)
                {
                    rdbPassthru2.IsChecked = true;
                }
                else if (index == 6)
                {
                    rdbPassthru3.IsChecked = true;
                }
                else if (index == 0)
                {
                    rdbAncOff.IsChecked = true;
                }

                // The rounded gains are stored as well, so a later slider release at the same
                // position counts as no change and sends nothing.
                sliderAncGain.Value = (int)Math.Round(anc_gain);
                sliderPassThruGain.Value = (int)Math.Round(passthru_gain);
                _ancGain = (int)Math.Round(anc_gain);
                _passthruGain = (int)Math.Round(passthru_gain);

                // The texts print the gains as read, before rounding.
                AncGainString = "Realtime ANC Gain: " + anc_gain.ToString();
                PassThruGainString = "Realtime Pass Through Gain: " + passthru_gain.ToString();
                // Same split as in setUiBtnEnableStatus: 0 clears both flags, 1, 2, 3 and 7 set
                // IsAncFilter, and anything else, unknown indexes included, counts as
                // pass-through.
                if (index == 0)
                {
                    IsAncFilter = false;
                    IsPassthruFilter = false;
                }
                else if (index == 1 || index == 2 || index == 3 || index == 7)
                {
                    IsAncFilter = true;
                    IsPassthruFilter = false;
                }
                else
                {
                    IsAncFilter = false;
                    IsPassthruFilter = true;
                }

                _isUpdateAncFilter = false;

            }));

        }

        private void updateAutoPlayPauseStatusUi(byte onoff)
        {
            // Values other than 0 or 1 leave both radios as they are; the result handler rejects
            // those before calling here.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateAutoPlayPause = true;

                if (onoff == 1)
                {
                    rdbAutoPlayPauseOn.IsChecked = true;
                    rdbAutoPlayPauseOff.IsChecked = false;
                }
                else if (onoff == 0)
                {
                    rdbAutoPlayPauseOn.IsChecked = false;
                    rdbAutoPlayPauseOff.IsChecked = true;
                }

                _isUpdateAutoPlayPause = false;
            }));
        }


        private void updateAutoPowerOffStatusUi(int interval)
        {
            // Writes the text box directly with no guard flag, since editing it sends nothing
            // until the set button is clicked.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                tbPowerOffInterval.Text = interval.ToString();
            }));
        }

        /// <summary>
        /// The five listed AI members map to combo positions 0 to 4 in their listed order; any
        /// other value falls back to 0.
        /// </summary>
        private int getAiUiIndex(GardavexMultiAiInfo.AI ai)
        {
            switch (ai)
            {
                case GardavexMultiAiInfo.AI.SIRI_AI:
                    return 0;
                case GardavexMultiAiInfo.AI.AMAZON_AI:
                    return 1;
                case GardavexMultiAiInfo.AI.GOOGLE_AI:
                    return 2;
                case GardavexMultiAiInfo.AI.XIAOWEI_AI:
                    return 3;
                case GardavexMultiAiInfo.AI.XIAOAI_AI:
                    return 4;
                default:
                    return 0;
            }
        }


        private void updateMultiAiStatusUi(GardavexMultiAiInfo.AI ai)
        {
            // Selecting a combo entry in code sends nothing; a set request goes out only from
            // btnSetMultiAiStatus_Click.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                cbAi.SelectedIndex = getAiUiIndex(ai);
            }));
        }

        private void updateSmartSwitchStatusUi(byte mode)
        {
            // The guard flag brackets both radio writes, so SmartSwitch_RadioButton_Checked
            // ignores them; a mode other than 1 or 2 changes neither radio.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateSmartSwitch = true;

                if (mode == 1)
                {
                    rdbSmartSwitchNormal.IsChecked = true;
                    rdbSmartSwitchLowLatency.IsChecked = false;
                }
                else if (mode == 2)
                {
                    rdbSmartSwitchNormal.IsChecked = false;
                    rdbSmartSwitchLowLatency.IsChecked = true;
                }

                _isUpdateSmartSwitch = false;
            }));
        }

        private void updateTouchStatusUi(byte onoff)
        {
            // Same pattern for touch: the flag is set around the radio writes and cleared at the
            // end, in the same queued action.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateTouch = true;

                if (onoff == 1)
                {
                    rdbTouchOn.IsChecked = true;
                    rdbTouchOff.IsChecked = false;
                }
                else if (onoff == 0)
                {
                    rdbTouchOn.IsChecked = false;
                    rdbTouchOff.IsChecked = true;
                }
                _isUpdateTouch = false;
            }));
        }

        /// <summary>
        /// Serves both full sidetone results and level-only notifications; an onoff other than 0 or
        /// 1 skips the radios while the level is still applied.
        /// </summary>
        private void updateSidetoneStateUi(byte onoff, short level)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateSidetone = true;

                if (onoff == 1)
                {
                    rdbSidetoneOn.IsChecked = true;
                    rdbSidetoneOff.IsChecked = false;
                }
                else if (onoff == 0)
                {
                    rdbSidetoneOn.IsChecked = false;
                    rdbSidetoneOff.IsChecked = true;
                }

                SidetoneLevelString = "Sidetone Level: " + level.ToString();
                // Setting the slider value in code doesn't raise LostMouseCapture, so no write is
                // sent; storing the level in _sidetoneLevel lets the next release compare against
                // it.
                sliderSidetoneLevel.Value = level;
                _sidetoneLevel = level;

                _isUpdateSidetone = false;
            }));
        }

        /// <summary>
        /// The twelve listed languages map to combo positions 0 to 11 in order; any unlisted value
        /// falls back to position 0, the same as UNKNOWN.
        /// </summary>
        private int getVoicePromptsUiIndex(GardavexVoicePromptsInfo.Language language)
        {
            switch (language)
            {
                case GardavexVoicePromptsInfo.Language.UNKNOWN:
                    return 0;
                case GardavexVoicePromptsInfo.Language.ENGLISH:
                    return 1;
                case GardavexVoicePromptsInfo.Language.GERMAN:
                    return 2;
                case GardavexVoicePromptsInfo.Language.FRENCH:
                    return 3;
                case GardavexVoicePromptsInfo.Language.ITALIAN:
                    return 4;
                case GardavexVoicePromptsInfo.Language.SPANISH:
                    return 5;
                case GardavexVoicePromptsInfo.Language.PORTUGUESE:
                    return 6;
                case GardavexVoicePromptsInfo.Language.RUSSIA:
                    return 7;
                case GardavexVoicePromptsInfo.Language.SIMPLIFIED_CHINESE:
                    return 8;
                case GardavexVoicePromptsInfo.Language.TRADITIONAL_CHINESE:
                    return 9;
                case GardavexVoicePromptsInfo.Language.JAPANESE:
                    return 10;
                case GardavexVoicePromptsInfo.Language.KOREAN:
                    return 11;
                default:
                    return 0;
            }
        }

        private void updateVoicePromptsStatusUi(GardavexVoicePromptsInfo.Language language)
        {
            // Only moves the combo selection; a set request goes out only from
            // btnSetVoicePromptsStatus_Click.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                cbVoicePromptsIndex.SelectedIndex = getVoicePromptsUiIndex(language);
            }));
        }

        private void updateAdvancedPassthroughStatusUi(byte onoff)
        {
            // The guard flag keeps AdvancedPassthrough_RadioButton_Checked from sending while
            // these radios are set from device data.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _isUpdateAdvancedPassthru = true;

                if (onoff == 1)
                {
                    rdbAdvancedPassthroughOn.IsChecked = true;
                    rdbAdvancedPassthroughOff.IsChecked = false;
                }
                else if (onoff == 0)
                {
                    rdbAdvancedPassthroughOn.IsChecked = false;
                    rdbAdvancedPassthroughOff.IsChecked = true;
                }
                _isUpdateAdvancedPassthru = false;
            }));
        }

        /// <summary>
        /// Recomputes enabled states on the UI thread. Initialize follows enable alone, Save ANC
        /// needs IsAncInitialized, and every other request control needs both enable and
        /// _isInitialized, read when the queued action runs. With enable true and _isInitialized
        /// false, only Initialize and possibly Save ANC are enabled.
        /// </summary>
        private void setUiBtnEnableStatus(bool enable)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                btnInitialize.IsEnabled = enable;
                btnIsTwsConnected.IsEnabled = enable && _isInitialized;
                btnGetDeviceInfo.IsEnabled = enable && _isInitialized;
                btnSetDeviceName.IsEnabled = enable && _isInitialized;
                btnGetBatteryInfo.IsEnabled = enable && _isInitialized;
                btnGetAncSetting.IsEnabled = enable && _isInitialized;
                btnSaveAncSetting.IsEnabled = IsAncInitialized? enable:false;
                // The ANC filter flags are refreshed from _ancFilterIndex too, with the same 0,
                // ANC and pass-through split as updateAncUi.
                if (_ancFilterIndex == 0)
                {
                    IsAncFilter = false;
                    IsPassthruFilter = false;
                }
                else if (_ancFilterIndex == 1 || _ancFilterIndex == 2 || _ancFilterIndex == 3 || _ancFilterIndex == 7)
                {
                    IsAncFilter = true;
                    IsPassthruFilter = false;
                }
                else
                {
                    IsAncFilter = false;
                    IsPassthruFilter = true;
                }

                btnGetAutoPlayPauseStatus.IsEnabled = enable && _isInitialized;

                btnGetAutoPowerOffStatus.IsEnabled = enable && _isInitialized;

                btnGetMultiAiStatus.IsEnabled = enable && _isInitialized;

                rdbFindMeLeft.IsEnabled = enable && _isInitialized;
                rdbFindMeRight.IsEnabled = enable && _isInitialized;
                rdbFindMeDual.IsEnabled = enable && _isInitialized;
                rdbFindMeStop.IsEnabled = enable && _isInitialized;
                btnGetSealingStatus.IsEnabled = enable && _isInitialized;
                btnGetSmartSwitchStatus.IsEnabled = enable && _isInitialized;

                btnGetTouchStatus.IsEnabled = enable && _isInitialized;

                btnGetSidetoneState.IsEnabled = enable && _isInitialized;

                btnSetFactoryReset.IsEnabled = enable && _isInitialized;

                btnGetVoicePromptsStatus.IsEnabled = enable && _isInitialized;

                btnGetAdvancedPassthroughStatus.IsEnabled = enable && _isInitialized;
            }));
        }
        #endregion
        #region from Button
        /// <summary>
        /// Starts initialization with four requests; the TWS status request goes last, and its
        /// result in TwsStatusUpdateUI reports INITIALIZED and enables the rest of the page.
        /// Setting _isInitializing first is what makes that result report initialization rather
        /// than its message id.
        /// </summary>
        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnInitialize_Click");
            _isInitializing = true;

            LibControl.CheckRemoteStatusEx(handle);
            LibControl.GetAgentChannelEx(handle);
            LibControl.GetDeviceTypeEx(handle);
            LibControl.GetTwsConnectStatusEx(handle);
        }
        private void btnIsTwsConnected_Click(object sender, RoutedEventArgs e)
        {
            // This and the other Get handlers only log and send one request for the current
            // handle; nothing on the page changes until a result method runs.
            gLogger.log(2, "tag = " + TAG + ", step = btnIsTwsConnected_Click");
            LibControl.GetTwsConnectStatusEx(handle);
        }

        private void btnGetDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetDeviceInfo_Click");
            LibControl.GetDeviceInfoEx(handle);
        }

        private void btnSetDeviceName_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetDeviceName_Click");

            // An empty box is refused with a message box and nothing is sent; any non-empty text,
            // spaces included, is passed as it is.
            string name = tbDeviceName.Text.ToString();
            if (name.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please fill in the device name.");
                return;
            }
            LibControl.SetDeviceNameEx(handle, name);
        }

        private void btnGetBatteryInfo_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetBatteryInfo_Click");
            LibControl.GetBatteryInfoEx(handle);
        }

        private void btnGetAncSetting_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetAncSetting_Click");
            LibControl.GetAncSettingsEx(handle);
        }

        private void btnSaveAncSetting_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSaveAncSetting_Click");
            // Sends the current radio filter and slider gains with the last chosen mode; this
            // button passes 1 as the last argument, while sliders and radios pass 0.
            LibControl.AncSettings setting = getCurrentAncSetting();
            setting.anc_mode = _ancMode;
            LibControl.SetAncSettingsEx(handle, setting, 1);
        }

        private void btnGetAutoPlayPauseStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetAutoPlayPauseStatus_Click");
            LibControl.GetAutoPlayPauseStatusEx(handle);
        }

        private void btnSetPowerOffStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetPowerOffStatus_Click");

            int interval = 0;
            // The interval must parse as an int; text such as 30s is refused with a message box,
            // while negative numbers pass through unchanged.
            if (int.TryParse(tbPowerOffInterval.Text.ToString(), out interval) == false)
            {
                System.Windows.Forms.MessageBox.Show("Please check the value of Power Off Interval.");
                return;
            }
            LibControl.SetAutoPowerOffStatusEx(handle, interval);
        }


        private void btnGetMultiAiStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetMultiAiStatus_Click");
            LibControl.GetMultiAIStatusEx(handle);
        }

        private void btnSetMultiAiStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetMultiAiStatus_Click");
            int ai_value = -1;
            // The selected entry's text is matched against each AI name in turn and the first
            // match wins; the value sent is the combo position minus one, so the first entry sends
            // -1 and the fifth sends 3. With no match ai_value stays -1.
            if (cbAi.SelectedValue.ToString().Contains(GardavexMultiAiInfo.AI.SIRI_AI.ToString()))
            {
                ai_value = -1;
            }
            else if (cbAi.SelectedValue.ToString().Contains(GardavexMultiAiInfo.AI.AMAZON_AI.ToString()))
            {
                ai_value = 0;
            }
            else if (cbAi.SelectedValue.ToString().Contains(GardavexMultiAiInfo.AI.GOOGLE_AI.ToString()))
            {
                ai_value = 1;
            }
            else if (cbAi.SelectedValue.ToString().Contains(GardavexMultiAiInfo.AI.XIAOWEI_AI.ToString()))
            {
                ai_value = 2;
            }
            else if (cbAi.SelectedValue.ToString().Contains(GardavexMultiAiInfo.AI.XIAOAI_AI.ToString()))
            {
                ai_value = 3;
            }
            LibControl.SetMultiAIStatusEx(handle, ai_value);
        }

        private void btnGetPowerOffStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetPowerOffStatus_Click");
            LibControl.GetAutoPowerOffStatusEx(handle);
        }

        private void btnGetSealingStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetSealingStatus_Click");
            // The previous sealing text is blanked before the request, so an old result isn't
            // shown while the new one is pending.
            SealingStatusString = "";
            LibControl.GetSealingStatusEx(handle);
        }

        private void btnGetSmartSwitchStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetSmartSwitchStatus_Click");
            LibControl.GetSmartSwitchStatusEx(handle);
        }

        private void btnGetTouchStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetTouchStatus_Click");
            LibControl.GetTouchStatusEx(handle);
        }

        private void btnGetSidetoneState_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetSidetoneState_Click");
            LibControl.GetSidetoneStateEx(handle);
        }

        private void btnGetVoicePromptsStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetVoicePromptsStatus_Click");
            LibControl.GetVoicePromptsStatusEx(handle);
        }

        private void btnSetVoicePromptsStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetVoicePromptsStatus_Click");
            byte language = 0;

            // Languages are matched by name in the selected text; the first seven go out as 0 to
            // 6, but later ones use other codes, for example the entry at position 10 sends 39. If
            // no name matches, 0 is sent.
            if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.UNKNOWN.ToString()))
            {
                language = 0;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.ENGLISH.ToString()))
            {
                language = 1;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.GERMAN.ToString()))
            {
                language = 2;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.FRENCH.ToString()))
            {
                language = 3;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.ITALIAN.ToString()))
            {
                language = 4;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.SPANISH.ToString()))
            {
                language = 5;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.PORTUGUESE.ToString()))
            {
                language = 6;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.RUSSIA.ToString()))
            {
                language = 15;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.SIMPLIFIED_CHINESE.ToString()))
            {
                language = 22;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.TRADITIONAL_CHINESE.ToString()))
            {
                language = 23;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.JAPANESE.ToString()))
            {
                language = 39;
            }
            else if (cbVoicePromptsIndex.SelectedValue.ToString().Contains(GardavexVoicePromptsInfo.Language.KOREAN.ToString()))
            {
                language = 85;
            }

            LibControl.SetVoicePromptsStatusEx(handle, language);
        }

        private void btnGetAdvancedPassthroughStatus_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetAdvancedPassthroughStatus_Click");
            LibControl.GetAdvancedPassthroughStatusEx(handle);
        }

        private void btnSetFactoryReset_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetFactoryReset_Click");
            // Sends the reset at once, with no confirmation step on this page.
            LibControl.SetFactoryResetEx(handle);
        }
        #endregion



        #region Anc Handler

        /// <summary>
        /// LostMouseCapture fires when a slider drag or click ends, so the device receives one
        /// write per release rather than one per tick. A value equal to the last one read or sent
        /// is skipped.
        /// </summary>
        private void sliderAncGain_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // The slider value is formatted to two decimals, parsed back and rounded with
            // decimal's default to-even rule: 2.50 gives 2, 3.50 gives 4, and 3.456 becomes 3.46
            // and then 3.
            int value = (int)Math.Round(decimal.Parse(sliderAncGain.Value.ToString("#0.00")));
            if (_ancGain == value)
            {
                return;
            }
            // Storing the new gain before sending means a second release at the same spot is
            // skipped.
            _ancGain = value;
            AncGainString = "Realtime ANC Gain: " + value.ToString();
            // The request carries the checked radio's filter, both sliders' gains and the current
            // _ancMode.
            LibControl.AncSettings setting = getCurrentAncSetting();
            setting.anc_mode = _ancMode;
            LibControl.SetAncSettingsEx(handle, setting, 0);
        }

        private void sliderPassThruGain_LostMouseCapture(object sender, MouseEventArgs e)
        {
            int value = (int)Math.Round(decimal.Parse(sliderPassThruGain.Value.ToString("#0.00")));
            if (_passthruGain == value)
            {
                return;
            }

            _passthruGain = value;

            PassThruGainString = "Realtime Pass Through Gain: " + Math.Round(decimal.Parse(sliderPassThruGain.Value.ToString("#0.00"))).ToString();
            LibControl.AncSettings setting = getCurrentAncSetting();
            // Pass-through gain changes are sent with mode 4, and _ancMode keeps 4, so a later ANC
            // slider release or Save sends 4 too until an ANC radio resets the mode.
            setting.anc_mode = 4;
            _ancMode = 4;
            LibControl.SetAncSettingsEx(handle, setting, 0);
        }

        /// <summary>
        /// Takes the filter index from the first checked radio in the order below and both gains
        /// rounded from the sliders; with no radio checked the index stays 0.
        /// </summary>
        private LibControl.AncSettings getCurrentAncSetting()
        {
            LibControl.AncSettings setting = new LibControl.AncSettings();
            int index = 0;
            if (rdbAnc1.IsChecked.Value == true)
            {
                index = 1;
            }
            else if (rdbAnc2.IsChecked.Value == true)
            {
                index = 2;
            }
            else if (rdbAnc3.IsChecked.Value == true)
            {
                index = 3;
            }
            else if (rdbAnc4.IsChecked.Value == true)
            {
                index = 7;
            }
            else if (rdbPassthru1.IsChecked.Value == true)
            {
                index = 4;
            }
            else if (rdbPassthru2.IsChecked.Value == true)
            {
                index = 5;
            }
            else if (rdbPassthru3.IsChecked.Value == true)
            {
                index = 6;
            }
            else if (rdbAncOff.IsChecked.Value == true)
            {
                index = 0;
            }

            setting.filter_index = index;
            setting.anc_gain = (int)Math.Round(sliderAncGain.Value);
            setting.passthrough_gain = (int)Math.Round(sliderPassThruGain.Value);
            return setting;
        }

        #endregion

        #region RadioButton Handler

        /// <summary>
        /// Three guards run in order: nothing before initialization, nothing before ANC settings
        /// are read, and nothing while updateAncUi is checking a radio. Only the newly checked
        /// radio raises Checked, so each user pick sends at most one request.
        /// </summary>
        private void ANC_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = ANC_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            gLogger.log(2, "tag = " + TAG + ", variable = IsAncInitialized: " + IsAncInitialized.ToString());
            if (IsAncInitialized == false)
            {
                return;
            }
            /* for preventing mis-trigger the function by loading anc settings from device */
            if (_isUpdateAncFilter)
            {
                return;
            }

            // Every pick resets the mode to 0; only radios whose content contains ANC Filter ask
            // for a mode.
            _ancMode = 0;
            if (((RadioButton)sender).Content.ToString().Contains("ANC Filter"))
            {
                #region //Using WPF

                {
                    // The dialog offers HYBRID, FF and FB; a negative return means it was closed,
                    // and then only a message is shown and no request is sent.
                    int value = OptionalMessageBox.Show("Please choose ANC mode", "ANC MODE", new string[] { "HYBRID", "FF", "FB" });
                    if (value < 0)
                    {
                        MessageAreaManager.Inst.SendMessage(1, "The window to choose ANC mode is closed.");
                        return;
                    }
                    // The returned choice becomes the mode for this write and for later ANC writes
                    // until another pick changes it.
                    _ancMode = value;
                }
                #endregion
            }

            {
                LibControl.AncSettings setting = getCurrentAncSetting();
                setting.anc_mode = _ancMode;
                LibControl.SetAncSettingsEx(handle, setting, 0);
            }
        }

        private void AutoPlayPause_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = AutoPlayPause_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            /* for preventing mis-trigger the function by loading autoPlayPause status from device */
            if (_isUpdateAutoPlayPause)
            {
                return;
            }
            // The value comes from which radio is checked, not from the sender, so the current
            // selection is sent; with neither checked it stays 0.
            byte onoff = 0;

            if (rdbAutoPlayPauseOn.IsChecked.Value == true)
            {
                onoff = 1;
            }
            else if (rdbAutoPlayPauseOff.IsChecked.Value == true)
            {
                onoff = 0;
            }
            LibControl.SetAutoPlayPauseStatusEx(handle, onoff);
        }

        private void FindMe_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = FindMe_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            // Find-me has no guard flag because nothing sets its radios from device data. Left
            // sends side 2, right side 1 and dual side 3, each with 3 as the second value; stop,
            // or no checked radio, sends 0 and 0.
            int side = 0;
            int med = 0;
            if (rdbFindMeLeft.IsChecked.Value == true)
            {
                side = 2;
                med = 3;
            }
            else if (rdbFindMeRight.IsChecked.Value == true)
            {
                side = 1;
                med = 3;
            }
            else if (rdbFindMeDual.IsChecked.Value == true)
            {
                side = 3;
                med = 3;
            }
            else if (rdbFindMeStop.IsChecked.Value == true)
            {
                side = 0;
                med = 0;
            }

            LibControl.SetFindMyBudsEx(handle, side, med);
        }

        private void SmartSwitch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = SmartSwitch_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            /* for preventing mis-trigger the function by loading smartSwitch status from device */
            if (_isUpdateSmartSwitch)
            {
                return;
            }
            // Mode 1 is sent when neither radio is checked.
            byte mode = 1;

            if (rdbSmartSwitchNormal.IsChecked.Value == true)
            {
                mode = 1;
            }
            else if (rdbSmartSwitchLowLatency.IsChecked.Value == true)
            {
                mode = 2;
            }

            LibControl.SetSmartSwitchStatusEx(handle, mode);
        }

        private void Touch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = Touch_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            /* for preventing mis-trigger the function by loading touch status from device */
            if (_isUpdateTouch)
            {
                return;
            }
            // With neither touch radio checked, 0 is sent.
            byte onoff = 0;

            if (rdbTouchOn.IsChecked.Value == true)
            {
                onoff = 1;
            }
            else if (rdbTouchOff.IsChecked.Value == true)
            {
                onoff = 0;
            }

            LibControl.SetTouchStatusEx(handle, onoff);
        }

        /// <summary>
        /// Builds the sidetone request from the controls: the slider rounded to a whole number, and
        /// onoff 1 only when the On radio is checked, otherwise 0. It also overwrites
        /// _sidetoneLevel, so a slider at -12.6 formats as -13 and both stores and sends -13.
        /// </summary>
        private LibControl.SidetoneInfo getCurrentSidetoneSetting()
        {
            LibControl.SidetoneInfo setting = new LibControl.SidetoneInfo();
            byte onoff = 0;
            _sidetoneLevel = (short)Math.Round(decimal.Parse(sliderSidetoneLevel.Value.ToString("#0")));
            if (rdbSidetoneOn.IsChecked.Value == true)
            {
                onoff = 1;
            }
            else if (rdbSidetoneOn.IsChecked.Value == true)
            {
                onoff = 0;
            }

            setting.onoff = onoff;
            setting.level = _sidetoneLevel;
            return setting;
        }

        private void Sidetone_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = Sidetone_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            /* for preventing mis-trigger the function by loading sidetone state from device */
            if (_isUpdateSidetone)
            {
                return;
            }
            // On/off state and level go out together in one request, so toggling the radios also
            // resends the slider's level.
            LibControl.SidetoneInfo setting = getCurrentSidetoneSetting();
            LibControl.SetSidetoneStateEx(handle, setting);
        }

        private void sliderSidetoneLevel_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Formatting with #0 already rounds to a whole number, with a .5 going away from zero,
            // so 2.5 becomes 3 and -2.5 becomes -3; Math.Round then leaves the whole number
            // unchanged.
            int value = (int)Math.Round(decimal.Parse(sliderSidetoneLevel.Value.ToString("#0")));
            if (_sidetoneLevel == value)
            {
                return;
            }

            // The new level is stored before getCurrentSidetoneSetting, which recomputes the same
            // value from the slider and adds the current radio state.
            _sidetoneLevel = (short)value;
            SidetoneLevelString = "Sidetone Level: " + Math.Round(decimal.Parse(sliderSidetoneLevel.Value.ToString("#0"))).ToString();
            LibControl.SidetoneInfo setting = getCurrentSidetoneSetting();
            LibControl.SetSidetoneStateEx(handle, setting);
        }

        private void AdvancedPassthrough_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            /* for preventing mis-trigger the function by CodeInvoke*/
            if (_isInitialized == false)
            {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = AdvancedPassthrough_RadioButton_Checked " + ((RadioButton)sender).Content.ToString());
            /* for preventing mis-trigger the function by loading advancedPassthrough status from device */
            if (_isUpdateAdvancedPassthru)
            {
                return;
            }
            // With neither radio checked, 0 is sent; the guard above keeps values loaded from the
            // device from being sent back.
            byte onoff = 0;

            if (rdbAdvancedPassthroughOn.IsChecked.Value == true)
            {
                onoff = 1;
            }
            else if (rdbAdvancedPassthroughOff.IsChecked.Value == true)
            {
                onoff = 0;
            }

            LibControl.SetAdvancedPassthroughStatusEx(handle, onoff);
        }
        #endregion
    }
}
