/*
 * Runs a DFU stress test: it opens one device through the SDK and repeats the DFU on it until a
 * user-entered number of runs has passed or one run fails. btnConnect_Click fills init_param and
 * gives updateResult to the SDK as the result callback. The open-done report that arrives there
 * stores the device handle in device_map, and StartDfu_Click needs that entry before it sets the
 * target and file paths and starts the transfer. Each success report raises mCount and, while runs
 * remain, restartDFU closes and reopens the SDK and starts again with the same handle,
 * target_device and files. All SDK results are queued onto the WPF dispatcher, so they touch
 * controls and shared fields on the UI thread. The two converters serve XAML bindings.
 */
using DalvaTro.Utility;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalvaTro.Elements;
using DalvaTro.Logger;
using System.Windows.Data;
using System.Globalization;
using static DalvaTro.MainWindow;
using static DalvaTro.LibControl;

namespace DalvaTro.View
{
    /// <summary>
    /// Shows an element for true and uses FalseAction for false, so one converter can either
    /// collapse or merely hide the element.
    /// </summary>
    public class BoolToVisibility : IValueConverter
    {
        public BoolToVisibility()
        {
            // Collapsed by default; XAML can set FalseAction to Hidden so the element keeps its
            // layout space.
            FalseAction = Visibility.Collapsed;
        }
        public Visibility FalseAction { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed bool; null or any other type makes the unboxing cast
            // throw.
            if ((bool)value == false)
                return FalseAction;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null makes this converter usable only from source to target.
            return null;
        }
    }

    /// <summary>
    /// Returns true when the bound int equals the parameter read as an int: value 2 with parameter
    /// "2" gives true, and with "1" gives false.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs a boxed int value and a non-null parameter whose text parses as an int;
            // otherwise the cast or Int32.Parse throws.
            if ((int)value == Int32.Parse(parameter.ToString()))
                return true;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hands back the parameter object as given, whatever bool arrives, so the source
            // receives that object rather than a converted int.
            return parameter;
        }
    }

    /// <summary>
    /// Page_Stresstestdfu_c.xaml 的互動邏輯
    /// </summary>
    public partial class Page_StressTestDFU_C : UserControl, IUiCallback
    {
        /// <summary>
        /// Taken from MainWindow.Current when the page is constructed; used for UI callbacks, page
        /// header status and the DFU-running flag.
        /// </summary>
        MainWindow root = MainWindow.Current;
        Page_Connection conn = Page_Connection.connPage;
        /// <summary>
        /// Key is VID then PID as four hex digits each, e.g. 0x0E8D and 0x0808 give "0E8D0808"; the
        /// value holds the SDK handle and product category.
        /// </summary>
        Dictionary<String, LocalDevice> device_map = new Dictionary<String, LocalDevice>();
        /// <summary>
        /// Filled by btnConnect_Click and reused unchanged by restartDFU and by the open-done
        /// handling in updateResult.
        /// </summary>
        InitParam init_param = new InitParam(-1, -1, -1, -1, null, null);
        string TAG = "STRESS_TEST_DFU_C_UI";
        string filename = "";
        string partnerFilename = "";
        /// <summary>
        /// Runs the user asked for; mCount is the number that have passed in the current test.
        /// </summary>
        int mTestCount = 0;
        int mCount = 0;
        /// <summary>
        /// Counts results of any kind; at 300 the message area is cleared and the count starts
        /// again.
        /// </summary>
        int mLogCount = 0;
        /// <summary>
        /// Set by InitLogger and passed to the SDK as its log callback.
        /// </summary>
        private SDK_LogCallback printlog;
        Boolean mIsConnected = false;
        /// <summary>
        /// handle is what every SDK call uses; local_handle is the device_map handle it starts from
        /// in StartDfu_Click.
        /// </summary>
        int handle = 0;
        int local_handle = 0;
        LEConnectDeviceInfo selectConnDevice = null;
        DalvaTro.Logger.FileLogger gLogger = DalvaTro.Logger.FileLogger.Instance;
        /// <summary>
        /// Static, so the delegate stays referenced after the SDK receives it; each connect
        /// replaces it.
        /// </summary>
        static SDK_ApiResultCallback render = null;
        UInt16 mVid = 0;
        UInt16 mPid = 0;
        CloseForm _formReconnect = null;
        /// <summary>
        /// Holds the last target set by StartDfu_Click or RadioSingleRemote_Checked, so restartDFU
        /// can set the same one after reopening.
        /// </summary>
        byte target_device = 0;

        /// <summary>
        /// Registers UpdateUi with MainWindow under TAG, so main-window notifications reach this
        /// page.
        /// </summary>
        public Page_StressTestDFU_C()
        {
            InitializeComponent();
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
        }

        public void UpdateUi(MainWindow.SituationType type)
        {
            // Only CONNECTED is handled; other situation types leave the page unchanged. The
            // stress test button stays off until a bin file is picked.
            if (type == SituationType.CONNECTED)
            {
                gLogger.log(1, "tag = " + TAG + ", step = CONNECTED");

                btnOpenFile.IsEnabled = true;
                btnOpenPartnerFile.IsEnabled = true;
                btnStressTest.IsEnabled = false;
            }
        }

        public void registerUiResultCallback()
        {
            gLogger.log(1, "tag = " + TAG + ", step = Change Stress DFU page");
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(1, "tag = " + TAG + ", step = Leave Stress DFU page");
        }

        /// <summary>
        /// Index 2 of cbDeviceType is the custom VID/PID choice, which needs the entry grid.
        /// </summary>
        private void cbDeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire while InitializeComponent is still running, before
            // GridCustomVidPid exists.
            if (GridCustomVidPid == null) {return;}
            if (cbDeviceType.SelectedIndex == 2)
            {
                GridCustomVidPid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                GridCustomVidPid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(1, "tag = " + TAG + ", step = btnConnect_Click");
            // Both connection buttons stay disabled until an open-done report, a failed open or a
            // validation failure enables them again.
            setButtonStatus(false);
            // The logger must be set up first because printlog, which is given to the SDK below,
            // is assigned there.
            InitLogger();
            render = new SDK_ApiResultCallback(updateResult);
            // Index 0 and 1 use fixed IDs; any other index takes the VID/PID typed into the custom
            // fields.
            if (cbDeviceType.SelectedIndex == 0) //Headset
            {
                init_param.vid = 0x0E8D; init_param.pid = 0x0808;
                init_param.conn_dev_type = (byte)GardavexDeviceType.HEADSET; init_param.target_dev_type = (byte)DalvaTroEnum.LOCAL;
                init_param.log_cb = printlog; init_param.result_cb = render;
            }
            else if (cbDeviceType.SelectedIndex == 1) //Dongle
            {
                init_param.vid = 0x0E8D; init_param.pid = 0x0809;
                init_param.conn_dev_type = (byte)GardavexDeviceType.DONGLE; init_param.target_dev_type = (byte)DalvaTroEnum.LOCAL;
                init_param.log_cb = printlog; init_param.result_cb = render;
            }
            else //Custom VID/PID
            {
                // Stays HEADSET if comboDeviceType has no selection or an index above 1.
                GardavexDeviceType dev_type = GardavexDeviceType.HEADSET;

                if (comboDeviceType.SelectedIndex == 0) //Headset
                {
                    dev_type = GardavexDeviceType.HEADSET;
                }
                else if (comboDeviceType.SelectedIndex == 1) //Dongle
                {
                    dev_type = GardavexDeviceType.DONGLE;
                }

                // With the next check, each field must be exactly four characters, e.g. "0E8D".
                // The buttons are restored before each message so the user can try again.
                if (tbUserDefinedVid.Text.Length < 4 || tbUserDefinedPid.Text.Length < 4)
                {
                    updateButtonStatusByConnectionStatus();
                    MessageBox.Show("Please fill out user defined VID/PID. \r\n(ex: VID=0x0E8D, PID=0x0808)");
                    return;
                }

                if (tbUserDefinedVid.Text.Length > 4 || tbUserDefinedPid.Text.Length > 4)
                {
                    updateButtonStatusByConnectionStatus();
                    MessageBox.Show("Please check user defined VID/PID are valid. \r\n(ex: VID=0x0E8D, PID=0x0808)");
                    return;
                }

                try
                {
                    // Base-16 parsing throws on non-hex text, which is caught below; four hex
                    // digits cannot exceed 0xFFFF, so the UInt16 casts keep the value.
                    mVid = (UInt16)Convert.ToInt32(tbUserDefinedVid.Text.ToString(), 16);
                    mPid = (UInt16)Convert.ToInt32(tbUserDefinedPid.Text.ToString(), 16);
                }
                catch
                {
                    updateButtonStatusByConnectionStatus();
                    MessageBox.Show("Please check user defined VID/PID are valid.\r\n(ex: VID=0x0E8D, PID=0x0808)");
                    return;
                }
                gLogger.log(1, "tag = " + TAG + ", mVid = " + mVid.ToString("X2") + ", mPid = " +
                    mPid.ToString("X2") + ", conn_dev_type = " + dev_type.ToString() + 
                    "target_dev_type = " + DalvaTroEnum.LOCAL.ToString());
                // The short casts wrap values above 0x7FFF to negatives, but short.ToString("X4")
                // prints the same four hex digits, e.g. 0x8000 stays "8000", so device_map keys
                // still match.
                init_param.vid = (short)mVid; init_param.pid = (short)mPid;
                init_param.conn_dev_type = (byte)dev_type; init_param.target_dev_type = (byte)DalvaTroEnum.LOCAL;
                init_param.log_cb = printlog; init_param.result_cb = render;
            }

            // A result of -1 means the open failed; the SDK is closed and the buttons go back to
            // the disconnected state.
            if (InitializeGardavexSDKEx(init_param) == -1)
            {
                MessageAreaManager.Inst.SendMessage(1, "[Device0] Unable to open vid: 0x" + init_param.vid.ToString("X4") + ", pid: 0x" + init_param.pid.ToString("X4"));
                mIsConnected = false;
                CloseGardavexSDKEx();
                updateButtonStatusByConnectionStatus();
                return;
            }
            else
            {
                // Any report raised during InitializeGardavexSDKEx is queued through BeginInvoke
                // and runs after this handler returns, so it already sees mIsConnected as true.
                mIsConnected = true;
            }
        }

        public void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(1, "tag = " + TAG + ", step = btnDisconnect_Click");
            // All pages are told of the disconnect before the SDK is closed.
            root.notifyAllUiForStressTest(MainWindow.SituationType.DISCONNECTED);
            setButtonStatus(false);
            this.close();
            // After close, mIsConnected is false, so Connect is enabled and Disconnect disabled.
            updateButtonStatusByConnectionStatus();
        }

        private void setButtonStatus(bool enable)
        {
            // Sets both buttons to the same state; used while a connect or disconnect is in
            // progress.
            btnConnect.IsEnabled = enable;
            btnDisconnect.IsEnabled = enable;
        }

        private void updateButtonStatusByConnectionStatus()
        {
            // Exactly one of the two buttons is enabled, chosen by mIsConnected.
            btnConnect.IsEnabled = !mIsConnected;
            btnDisconnect.IsEnabled = mIsConnected;
        }

        private void InitLogger()
        {
            // Runs on every connect; the config path is relative to the working directory.
            gLogger.initFileLogger("./ThirdPartyLib/log4net.config", "Device0", true);
            printlog = gLogger.log;
            gLogger.log(1, "tag = " + TAG + ", step = init logger");
        }

        public void close()
        {
            // Public, and also called by btnDisconnect_Click.
            CloseGardavexSDKEx();
            // Emptied so the next open's SDK_MSG_OPEN_DEVICE_DONE is not skipped as a known key.
            device_map.Clear();
            mIsConnected = false;
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, so cancelling the dialog leaves filename empty and the message below
            // is shown.
            filename = string.Empty;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";
            if (ofd.ShowDialog() == true)
            {
                filename = ofd.FileName;
                txtFilename.Text = filename;
                MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + filename);

                // Single, RemoteHeadset and BtHid need only the agent file; other types also need
                // a partner file before the test button is enabled.
                if ((RadioSingle.IsChecked == true || RadioRemoteHeadset.IsChecked == true || RadioBtHid.IsChecked == true) &&
                    (txtFilename.Text != ""))
                {
                    btnStressTest.IsEnabled = true;
                }
                else if ((txtPartnerFilename.Text != "") && (txtFilename.Text != ""))
                {
                    btnStressTest.IsEnabled = true;
                }
            }
            if (string.IsNullOrEmpty(filename))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
                return;
            }
        }

        private void OpenPartnerFile_Click(object sender, RoutedEventArgs e)
        {
            partnerFilename = string.Empty;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";
            if (ofd.ShowDialog() == true)
            {
                partnerFilename = ofd.FileName;
                txtPartnerFilename.Text = partnerFilename;
                MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + partnerFilename);

                // The test button is enabled only once both paths are present.
                if ((txtPartnerFilename.Text != "") && (txtFilename.Text != ""))
                {
                    btnStressTest.IsEnabled = true;
                }
            }
            if (string.IsNullOrEmpty(partnerFilename))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
                return;
            }
        }

        /// <summary>
        /// Checks DFU type, connection, bin files and test count in that order. SetTargetDeviceEx
        /// runs before the file checks, so an early return after it has already sent the target to
        /// the SDK.
        /// </summary>
        private void StartDfu_Click(object sender, RoutedEventArgs e)
        {
            if (RadioSingle.IsChecked == false && RadioRemoteHeadset.IsChecked == false && RadioDual.IsChecked == false &&
                RadioTWS.IsChecked == false && RadioLEA_TWS.IsChecked == false && RadioRemoteDual.IsChecked == false &&
                RadioBtHid.IsChecked == false)
            {
                MessageBox.Show("Please select a DFU type.");
                return;
            }

            // The map is filled only when the SDK reports that the device was opened, keyed by VID
            // and PID as eight hex digits. Until that report has arrived, the device is not
            // connected yet.
            string key = init_param.vid.ToString("X4") + init_param.pid.ToString("X4");
            if (!mIsConnected || !device_map.ContainsKey(key))
            {
                MessageBox.Show("Please connect a device.");
                return;
            }

            local_handle = device_map[key].handle; handle = local_handle;
            // In LE multi-connection mode the DFU targets the selected connected device's handle
            // when there is one. Otherwise it stays on the local dongle or headset handle.
            if (GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (selectConnDevice == null) { handle = local_handle; }
                else { handle = selectConnDevice.device_handle_id; }
            }

            // The target set here matches the one chosen in RadioSingleRemote_Checked and is saved
            // in target_device so restartDFU can apply it again.
            if ((bool)RadioSingle.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT); target_device = (byte)DUAL_TONE_RADIO_MODE.BT; }
            else if ((bool)RadioRemoteHeadset.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_PARTNER); target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_PARTNER; }
            else if ((bool)RadioDual.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT); target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT; }
            else if ((bool)RadioTWS.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER); target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER; }
            else if ((bool)RadioLEA_TWS.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER); target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER; }
            else if ((bool)RadioRemoteDual.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_SP); target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_SP; }
            else if ((bool)RadioBtHid.IsChecked) { SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.EDR_DONGLE); target_device = (byte)DUAL_TONE_RADIO_MODE.EDR_DONGLE; }

            if (filename == string.Empty)
            {
                MessageBox.Show("Please select a bin file.");
                return;
            }

            // Dual, TWS and LEA_TWS need a partner file; RemoteDual and RemoteHeadset pass without
            // one.
            if (RadioDual.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true)
            {
                if (txtPartnerFilename.Text == string.Empty)
                {
                    MessageBox.Show("Please select a bin file for partner.");
                    return;
                }
            }

            if (txtTestCount.Text == "")
            {
                MessageBox.Show("Please enter test count");
                return;
            }
            else
            {
                try
                {
                    // Non-numeric text throws and is caught. A count of zero or less is accepted,
                    // and then the first success already meets mCount >= mTestCount, so the test
                    // ends after one pass.
                    mTestCount = Convert.ToInt32(txtTestCount.Text);
                }
                catch
                {
                    MessageBox.Show("Please check test count is a number.");
                    return;
                }
            }

            // The page header and running flag are set once the checks have passed, so an early
            // return leaves them as they were.
            root.setPagesStatusByHeader("DFU STRESS TEST", false);
            root.setDfuRunningFlag(true);

            // The same battery level, paths and start call are sent again by restartDFU for later
            // runs.
            SetBatteryLevelEx(handle, (byte)20);
            SetDfuAgentFilepathEx(handle, txtFilename.Text);
            // Passed even when empty, as for single-device types.
            SetDfuPartnerFilepathEx(handle, txtPartnerFilename.Text);
            StartDataTransferEx(handle);

            updateUI(false);
            // Reset after StartDataTransferEx, yet before any result is handled, because
            // updateResult's work waits in the dispatcher queue until this handler returns.
            mCount = 0;
            txtProgress.Text = "0";
            txtCount.Text = "0";
        }

        /// <summary>
        /// SDK result callback. It reads the fields on the calling thread, then queues the handling
        /// at Background priority on the UI dispatcher. msg is extra3 decoded with
        /// Encoding.Default, with NUL characters trimmed from both ends; readback is extra1.
        /// </summary>
        private void updateResult(Result result)
        {
            int statusCode = result.statusCode;
            int msgId = result.msgID;
            string msg = Encoding.Default.GetString(result.extra3).Trim('\0');
            double readback = result.extra1;

            Application.Current.Dispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new Action(() =>
        {
            switch (statusCode)
            {
                case (int)ResultCode.SDK_DFU_MCU_TYPE_ERROR:
                    MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg);
                    // Waits 5 seconds on the dispatcher thread before asking the SDK to apply the
                    // new firmware.
                    Thread.Sleep(5000);
                    ApplyNewFirmwareEx(handle, 20);
                    break;
                case (int)ResultCode.SDK_DFU_FAILURE:
                // Failure and disconnect both end the whole test: controls are unlocked, the page
                // header is restored and the running flag is cleared.
                case (int)ResultCode.SDK_DFU_DISCONNECTED:
                    {
                        MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode = " + statusCode + ", message= " + msg);
                        updateUI(true);


                        // Remote and TWS types get an extra prompt only when the message ID is the
                        // disconnect state.
                        if ((RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true ||
                            RadioRemoteDual.IsChecked == true) && (msgId.Equals((int)SDK_MSG_ID.SDK_DFU_STATE_DISCONNECTED)))
                        {
                            MessageBox.Show("SPP is disconnected, please reconnect device with dongle.");
                        }
                        // mCount is the number of runs that passed before the failure, e.g. a
                        // failure in the third run reports 2.
                        MessageAreaManager.Inst.SendMessage(1, "Stress Test Fail: Test Count = " + mCount);
                        MessageBox.Show("Stress Test Fail: Test Count = " + mCount);
                        root.setPagesStatusByHeader("DFU STRESS TEST", true);
                        root.setDfuRunningFlag(false);
                        break;
                    }
                case (int)ResultCode.SDK_DFU_IN_PROGRESS:
                    {
                        if (msgId.Equals((int)SDK_MSG_ID.SDK_DFU_STATE_UPDATE_PROGRESS))
                        {
                            // Progress text is shown as the SDK sends it.
                            txtProgress.Text = msg;
                        }
                        else if (msgId.Equals((int)SDK_MSG_ID.SDK_DFU_STATE_UPDATE_BATTERY_LOW))
                        {
                            if ((RadioRemoteHeadset.IsChecked == true || RadioRemoteDual.IsChecked == true))
                            {
                                // msg must hold a number for Convert.ToByte; value 1 opens the
                                // reconnect window, and other values do nothing.
                                if (Convert.ToByte(msg) == 1)
                                {
                                    root.setPagesStatusByHeader("DFU", true);
                                    openReconnectWindow();
                                }
                            }
                        }
                        else
                        {
                            MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg);

                        }
                        break;
                    }
                case (int)ResultCode.SDK_DFU_SUCCESS:
                    {
                        // With a test count of 3, successes 1 and 2 restart the DFU, and the third
                        // releases resources and reports a pass.
                        mCount++;
                        txtCount.Text = mCount.ToString();
                        MessageAreaManager.Inst.SendMessage(1, "Finish Test: " + mCount);
                        gLogger.log(1, "tag = " + TAG + ", Finish Test: " + mCount);

                        if (mCount < mTestCount)
                        {
                            MessageAreaManager.Inst.CleanMessage(1);
                            // The two 500 ms waits give one second on the dispatcher thread before
                            // the SDK is closed and reopened.
                            Thread.Sleep(500);
                            Thread.Sleep(500);
                            updateUI(false);
                            restartDFU();
                        }
                        else
                        {
                            ClearResourceEx(handle);
                            updateUI(true);
                            root.setPagesStatusByHeader("DFU STRESS TEST", true);
                            // The DFU-running flag is cleared only after the last cycle.
                            root.setDfuRunningFlag(false);
                            MessageBox.Show("Stress Test Pass: Test Count = " + mCount);
                        }
                        // Runs after every success, whether more runs follow or not, so a
                        // reconnect window opened by a battery-low report is closed.
                        closeReconnectWindow(false);
                        break;
                    }
                case (int)ResultCode.SDK_INIT_GARDAVEX_SDK:
                    {

                        if (msgId.Equals((int)DalvaTro.SDK_MSG_ID.SDK_MSG_OPEN_DEVICE_DONE))
                        {
                            // Same key format as StartDfu_Click, built from init_param as set by
                            // the last connect.
                            String key = this.init_param.vid.ToString("X4") + this.init_param.pid.ToString("X4");
                            // A known key is skipped, so the open-done report that follows
                            // restartDFU's reopen leaves the stored handle unchanged.
                            if (!(this.device_map.ContainsKey(key)))
                            {
                                // The handle is looked up with a fresh InitParam carrying only
                                // this VID and PID; readback supplies the product category.
                                int tmp_handle = GetDeviceHandleEx(new InitParam(-1, -1, -1, -1, null, null) { vid = this.init_param.vid, pid = this.init_param.pid });
                                LocalDevice tmp_dev = new LocalDevice()
                                {
                                    handle = (short)tmp_handle,
                                    product_category = (GardavexProductCategory)(int)readback
                                };

                                this.device_map.Add(key, tmp_dev);
                                // If mIsConnected is false when the report arrives, the device is
                                // still stored but the SDK is closed again.
                                if (this.mIsConnected == true)
                                {
                                    MessageAreaManager.Inst.SendMessage(1, "Connect Success");
                                    gLogger.log(1, "tag = " + TAG + ", notify = connected");
                                }
                                else
                                {
                                    CloseGardavexSDKEx();
                                    MessageAreaManager.Inst.SendMessage(1, "Connect Fail");
                                }
                                updateButtonStatusByConnectionStatus();
                            }
                        }
                        else if (msgId.Equals((int)SDK_MSG_ID.SDK_GET_FW_VERSION_COMPLETE)
                            || msgId.Equals((int)SDK_MSG_ID.SDK_GET_FW_VERSION_PARTIAL))
                        {
                            txtFwVersion.Text = msg;
                        }
                        // Every init report is written to the message area, including open-done
                        // and firmware-version ones.
                        MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + statusCode + " : " + msg);
                        break;
                    }
            }
            // Counts every result, whatever its status code, including codes the switch does not
            // handle.
            mLogCount += 1;
            if (mLogCount == 300)
            {
                mLogCount = 0;
                MessageAreaManager.Inst.CleanMessage(1);
            }
        }));
        }

        private void openReconnectWindow()
        {
            // Any earlier window is closed first, so at most one reconnect window exists.
            if (_formReconnect != null)
            {
                _formReconnect.close();
                _formReconnect = null;
            }

            _formReconnect = new CloseForm();
            _formReconnect.setMessage("SPP is disconnected, \nplease wait for reconnect.");
            _formReconnect.TopMost = true;
            _formReconnect.ShowDialog();
        }

        private void closeReconnectWindow(Boolean isShowNotify)
        {
            // Does nothing when no window is open.
            if (_formReconnect != null)
            {
                _formReconnect.close();
                _formReconnect = null;
            }
        }

        /// <summary>
        /// Reopens the SDK for the next run: close, wait, collect garbage, open with the saved
        /// init_param, wait, then set battery level, target_device and both paths and start the
        /// transfer. It keeps using the handle chosen in StartDfu_Click.
        /// </summary>
        private void restartDFU()
        {
            CloseGardavexSDKEx();

            Thread.Sleep(1000);
            GC.Collect();
            Thread.Sleep(100);

            InitializeGardavexSDKEx(init_param);

            Thread.Sleep(1000);
            SetBatteryLevelEx(handle, (byte)20);
            SetTargetDeviceEx(handle, target_device);
            SetDfuAgentFilepathEx(handle, txtFilename.Text);
            SetDfuPartnerFilepathEx(handle, txtPartnerFilename.Text);
            StartDataTransferEx(handle);
        }

        /// <summary>
        /// Every DFU-type radio is locked during a run.
        /// </summary>
        private void updateUI(bool isEnable)
        {
            // Called with false when a run starts or restarts, and with true when the test passes
            // or fails; connection buttons and txtPartnerFilename are not touched.
            txtTestCount.IsEnabled = isEnable;
            btnStressTest.IsEnabled = isEnable;
            btnOpenFile.IsEnabled = isEnable;
            btnOpenPartnerFile.IsEnabled = isEnable;
            RadioRemoteHeadset.IsEnabled = isEnable;
            RadioSingle.IsEnabled = isEnable;
            RadioDual.IsEnabled = isEnable;
            RadioTWS.IsEnabled = isEnable;
            RadioLEA_TWS.IsEnabled = isEnable;
            RadioRemoteDual.IsEnabled = isEnable;
            RadioBtHid.IsEnabled = isEnable;
        }

        /// <summary>
        /// Shared Checked handler for the DFU-type radios. It enables the partner-file controls,
        /// then the Single and BtHid branches disable them again and clear the partner text. Each
        /// branch sends its target to the SDK and keeps it in target_device.
        /// </summary>
        private void RadioSingleRemote_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent, before btnOpenPartnerFile exists.
            if (btnOpenPartnerFile == null)
            { return; }
            btnOpenPartnerFile.IsEnabled = true;
            txtPartnerFilename.IsEnabled = true;
            if ((bool)RadioSingle.IsChecked)
            {
                // Before the first StartDfu_Click, handle is still 0; StartDfu_Click sends the
                // target again with the handle it looks up.
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT);
                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;
                txtPartnerFilename.Text = "";
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT;
            }
            else if ((bool)RadioDual.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT);
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT;
            }
            else if ((bool)RadioTWS.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER);
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER;
            }
            else if ((bool)RadioLEA_TWS.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER);
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_AGENT_PARTNER;
            }
            else if ((bool)RadioRemoteDual.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_SP);
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_SP;
            }
            else if ((bool)RadioRemoteHeadset.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.BT_TO_PARTNER);
                target_device = (byte)DUAL_TONE_RADIO_MODE.BT_TO_PARTNER;
            }
            else if ((bool)RadioBtHid.IsChecked)
            {
                SetTargetDeviceEx(handle, (byte)DUAL_TONE_RADIO_MODE.EDR_DONGLE);
                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;
                txtPartnerFilename.Text = "";
                target_device = (byte)DUAL_TONE_RADIO_MODE.EDR_DONGLE;
            }
        }
    }
}
