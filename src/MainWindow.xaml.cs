/*
 * Hides itself on start, reads pid, vid, path and type settings from a fixed file in the current
 * directory, hands them to the shared connection page and presses its connect button; if the file
 * is missing, the window closes. A tree of page headers maps to page type names, and each page is
 * created by reflection the first time it is chosen, then cached and swapped into the right-hand
 * area. Pages register UI-update, DFU-cancel and close-connection callbacks here. The notify
 * methods enable or disable tree items, then fan the new situation out to every update callback.
 * Closing runs the close-connection callback first; closeWindow closes the window afterwards only
 * while the closing flag is still set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using log4net;
using DalvaTro.Logger;
using DalvaTro.View;
using DalvaTro.Utility;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DalvaTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to the window being constructed, so other code can reach it without holding a
        /// reference.
        /// </summary>
        public static MainWindow Current;
        private FileLogger gLogger = FileLogger.Instance;
        /// <summary>
        /// Maps tree header text to the fully qualified page type name that CreatePageInstance
        /// resolves; SetRightPage looks up every tree item's header here, so each header must be a
        /// key.
        /// </summary>
        private Dictionary<String, String> mPageDic = new Dictionary<String, String>();
        public enum SituationType { CONNECTED, DISCONNECTED };

        // custom UI update function
        public delegate void UpdateUiCallback(SituationType type);
        /// <summary>
        /// Keyed by caller tag; registering the same tag again replaces the earlier callback rather
        /// than adding a second one.
        /// </summary>
        public Dictionary<String, UpdateUiCallback> updateUiCallbackDic = new Dictionary<String, UpdateUiCallback>();

        private bool isDfuRunning = false;
        private bool isCancelSuccess = false;

        public delegate void CancelDfuCallback();
        public CancelDfuCallback _cancel_dfu_callback;
        private String TAG = "MainWindow";
        private bool isClosingWindows = false;
        public LEConnectDeviceInfo selectConnDevice;
        public int remote_dev_count = 0;
        /// <summary>
        /// Taken from the static Page_Connection.connPage at field initialisation and read again in
        /// autoUpdate.
        /// </summary>
        private Page_Connection connPage = Page_Connection.connPage;
        public Dictionary<String, LibControl.LocalDevice> device_map = new Dictionary<String, LibControl.LocalDevice>();
        public LibControl.InitParam init_param = new LibControl.InitParam(-1, -1, -1, -1, null, null);
        /// <summary>
        /// InitializeComponent must run first because initPages uses tvPageTree and LayoutRight
        /// from the XAML; autoUpdate runs last and may already close the window before the
        /// constructor returns.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent(); 
            Current = this;
            initPages();
            MessageAreaManager.Inst.SetIMessageArea(LogMessage);
            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.Hide();
            autoUpdate();
        }
        public void autoUpdate()
        {
            // Plain concatenation with a forward slash, which Windows file APIs accept as a
            // separator.
            string filePath = Directory.GetCurrentDirectory() + ("/ab1565.garledor");
            Console.WriteLine("filePath:"+filePath);
            gLogger.log(2, "filePath:" + filePath);
            if (!File.Exists(filePath))
            {
                Console.WriteLine(filePath);
                gLogger.log(2, "cant open file!");
                // A missing settings file closes the window at once, and the connection page is
                // never configured.
                CloseWindowSafe(this);
                return;
            }
            using StreamReader sr = File.OpenText(filePath);
            string line;
            short pid=0;
            short vid=0;
            String dfu_file_path = "";
            String dongle_type = "";
            while ((line = sr.ReadLine()) != null)
            { 
            // The checks run in this order, so a line containing "pid:" is never tested for "vid:",
            // "path" or "type". If a key appears more than once, the later line overwrites the
            // earlier value.
            if (line.Contains("pid:"))
                {
                    // Regex.Split on "pid:" leaves the text after the key in element 1, parsed as
                    // hex and narrowed to short; "pid:1A2B" gives 6699, while "pid:FFFF" gives
                    // 65535, which the cast wraps to -1 in the default unchecked context. Text
                    // that is not hex, such as a "0x" prefix, makes int.Parse throw
                    // FormatException, which nothing here catches.
                    pid = (short)int.Parse(Regex.Split(line, "pid:")[1], System.Globalization.NumberStyles.HexNumber);
                    Console.WriteLine(Regex.Split(line, "pid:")[1]);
                }
                else if (line.Contains("vid:"))
                {
                    vid = (short)int.Parse(Regex.Split(line, "vid:")[1], System.Globalization.NumberStyles.HexNumber);
                    Console.WriteLine(Regex.Split(line, "vid:")[1]);
                }
                else if (line.Contains("path"))
                {
                    // Only the literal "path:" is split on, so a drive colon survives:
                    // "path:C:\fw.bin" gives "C:\fw.bin".
                    dfu_file_path = Regex.Split(line, "path:")[1];
                    Console.WriteLine(Regex.Split(line, "path:")[1]);
                }
                else if (line.Contains("type"))
                {
                    dongle_type = Regex.Split(line, "type:")[1];
                    Console.WriteLine(Regex.Split(line, "type:")[1]);
                }
            }
            // The values are stored on the shared page before its click handler is called, so the
            // handler sees them; the handler is invoked directly with synthetic event args, not
            // through a real click.
            connPage = Page_Connection.connPage;
            Page_Connection.connPage.vid = vid;
            Page_Connection.connPage.pid = pid;
            Page_Connection.connPage.path = dfu_file_path;
            Page_Connection.connPage.type = dongle_type;
            connPage.btnConnect_Click(connPage.btnConnect, new RoutedEventArgs());
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag is set before the callback so closeWindow, called later, knows a user close
            // is in progress.
            isClosingWindows = true;
            _close_connection_callback();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
        } 
        public void closeWindow()
        {   
            // Does nothing unless Window_Closing set the flag; the flag is cleared before closing.
            if (isClosingWindows == false) {
                return;
            }
            gLogger.log(2, "tag = " + TAG + ", step = closeWindow");
            isClosingWindows = false;
            CloseWindowSafe(this);
        }
        private void CloseWindowSafe(Window w)
        {
            try
            {
                // Closes directly on the UI thread; from any other thread Dispatcher.Invoke runs
                // Close synchronously on the window's thread. Failures are logged at level 0 and
                // not rethrown.
                if (w.Dispatcher.CheckAccess())
                {
                    w.Close();
                }
                else
                {
                    w.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)w.Close);
                }
            }
            catch (Exception e)
            {
                gLogger.log(0, "tag = " + TAG + ", step = CloseWindowSafe, " + e.Message);
            }
        }

        public string WindowTitle
        {
            get
            {
                var vers = Assembly.GetExecutingAssembly().GetName().Version;
                return "Gardavex Windows UT App - v" + vers;
            }
        }

        private void initPages()
        {
            mPageDic.Add("CONNECTION", "DalvaTro.View.Page_Connection");
            mPageDic.Add("DEVICE CONNECTION", "DalvaTro.View.Page_LEA");
            mPageDic.Add("DFU", "DalvaTro.View.Page_DFU");
            mPageDic.Add("PEQ", "DalvaTro.View.Page_PEQ");
            mPageDic.Add("MMI", "DalvaTro.View.Page_MMI");
            mPageDic.Add("KEY_ACTION", "DalvaTro.View.Page_KeyAction");
            mPageDic.Add("HANDLE_PHONE", "DalvaTro.View.Page_HandlePhone");
            mPageDic.Add("GAME/CHAT VOLUME BALANCE", "DalvaTro.View.Page_GameChatTuring");
            mPageDic.Add("LEA_DONGLE", "DalvaTro.View.Page_Dongle");
            mPageDic.Add("CUSTOM", "DalvaTro.View.Page_Custom");
            mPageDic.Add("DFU STRESS TEST", "DalvaTro.View.Page_StressTestDFU_C");
            mPageDic.Add("DFU MULTI", "DalvaTro.View.Page_DFU_Multi");
            mPageDic.Add("ENVIRONMENT DETECTION", "DalvaTro.View.Page_ED");
            mPageDic.Add("LOG DUMP", "DalvaTro.View.Page_LogDump");

            // add pages into treeview
            foreach (var entry in mPageDic)
            {
                var item = new TreeViewItem();
                item.Header = entry.Key;
                // Each item gets its own handler capturing that item and its page type name.
                item.Selected += tree_view_item_Selected(item, entry.Value);

                // At start only CONNECTION, DFU STRESS TEST and DFU MULTI are enabled. The other
                // pages are enabled later through setPagesStatus once a device connects.
                if (!(entry.Key == "CONNECTION" || entry.Key == "DFU STRESS TEST" || entry.Key == "DFU MULTI"))
                {
                    item.IsEnabled = false;
                }
                else if ((entry.Key == "DFU STRESS TEST"|| entry.Key== "DFU MULTI"))
                {
                    item.IsEnabled = true;
                }
                tvPageTree.Items.Add(item);
            }
            // Showing the connection page at start creates its instance and selects its tree item.
            SetRightPage("DalvaTro.View.Page_Connection");
        }

        private RoutedEventHandler tree_view_item_Selected(TreeViewItem tree_view_item, String page_class_name)
        {
            return new RoutedEventHandler((object sender, RoutedEventArgs e) =>
            {
                // Selected is a routed event that bubbles up through parent items, so only the
                // item that raised it switches the page; the sync in SetRightPage raises it for
                // the page already shown.
                if (e.OriginalSource != tree_view_item || (mPageInstanceDic.ContainsKey(page_class_name) && LayoutRight.Content == mPageInstanceDic[page_class_name])) return;

                // Any failure to create or show a page, such as a bad type name, is shown in a
                // message box with its stack trace instead of being thrown.
                try
                {
                    this.SetRightPage(page_class_name);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(String.Format("{0}", ex.Message + ex.StackTrace));
                }
            });
        }

        /// <summary>
        /// Page instances keyed by type name; they are kept for the window's lifetime, so a page
        /// keeps its state when the user switches away and back.
        /// </summary>
        private Dictionary<string, Object> mPageInstanceDic = new Dictionary<string, Object>();
        public void SetRightPage(String page_class_name)
        {
            this.LayoutRight.Content = null;
            
            if (this.mPageInstanceDic.ContainsKey(page_class_name))
            {
                this.LayoutRight.Content = this.mPageInstanceDic[page_class_name];
            }
            else
            {
                Object page_ins = CreatePageInstance(page_class_name);
                this.LayoutRight.Content = page_ins;
                // Cached under the same name it was requested by, so the later lookup and the
                // selection handler's content check both find it.
                this.mPageInstanceDic[page_class_name] = page_ins;
            }

            // sync with tree view item
            int count = this.tvPageTree.Items.Count;
            for (int i = 0; i < count; i++)
            {
                // Matched case-insensitively; setting IsSelected raises Selected, which the
                // handler ignores because this page is already the displayed content.
                if (page_class_name.ToLower().Equals(mPageDic[(this.tvPageTree.Items[i] as TreeViewItem).Header.ToString()].ToLower()))
                {
                    (this.tvPageTree.Items[i] as TreeViewItem).IsSelected = true;
                    break;
                }
            }

            // Every cached page other than the one shown drops its result callbacks and the shown
            // page registers its own, so only the visible page has its callbacks registered by
            // this method; each cached page must implement IUiCallback.
            foreach(KeyValuePair<String, Object> page_instance in mPageInstanceDic)
            {
                if (page_instance.Key == page_class_name) continue;
                (page_instance.Value as IUiCallback).unregisterUiResultCallback();
            }

            (this.mPageInstanceDic[page_class_name] as IUiCallback).registerUiResultCallback();

        }

        private Object CreatePageInstance(String page_class_name)
        {
            if (page_class_name == null)
            {
                return null;
            }

            // The name is not assembly-qualified, so Type.GetType finds it only in the calling
            // assembly or the core library.
            Type pageType = Type.GetType(page_class_name);
            if (pageType == null)
            {
                throw new Exception(String.Format("Class name \"{0}\" is not a Type", page_class_name));
            }

            if (!typeof(UserControl).IsAssignableFrom(pageType))
            {
                throw new Exception(String.Format("Class \"{0}\" is not a UserControl", page_class_name));
            }

            MessageAreaManager.Inst.SendMessage(1, page_class_name + " create start");
            // Activator.CreateInstance needs a public parameterless constructor on the page type.
            return Activator.CreateInstance(pageType) as UserControl;
        }
        
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // NaN makes the log area auto-sized again, so a splitter drag does not leave it at a
            // fixed height.
            LogMessage.Height = double.NaN;
        }
        public void registerUpdateUiCallback(String TAG, UpdateUiCallback action)
        {
            updateUiCallbackDic[TAG] = action;
        }
        public void registerCancelDfuCallback(CancelDfuCallback action)
        {
            _cancel_dfu_callback = action;
        }

        private CloseConnectionCallbackAction _close_connection_callback;
        public delegate void CloseConnectionCallbackAction();

        /// <summary>
        /// Item 0, the connection page, is always enabled; the others follow enable, except DFU
        /// STRESS TEST, which is inverted: with enable true it is disabled, and with false it is
        /// enabled.
        /// </summary>
        private void setPagesStatus(bool enable)
        {
            (tvPageTree.Items[0] as TreeViewItem).IsEnabled = true;
            int count = tvPageTree.Items.Count;
            for (int i = 1; i < count; i++)
            {
                (tvPageTree.Items[i] as TreeViewItem).IsEnabled = enable;
                if (((string)(tvPageTree.Items[i] as TreeViewItem).Header) == "DFU STRESS TEST")
                {
                    if (enable)
                    {
                        (tvPageTree.Items[i] as TreeViewItem).IsEnabled = false;
                    }
                    else
                    {
                        (tvPageTree.Items[i] as TreeViewItem).IsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// The tree is updated before the callbacks run, so callbacks see the new enabled state;
        /// any other situation value skips the tree and still notifies all callbacks.
        /// </summary>
        public void notifyAllUi(SituationType type) {
            if(type == SituationType.CONNECTED)
            {
                setPagesStatus(true);
            }
            else if (type == SituationType.DISCONNECTED)
            {
                setPagesStatus(false);
            }
            foreach (UpdateUiCallback callback in updateUiCallbackDic.Values)
            {
                callback(type);
            }
        }
        /// <summary>
        /// Unlike setPagesStatus, item 0 also follows enable, and DFU STRESS TEST is always left
        /// enabled.
        /// </summary>
        private void setPagesStatusForStressTest(bool enable)
        {
            (tvPageTree.Items[0] as TreeViewItem).IsEnabled = enable;
            int count = tvPageTree.Items.Count;
            for (int i = 1; i < count; i++)
            {
                (tvPageTree.Items[i] as TreeViewItem).IsEnabled = enable;
                if ((string)(tvPageTree.Items[i] as TreeViewItem).Header == "DFU STRESS TEST")
                {
                    (tvPageTree.Items[i] as TreeViewItem).IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// On connect every page except the stress test is disabled, the connection page included;
        /// on disconnect the normal setPagesStatus(false) runs, which re-enables the connection
        /// page.
        /// </summary>
        public void notifyAllUiForStressTest(SituationType type)
        {
            if (type == SituationType.CONNECTED)
            {
                setPagesStatusForStressTest(false);
            }
            else if (type == SituationType.DISCONNECTED)
            {
                setPagesStatus(false);
            }
            foreach (UpdateUiCallback callback in updateUiCallbackDic.Values)
            {
                callback(type);
            }
        }
        public void registerCloseConnectionCallback(CloseConnectionCallbackAction action)
        {
            _close_connection_callback = action;
        }
        public void killExe()
        {
            // taskkill /f /im forcibly ends every process with this image name, which includes the
            // current process; the call waits for taskkill to exit.
            String taskkillArgs = "/f /im \"DalvaTro.exe\"";
            Process myProcess = new Process
            {
                StartInfo =
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        FileName = "taskkill",
                        Arguments = taskkillArgs,
                    }
            };
            MessageAreaManager.Inst.SendMessage(1, taskkillArgs);
            
            myProcess.StartInfo.RedirectStandardError = true;
            myProcess.StartInfo.RedirectStandardInput = true;
            myProcess.StartInfo.RedirectStandardOutput = true;

            myProcess.Start();
            myProcess.WaitForExit();
            myProcess.Close();
        }
        public void setPagesStatusByHeader(String header, bool enable)
        {
           
            // The loop starts at index 1, so the connection item is never changed here; every item
            // whose header matches is set.
            int count = tvPageTree.Items.Count;
            for (int i = 1; i < count; i++)
            {
                if ((string)(tvPageTree.Items[i] as TreeViewItem).Header == header)
                {
                    (tvPageTree.Items[i] as TreeViewItem).IsEnabled = enable;
                }
            }
        }
        /// <summary>
        /// These flags are only stored and returned here; other code sets and reads them through
        /// these accessors, and this class never reads them itself.
        /// </summary>
        public void setDfuRunningFlag(bool isRunning)
        {
            isDfuRunning = isRunning;
        }
        public bool getDfuRunningFlag()
        {
            return isDfuRunning;
        }
        public void setDfuCancelFlag(bool isCancel)
        {
            isCancelSuccess = isCancel;
        }
        public bool getDfuCancelFlag()
        {
            return isCancelSuccess;
        }
        public bool getCloseWindowsFlag()
        {
            return isClosingWindows;
        }
        /// <summary>
        /// Runs the close-connection callback without setting the closing flag, so a later
        /// closeWindow call does nothing unless Window_Closing has also run.
        /// </summary>
        public void close()
        {
            gLogger.log(2, "tag = " + TAG + ", step = close");
            this._close_connection_callback();
        }
        public bool getCloseFlag()
        {
            return isClosingWindows;
        }
        /// <summary>
        /// Mirrors the native OSVERSIONINFOEXW layout field for field; the sequential layout and
        /// Unicode char set make the managed struct marshal to that size and order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OSVERSIONINFOEX
        {
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;

            /// <summary>
            /// This is marshalled as an inline array of 128 wide characters, as the struct's
            /// CharSet.Unicode makes it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;

            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal Int16 SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        /// <summary>
        /// RtlGetVersion returns 0 (STATUS_SUCCESS) on success and reports the real OS version,
        /// which is not shaped by application compatibility manifests the way Environment.OSVersion
        /// can be.
        /// </summary>
        [SecurityCritical]
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);
        public void LogEnvironmentVersion()
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            gLogger.log(2, "tag = " + TAG + ", variable = Tool Version: " + fileVersion.FileVersion);
            gLogger.log(2, "tag = " + TAG + ", variable = .NET        : " + Environment.Version);
            gLogger.log(2, "tag = " + TAG + ", variable = Windows     : " + Environment.OSVersion.Version);
            MessageAreaManager.Inst.SendMessage(1, "[INFO] Tool Version: " + fileVersion.FileVersion);
            MessageAreaManager.Inst.SendMessage(1, "[INFO] .NET        : " + Environment.Version);
            MessageAreaManager.Inst.SendMessage(1, "[INFO] Windows     : " + Environment.OSVersion.Version);
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // The native call reads the size field to know which struct version it is filling, so
            // it must be set before the call.
            osVersionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // The major.minor.build line is logged only on success; otherwise only the
            // Environment.OSVersion value logged above remains.
            if (RtlGetVersion(ref osVersionInfo) == 0)
            {
                MessageAreaManager.Inst.SendMessage(1, "[INFO] Windows     : " + osVersionInfo.MajorVersion.ToString() + "." + osVersionInfo.MinorVersion.ToString() + "." + osVersionInfo.BuildNumber.ToString());
                gLogger.log(2, "tag = " + TAG + ", variable = Windows     : " + osVersionInfo.MajorVersion.ToString() + "." + osVersionInfo.MinorVersion.ToString() + "." + osVersionInfo.BuildNumber.ToString());
            }

        }
    }
}
