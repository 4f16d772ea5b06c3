/*
 * Reads and sets two device settings with sliders: the game/chat mix ratio (0 to 20) and the game
 * mic volume (0 to 100). As on the other device pages, the target handle is picked on each
 * CONNECTED notice and each time the page is shown. A slider sends its rounded value only when the
 * mouse is released and only if that value differs from the last one sent or reported. Reply
 * messages move the sliders, update those last values and refresh the bound labels. The get button
 * requests both settings in turn.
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
    /// Note: GAME_CHAT_UI for device scenario Game & Chat Adjustment
    /// </summary>
    public partial class Page_GameChatTuring : UserControl, INotifyPropertyChanged, IUiCallback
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
        public static Page_GameChatTuring gameChatPage;
        /// <summary>
        /// Key for the UpdateUi registration and prefix of every log line.
        /// </summary>
        private String TAG = "GAME_CHAT_UI";
        /// <summary>
        /// Last value sent or reported for the mix ratio (0 to 20) and the mic volume (0 to 100);
        /// they hold duplicate sets back when a slider is released at an unchanged value.
        /// </summary>
        private int _ratio = 0;
        private int _volume = 0;
        /// <summary>
        /// Stays 0 until UpdateUi or registerUiResultCallback assigns it; local_handle keeps the
        /// dongle's own handle from the device map.
        /// </summary>
        private int handle = 0;
        private int local_handle = 0;
        /// <summary>
        /// Initial label texts. Only the reply handlers in this class rewrite them, so moving a
        /// slider leaves its label unchanged until a reply arrives.
        /// </summary>
        private String _ratioStr = "Game Chat Mix Ratio: 0 (0~20)";
        private String _gameMicVolStr = "Game Mic Volume: 0 (0~100)";

        #region Notify
        /// ====================== Notify to UI ====================================

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public String RatioString
        {
            get { return _ratioStr; }
            set
            {
                _ratioStr = value;
                NotifyPropertyChanged("RatioString");
            }
        }

        public String GameMicVolString
        {
            get { return _gameMicVolStr; }
            set
            {
                _gameMicVolStr = value;
                NotifyPropertyChanged("GameMicVolString");
            }
        }
        #endregion Notify

        #region Constructor
        public Page_GameChatTuring()
        {
            InitializeComponent();

            gameChatPage = this;

            this.DataContext = this; // for UI of Binding

            // Registered under TAG; the main window calls UpdateUi with connection situations.
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));

            LibControl.CheckRemoteStatusEx(handle);
        }
        #endregion Constructor

        #region Update UI
        public void UpdateUi(MainWindow.SituationType type)
        {
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    {
                        gLogger.log(2, "tag = " + TAG + ", notify = CONNECTED");
                        // Both last values and both sliders go back to 0 on a new connection,
                        // while the labels keep their old text. Releasing a slider at 0 then sends
                        // nothing until a reply reports another value.
                        _ratio = 0;
                        _volume = 0;
                        // Setting Value here sends nothing; only the mouse-release handlers send
                        // requests.
                        sliderRatio.Value = 0;
                        sliderGameMicVol.Value = 0;
                        
                        // The key is vid and pid as four upper-case hex digits each, e.g. vid
                        // 0x1234 and pid 0x00AB give "123400AB".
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

        public void registerUiResultCallback()
        {
            // Same handle choice as UpdateUi, made again when the page is shown. When no device is
            // selected it falls through to the log line instead of returning.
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
            gLogger.log(2, "tag = " + TAG + ", step = Change GAME_CHAT_UI page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", step = Leave GAME_CHAT_UI page");
        }
        #endregion

        #region Update Game Chat Ratio and Volume
        public void GameChatRatioUpdateUI(Page_Connection.MsgInfo info)
        {
            // Setting the slider from a reply also updates _ratio, so releasing the slider at
            // the reported value sends nothing.
            sliderRatio.Value = (int)info.extra1;
            _ratio = (int)info.extra1;
            // The label shows extra1's own text, so it shows the number as reported rather than
            // the slider's position.
            RatioString = "Game Chat Mix Ratio: " + info.extra1.ToString() + " (0~20)";

            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
        }

        public void GameChatVolumeUpdateUI(Page_Connection.MsgInfo info)
        {
            // Works like the ratio reply: the slider, the last value and the label all take the
            // reported volume.
            sliderGameMicVol.Value= (int)info.extra1;
            _volume = (int)info.extra1;
            GameMicVolString = "Game Mic Volume: " + info.extra1.ToString() + " (0~100)";
   
            MessageAreaManager.Inst.SendMessage(1, "SUCCESS: " + info.msgID.ToString());
        }
        #endregion

        #region GAME_CHAT_UI control
        private void sliderRatio_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Rounds the slider's double through decimal, e.g. 7.6 becomes 8. Math.Round on a
            // decimal rounds halves to even, so 8.5 becomes 8 and 9.5 becomes 10.
            int ratio = (int)Math.Round(decimal.Parse(sliderRatio.Value.ToString()));

            // Sends only when the mouse is released and the value differs from the last one sent
            // or reported, so dragging does not flood the device.
            if (_ratio == ratio)
            {
                return;
            }

            // The value is stored before the call, so a later release at the same value sends
            // nothing even if this set did not take effect.
            _ratio = ratio;

            LibControl.SetGameChatMixRatioEx(handle, _ratio);
        }

        private void sliderGameMicVol_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same rounding as the ratio slider, applied over the 0 to 100 range.
            int volume = (int)Math.Round(decimal.Parse(sliderGameMicVol.Value.ToString()));

            if (_volume == volume)
            {
                return;
            }

            _volume = volume;

            LibControl.SetGameMicVolumeEx(handle, _volume);
        }

        private void btnGetGameChatSetting_Click(object sender, RoutedEventArgs e)
        {
            // Ratio is requested first, then volume, both with the current handle; the buttons
            // stay enabled while the replies are pending.
            LibControl.GetGameChatMixRatioEx(handle);
            LibControl.GetGameMicVolumeEx(handle);
        }
        #endregion
    }
}
