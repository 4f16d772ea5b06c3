/*
 * Connects the tool to one device through the LibControl SDK and hands each result the SDK reports
 * to the other pages. btnConnect_Click fills root.init_param (vid, pid, SPP when type is "MIC" and
 * HID otherwise, log and result callbacks), opens the SDK and starts a worker thread. updateResult
 * queues each result as a MsgInfo under mLock, and updateMsg takes them off in order and posts
 * each to the WPF dispatcher. There a switch on statusCode and msgID calls the matching static
 * page if it exists. close tears down at once, or, while a DFU runs, cancels it and polls once a
 * second first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using System.Windows.Threading;

using DalvaTro.Elements;
using DalvaTro.Logger;
using DalvaTro.Utility;
using System.Timers;
using static DalvaTro.MainWindow;

namespace DalvaTro.View
{
	public partial class Page_Connection : System.Windows.Controls.UserControl, IUiCallback
	{
		//Setting _dfuPage
		Page_DFU dPage = Page_DFU.dfuPage;

		/// <summary>
		/// Read once when the page is built, so MainWindow.Current must already be set. The
		/// connection parameters, device_map and the DFU, cancel and close flags used below all
		/// live on this object.
		/// </summary>
		MainWindow root = MainWindow.Current;
		/// <summary>
		/// Shared file logger. Its log method becomes the SDK log callback once InitLogger has run.
		/// </summary>
		FileLogger gLogger = FileLogger.Instance;

		/// <summary>
		/// Prefix put into every log line this page writes, so its steps can be told apart in the
		/// shared log.
		/// </summary>
		String TAG = "CONNECTION_UI";

        /// <summary>
        /// Points at the most recently built instance; the constructor sets it.
        /// </summary>
        public static Page_Connection connPage;
        /// <summary>
        /// Filled in from outside before Connect is pressed; btnConnect_Click copies it into
        /// root.init_param.vid.
        /// </summary>
        public Int16 pid;
        public Int16 vid;
        /// <summary>
        /// Passed on to Page_DFU.dfuPage on connect; this page does not read it otherwise.
        /// </summary>
        public String path;
        /// <summary>
        /// Chooses the transport on connect: exactly "MIC" selects SPP and any other value, null
        /// included, selects HID.
        /// </summary>
        public String type;

        /// <summary>
        /// Starts at -1 and is replaced by GetDeviceHandleEx when a CONNECT result adds a new
        /// device_map entry; it is stored there narrowed to short.
        /// </summary>
        int local_handle = -1;
        /// <summary>
        /// Set true only after InitializeGardavexSDKEx succeeds. It is cleared by doCloseProcess,
        /// by a failed open and by a failed or timed-out CONNECT. The dispatcher reads it to decide
        /// whether a CONNECT result counts as success, and the button states follow it.
        /// </summary>
        bool mIsConnected;

        /// <summary>
        /// Counts results handled on the dispatcher; at 300 the message area is cleared and the
        /// count starts again at 0.
        /// </summary>
        private int mLogCount;

        /// <summary>
        /// Delegate handed to the SDK as init_param.log_cb. It stays referenced here for the life
        /// of the page.
        /// </summary>
        private LibControl.SDK_LogCallback printlog;

        // Close App Process UI
        private CloseForm _formClose = null;
        /// <summary>
        /// One-second polling timer that exists only between enableCloseTimer and
        /// disableCloseTimer; null otherwise.
        /// </summary>
        private System.Timers.Timer _timer_check_close = null;

		/// <summary>
		/// Result callback passed as init_param.result_cb. Static, so each connect, from any
		/// instance, replaces the one before.
		/// </summary>
		private static LibControl.SDK_ApiResultCallback render;

        /// <summary>
        /// Worker that drains msgQueue; null when stopped. Only startMsgThread creates it and only
        /// stopMsgThread clears it.
        /// </summary>
        private Thread mMsgProcessThread;
        /// <summary>
        /// Guards msgQueue between the SDK callback thread, the worker thread and the UI thread
        /// that clears the queue on connect.
        /// </summary>
        private object mLock = new object();
        /// <summary>
        /// Loop condition of updateMsg; cleared by stopMsgThread before the thread is aborted.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// FIFO of SDK results. updateResult is the producer and updateMsg the consumer, so results
        /// reach the pages in arrival order.
        /// </summary>
        private Queue<MsgInfo> msgQueue = new Queue<MsgInfo>();

        private ushort mVid;
        private ushort mPid;

        /// <summary>
        /// InitializeComponent runs first so the button fields exist before anything can call
        /// close. Registering close with MainWindow lets the main window start the same shutdown
        /// path as the Disconnect button.
        /// </summary>
        public Page_Connection()
        {
            InitializeComponent();
            root.registerCloseConnectionCallback(new MainWindow.CloseConnectionCallbackAction(close));
            connPage = this;
        }

        public void registerUiResultCallback()
        {
            
        }

        public void unregisterUiResultCallback()
        {
			
        }

        //---------------------
        //  UI control callback function
        //---------------------

        private void InitLogger()
        {
            // Runs on every Connect click. It writes device-0 output using the log4net config file
            // at this relative path, so the working directory must contain ThirdPartyLib.
            gLogger.initFileLogger("./ThirdPartyLib/log4net.config", "Device0", true);
            printlog = gLogger.log;
            gLogger.log(2, "tag = " + TAG + ", step = init logger");
            // Adds the environment version details to the log right after the logger exists.
            root.LogEnvironmentVersion();
        }

        //---------------------
        //  UI event function
        //---------------------
        public void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are locked while connecting. updateButtonStatusByConnectionStatus
            // unlocks the right one after a failed open or once the CONNECT result is handled.
            setButtonStatus(false);
            // Step 1. init logger
            InitLogger();
            gLogger.log(2, "tag = " + TAG + ", step = btnConnect_Click");

            // Step 2. register sdk result callback
            render = new LibControl.SDK_ApiResultCallback(updateResult);

            // Step 3. init param
            root.init_param.vid = this.vid;
            // vid and pid are Int16 fields. They reach the SDK and, later, the device_map key
            // built from init_param in the CONNECT handler.
            root.init_param.pid = this.pid;
            // The new object is not kept; the lines below write to the static Page_DFU.dfuPage
            // instead.
            new Page_DFU();
            Page_DFU.dfuPage.path = this.path;
            Page_DFU.dfuPage.type = this.type;
            // String == compares by value and is safe on null, so a null type falls to HID.
            if (Page_DFU.dfuPage.type == "MIC")
            {
                root.init_param.conn_dev_type = (byte)DeviceConnType.SPP;
            }
            else
            {
                root.init_param.conn_dev_type = (byte)DeviceConnType.HID;
            }
            
            // The target device type is fixed here; only the transport depends on type.
            root.init_param.target_dev_type = (byte)DeviceType.Gardavex;
            // printlog must already be set, which is why InitLogger runs in step 1 before this
            // assignment.
            root.init_param.log_cb = printlog;
            root.init_param.result_cb = render;
            // Results left from an old connection are dropped before the open, so its own results
            // are kept.
            lock (mLock)
            {
                msgQueue.Clear();
            }
            // Step 4. open device
            if (LibControl.InitializeGardavexSDKEx(root.init_param) == -1)
            {
                // Values are shown as four upper-case hex digits, e.g. a vid of 4660 prints as
                // "0x1234".
                MessageAreaManager.Inst.SendMessage(1, "[Device0] Unable to open vid: 0x" + root.init_param.vid.ToString("X4") + ", pid: 0x" + root.init_param.pid.ToString("X4"));
                mIsConnected = false;
                // The SDK is closed even though opening failed. mIsConnected is false first, so
                // the button update re-enables Connect and disables Disconnect.
                LibControl.CloseGardavexSDKEx();
                updateButtonStatusByConnectionStatus();
                Console.WriteLine("update Fail!");
                return;
            }
            // Opening succeeded, but the device is not yet in device_map; that happens when the
            // CONNECT result comes back through the queue.
            mIsConnected = true;
            // step 5. start msg thread
            startMsgThread();
        }

        public void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay locked from here until doCloseProcess runs, which may be delayed while
            // a DFU is being cancelled.
            gLogger.log(2, "tag = " + TAG + ", step = btnDisconnect_Click");
            setButtonStatus(false);
            close();
        }
        /// <summary>
        /// Shared shutdown path for the Disconnect button and the MainWindow close-connection
        /// callback. Teardown happens here only when no DFU is running; otherwise it is left to the
        /// timer in checkCancelStatus.
        /// </summary>
        public void close()
        {
            gLogger.log(2, "tag = " + TAG + ", step = close");
            if (root.getDfuRunningFlag() == true)
            {
                gLogger.log(2, "tag = " + TAG + ", Stop DFU");
                // Only asks the DFU to stop. enableCloseTimer then polls root's cancel flag every
                // second and finishes the close once it is set.
                root._cancel_dfu_callback();
                enableCloseTimer();
            }
            else
            {
                gLogger.log(2, "tag = " + TAG + ", Normal close");
                // Full teardown first, then root.closeWindow is called with the device already
                // released.
                doCloseProcess();
                root.closeWindow();
            }
        }

        /// <summary>
        /// The order matters. The flag is cleared first so the button update enables Connect. The
        /// right page goes back to connection and the DFU flags are reset before the SDK is closed.
        /// The worker stops last, after the SDK and device_map are released.
        /// </summary>
        public void doCloseProcess()
        {
            gLogger.log(2, "tag = " + TAG + ", step = doCloseProcess");
            mIsConnected = false;
            // Other pages get DISCONNECTED while the SDK is still open; it is closed a few steps
            // later.
            root.notifyAllUi(SituationType.DISCONNECTED);
            updateButtonStatusByConnectionStatus();
            root.SetRightPage("DalvaTro.View.Page_Connection");
            root.setDfuRunningFlag(false);
            root.setDfuCancelFlag(false);
            LibControl.CloseGardavexSDKEx();
            // The CONNECT handler adds an entry only when its vid/pid key is absent, so clearing
            // the map lets the next connect register the device again.
            root.device_map.Clear();
            // Results still queued are left in msgQueue; btnConnect_Click clears it before the
            // next open.
            stopMsgThread();
            if (mIsConnected == true)
            {
                MessageAreaManager.Inst.SendMessage(1, "Disconnect Fail");
            }
            else
            {
                MessageAreaManager.Inst.SendMessage(1, "Disconnect Success");
                Console.WriteLine("device disconnect!");
            }
        }

        /// <summary>
        /// Exactly one of the two buttons is enabled: Connect when disconnected, Disconnect when
        /// connected.
        /// </summary>
        private void updateButtonStatusByConnectionStatus()
        {
            btnConnect.IsEnabled = !mIsConnected;
            btnDisconnect.IsEnabled = mIsConnected;
        }

        /// <summary>
        /// Used to lock both buttons at once while a connect or disconnect is in progress.
        /// </summary>
        private void setButtonStatus(Boolean enable)
        {
            btnConnect.IsEnabled = enable;
            btnDisconnect.IsEnabled = enable;
        }

		//------------------------
		// comboDeviceType
		private void cbDeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before GridCustomVidPid
            // is assigned; that case is ignored.
            if (GridCustomVidPid == null)
            {
                return;
            }
            
            // The last item is custom. With 4 items, index 3 shows the grid and 0 to 2 hide it. An
            // empty list gives Count-1 = -1, which equals the no-selection index -1, so the grid
            // is shown.
            if (cbDeviceType.SelectedIndex == cbDeviceType.Items.Count-1) // the last index is custom
            {
                GridCustomVidPid.Visibility = Visibility.Visible;
            }
            else
            {
                GridCustomVidPid.Visibility = Visibility.Collapsed;
            }
        }

        //---------------------
        //  close timer function
        //---------------------
        int check_count = 0;
        /// <summary>
        /// Called every second by a System.Timers.Timer, which raises Elapsed on a thread-pool
        /// thread. Any UI work is therefore posted to the WPF dispatcher. check_count goes up on
        /// each tick, so the tenth tick comes about ten seconds after the cancel request.
        /// </summary>
        private void checkCancelStatus(object source, ElapsedEventArgs e)
        {
            check_count++;
            // On the tenth tick the timer is stopped and the user is asked whether to close
            // anyway. The cancel-flag check below still runs in this same tick.
            if (check_count == 10)
            {
                gLogger.log(2, "tag = " + TAG + ", Stop DFU fail close");
                check_count = 0;
                disableCloseTimer();
                // show messagebox notify user, on the dispatcher as the close steps below
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => closeCloseProcessWindow(true)));
            }

            // root reports that the DFU cancel has finished. The flag is cleared so a later close
            // starts from a clean state.
            if (root.getDfuCancelFlag() == true)
            {
                gLogger.log(2, "tag = " + TAG + ", Stop DFU pass close");
                root.setDfuCancelFlag(false);
                check_count = 0;
                // The timer is disabled from the dispatcher, so one more tick may fire before it
                // stops. Teardown, dialog close and window close then follow in that order on the
                // UI thread.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    disableCloseTimer();
                    doCloseProcess();
                    closeCloseProcessWindow(false);
                    root.closeWindow();
                }
                ));
            }
        }
        /// <summary>
        /// Any earlier timer is stopped and disposed first, so only one poller ever runs. AutoReset
        /// makes it fire every 1000 ms until disableCloseTimer.
        /// </summary>
        private void enableCloseTimer()
        {
            gLogger.log(2, "tag = " + TAG + ", step = enableCloseTimer");
            if (_timer_check_close != null)
            {
                _timer_check_close.Stop();
                _timer_check_close.Dispose();
                _timer_check_close = null;
            }
            _timer_check_close = new System.Timers.Timer(1000);
            _timer_check_close.Elapsed += new System.Timers.ElapsedEventHandler(checkCancelStatus);
            _timer_check_close.AutoReset = true;
            _timer_check_close.Enabled = true;
            // The timer starts before the progress dialog opens, so polling is already under way
            // while the dialog is up.
            _timer_check_close.Start();

            openCloseProcessWindow();
        }

        /// <summary>
        /// Safe to call more than once: after the first call the field is null and nothing happens.
        /// </summary>
        private void disableCloseTimer()
        {
            if (_timer_check_close != null)
            {
                _timer_check_close.Stop();
                _timer_check_close.Dispose();
                _timer_check_close = null;
            }
        }

            //---------------------
            //  close process  UI
            //---------------------
        private void openCloseProcessWindow()
        {
            // A dialog left from an earlier close attempt is closed before a new one is made, so
            // at most one is tracked.
            if (_formClose != null)
            {
                _formClose.close();
                _formClose = null;
            }

            _formClose = new CloseForm();
            _formClose.setMessage("Stop DFU...");
            
            // style setting
            _formClose.TopMost = true;
            // ShowDialog opens the form modally; closeCloseProcessWindow is what closes it and
            // clears the field.
            _formClose.ShowDialog();

        }
        /// <summary>
        /// isShowNotify is true only from the ten-tick timeout. The question depends on
        /// root.getCloseFlag: closing the app or only disconnecting. Yes runs the full teardown and
        /// closes the window. No leaves the connection and the running DFU as they are.
        /// </summary>
        private void closeCloseProcessWindow(Boolean isShowNotify)
        {
            if (_formClose != null)
            {
                _formClose.close();
                _formClose = null;
            }

            // With false, as on the successful-cancel path, only the dialog is closed; the caller
            // does the teardown itself.
            if (isShowNotify == true)
            {
                string msg = "";
                if (root.getCloseFlag() == true)
                {
                    msg = "Stop DFU fail, still close APP?";
                }
                else
                {
                    msg = "Stop DFU fail, still disconnect?";
                }
                MessageBoxResult result = MessageBox.Show(msg, "Notify", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    doCloseProcess();
                    root.closeWindow();
                }
            }
        }

        //------------------------
        // Sdk result callback
        //------------------------
        public class MsgInfo
        {
            /// <summary>
            /// Plain copy of one LibControl.Result, made so the result can be handled later on
            /// another thread.
            /// </summary>
            public int statusCode;
            public int msgID;
            /// <summary>
            /// Numeric payload. The CONNECT handler reads extra1 as the product category,
            /// truncating it to int.
            /// </summary>
            public double extra1;
            public double extra2;
            /// <summary>
            /// Byte payload, also decoded as text for the message area. data3_raw is given the same
            /// array reference, not a copy.
            /// </summary>
            public byte[] extra3;
            public byte[] data3_raw;
        }
        /// <summary>
        /// Any previous worker is stopped. Stale results were dropped before the open, so a new
        /// connection never handles results left over from an old one.
        /// </summary>
        private void startMsgThread()
        {
            // Stopping first ensures that at most one worker drains msgQueue.
            stopMsgThread();
            gLogger.log(2, "tag = " + TAG + ", step = startMsgThread");

            // Set before Start so the new loop does not exit on its first check.
            isRunning = true;
            mMsgProcessThread = new Thread(updateMsg);
            mMsgProcessThread.Start();
        }

        /// <summary>
        /// isRunning is cleared before Abort, so the loop would also end on its next check. Join
        /// waits at most one second, any exception is logged at level 0, and the field is nulled in
        /// every case so the next start creates a fresh thread.
        /// </summary>
        private void stopMsgThread()
        {
            // stop rx thread
            try
            {
                if (mMsgProcessThread != null)
                {
                    lock (mMsgProcessThread)
                    {
                        if (mMsgProcessThread != null)
                        {
                            gLogger.log(2, "tag = " + TAG + ", step = stopRxThread");
                            this.isRunning = false;
                            mMsgProcessThread.Abort();
                            mMsgProcessThread.Join(1000);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gLogger.log(0, "tag = " + TAG + ", " + e.StackTrace.ToString());
            }
            mMsgProcessThread = null;
        }
        /// <summary>
        /// Runs on whichever thread the SDK invokes the result callback from. It only copies and
        /// enqueues under mLock, and all UI work is left to updateMsg on the dispatcher.
        /// </summary>
        private void updateResult(LibControl.Result result)
        {
            lock (mLock)
            {
                MsgInfo info = new MsgInfo();
                info.statusCode = result.statusCode;
                info.msgID = result.msgID;
                info.extra1 = result.extra1;
                info.extra2 = result.extra2;
                info.extra3 = result.extra3;
                info.data3_raw = result.extra3;
                msgQueue.Enqueue(info);
            }
        }

        /// <summary>
        /// Worker loop. Each result is taken off the queue under mLock and posted to the WPF
        /// dispatcher at Background priority. Posts of equal priority run in the order they were
        /// posted, so pages see results in SDK order.
        /// </summary>
        private void updateMsg()
        {
            while (isRunning)
            {
                if (msgQueue.Count != 0)
                {
                    // Declared inside the loop, so each posted lambda captures its own MsgInfo
                    // rather than a shared variable.
                    MsgInfo info;
                    lock (mLock)
                    {
                        info = msgQueue.Dequeue();
                    }
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Dispatch is two-level: statusCode picks the kind of event, and within
                        // FLAGSTATUSOK and DFU_PROGRESSING the msgID picks the page handler.
                        switch (info.statusCode)
                        {
                            //-------------------------------------
                            // Normal Cmd
                            //-------------------------------------
                            case (int)FlagStatusCode.FLAGSTATUSOK:
                                // First result after opening. It registers the device in
                                // device_map and switches the UI to the DFU page.
                                if (info.msgID.Equals((int)Sdk_actionFlag.CONNECT))
                                {
                                    // Key is vid then pid, each as four hex digits; vid 0x1234 and
                                    // pid 0x00AB give "123400AB".
                                    string key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                                    // If the key is already present, nothing happens: no handle
                                    // lookup, no page switch and no button update.
                                    if (!root.device_map.ContainsKey(key))
                                    {
                                        // A fresh parameter set carrying only vid and pid is used
                                        // to look up the handle of the opened device.
                                        LibControl.InitParam param = new LibControl.InitParam(-1, -1, -1, -1, null, null);
                                        param.vid = root.init_param.vid;
                                        param.pid = root.init_param.pid;
                                        local_handle = LibControl.GetDeviceHandleEx(param);

                                        LibControl.LocalDevice locD = new LibControl.LocalDevice();
                                        locD.handle = (short)this.local_handle;
                                        // extra1 is a double cast to int before the enum cast, so
                                        // 2.0 becomes category 2 and 2.7 also becomes 2.
                                        locD.product_category = (GardavexProductCategory)(int)info.extra1;
                                        root.device_map.Add(key, locD);

                                        // mIsConnected can have been cleared by close between the
                                        // open and this result. The device_map entry is added
                                        // either way, but in that case the SDK is closed and
                                        // failure is reported.
                                        if (mIsConnected == true)
                                        {
                                            root.notifyAllUi(SituationType.CONNECTED);
                                            MessageAreaManager.Inst.SendMessage(1, "Connect Success");
                                            gLogger.log(2, "tag = " + TAG + ", notify = connected");
                                            root.SetRightPage("DalvaTro.View.Page_DFU");
                                            Console.WriteLine("Connect Success!");
                                        }
                                        else
                                        {
                                            LibControl.CloseGardavexSDKEx();
                                            MessageAreaManager.Inst.SendMessage(1, "Connected Fail");
                                        }
                                        updateButtonStatusByConnectionStatus();
                                    }
                                }
                                else if (info.msgID.Equals((int)Sdk_actionFlag.GET_FW_VERSION) || info.msgID.Equals((int)Sdk_actionFlag.GET_FW_INFO))
                                {
                                    // Each page is reached through its static instance and skipped
                                    // when null, so a page not yet created simply misses the
                                    // result.
                                    if (Page_DFU.dfuPage != null)
                                    {
                                        Page_DFU.dfuPage.SetFwVersionUpdateUI(info);
                                    }
                                }
                                else if(info.msgID.Equals((int)Sdk_actionFlag.USER_CANCEL))
                                {
                                    if(Page_DFU.dfuPage != null)
                                    {
                                        Page_DFU.dfuPage.UserCancelUpdateUI();
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.GET_PEQ_INFO)
                                {
                                    if (Page_PEQ.peqPage != null)
                                    {
                                        Page_PEQ.peqPage.PeqInfoUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.SET_PEQ_GLOBAL_GAIN || info.msgID == (int)Sdk_actionFlag.SET_PEQ || info.msgID == (int)Sdk_actionFlag.SET_PEQ_BY_TABLE_NAME)
                                {
                                    if (Page_PEQ.peqPage != null)
                                    {
                                        Page_PEQ.peqPage.RunningPeqUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.GET_CONN_INFO)
                                {
                                    if (Page_PEQ.peqPage != null)
                                    {
                                        Page_PEQ.peqPage.RealtimePeqUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_DEVICE_INFO)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.DeviceInfoUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_TWS_STATUS)
                                {
                                    // TWS status goes to five pages, each guarded on its own, so
                                    // any subset of them may receive it.
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.TwsStatusUpdateUI(info);
                                    }
                                    if (Page_PEQ.peqPage != null)
                                    {
                                        Page_PEQ.peqPage.TwsStatusUpdateUI(info);
                                    }
                                    if(Page_KeyAction.keyPage != null)
                                    {
                                        Page_KeyAction.keyPage.TwsStatusUpdateUI(info);
                                    }
                                    if (Page_HandlePhone.handlephonePage != null)
                                    {
                                        Page_HandlePhone.handlephonePage.TwsStatusUpdateUI(info);
                                    }
                                    if (Page_DFU.dfuPage != null)
                                    {
                                        Page_DFU.dfuPage.TwsStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_BATTERY_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.BatteryStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.CONNECT_STATUS)
                                {
                                    // Device type changes are sent to the MMI, PEQ, key action and
                                    // phone handling pages.
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.DeviceTypeUpdateUI(info);
                                    }
                                    if(Page_PEQ.peqPage != null)
                                    {
                                        Page_PEQ.peqPage.DeviceTypeUpdateUI(info);
                                    }
                                    if (Page_KeyAction.keyPage != null)
                                    {
                                        Page_KeyAction.keyPage.DeviceTypeUpdateUI(info);
                                    }
                                    if (Page_HandlePhone.handlephonePage != null)
                                    {
                                        Page_HandlePhone.handlephonePage.DeviceTypeUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_AGENT_CHANNEL)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.AgentChannelUpdateUI(info);
                                    }
                                    if (Page_KeyAction.keyPage != null)
                                    {
                                        Page_KeyAction.keyPage.AgentChannelUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_ANC_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.AncStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.GET_AUTO_PLAYPAUSE)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.AutoPlayPauseStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.SET_AUTO_PLAYPAUSE)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetAutoPlayPauseStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.GET_INEAR_POWEROFF)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.AutoPowerOffStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.SET_INEAR_POWEROFF)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetAutoPowerOffStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_MULTIAI_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.MultiAiStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_MULTIAI_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetMultiAiStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_FINDME)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetFindMeStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_SMARTCALLSWITCH)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SmartSwitchStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_SMARTCALLSWITCH)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetSmartSwitchStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_SEALING_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SealingStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.GET_TOUCH_CONTROL)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.TouchStatusUpdateUI(info);
                                    }
                                }
                                else if(info.msgID == (int)Sdk_actionFlag.SET_TOUCH_CONTROL)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetTouchStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_SIDE_TONE_STATE)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SideToneStateUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_SIDE_TONE_STATE)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetSideToneStateUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_FACTORY_RESET)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetFactoryResetUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_VOICE_PROMPT_SWITCH)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.VoicePromptsStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_VOICE_PROMPT_SWITCH)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetVoicePromptsStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_ADVANCED_PASSTHROUGH_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.AdvancedPassthroughStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_ADVANCED_PASSTHROUGH_STATUS)
                                {
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.SetAdvancedPassthroughStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_AIR_GESTURE_ACTION)
                                {
                                    if (Page_KeyAction.keyPage != null)
                                    {
                                        // Unlike the other handlers, this call gets no MsgInfo;
                                        // the page is only told that the gesture info has arrived.
                                        Page_KeyAction.keyPage.GestureInfoUpdateUI();
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_AIR_GESTURE_ACTION)
                                {
                                    if (Page_KeyAction.keyPage != null)
                                    {
                                        Page_KeyAction.keyPage.SetGestureStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_PHONE_OPERATION)
                                {
                                    if (Page_HandlePhone.handlephonePage != null)
                                    {
                                        Page_HandlePhone.handlephonePage.MmiStateUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_PHONE_OPERATION)
                                {
                                    if (Page_HandlePhone.handlephonePage != null)
                                    {
                                        Page_HandlePhone.handlephonePage.HandlePhoneStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_GAME_CHAT_RATIO)
                                {
                                    if (Page_GameChatTuring.gameChatPage != null)
                                    {
                                        Page_GameChatTuring.gameChatPage.GameChatRatioUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_GAME_CHAT_VOLUME)
                                {
                                    if (Page_GameChatTuring.gameChatPage != null)
                                    {
                                        Page_GameChatTuring.gameChatPage.GameChatVolumeUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_ED_STATUS)
                                {
                                    if (Page_ED.edPage != null)
                                    {
                                        Page_ED.edPage.EnvironmentDetectionStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_ED_STATUS)
                                {
                                    if (Page_ED.edPage != null)
                                    {
                                        Page_ED.edPage.SetEnvironmentDetectionStatusUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_ED)
                                {
                                    if (Page_ED.edPage != null)
                                    {
                                        Page_ED.edPage.EnvironmentDetectionInfoUpdateUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_DONGLE_LEADS)
                                {
                                    if (Page_Dongle.donglePage != null)
                                    {
                                        Page_Dongle.donglePage.LeADSModeUpdateUi(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.SET_DONGLE_LEADS)
                                {
                                    if (Page_Dongle.donglePage != null)
                                    {
                                        Page_Dongle.donglePage.SetLeADSModeUpdateUi(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.READ_NV_DATA)
                                {
                                    if (Page_Custom.CustomPage != null)
                                    {
                                        Page_Custom.CustomPage.UpdateReadNVUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.WRITE_NV_DATA)
                                {
                                    if (Page_Custom.CustomPage != null)
                                    {
                                        Page_Custom.CustomPage.UpdateWriteNVUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.CUSTOME_RACE_CMD_RSP)
                                {
                                    if (Page_Custom.CustomPage != null)
                                    {
                                        Page_Custom.CustomPage.UpdateCustomRaceUI(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_LE_ADV_REPORT)
                                {
                                    if(Page_LEA.LEAPage != null)
                                    {
                                        Page_LEA.LEAPage.UpdateLEAScanResult(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_REMOTE_DEVICE)
                                {
                                    if (Page_LEA.LEAPage != null)
                                    {
                                        Page_LEA.LEAPage.UpdateRemoteDeviceList(info);
                                    }
                                }
                                else if (info.msgID == (int)Sdk_actionFlag.GET_AUDIO_ACTIVE_DEVICE)
                                {
                                    if (Page_LEA.LEAPage != null)
                                    {
                                        Page_LEA.LEAPage.UpdateAudioActiveDevice(info);
                                    }
                                }
                                // An OK status with an msgID not listed above is dropped here, but
                                // is still counted and logged after the switch.
                                break;
                            //-------------------------------------
                            // Close callback
                            //-------------------------------------
                            case (int)FlagStatusCode.CLOSED:
                                // The DFU flag is cleared before root.close, so the close does not
                                // take the cancel-and-wait path.
                                root.setDfuRunningFlag(false);
                                root.close();
                                break;
                            //-------------------------------------
                            // Notify
                            //-------------------------------------
                            case (int)FlagStatusCode.NOTIFYCANCELING:
                                // Cancel-in-progress notices go to the DFU and PEQ pages only.
                                if (Page_DFU.dfuPage != null)
                                {
                                    Page_DFU.dfuPage.NotifyCancelUpdateUI();
                                }
                                if (Page_PEQ.peqPage != null)
                                {
                                    Page_PEQ.peqPage.NotifyCancelUpdateUI();
                                }
                                break;
                            //-------------------------------------
                            // DFU UI Controller callback
                            //-------------------------------------
                            case (int)FlagStatusCode.DFU_SUCCESS:
                                Console.WriteLine("update Success!");
                                if (Page_DFU.dfuPage != null)
                                {
                                    Page_DFU.dfuPage.DfuSuccessUpdateUI();
                                }
                                break;
                            case (int)FlagStatusCode.DFU_PROGRESSING:
                                Console.WriteLine("in progress");
                                // DFU_PROGRESSING is shared. GET_DFU_STATUS feeds the DFU
                                // progress, GET_DEBUG_INFO_STATUS feeds the log dump progress, and
                                // ACTION_NONE is passed to four pages as a device notification.
                                if (info.msgID.Equals((int)Sdk_actionFlag.GET_DFU_STATUS))
                                {
                                    if (Page_DFU.dfuPage != null)
                                    {
                                        Page_DFU.dfuPage.ProgressUpdateUI(info);
                                    }
                                }
                                else if (info.msgID.Equals((int)Sdk_actionFlag.GET_DEBUG_INFO_STATUS))
                                {
                                    if (Page_LogDump.dumpPage != null)
                                    {
                                        Page_LogDump.dumpPage.ProgressUpdateUI(info);
                                    }
                                }
                                else if (info.msgID.Equals((int)Sdk_actionFlag.ACTION_NONE))
                                {
                                    if (Page_DFU.dfuPage != null)
                                    {
                                        Page_DFU.dfuPage.NotifyFromDeviceUpdateUI(info);
                                    }
                                    if (Page_MMI.mmiPage != null)
                                    {
                                        Page_MMI.mmiPage.NotifyFromDeviceUpdateUI(info);
                                    }
                                    if(Page_KeyAction.keyPage != null)
                                    {
                                        Page_KeyAction.keyPage.NotifyFromDeviceUpdateUI(info);
                                    }
                                    if (Page_HandlePhone.handlephonePage != null)
                                    {
                                        Page_HandlePhone.handlephonePage.NotifyFromDeviceUpdateUI(info);
                                    }
                                }

                                break;
                            case (int)FlagStatusCode.DFU_REBOOTING:
                                Console.WriteLine("device reboot!");
                                if (Page_DFU.dfuPage != null)
                                {
                                    Page_DFU.dfuPage.RebootUpdateUI(info);
                                }
                                break;
                            // Failure and timeout share one handler, sent to every page that may
                            // have a command pending.
                            case (int)FlagStatusCode.DFU_FAILED:
                            case (int)FlagStatusCode.DFU_TIMEOUT:
                                Console.WriteLine("update Fail!");
                                if (Page_DFU.dfuPage != null)
                                {
                                    Page_DFU.dfuPage.FailOrTimeoutUpdateUI(info);
                                }
                                if (Page_PEQ.peqPage != null)
                                {
                                    Page_PEQ.peqPage.FailOrTimeoutUpdateUI(info);
                                }
                                if(Page_KeyAction.keyPage != null)
                                {
                                    Page_KeyAction.keyPage.FailOrTimeoutUpdateUI(info);
                                }
                                if (Page_HandlePhone.handlephonePage != null)
                                {
                                    Page_HandlePhone.handlephonePage.FailOrTimeoutUpdateUI(info);
                                }
                                if(Page_Dongle.donglePage != null)
                                {
                                    Page_Dongle.donglePage.FailOrTimeoutUpdateUI(info);
                                }
                                // A failed or timed-out CONNECT undoes the open: flag cleared,
                                // buttons reset and SDK closed.
                                if (info.msgID.Equals((int)Sdk_actionFlag.CONNECT))
                                {
                                    mIsConnected = false;
                                    updateButtonStatusByConnectionStatus();
                                    LibControl.CloseGardavexSDKEx();
                                }
                                break;
                            case (int)FlagStatusCode.CONNECTSTATUS:
                                if (Page_LEA.LEAPage != null)
                                {
                                    Page_LEA.LEAPage.GetRemoteDeviceList();
                                }
                                // extra3 must hold at least seven bytes. Bytes 1 to 6 are the peer
                                // address in reverse order, so extra3 = {x,01,02,03,04,05,06}
                                // prints "060504030201 connected".
                                byte[] bdAddr = new byte[6];
                                Array.Copy(info.extra3, 1, bdAddr, 0, 6);
                                Array.Reverse(bdAddr);
                                string peerBdAddr = System.BitConverter.ToString(bdAddr).Replace("-", "");
                                MessageAreaManager.Inst.SendMessage(1, peerBdAddr+" connected");
                                break;
                            case (int)FlagStatusCode.DISCONNECTSTATUS:
                                // The LEA page re-reads its remote device list on disconnects as
                                // well as connects.
                                if (Page_LEA.LEAPage != null)
                                {
                                    Page_LEA.LEAPage.GetRemoteDeviceList();
                                }
                                // Same layout as on connect: bytes 1 to 6 of extra3, reversed,
                                // then printed as 12 hex digits with no separators.
                                byte[] bdAddr_Dis = new byte[6];
                                Array.Copy(info.extra3, 1, bdAddr_Dis, 0, 6);
                                Array.Reverse(bdAddr_Dis);
                                string peerBdAddr_Dis = System.BitConverter.ToString(bdAddr_Dis).Replace("-", "");
                                MessageAreaManager.Inst.SendMessage(1, peerBdAddr_Dis+" disconnected");
                                break;
                            // Unknown status codes cause no page update but still pass through the
                            // counting and logging below.
                            default:
                                break;
                        }
                        // clear log
                        mLogCount++;
                        // Every handled result counts, including ignored ones, so the message area
                        // is cleared after each 300 results whatever was shown.
                        if (mLogCount == 300)
                        {
                            mLogCount = 0;
                            MessageAreaManager.Inst.CleanMessage(1);
                        }
                        // send log
                        if (!info.msgID.Equals((int)Sdk_actionFlag.GET_DFU_STATUS) &&
                            !info.msgID.Equals((int)Sdk_actionFlag.GET_LE_ADV_REPORT) &&
                            !info.msgID.Equals((int)Sdk_actionFlag.START_LE_ADV)) {
                            // extra3 must be non-null here. It is decoded with the system default
                            // encoding, and NUL characters at both ends are trimmed, so the bytes
                            // 'O','K',0,0 give "OK". DFU status, LE advertising reports and
                            // START_LE_ADV results are not written here.
                            String receiveMsg = System.Text.Encoding.Default.GetString(info.extra3).Trim('\0');
                            MessageAreaManager.Inst.SendMessage(1, "StatusCode = " + info.statusCode.ToString() + ", message= " + receiveMsg);
                        }
                    }
                ));
                }
            }
        }


        /// <summary>
        /// Log callback for the second session opened by btnTest_Click, kept apart from printlog.
        /// </summary>
        private LibControl.SDK_LogCallback printlog2;
        private void InitLogger2()
        {
            // Writes under the name "Device1" with the same config file, so its output stays apart
            // from the main session's "Device0" log.
            FileLogger2.Instance.initFileLogger("./ThirdPartyLib/log4net.config", "Device1", true);
            printlog2 = FileLogger2.Instance.log;
        }
        /// <summary>
        /// Opens a second SDK session with a fixed vid/pid over SPP, logging through FileLogger2.
        /// Only log_cb is set here; no result callback is assigned, no worker thread is started,
        /// and mIsConnected and the buttons are not changed.
        /// </summary>
        public void btnTest_Click(object sender, RoutedEventArgs e)
        {
            gLogger.log(2, "tag = " + TAG + ", step = btnTest_Click");
            InitLogger2();
            LibControl.InitParam test_param;
            test_param = new LibControl.InitParam(-1, -1, -1, -1, null, null);
            test_param.vid = 0x0E8D;
            test_param.pid = 0x0809;
            test_param.conn_dev_type = (byte)DeviceConnType.SPP;
            test_param.target_dev_type = (byte)DeviceType.Gardavex;
            test_param.log_cb = printlog2;
            // A failed open is reported with the same "Unable to open" format as the main session,
            // tagged [Device1].
            if (LibControl.InitializeGardavexSDKEx(test_param) == -1)
            {
                MessageAreaManager.Inst.SendMessage(1, "[Device1] Unable to open vid: 0x" + test_param.vid.ToString("X4") + ", pid: 0x" + test_param.pid.ToString("X4"));
                // The SDK is closed after a failed open, as in btnConnect_Click.
                LibControl.CloseGardavexSDKEx();

            }
        }
    }
}
