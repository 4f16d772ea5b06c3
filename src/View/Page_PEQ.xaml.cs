/*
 * Drives a parametric EQ page for a connected device: ten bands of gain, frequency and Q are kept
 * as bindable strings, requests go out through LibControl, and the replies are folded into a
 * dictionary of EQ settings keyed by one-based position in the device's list. A CONNECTED notice
 * from the main window resets the page and chooses the command handle. The Initialize button then
 * asks for device type, TWS state and all EQ settings, and PeqInfoUpdateUI fills the dictionary,
 * the category combo and the counts. Each later button disables the controls, sends one request
 * and waits for one of the UpdateUI methods to re-enable them. Choosing a category above 100 loads
 * its stored bands into the editors, and the two write buttons rebuild the bands from the text
 * boxes and store them before sending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DalvaTro.Logger;

namespace DalvaTro.View
{
    /// <summary>
    /// Interaction logic for Page_PEQ.xaml
    /// </summary>
    public partial class Page_PEQ : UserControl, INotifyPropertyChanged, IUiCallback
    {
        /// <summary>
        /// Holds the most recently constructed page, because the constructor overwrites it on every
        /// new instance.
        /// </summary>
        public static Page_PEQ peqPage;
        /// <summary>
        /// Captured once at construction, so every later handle lookup and callback registration
        /// uses the window that was current at that moment.
        /// </summary>
        MainWindow root = MainWindow.Current;
        /// <summary>
        /// Handle that every LibControl request on this page uses. It equals local_handle unless
        /// the remote-based connection mode routes commands through a selected connected device.
        /// </summary>
        int handle;
        /// <summary>
        /// Handle of the locally attached device, found by vendor and product id in
        /// root.device_map.
        /// </summary>
        int local_handle;

        /// <summary>
        /// TAG serves as the key for the main window's update callback and as the prefix of every
        /// log line from this page.
        /// </summary>
        private FileLogger gLogger = FileLogger.Instance;
        private String TAG = "PEQ_UI";

        /// <summary>
        /// InitializeComponent must run before setUiGroup, because the named sliders, boxes and
        /// combos only exist after it. DataContext is set before the defaults are written so the
        /// bindings pick up the first values.
        /// </summary>
        public Page_PEQ()
        {
            InitializeComponent();

            peqPage = this;

            this.DataContext = this; // for doing binding
            setEqParamAsDefault();
            setUiGroup();

            // From here on the main window calls UpdateUi with connection events, stored under
            // TAG.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));

        }

        /// <summary>
        /// Only CONNECTED is handled, and every other situation is ignored. The page is returned to
        /// its uninitialised state so that nothing from a previous device remains: the status
        /// strings are blanked, the list is emptied, and only Initialize stays enabled.
        /// </summary>
        public void UpdateUi(MainWindow.SituationType type)
        {
            if (type == MainWindow.SituationType.CONNECTED)
            {
                gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");

                // The buttons below are set directly rather than through setUiBtnEnableStatus, so
                // this is expected to run on the UI thread.
                IsPeqInitialized = false;  // disable set/get/data transfer btns

                // clear old device status
                DeviceType = "";
                TwsConnectionStatus = "";
                DefaultEqCount = "";
                UserDefinedEqCount = "";
                RunningEqIndex = "";

                btnInitialize.IsEnabled = true;
                btnSetIndex.IsEnabled = false;
                btnGetRunningEqIndex.IsEnabled = false;
                btnRealtimeUpdate.IsEnabled = false;
                btnSaveData.IsEnabled = false;

                EqIndexList = new List<String>();
                // "-1" matches no combo entry, so the combo shows no selection until a running EQ
                // is reported.
                SelectedEqIndex = "-1";
                BandCount = "10";
                IsCustomEq = false;
                setEqParamAsDefault();

                // Key is vid and pid as four-digit upper-case hex, joined; for example vid 0x1234
                // and pid 0xAB give "123400AB".
                string device_key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                local_handle = root.device_map[device_key].handle;

                handle = local_handle;
                // If connection mode is spp/rmt, device control command(s) needs to be performed over SPP/RMT
                if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                {
                    // Without a selected remote device the local handle is kept even in
                    // remote-based mode.
                    if (root.selectConnDevice != null)
                    {
                        // spp/rmt for spp/rmt command
                        handle = root.selectConnDevice.device_handle_id;
                    }
                    else
                    {
                        // usb for spp/rmt command
                        handle = local_handle;
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the handle choice made on CONNECTED, so the handle follows whichever remote
        /// device is selected at the time the page is entered. It registers nothing itself; apart
        /// from that it only logs.
        /// </summary>
        public void registerUiResultCallback()
        {
            string device_key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[device_key].handle;

            handle = local_handle;
            // If connection mode is spp/rmt, device control command(s) needs to be performed over SPP/RMT
            if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice != null)
                {
                    // spp/rmt for spp/rmt command
                    handle = root.selectConnDevice.device_handle_id;
                }
                else
                {
                    // usb for spp/rmt command
                    handle = local_handle;
                }
            }

            gLogger.log(2, "tag = " + TAG + ", step = Change PEQ page");
            
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave PEQ page");
        }

        /// <summary>
        /// Resets the editors to ten flat bands at the octave frequencies 32 Hz to 16 kHz with Q 2.
        /// The gains pass through the Gain setters, so "0" is stored as "0.00".
        /// </summary>
        private void setEqParamAsDefault()
        {
            BandCount = "10";
            Gain1 = "0";
            Gain2 = "0";
            Gain3 = "0";
            Gain4 = "0";
            Gain5 = "0";
            Gain6 = "0";
            Gain7 = "0";
            Gain8 = "0";
            Gain9 = "0";
            Gain10 = "0";
            F1 = "32";
            F2 = "64";
            F3 = "125";
            F4 = "250";
            F5 = "500";
            F6 = "1000";
            F7 = "2000";
            F8 = "4000";
            F9 = "8000";
            F10 = "16000";
            Q1 = "2";
            Q2 = "2";
            Q3 = "2";
            Q4 = "2";
            Q5 = "2";
            Q6 = "2";
            Q7 = "2";
            Q8 = "2";
            Q9 = "2";
            Q10 = "2";
        }

        /// <summary>
        /// Position i in each list is band i + 1. genEqParam, applyEqParamToUi and
        /// cbBandCount_SelectionChanged index all four lists from 0 to 9, so each list must hold
        /// exactly ten controls in band order.
        /// </summary>
        private List<Slider> gainSliderList = new List<Slider>();
        private List<TextBox> gainTextList = new List<TextBox>();
        private List<TextBox> freqTextList = new List<TextBox>();
        private List<TextBox> qTextList = new List<TextBox>();

        /// <summary>
        /// Clearing first keeps the lists at ten entries if this runs again. The band-count combo,
        /// however, gains another "1" to "10" on each call.
        /// </summary>
        private void setUiGroup()
        {
            gainSliderList.Clear();
            gainSliderList.Add(this.sliderGain1);
            gainSliderList.Add(this.sliderGain2);
            gainSliderList.Add(this.sliderGain3);
            gainSliderList.Add(this.sliderGain4);
            gainSliderList.Add(this.sliderGain5);
            gainSliderList.Add(this.sliderGain6);
            gainSliderList.Add(this.sliderGain7);
            gainSliderList.Add(this.sliderGain8);
            gainSliderList.Add(this.sliderGain9);
            gainSliderList.Add(this.sliderGain10);

            gainTextList.Clear();
            gainTextList.Add(this.tbGain1);
            gainTextList.Add(this.tbGain2);
            gainTextList.Add(this.tbGain3);
            gainTextList.Add(this.tbGain4);
            gainTextList.Add(this.tbGain5);
            gainTextList.Add(this.tbGain6);
            gainTextList.Add(this.tbGain7);
            gainTextList.Add(this.tbGain8);
            gainTextList.Add(this.tbGain9);
            gainTextList.Add(this.tbGain10);

            freqTextList.Clear();
            freqTextList.Add(this.tbF1);
            freqTextList.Add(this.tbF2);
            freqTextList.Add(this.tbF3);
            freqTextList.Add(this.tbF4);
            freqTextList.Add(this.tbF5);
            freqTextList.Add(this.tbF6);
            freqTextList.Add(this.tbF7);
            freqTextList.Add(this.tbF8);
            freqTextList.Add(this.tbF9);
            freqTextList.Add(this.tbF10);

            qTextList.Clear();
            qTextList.Add(this.tbQ1);
            qTextList.Add(this.tbQ2);
            qTextList.Add(this.tbQ3);
            qTextList.Add(this.tbQ4);
            qTextList.Add(this.tbQ5);
            qTextList.Add(this.tbQ6);
            qTextList.Add(this.tbQ7);
            qTextList.Add(this.tbQ8);
            qTextList.Add(this.tbQ9);
            qTextList.Add(this.tbQ10);

            for (int i = 1; i <= 10; i++)
            {
                // Items are "1" to "10" in order, so cbBandCount_SelectionChanged can take
                // SelectedIndex + 1 as the band count.
                cbBandCount.Items.Add(i.ToString());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the change event that the XAML bindings listen to; propertyName must match the
        /// bound property's name exactly.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _band_count = "10";
        /// <summary>
        /// Status strings start null and are set to empty strings on CONNECTED.
        /// </summary>
        private string _device_type, _tws_connection_status, _default_eq_count, _user_defined_eq_count, _running_eq_index,
            _selected_eq_index;
        private List<String> _eq_index_list = new List<string>();
        /// <summary>
        /// IsPeqInitialized gates the four non-Initialize buttons in setUiBtnEnableStatus.
        /// IsCustomEq starts true here but is set to false on every CONNECTED.
        /// </summary>
        private bool _is_custom_eq = true, _is_peq_initialized = false;

        public String DeviceType
        {
            get { return _device_type; }
            set
            {
                _device_type = value;
                NotifyPropertyChanged("DeviceType");
            }
        }

        public String TwsConnectionStatus
        {
            get { return _tws_connection_status; }
            set
            {
                _tws_connection_status = value;
                NotifyPropertyChanged("TwsConnectionStatus");
            }
        }

        public String DefaultEqCount
        {
            get { return _default_eq_count; }
            set
            {
                _default_eq_count = value;
                NotifyPropertyChanged("DefaultEqCount");
            }
        }

        public String UserDefinedEqCount
        {
            get { return _user_defined_eq_count; }
            set
            {
                _user_defined_eq_count = value;
                NotifyPropertyChanged("UserDefinedEqCount");
            }
        }

        public String RunningEqIndex
        {
            get { return _running_eq_index; }
            set
            {
                _running_eq_index = value;
                NotifyPropertyChanged("RunningEqIndex");
            }
        }

        /// <summary>
        /// Null is ignored, so the last chosen index stays when null is written.
        /// </summary>
        public String SelectedEqIndex
        {
            get { return _selected_eq_index; }
            set
            {
                if (value != null)
                {
                    _selected_eq_index = value;
                    NotifyPropertyChanged("SelectedEqIndex");
                }
            }
        }

        /// <summary>
        /// Like SelectedEqIndex, null is ignored and the previous band count stays.
        /// </summary>
        public String BandCount
        {
            get { return _band_count; }
            set
            {
                if (value != null)
                {
                    _band_count = value;
                    NotifyPropertyChanged("BandCount");
                }
            }
        }

        /// <summary>
        /// The whole list is replaced rather than changed in place, because a plain List raises no
        /// collection events. Only a new instance plus this notification makes a bound combo
        /// refresh its items.
        /// </summary>
        public List<String> EqIndexList
        {
            get { return _eq_index_list; }
            set
            {
                _eq_index_list = value;
                NotifyPropertyChanged("EqIndexList");
            }
        }

        public bool IsCustomEq
        {
            get { return _is_custom_eq; }
            set
            {
                _is_custom_eq = value;
                NotifyPropertyChanged("IsCustomEq");
            }
        }

        public bool IsPeqInitialized
        {
            get { return _is_peq_initialized; }
            set
            {
                _is_peq_initialized = value;
                NotifyPropertyChanged("IsPeqInitialized");
            }
        }

        /// <summary>
        /// EQ Settings
        /// </summary>
        public string _Gain1 = "", _Gain2 = "", _Gain3 = "", _Gain4 = "", _Gain5 = "",
                        _Gain6 = "", _Gain7 = "", _Gain8 = "", _Gain9 = "", _Gain10 = "";  // ui will use it

        /// <summary>
        /// Frequencies are kept as text and not checked when set; they are only parsed, as floats,
        /// in genEqParam.
        /// </summary>
        public string _F1 = "", _F2 = "", _F3 = "", _F4 = "", _F5 = "",
                        _F6 = "", _F7 = "", _F8 = "", _F9 = "", _F10 = "";  // ui will use it

        public string _Q1 = "", _Q2 = "", _Q3 = "", _Q4 = "", _Q5 = "",
                        _Q6 = "", _Q7 = "", _Q8 = "", _Q9 = "", _Q10 = "";  // ui will use it

        /// <summary>
        /// Each Gain setter parses and reformats to two decimals, so "3" is stored as "3.00" and
        /// "3.14159" as "3.14". Text that is null or not a number throws from Double.Parse instead
        /// of being stored; tbGain_LostFocus replaces such text with "0" before it gets here.
        /// </summary>
        public String Gain1
        {
            get { return _Gain1; }
            set
            {
                _Gain1 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain1");
            }
        }

        public String Gain2
        {
            get { return _Gain2; }
            set
            {
                _Gain2 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain2");
            }
        }

        public String Gain3
        {
            get { return _Gain3; }
            set
            {
                _Gain3 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain3");
            }
        }

        public String Gain4
        {
            get { return _Gain4; }
            set
            {
                _Gain4 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain4");
            }
        }

        public String Gain5
        {
            get { return _Gain5; }
            set
            {
                _Gain5 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain5");
            }
        }

        public String Gain6
        {
            get { return _Gain6; }
            set
            {
                _Gain6 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain6");
            }
        }

        public String Gain7
        {
            get { return _Gain7; }
            set
            {
                _Gain7 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain7");
            }
        }

        public String Gain8
        {
            get { return _Gain8; }
            set
            {
                _Gain8 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain8");
            }
        }

        public String Gain9
        {
            get { return _Gain9; }
            set
            {
                _Gain9 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain9");
            }
        }

        public String Gain10
        {
            get { return _Gain10; }
            set 
            {
                _Gain10 = Double.Parse(value).ToString("0.00");
                NotifyPropertyChanged("Gain10");
            }
        }

        public String F1
        {
            get { return _F1; }
            set
            {
                _F1 = value;
                NotifyPropertyChanged("F1");
            }
        }

        public String F2
        {
            get { return _F2; }
            set
            {
                _F2 = value;
                NotifyPropertyChanged("F2");
            }
        }

        public String F3
        {
            get { return _F3; }
            set
            {
                _F3 = value;
                NotifyPropertyChanged("F3");
            }
        }

        public String F4
        {
            get { return _F4; }
            set
            {
                _F4 = value;
                NotifyPropertyChanged("F4");
            }
        }

        public String F5
        {
            get { return _F5; }
            set
            {
                _F5 = value;
                NotifyPropertyChanged("F5");
            }
        }

        public String F6
        {
            get { return _F6; }
            set
            {
                _F6 = value;
                NotifyPropertyChanged("F6");
            }
        }

        public String F7
        {
            get { return _F7; }
            set
            {
                _F7 = value;
                NotifyPropertyChanged("F7");
            }
        }

        public String F8
        {
            get { return _F8; }
            set
            {
                _F8 = value;
                NotifyPropertyChanged("F8");
            }
        }

        public String F9
        {
            get { return _F9; }
            set
            {
                _F9 = value;
                NotifyPropertyChanged("F9");
            }
        }

        public String F10
        {
            get { return _F10; }
            set
            {
                _F10 = value;
                NotifyPropertyChanged("F10");
            }
        }

        /// <summary>
        /// Q values, like frequencies, are stored exactly as given and are only parsed in
        /// genEqParam.
        /// </summary>
        public String Q1
        {
            get { return _Q1; }
            set
            {
                _Q1 = value;
                NotifyPropertyChanged("Q1");
            }
        }

        public String Q2
        {
            get { return _Q2; }
            set
            {
                _Q2 = value;
                NotifyPropertyChanged("Q2");
            }
        }

        public String Q3
        {
            get { return _Q3; }
            set
            {
                _Q3 = value;
                NotifyPropertyChanged("Q3");
            }
        }

        public String Q4
        {
            get { return _Q4; }
            set
            {
                _Q4 = value;
                NotifyPropertyChanged("Q4");
            }
        }

        public String Q5
        {
            get { return _Q5; }
            set
            {
                _Q5 = value;
                NotifyPropertyChanged("Q5");
            }
        }

        public String Q6
        {
            get { return _Q6; }
            set
            {
                _Q6 = value;
                NotifyPropertyChanged("Q6");
            }
        }

        public String Q7
        {
            get { return _Q7; }
            set
            {
                _Q7 = value;
                NotifyPropertyChanged("Q7");
            }
        }

        public String Q8
        {
            get { return _Q8; }
            set
            {
                _Q8 = value;
                NotifyPropertyChanged("Q8");
            }
        }

        public String Q9
        {
            get { return _Q9; }
            set
            {
                _Q9 = value;
                NotifyPropertyChanged("Q9");
            }
        }

        public String Q10
        {
            get { return _Q10; }
            set
            {
                _Q10 = value;
                NotifyPropertyChanged("Q10");
            }
        }

        
        /// <summary>
        /// An extra1 value with no matching enum name shows as its number, because Enum.ToString
        /// falls back to the numeric value.
        /// </summary>
        public void DeviceTypeUpdateUI(Page_Connection.MsgInfo info)
        {
            GardavexDeviceType type = (GardavexDeviceType)(int)info.extra1;
            DeviceType = type.ToString();
        }

        /// <summary>
        /// Only 1 counts as connected; every other value, including 0 and negatives, shows
        /// DISCONNECTED.
        /// </summary>
        public void TwsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            int status = (int)info.extra1;

            if (status == 1)
                TwsConnectionStatus = "CONNECTED";
            else
                TwsConnectionStatus = "DISCONNECTED";
        }

        /// <summary>
        /// Running index is a dictionary key, and running category is the category id at that key;
        /// -1 in either means none is known.
        /// </summary>
        private int mPresetEqCount = 0, mCustomEqCount = 0;
        private int mRunningEqIndex = -1, mRunningCatId = -1;
        /// <summary>
        /// Maps a one-based position in the device's EQ list to its settings. It also serves as the
        /// lock for the reply handlers, and the combo, getEqIndexByCategoryId and the write buttons
        /// all read it.
        /// </summary>
        private Dictionary<int, DalvaTro.Model.GardavexEQSettings> mEqIndexSettingsDic = new Dictionary<int, DalvaTro.Model.GardavexEQSettings>();
        /// <summary>
        /// Category ids of 100 or more from the last full read, used only to build the user-defined
        /// count text.
        /// </summary>
        private List<int> mUserDefinedEqIndexList = new List<int>();

        /// <summary>
        /// Rebuilds everything from a full EQ read. For each position 0 to eqCount-1 the settings
        /// are fetched from the library by sequence number; a failed fetch is skipped, which leaves
        /// a gap in the keys. Category ids below 100 count as presets, and 100 or more as
        /// user-defined. The last entry with status 1 becomes the running one.
        /// </summary>
        public void PeqInfoUpdateUI(Page_Connection.MsgInfo info)
        {
            lock(mEqIndexSettingsDic)
            {
                int eqCount = (int)info.extra1;
                // A zero count returns before anything is cleared, so the previous dictionary,
                // counts and combo list stay as they were. The buttons are re-enabled as on the
                // other replies.
                if (eqCount == 0)
                {
                    setUiBtnEnableStatus(true);
                    return;
                }

                List<String> newEqIndexList = new List<string>();

                mEqIndexSettingsDic.Clear();
                mPresetEqCount = 0;
                mCustomEqCount = 0;
                mRunningEqIndex = -1;
                mRunningCatId = -1;
                mUserDefinedEqIndexList = new List<int>(); 

                for (int i = 0; i < eqCount; i++)
                {
                    LibControl.EqSettings tmpEqSetting = new LibControl.EqSettings();

                    if (LibControl.GetEqSettingsBySeqNumEx(handle, i, out tmpEqSetting) == 0)
                    {
                        DalvaTro.Model.GardavexEQSettings initEqSettings
                                             = DalvaTro.Utility.DataConverter.ConvertToEqSettings(tmpEqSetting);

                        int catId = initEqSettings.getCategoryId();
                        newEqIndexList.Add(catId.ToString());

                        // Key is position + 1. With eqCount 3 and all fetches succeeding, the keys
                        // are 1, 2 and 3.
                        mEqIndexSettingsDic[i + 1] = initEqSettings; // remember to use index + 1 because index 0 of X, X, S will be updated later

                        if (catId < 100)
                        {
                            mPresetEqCount++;
                        }
                        else
                        {
                            mUserDefinedEqIndexList.Add(catId);
                            mCustomEqCount++;
                        }

                        if (initEqSettings.getStatus() == 1) // start
                            mRunningEqIndex = i + 1;  // assume, only 1 index is starting
                    }
                }

                // Add new eq index value to Combo Box, set index 101~104 in last step due to X, X, S message will return before set settings message complete
                // ex: 101, 102, 103, 104

                mRunningCatId = getCategoryIdByEqIndex(mRunningEqIndex);

                // Moves 101 to 104 to the end of the combo and adds any the device did not list.
                // For example, a device list 5, 101, 200 becomes 5, 200, 101, 102, 103, 104.
                // Entries not reported by the device have no dictionary key, so selecting one
                // loads default bands.
                string[] xxsFixString = {"101", "102", "103", "104"};
                for (int i = 0; i < 4; i++)
                {
                    if (newEqIndexList.Contains(xxsFixString[i]))
                    {
                        newEqIndexList.Remove(xxsFixString[i]);
                    }
                    newEqIndexList.Add(xxsFixString[i]);
                }

                // update UI Settings
                EqIndexList = newEqIndexList;

            } // lock(mEqIndexSettingsDic)


            // These counts and strings are set outside the lock, after the dictionary has been
            // rebuilt.
            DefaultEqCount = mPresetEqCount.ToString();

            // Builds the user-defined text from the sorted ids; for example ids 103 and 101 give
            // "2 (101, 103)", and none gives "0".
            if (mCustomEqCount == 0)
            {
                UserDefinedEqCount = mCustomEqCount.ToString();
            }
            else 
            {
                mUserDefinedEqIndexList.Sort();
                string tmpString = "";
                for (int i = 0; i < mUserDefinedEqIndexList.Count; i++)
                {
                    if (i == mUserDefinedEqIndexList.Count - 1)
                    {
                        tmpString = tmpString + mUserDefinedEqIndexList[i].ToString();
                    }
                    else
                    {
                        tmpString = tmpString + mUserDefinedEqIndexList[i].ToString() + ", ";
                    }
                }
                UserDefinedEqCount = mCustomEqCount.ToString() + " (" + tmpString + ")";
            }

            RunningEqIndex = mRunningCatId.ToString();
            // Setting SelectedEqIndex moves the combo through its binding. With no running EQ both
            // show "-1".
            SelectedEqIndex = mRunningCatId.ToString();

            // Only categories above 100 load bands into the editors here; a running preset leaves
            // them as they were.
            if (mRunningCatId > 100)
            {
                BandCount = mEqIndexSettingsDic[mRunningEqIndex].getEqPayload().getBandCount().ToString();
                applyEqParamToUi(mEqIndexSettingsDic[mRunningEqIndex].getEqPayload());
            }

            // Must be set before setUiBtnEnableStatus(true), because that method reads the flag
            // when it runs.
            IsPeqInitialized = true;   // enable set/get/data transfer btns

            DalvaTro.Utility.MessageAreaManager.Inst.SendMessage(1, "SUCCESS: INITIALIZED");
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Handles a reply that reports the running EQ. For SET_PEQ_GLOBAL_GAIN, extra1 is a
        /// dictionary key and is first turned into its category id; for other messages it is
        /// already the category id. That category's settings are then fetched again and stored
        /// under their key, so the dictionary stays current with the device.
        /// </summary>
        public void RunningPeqUpdateUI(Page_Connection.MsgInfo info)
        {
            lock(mEqIndexSettingsDic)
            {
                int catId = (int)info.extra1;

                if (info.msgID == (int)Sdk_actionFlag.SET_PEQ_GLOBAL_GAIN)
                {
                    catId = getCategoryIdByEqIndex((int)info.extra1);
                }

                // A negative id, including the -1 returned for an unknown key, ends the update
                // with only the buttons re-enabled.
                if (catId < 0)
                {
                    setUiBtnEnableStatus(true);
                    return;
                }

                LibControl.EqSettings eqSettings = new LibControl.EqSettings();
                if (LibControl.GetEqSettingsByCategoryIdEx(handle, catId, out eqSettings) != 0)
                {
                    setUiBtnEnableStatus(true);
                    return;
                }

                DalvaTro.Model.GardavexEQSettings initEqSettings 
                                    = DalvaTro.Utility.DataConverter.ConvertToEqSettings(eqSettings);

                // Position is looked up by the category id the device returned, not by the one
                // requested.
                int newCatId = initEqSettings.getCategoryId();

                int newEqIndex = getEqIndexByCategoryId(newCatId);
                if (newEqIndex == -1)
                {
                    // A category that was not in the last full read is added under the key Count +
                    // 1; with keys 1 to 3 that is 4.
                    newEqIndex = mEqIndexSettingsDic.Count + 1;  // note: it should not enter this state, because all eq settings are gotten during initialization
                    mEqIndexSettingsDic[newEqIndex] = initEqSettings;
                }
                else
                {
                    mEqIndexSettingsDic[newEqIndex] = initEqSettings;
                }

                mRunningEqIndex = newEqIndex;   
                // Read back from the dictionary, so this equals newCatId.
                mRunningCatId = getCategoryIdByEqIndex(newEqIndex);

            } // lock(mEqIndexSettingsDic)

            RunningEqIndex = mRunningCatId.ToString();
            SelectedEqIndex = mRunningCatId.ToString();

            // Same rule as in PeqInfoUpdateUI: only categories above 100 refresh the band editors.
            if (mRunningCatId > 100)
            {
                BandCount = mEqIndexSettingsDic[mRunningEqIndex].getEqPayload().getBandCount().ToString();
                applyEqParamToUi(mEqIndexSettingsDic[mRunningEqIndex].getEqPayload());
            }

            DalvaTro.Utility.MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// The write reply only reports success and re-enables the buttons; the dictionary entry
        /// was already stored when the request was sent.
        /// </summary>
        public void RealtimePeqUpdateUI(Page_Connection.MsgInfo info)
        {
            DalvaTro.Utility.MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
            setUiBtnEnableStatus(true);
        }

        public void NotifyCancelUpdateUI()
        {
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Failure and timeout only re-enable the buttons, with no message and no change to the
        /// stored settings.
        /// </summary>
        public void FailOrTimeoutUpdateUI(Page_Connection.MsgInfo info)
        {
            setUiBtnEnableStatus(true);
        }

        /// <summary>
        /// Four requests are sent in a row with the buttons disabled. They stay disabled until a
        /// reply handler, normally PeqInfoUpdateUI, re-enables them.
        /// </summary>
        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnInitialize_Click");

            setUiBtnEnableStatus(false);
            LibControl.CheckRemoteStatusEx(handle);
            LibControl.GetDeviceTypeEx(handle);
            LibControl.GetTwsConnectStatusEx(handle);
            LibControl.GetAllEQSettingsEx(handle);
        }

        private void btnGetRunningEqIndex_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnGetRunningEqIndex_Click");

            setUiBtnEnableStatus(false);
            LibControl.GetRunningEQSettingEx(handle);
        }

        /// <summary>
        /// Sends the selected category id with an empty payload (index -1, zero bands), so only the
        /// category choice is carried.
        /// </summary>
        private void btnSetIndex_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSetIndex_Click");

            // With no running EQ the combo has no selection, so there is no index to set.
            if (cbEqIndex.SelectedItem == null)
                return;

            setUiBtnEnableStatus(false);

            LibControl.EqPayload payload = new LibControl.EqPayload();
            payload.index = -1;
            payload.bandCount = 0;
            LibControl.SetEQSettingEx(handle, int.Parse(cbEqIndex.SelectedItem.ToString()), payload, 0);
        }

        /// <summary>
        /// Works the same way as btnSaveData_Click, except that SetEQSettingEx receives 0 as its
        /// last argument where that method passes 1. The settings are stored in the dictionary
        /// before the request is sent, so a later selection shows these bands even if the device
        /// never answers.
        /// </summary>
        private void btnRealtimeUpdate_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnRealtimeUpdate_Click");

            if (cbEqIndex.SelectedItem == null)
                return;

            setUiBtnEnableStatus(false); // disable all set/get/data transfer btns

            int catId = int.Parse(cbEqIndex.SelectedItem.ToString());
            // A category without a dictionary entry takes key Count + 1, as in RunningPeqUpdateUI.
            int eqIndex = getEqIndexByCategoryId(catId);
            if (eqIndex == -1)
                eqIndex = mEqIndexSettingsDic.Count + 1;
            // Parsed outside the try, so only genEqParam's parse errors are reported as invalid
            // input.
            int bandCount = int.Parse(cbBandCount.Text);

            // generate band params
            DalvaTro.Model.GardavexEQPayload tmpEqPayload = new DalvaTro.Model.GardavexEQPayload();
            List<DalvaTro.Model.GardavexEQPayload.EQIDParam> iirParams;
            try
            {
                iirParams = genEqParam();
            }
            catch (Exception ex)
            {
                DalvaTro.Utility.MessageAreaManager.Inst.SendMessage(1, "FAIL: invalid input: " + ex.Message);
                setUiBtnEnableStatus(true);
                return;
            }
            tmpEqPayload.setBandCount(bandCount);
            tmpEqPayload.setIirParams(iirParams);
            tmpEqPayload.setIndex(eqIndex);
            // The stored copy keeps left gain 0, while the struct sent to the library carries the
            // value set below.
            tmpEqPayload.setLeftGain(0.0f);

            // match eqIndex and update eq payload
            DalvaTro.Model.GardavexEQSettings initEqSettings = new DalvaTro.Model.GardavexEQSettings();
            initEqSettings.setCategoryId(catId);
            initEqSettings.setStatus(0);
            initEqSettings.setEqPayload(tmpEqPayload);
            // Replaces any entry at that key, with status 0.
            mEqIndexSettingsDic[eqIndex] = initEqSettings;

            // transfer GardavexEqSettings to EqPayload Struct
            LibControl.EqPayload payload = DalvaTro.Utility.DataConverter.ConvertToEqPayloadStruct(iirParams);
            payload.bandCount = bandCount;
            payload.index = eqIndex;
            payload.leftGain = -4;

            // call lib
            LibControl.SetEQExtraParamEx(handle, "SUPPORT_LDAC", ((ComboBoxItem)cbSuppportLDAC.SelectedItem).Content.ToString());
            LibControl.SetEQSettingEx(handle, catId, payload, 0);
        }

        /// <summary>
        /// This always returns ten entries, whatever the band count. Bands past the count are sent
        /// with zero frequency, gain and Q. All ten text boxes are still parsed, including disabled
        /// ones, so any unparsable text throws; the callers report it and send nothing.
        /// </summary>
        private List<DalvaTro.Model.GardavexEQPayload.EQIDParam> genEqParam()
        {
            List<DalvaTro.Model.GardavexEQPayload.EQIDParam> iirParams = new List<DalvaTro.Model.GardavexEQPayload.EQIDParam>();

            int max_band_count = 10;
            int bandCount = int.Parse(cbBandCount.Text);
            // generate band params
            for (int i = 0; i < max_band_count; i++)
            {
                DalvaTro.Model.GardavexEQPayload.EQIDParam eq_data = new DalvaTro.Model.GardavexEQPayload.EQIDParam();

                float freq = float.Parse(freqTextList[i].Text);
                float gain = float.Parse(gainTextList[i].Text);
                float q = float.Parse(qTextList[i].Text);

                // With a band count of 3, entries 0 to 2 carry the text values and entries 3 to 9
                // are zero. All ten use band type 2.
                if (i < bandCount)
                {
                    eq_data.setBandType(2);  // use parameter as bandtype
                    eq_data.setFrequency(freq);
                    eq_data.setGainValue(gain);
                    eq_data.setQValue(q);
                }
                else
                {
                    eq_data.setBandType(2);  // use parameter as bandtype
                    eq_data.setFrequency(0.0f);
                    eq_data.setGainValue(0.0f);
                    eq_data.setQValue(0.0f);
                }

                iirParams.Add(eq_data);
            } // end for

            return iirParams;
        }

        /// <summary>
        /// Same steps as btnRealtimeUpdate_Click, but SetEQSettingEx gets 1 as its last argument.
        /// The combo text becomes the category id, and the bands come from all ten rows of boxes.
        /// </summary>
        private void btnSaveData_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnSaveData_Click");

            if (cbEqIndex.SelectedItem == null)
                return;

            setUiBtnEnableStatus(false);

            int catId = int.Parse(cbEqIndex.SelectedItem.ToString());
            // The dictionary key is the category's place in the device's list plus one, not its
            // combo position, since the four fixed entries are moved to the end of the combo. A
            // category the device did not list takes the next key, as in RunningPeqUpdateUI.
            int eqIndex = getEqIndexByCategoryId(catId);
            if (eqIndex == -1)
                eqIndex = mEqIndexSettingsDic.Count + 1;
            int bandCount = int.Parse(cbBandCount.Text);

            // generate band params
            DalvaTro.Model.GardavexEQPayload tmpEqPayload = new DalvaTro.Model.GardavexEQPayload();
            List<DalvaTro.Model.GardavexEQPayload.EQIDParam> iirParams;
            try
            {
                iirParams = genEqParam();
            }
            catch (Exception ex)
            {
                DalvaTro.Utility.MessageAreaManager.Inst.SendMessage(1, "FAIL: invalid input: " + ex.Message);
                setUiBtnEnableStatus(true);
                return;
            }
            tmpEqPayload.setBandCount(bandCount);
            tmpEqPayload.setIirParams(iirParams);
            tmpEqPayload.setIndex(eqIndex);
            tmpEqPayload.setLeftGain(0.0f);

            // match eqIndex and update eq payload
            DalvaTro.Model.GardavexEQSettings initEqSettings = new DalvaTro.Model.GardavexEQSettings();
            initEqSettings.setCategoryId(catId);
            initEqSettings.setStatus(0);
            initEqSettings.setEqPayload(tmpEqPayload);
            // Stored before the send, so the editors reflect these values on reselection even if
            // the request fails.
            mEqIndexSettingsDic[eqIndex] = initEqSettings;

            // transfer GardavexEqSettings to EqPayload Struct
            LibControl.EqPayload payload = DalvaTro.Utility.DataConverter.ConvertToEqPayloadStruct(iirParams);
            payload.bandCount = bandCount;
            payload.index = eqIndex;
            payload.leftGain = -4;

            // call lib
            LibControl.SetEQExtraParamEx(handle, "SUPPORT_LDAC", ((ComboBoxItem)cbSuppportLDAC.SelectedItem).Content.ToString());
            LibControl.SetEQSettingEx(handle, catId, payload, 1);
        }

        /// <summary>
        /// Linear search of the dictionary for the first key holding this category, or -1 if none
        /// does. With several matches, which key is returned depends on the dictionary's
        /// enumeration order.
        /// </summary>
        private int getEqIndexByCategoryId(int catId)
        {
            int index = -1;

            foreach (KeyValuePair<int, DalvaTro.Model.GardavexEQSettings> kv in mEqIndexSettingsDic)
            {
                if (kv.Value.getCategoryId() == catId)
                {
                    index = kv.Key;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns -1 for a missing key, and that value is what the callers test for.
        /// </summary>
        private int getCategoryIdByEqIndex(int eqIndex)
        {
            int catId = -1;

            if (mEqIndexSettingsDic.ContainsKey(eqIndex))
                catId = mEqIndexSettingsDic[eqIndex].getCategoryId();

            return catId;
        }

        /// <summary>
        /// Presets (below 100) only turn off custom editing, and the editors keep what they showed.
        /// A category of 100 or more loads its stored bands, or flat defaults when it has no entry,
        /// since ContainsKey(-1) is false.
        /// </summary>
        private void cbEqIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbEqIndex.SelectedItem == null)
                return;

            int catId = int.Parse(cbEqIndex.SelectedItem.ToString());
            int eqIndex = getEqIndexByCategoryId(catId);

            if (catId < 100)
            {
                IsCustomEq = false;
                return;
            }

            if (mEqIndexSettingsDic.ContainsKey(eqIndex))
            {
                BandCount = mEqIndexSettingsDic[eqIndex].getEqPayload().getBandCount().ToString();
                applyEqParamToUi(mEqIndexSettingsDic[eqIndex].getEqPayload());
                IsCustomEq = true;
            }
            else
            {
                BandCount = "10";
                setEqParamAsDefault();
                IsCustomEq = true;
            }
        }

        /// <summary>
        /// Reads entries 0 to 9, so the payload needs at least ten band entries. Gains are
        /// formatted to one decimal and then reformatted by the Gain setters to two, so 3.14159
        /// shows as "3.10".
        /// </summary>
        private void applyEqParamToUi(DalvaTro.Model.GardavexEQPayload payload)
        {
            List<DalvaTro.Model.GardavexEQPayload.EQIDParam> iirParams = payload.getIirParams();

            Gain1 = iirParams[0].getGainValue().ToString("0.0");
            Gain2 = iirParams[1].getGainValue().ToString("0.0");
            Gain3 = iirParams[2].getGainValue().ToString("0.0");
            Gain4 = iirParams[3].getGainValue().ToString("0.0");
            Gain5 = iirParams[4].getGainValue().ToString("0.0");
            Gain6 = iirParams[5].getGainValue().ToString("0.0");
            Gain7 = iirParams[6].getGainValue().ToString("0.0");
            Gain8 = iirParams[7].getGainValue().ToString("0.0");
            Gain9 = iirParams[8].getGainValue().ToString("0.0");
            Gain10 = iirParams[9].getGainValue().ToString("0.0");

            F1 = iirParams[0].getFrequency().ToString("0");
            F2 = iirParams[1].getFrequency().ToString("0");
            F3 = iirParams[2].getFrequency().ToString("0");
            F4 = iirParams[3].getFrequency().ToString("0");
            F5 = iirParams[4].getFrequency().ToString("0");
            F6 = iirParams[5].getFrequency().ToString("0");
            F7 = iirParams[6].getFrequency().ToString("0");
            F8 = iirParams[7].getFrequency().ToString("0");
            F9 = iirParams[8].getFrequency().ToString("0");
            F10 = iirParams[9].getFrequency().ToString("0");

            Q1 = iirParams[0].getQValue().ToString("0.0");
            Q2 = iirParams[1].getQValue().ToString("0.0");
            Q3 = iirParams[2].getQValue().ToString("0.0");
            Q4 = iirParams[3].getQValue().ToString("0.0");
            Q5 = iirParams[4].getQValue().ToString("0.0");
            Q6 = iirParams[5].getQValue().ToString("0.0");
            Q7 = iirParams[6].getQValue().ToString("0.0");
            Q8 = iirParams[7].getQValue().ToString("0.0");
            Q9 = iirParams[8].getQValue().ToString("0.0");
            Q10 = iirParams[9].getQValue().ToString("0.0");

            int bandCount = (int)payload.getBandCount();
            // Bands past the count have their frequency and Q boxes reset straight in the
            // TextBoxes, not through the F and Q properties, and their gain boxes keep the values
            // just read. With a band count of 4, boxes 5 to 10 get 500 to 16000 Hz and Q 2.
            if (bandCount < 10)
            {
                List<int> defaultValues = new List<int> { 32, 64, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };
                for (int i = bandCount; i < 10; i++)
                {
                    freqTextList[i].Text = defaultValues[i].ToString();
                    qTextList[i].Text = "2";
                }
            }
        }

        /// <summary>
        /// Queued on the dispatcher at Background priority, so reply handlers on any thread can
        /// call it, but the change lands later. IsPeqInitialized is read when the delegate runs,
        /// not when this is called. Disabling turns off every button; enabling turns on Initialize,
        /// and the other four only once an EQ read has completed.
        /// </summary>
        private void setUiBtnEnableStatus(bool enable)
        {
            App.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                (System.Action)delegate()
                {
                    btnInitialize.IsEnabled = enable;
                    if (enable)
                    {
                        btnGetRunningEqIndex.IsEnabled = IsPeqInitialized;
                        btnSetIndex.IsEnabled = IsPeqInitialized;
                        btnRealtimeUpdate.IsEnabled = IsPeqInitialized;
                        btnSaveData.IsEnabled = IsPeqInitialized;
                    }
                    else
                    {
                        btnGetRunningEqIndex.IsEnabled = false;
                        btnSetIndex.IsEnabled = false;
                        btnRealtimeUpdate.IsEnabled = false;
                        btnSaveData.IsEnabled = false;
                    }
                });
        }

        /// <summary>
        /// SelectedIndex 0 gives one editable band and 9 gives ten; with no selection (-1) all ten
        /// rows are disabled. Disabled rows are still parsed and sent by genEqParam.
        /// </summary>
        private void cbBandCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int newBandCount = cbBandCount.SelectedIndex + 1;

            for (int j = 0; j < 10; j++)
            {
                if (j < newBandCount)
                {
                    gainSliderList[j].IsEnabled = true;
                    gainTextList[j].IsEnabled = true;
                    freqTextList[j].IsEnabled = true;
                    qTextList[j].IsEnabled = true;
                }
                else
                {
                    gainSliderList[j].IsEnabled = false;
                    gainTextList[j].IsEnabled = false;
                    freqTextList[j].IsEnabled = false;
                    qTextList[j].IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Clamps the typed gain to the range -12 to 12. For example, "15" becomes "12", "3.456"
        /// becomes "3.46", and text that is not a number becomes "0". Clamped values are written
        /// without decimals, so "-20" becomes "-12".
        /// </summary>
        private void tbGain_LostFocus(object sender, RoutedEventArgs e)
        {
            double newGain = 0.0;
            if (Double.TryParse(((TextBox)sender).Text, out newGain))
            {
                if (newGain < -12)
                {
                    ((TextBox)sender).Text = "-12";
                } 
                else if (newGain > 12)
                {
                    ((TextBox)sender).Text = "12";
                }
                else
                {
                    ((TextBox)sender).Text = newGain.ToString("0.00");
                }
            }
            else
            {
                ((TextBox)sender).Text = "0";
            }
        }

    }
}
