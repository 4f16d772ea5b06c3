/*
 * A WPF page that reads and writes the per-gesture key action settings of a connected audio device
 * through LibControl, keeping the target handle, device type and agent side in fields that every
 * request shares. MainWindow's CONNECTED notice resets the bound properties, picks the handle and
 * refills the combo boxes. The Initialize button disables the buttons and sends five queries, and
 * the methods ending in UpdateUI take the answers, filling the combo boxes from the gesture result
 * and re-enabling the buttons. The two Set buttons turn one panel's selections into a
 * GardavexGestureInfo list, convert it and send it with SetGestureStatusEx, after which a success
 * or fail/timeout callback turns the buttons back on. Every combo-box and button change made from
 * a callback is queued on the application Dispatcher.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;
using DalvaTro.Logger;
using DalvaTro.Model;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    public partial class Page_KeyAction : UserControl, INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Static pointer to the most recently constructed page, set in the constructor so other
        /// code can reach it.
        /// </summary>
        public static Page_KeyAction keyPage;
        /// <summary>
        /// Captured once, at construction, from MainWindow.Current, so the main window must exist
        /// before this control is created.
        /// </summary>
        private readonly MainWindow root = MainWindow.Current;
        private readonly FileLogger gLogger = FileLogger.Instance;
        /// <summary>
        /// Used both as the key under which UpdateUi is registered with the main window and as the
        /// prefix of every log line.
        /// </summary>
        private readonly string TAG = "KEY_ACTION_UI";

        /// <summary>
        /// Last device type, audio channel and TWS status reported by the callbacks;
        /// _twsConnectionStatus is only stored, never read in this page.
        /// </summary>
        GardavexDeviceType _deviceType;
        GardavexAudioChannel _audioChannel;
        GardavexConnectionStatus _twsConnectionStatus;

        /// <summary>
        /// True only when the agent reported RIGHT. Together with a HEADSET device type it makes
        /// the page swap the left and right gesture ids, both when reading and when setting.
        /// </summary>
        bool _isAgentRight;
        /// <summary>
        /// Replaced wholesale by updateToSetGestureList before each set, so it holds only the side
        /// being sent in the current request.
        /// </summary>
        List<GardavexGestureInfo> mToSetGestureSettings = new List<GardavexGestureInfo>();
        /// <summary>
        /// Maps a GestureId cast to int onto its combo box. It is rebuilt by
        /// initKeyActionSelections, and updateKeyActionSelection indexes it directly, so a gesture
        /// id that is not a key here throws KeyNotFoundException.
        /// </summary>
        Dictionary<int, ComboBox> mComboBoxGroup = new Dictionary<int, ComboBox>();

        /// <summary>
        /// handle is the target of every LibControl call on this page; local_handle is the handle
        /// stored in device_map for the main vid/pid device.
        /// </summary>
        private int handle = 0;
        private int local_handle = 0;

        private string _device_type;
        private string _agent_channel;
        private string _partner_channel;
        /// <summary>
        /// These defaults match the values the CONNECTED branch of UpdateUi resets them to.
        /// </summary>
        private bool _is_key_action_initialized = false;
        private bool _is_earbuds_device = true;
        private string _left_channel_label = "LEFT CHANNEL";

        public Page_KeyAction()
        {
            // The combo boxes and buttons used below exist only after InitializeComponent, so this
            // call must come first.
            InitializeComponent();

            keyPage = this;
            // Pointing DataContext at the page itself lets the XAML bind directly to DeviceType,
            // AgentChannel and the other notifying properties.
            DataContext = this;

            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
            // Fills the combo boxes and the id-to-box map so the page is usable before any device
            // connects.
            initKeyActionSelections();
        }

        public void UpdateUi(MainWindow.SituationType type)
        {
            // Only CONNECTED is handled; every other situation type leaves the page unchanged.
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    {
                        gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                        // Clears what a previous device reported; the Set buttons stay off until a
                        // new gesture read sets IsKeyActionInitialized.
                        IsKeyActionInitialized = false;
                        IsEarbudsDevice = true;
                        DeviceType = "";
                        LeftChannelLabel = "LEFT CHANNEL";
                        AgentChannel = "";
                        PartnerChannel = "";
                        btnInitialize.IsEnabled = true;
                        btnSetLeftKetAction.IsEnabled = false;
                        btnSetRightKetAction.IsEnabled = false;

                        // Key is vid and pid as four upper-case hex digits each, e.g. vid 0x1A and
                        // pid 0x2B give "001A002B".
                        string deviceKey = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                        local_handle = root.device_map[deviceKey].handle;
                        handle = local_handle;
                        // In LE multi-connection mode, requests go to the selected connected
                        // device's handle if one is chosen; otherwise they fall back to the local
                        // handle.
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
                        // Refilling the boxes puts every gesture back to DEFAULT until the device
                        // is queried again.
                        initKeyActionSelections();
                    }
                    break;
                default:
                    break;
            }
        }

        public void registerUiResultCallback()
        {
            // Repeats the handle choice made on CONNECTED so that entering the page picks up
            // whichever connected device is selected now.
            string deviceKey = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[deviceKey].handle;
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

            gLogger.log(2, "tag = " + TAG + ", step = Change KeyAction page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave KeyAction page");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its own property name, and the event is raised even when the new
        /// value equals the old one.
        /// </summary>
        void NotifyPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string DeviceType
        {
            get { return _device_type; }
            set
            {
                _device_type = value;
                NotifyPropertyChanged("DeviceType");
            }
        }

        public bool IsEarbudsDevice
        {
            get { return _is_earbuds_device; }
            set
            {
                _is_earbuds_device = value;
                NotifyPropertyChanged("IsEarbudsDevice");
            }
        }

        public string LeftChannelLabel
        {
            get { return _left_channel_label; }
            set
            {
                _left_channel_label = value;
                NotifyPropertyChanged("LeftChannelLabel");
            }
        }

        public string AgentChannel
        {
            get { return _agent_channel; }
            set
            {
                _agent_channel = value;
                NotifyPropertyChanged("AgentChannel");
            }
        }

        public string PartnerChannel
        {
            get { return _partner_channel; }
            set
            {
                _partner_channel = value;
                NotifyPropertyChanged("PartnerChannel");
            }
        }

        /// <summary>
        /// Gate for the Set buttons in setUiBtnEnableStatus: set true only after a gesture read,
        /// and false again on each CONNECTED.
        /// </summary>
        public bool IsKeyActionInitialized
        {
            get { return _is_key_action_initialized; }
            set
            {
                _is_key_action_initialized = value;
                NotifyPropertyChanged("IsKeyActionInitialized");
            }
        }

        public void DeviceTypeUpdateUI(Page_Connection.MsgInfo info)
        {
            // extra1 is cast to int and then to the enum, so any value that is not a defined
            // member still passes through as an unnamed enum value.
            _deviceType = (GardavexDeviceType)(int)info.extra1;

            // A headset shows its single set of keys in the left panel under a different label;
            // any other device type is treated as earbuds.
            if (_deviceType == GardavexDeviceType.HEADSET)
            {
                LeftChannelLabel = "KEY ACTION INFO";
                IsEarbudsDevice = false;
            }
            else
            {
                LeftChannelLabel = "LEFT CHANNEL";
                IsEarbudsDevice = true;
            }

            DeviceType = _deviceType.ToString();
        }

        public void AgentChannelUpdateUI(Page_Connection.MsgInfo info)
        {
            _audioChannel = (GardavexAudioChannel)(int)info.extra1;

            // Any channel other than RIGHT counts as left, and the partner label is always the
            // opposite one, e.g. RIGHT gives agent "RIGHT" and partner "LEFT".
            _isAgentRight = _audioChannel == GardavexAudioChannel.RIGHT;

            AgentChannel = _isAgentRight ? "RIGHT" : "LEFT";
            PartnerChannel = !_isAgentRight ? "RIGHT" : "LEFT";
        }

        public void TwsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            _twsConnectionStatus = (GardavexConnectionStatus)(int)info.extra1;
        }


        public void GestureInfoUpdateUI()
        {
            // This callback carries no payload; the gesture table is read back from the library
            // for the current handle and converted into a list.
            LibControl.GestureSettings output = new LibControl.GestureSettings();
            LibControl.GetGestureStatusResultEx(handle, out output);
            List<GardavexGestureInfo> gesture_settings = DataConverter.ConvertToGestureInfoList(output);

            // For a headset whose agent is on the right, the right-side gestures are shown in the
            // left panel, since that is the only panel labelled for a headset.
            if ((_deviceType == GardavexDeviceType.HEADSET) && _isAgentRight)
            {// Headset + right side as left
                updateKeyActionSelection(gesture_settings, true);
            }
            else
            {
                updateKeyActionSelection(gesture_settings);
            }

            // Set before setUiBtnEnableStatus so its queued action sees true and enables the Set
            // buttons. Both that action and updateKeyActionSelection's are queued at Background
            // priority, so the boxes are filled before the buttons come back on.
            IsKeyActionInitialized = true;
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: INITIALIZED");
            setUiBtnEnableStatus(true);
        }

        public void SetGestureStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // Any successful set re-enables the buttons; the message shows the message id rather
            // than the side that was written.
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void NotifyFromDeviceUpdateUI(Page_Connection.MsgInfo info)
        {
            // Only the RHO notice is acted on: the agent channel is queried again, because the
            // left/right choice in the Set handlers depends on _isAgentRight.
            if (info.extra1 == (int)GardavexNotifyModuleId.NOTIFY_RHO)
            {
                MessageAreaManager.Inst.SendMessage(1, "RHO notification: Please check audio channel before setting.");
                LibControl.GetAgentChannelEx(handle);
            }
        }

        public void FailOrTimeoutUpdateUI(Page_Connection.MsgInfo info)
        {
            // Puts Initialize back on so the user can retry; the Set buttons return only if a
            // gesture read had already succeeded.
            setUiBtnEnableStatus(true);
        }

        private void initKeyActionSelections()
        {
            // Tap gestures get keyActions and stay editable; long and d-long presses get the
            // second list but are disabled, so they only display what the device reports.
            List<ComboBox> gestureGroup = new List<ComboBox> { cbLeftSingleClick, cbLeftDoubleClick, cbLeftTripleClick, cbRightSingleClick, cbRightDoubleClick, cbRightTripleClick };
            List<ComboBox> multiClickLongPressGroup = new List<ComboBox> { cbLeftLongPress, cbLeftDLong, cbRightLongPress, cbRightDLong };
            // These strings must match those tested in getKeyActionId and returned by
            // getKeyActionString, or a selection maps to DEFAULT or fails to show.
            List<string> keyActions = new List<string> { "DEFAULT", "DISABLE", "PLAY/PAUSE", "FORWARD", "BACKWARD", "VOLUME_UP", "VOLUME_DOWN", "ANC/PASSTHROUGH", "ANC", "PASS_THROUGH"};
            List<string> multiClickLongPressKeyActions = new List<string> { "DEFAULT", "DISABLE", "WAKE_UP_SIRI_NOTIFY", "GSOUND_QUERY", "WAKE_UP_ALEXA_HOLD", "WAKE_UP_ALEXA_TAP",
                "WAKE_UP_XIAOWEI_HOLD", "WAKE_UP_XIAOWEI_TAP", "WAKE_UP_XIAOAI_HOLD", "WAKE_UP_XIAOAI_TAP"};

            for (int gestureIdx = 0; gestureIdx < gestureGroup.Count; gestureIdx++)
            {
                gestureGroup[gestureIdx].Items.Clear();
                for (int keyActionIdx = 0; keyActionIdx < keyActions.Count; keyActionIdx++)
                {
                    gestureGroup[gestureIdx].Items.Add(keyActions[keyActionIdx]);
                }
                // Index 0 is "DEFAULT" in both lists, so every box starts on DEFAULT.
                gestureGroup[gestureIdx].SelectedIndex = 0;
                gestureGroup[gestureIdx].IsEnabled = true;
            }

            for (int gestureIdx = 0; gestureIdx < multiClickLongPressGroup.Count; gestureIdx++)
            {
                multiClickLongPressGroup[gestureIdx].Items.Clear();
                for (int keyActionIdx = 0; keyActionIdx < multiClickLongPressKeyActions.Count; keyActionIdx++)
                {
                    multiClickLongPressGroup[gestureIdx].Items.Add(multiClickLongPressKeyActions[keyActionIdx]);
                }
                multiClickLongPressGroup[gestureIdx].SelectedIndex = 0;
                multiClickLongPressGroup[gestureIdx].IsEnabled = false;
            }

            // Cleared first because Dictionary.Add throws on an existing key, and this method runs
            // on every CONNECTED and every gesture read.
            mComboBoxGroup.Clear();
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.SINGLE_TAP_LEFT, cbLeftSingleClick); // left single click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_LEFT, cbLeftDoubleClick); // left double click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_LEFT, cbLeftTripleClick); // left triple click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.LONG_PRESS_LEFT, cbLeftLongPress); // left long press
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.DLONG_LEFT, cbLeftDLong); // left d-long press
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.SINGLE_TAP_RIGHT, cbRightSingleClick); // right single click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_RIGHT, cbRightDoubleClick); // right double click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_RIGHT, cbRightTripleClick); // right triple click
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.LONG_PRESS_RIGHT, cbRightLongPress); // right long press
            mComboBoxGroup.Add((int)GardavexGestureInfo.GestureId.DLONG_RIGHT, cbRightDLong); // right d-long press
        }

        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnInitialize_Click");

            // All three buttons go off while the five requests are pending; they return through
            // GestureInfoUpdateUI or FailOrTimeoutUpdateUI.
            setUiBtnEnableStatus(false);

            LibControl.CheckRemoteStatusEx(handle);
            LibControl.GetAgentChannelEx(handle);
            LibControl.GetDeviceTypeEx(handle);
            LibControl.GetTwsConnectStatusEx(handle);
            // The gesture query comes last; GestureInfoUpdateUI reads _deviceType and
            // _isAgentRight, so it uses whatever the earlier answers have stored by then.
            LibControl.GetGestureStatusEx(handle);
        }

        /// <summary>
        /// Converts a combo box string to an action id. Any string not listed here, including
        /// DEFAULT, becomes ActionId.ACTION_DEFAULT. Keep it in step with getKeyActionString and
        /// the option lists in initKeyActionSelections.
        /// </summary>
        private int getKeyActionId(string keyActionString)
        {
            // Comparisons are exact and case-sensitive, so e.g. "volume_up" falls through to
            // ACTION_DEFAULT.
            if (keyActionString == "DISABLE")
            {
                return (int)GardavexGestureInfo.ActionId.ACTION_NONE;
            }
            else if (keyActionString == "VOLUME_UP")
            {
                return (int)GardavexGestureInfo.ActionId.VOLUME_UP;
            }
            else if (keyActionString == "VOLUME_DOWN")
            {
                return (int)GardavexGestureInfo.ActionId.VOLUME_DOWN;
            }
            else if (keyActionString == "FORWARD")
            {
                return (int)GardavexGestureInfo.ActionId.NEXT_TRACK;
            }
            else if (keyActionString == "BACKWARD")
            {
                return (int)GardavexGestureInfo.ActionId.PREVIOUS_TRACK;
            }
            else if (keyActionString == "PLAY/PAUSE")
            {
                return (int)GardavexGestureInfo.ActionId.PLAY_PAUSE;
            }
            else if (keyActionString == "ANC/PASSTHROUGH")
            {
                return (int)GardavexGestureInfo.ActionId.SWITCH_ANC_AND_PASSTHROUGH;
            }
            else if (keyActionString == "ANC")
            {
                return (int)GardavexGestureInfo.ActionId.ANC;
            }
            else if (keyActionString == "PASS_THROUGH")
            {
                return (int)GardavexGestureInfo.ActionId.PASS_THROUGH;
            }
            else if (keyActionString == "SWITCH_EQ")
            {
                return (int)GardavexGestureInfo.ActionId.SWITCH_EQ;
            }
            else if (keyActionString == "SHARE_MODE_SWITCH")
            {
                return (int)GardavexGestureInfo.ActionId.SHARE_MODE_SWITCH;
            }
            else if (keyActionString == "SHARE_MODE_FOLLOWER_SWITCH")
            {
                return (int)GardavexGestureInfo.ActionId.SHARE_MODE_FOLLOWER_SWITCH;
            }
            else if (keyActionString == "WAKE_UP_SIRI_NOTIFY")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_SIRI_NOTIFY;
            }
            else if (keyActionString == "GSOUND_NOTIFY")
            {
                return (int)GardavexGestureInfo.ActionId.GSOUND_NOTIFY;
            }
            else if (keyActionString == "GSOUND_CANCEL")
            {
                return (int)GardavexGestureInfo.ActionId.GSOUND_CANCEL;
            }
            else if (keyActionString == "GSOUND_QUERY")
            {
                return (int)GardavexGestureInfo.ActionId.GSOUND_QUERY;
            }
            else if (keyActionString == "WAKE_UP_ALEXA_TAP")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_ALEXA_TAP;
            }
            else if (keyActionString == "WAKE_UP_ALEXA_HOLD")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_ALEXA_HOLD;
            }
            else if (keyActionString == "WAKE_UP_XIAOWEI_TAP")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOWEI_TAP;
            }
            else if (keyActionString == "WAKE_UP_XIAOWEI_HOLD")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOWEI_HOLD;
            }
            else if (keyActionString == "WAKE_UP_XIAOAI_TAP")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOAI_TAP;
            }
            else if (keyActionString == "WAKE_UP_XIAOAI_HOLD")
            {
                return (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOAI_HOLD;
            }
            else
            {// "DEFAULT"
                return (int)GardavexGestureInfo.ActionId.ACTION_DEFAULT;
            }
        }

        private string getKeyActionString(int keyActionId)
        {
            // Inverse of getKeyActionId. Any id not listed, ACTION_DEFAULT included, gives
            // "DEFAULT", and some results, such as GSOUND_NOTIFY, appear in neither option list
            // and are appended by updateKeyActionSelection.
            if (keyActionId == (int)GardavexGestureInfo.ActionId.ACTION_NONE)
            {
                return "DISABLE";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.VOLUME_UP)
            {
                return "VOLUME_UP";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.VOLUME_DOWN)
            {
                return "VOLUME_DOWN";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.NEXT_TRACK)
            {
                return "FORWARD";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.PREVIOUS_TRACK)
            {
                return "BACKWARD";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.PLAY_PAUSE)
            {
                return "PLAY/PAUSE";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.SWITCH_ANC_AND_PASSTHROUGH)
            {
                return "ANC/PASSTHROUGH";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.ANC)
            {
                return "ANC";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.PASS_THROUGH)
            {
                return "PASS_THROUGH";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.SWITCH_EQ)
            {
                return "SWITCH_EQ";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.SHARE_MODE_SWITCH)
            {
                return "SHARE_MODE_SWITCH";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.SHARE_MODE_FOLLOWER_SWITCH)
            {
                return "SHARE_MODE_FOLLOWER_SWITCH";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_SIRI_NOTIFY)
            {
                return "WAKE_UP_SIRI_NOTIFY";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.GSOUND_NOTIFY)
            {
                return "GSOUND_NOTIFY";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.GSOUND_CANCEL)
            {
                return "GSOUND_CANCEL";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.GSOUND_QUERY)
            {
                return "GSOUND_QUERY";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_ALEXA_TAP)
            {
                return "WAKE_UP_ALEXA_TAP";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_ALEXA_HOLD)
            {
                return "WAKE_UP_ALEXA_HOLD";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOWEI_TAP)
            {
                return "WAKE_UP_XIAOWEI_TAP";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOWEI_HOLD)
            {
                return "WAKE_UP_XIAOWEI_HOLD";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOAI_TAP)
            {
                return "WAKE_UP_XIAOAI_TAP";
            }
            else if (keyActionId == (int)GardavexGestureInfo.ActionId.WAKE_UP_XIAOAI_HOLD)
            {
                return "WAKE_UP_XIAOAI_HOLD";
            }
            else
            {// "DEFAULT"
                return "DEFAULT";
            }
        }

        // update list mToSetGestureSettings
        private void updateToSetGestureList(bool update_left, bool update_right, bool is_reverse = false)
        {
            // Each chosen side adds five entries in the order single, double, triple, long and
            // d-long. With is_reverse, the left boxes are written to the RIGHT gesture ids and the
            // right boxes to the LEFT ids, e.g. (true, false, true) gives five RIGHT entries taken
            // from the left panel.
            List<GardavexGestureInfo> to_set_key_action = new List<GardavexGestureInfo>();

            if (is_reverse)
            {
                if (update_left)
                {
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_RIGHT, getKeyActionId(cbLeftSingleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_RIGHT, getKeyActionId(cbLeftDoubleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_RIGHT, getKeyActionId(cbLeftTripleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_RIGHT, getKeyActionId(cbLeftLongPress.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_RIGHT, getKeyActionId(cbLeftDLong.SelectedItem.ToString())));
                }
                if (update_right)
                {
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_LEFT, getKeyActionId(cbRightSingleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_LEFT, getKeyActionId(cbRightDoubleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_LEFT, getKeyActionId(cbRightTripleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_LEFT, getKeyActionId(cbRightLongPress.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_LEFT, getKeyActionId(cbRightDLong.SelectedItem.ToString())));
                }
            }
            else
            {
                if (update_left)
                {
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_LEFT, getKeyActionId(cbLeftSingleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_LEFT, getKeyActionId(cbLeftDoubleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_LEFT, getKeyActionId(cbLeftTripleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_LEFT, getKeyActionId(cbLeftLongPress.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_LEFT, getKeyActionId(cbLeftDLong.SelectedItem.ToString())));
                }
                if (update_right)
                {
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_RIGHT, getKeyActionId(cbRightSingleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_RIGHT, getKeyActionId(cbRightDoubleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_RIGHT, getKeyActionId(cbRightTripleClick.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_RIGHT, getKeyActionId(cbRightLongPress.SelectedItem.ToString())));
                    to_set_key_action.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_RIGHT, getKeyActionId(cbRightDLong.SelectedItem.ToString())));
                }
            }
            gLogger.log(2, "tag = " + TAG + ", variable = Update left: " + update_left);
            gLogger.log(2, "tag = " + TAG + ", variable = Update right: " + update_right);

            // The list is replaced, not appended to, so a left set followed by a right set sends
            // only the right entries the second time.
            mToSetGestureSettings = to_set_key_action;

            gLogger.log(2, "tag = " + TAG + ", variable = gesture info: " + getGestureInfoListString(mToSetGestureSettings));
        }

        private string getGestureInfoListString(List<GardavexGestureInfo> keyActionInfo)
        {
            string infoString = "";
            // Null and empty lists both log as "null"; otherwise the text reads
            // "<GestureID,ActionID> <g,a> <g,a> " with one pair for each entry.
            if ((keyActionInfo == null) || (keyActionInfo.Count == 0))
            {
                infoString = "null";
            }
            else
            {
                infoString += "<GestureID,ActionID> ";
                foreach (var info in keyActionInfo)
                {
                    infoString += "<" + info.getGestureId() + "," + info.getActionId() + "> ";
                }
            }
            return infoString;
        }

        private void btnSetLeftKetAction_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetLeftKetAction_Click");

            setUiBtnEnableStatus(false);

            // The side id sent must match the gesture ids in the list: the reversed headset case
            // sends right ids with RIGHT_ALL, and every other case sends left ids with LEFT_ALL.
            if (_deviceType == GardavexDeviceType.HEADSET)
            {
                if (_isAgentRight)
                {// Headset + right side as left
                    updateToSetGestureList(true, false, true);
                    LibControl.SetGestureStatusEx(handle, DataConverter.ConvertToGestureSettings(GardavexGestureInfo.SideId.RIGHT_ALL, mToSetGestureSettings));
                }
                else
                {// Headset + left side as left
                    updateToSetGestureList(true, false, false);
                    LibControl.SetGestureStatusEx(handle, DataConverter.ConvertToGestureSettings(GardavexGestureInfo.SideId.LEFT_ALL, mToSetGestureSettings));
                }
            }
            else
            {// TWS Agent
                updateToSetGestureList(true, false);
                LibControl.SetGestureStatusEx(handle, DataConverter.ConvertToGestureSettings(GardavexGestureInfo.SideId.LEFT_ALL, mToSetGestureSettings));

            }
        }

        private void btnSetRightKetAction_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetRightKetAction_Click");

            setUiBtnEnableStatus(false);

            // The right panel is always sent unreversed with RIGHT_ALL; it has no headset branch
            // like the left one.
            updateToSetGestureList(false, true);
            LibControl.SetGestureStatusEx(handle, DataConverter.ConvertToGestureSettings(GardavexGestureInfo.SideId.RIGHT_ALL, mToSetGestureSettings));
        }

        private void updateKeyActionSelection(List<GardavexGestureInfo> key_action_info, bool is_reverse = false)
        {
            // Queued on the Dispatcher because the result callbacks may not run on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // Resetting first means any gesture missing from the device's list shows DEFAULT
                // rather than a stale value.
                initKeyActionSelections();
                for (int i = 0; i < key_action_info.Count; i++)
                {
                    int gestureId = 0;
                    if (is_reverse)
                    {
                        // In the reversed case only even ids are kept, and each is shown in the
                        // box for id minus one, e.g. id 6 fills the box registered for id 5.
                        if (key_action_info[i].getGestureId() % 2 != 0)
                        {// odd is Left
                            continue;
                        }
                        else
                        {
                            gestureId = key_action_info[i].getGestureId() - 1;
                        }
                    }
                    else
                    {
                        gestureId = key_action_info[i].getGestureId();
                    }

                    mComboBoxGroup[gestureId].SelectedItem = getKeyActionString(key_action_info[i].getActionId());

                    string keyActionString = getKeyActionString(key_action_info[i].getActionId());
                    // These four action strings are in neither option list, so the string is
                    // appended to that box and selected, and the box is disabled so the user
                    // cannot pick over it.
                    if (keyActionString == "GSOUND_NOTIFY" || keyActionString == "GSOUND_CANCEL" || keyActionString == "SHARE_MODE_SWITCH" || keyActionString == "SHARE_MODE_FOLLOWER_SWITCH")
                    {
                        mComboBoxGroup[gestureId].Items.Add(keyActionString);
                        mComboBoxGroup[gestureId].SelectedItem = keyActionString;
                        mComboBoxGroup[gestureId].IsEnabled = false;
                    }
                }
            }));
        }

        // Runs on the UI thread
        private void setUiBtnEnableStatus(bool enable)
        {
            // Enabling always restores Initialize but turns on the Set buttons only once a gesture
            // read has succeeded; disabling turns off all three. Because it is queued at
            // Background, it runs after any updateKeyActionSelection queued before it.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                btnInitialize.IsEnabled = enable;
                if (enable)
                {
                    btnSetLeftKetAction.IsEnabled = IsKeyActionInitialized;
                    btnSetRightKetAction.IsEnabled = IsKeyActionInitialized;
                }
                else
                {
                    btnSetLeftKetAction.IsEnabled = false;
                    btnSetRightKetAction.IsEnabled = false;
                }
            }));
        }
    }
}
