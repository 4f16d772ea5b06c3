/*
 * Starts and triggers a log dump on the device and shows the dump progress text. The target handle
 * is worked out when a CONNECTED notice arrives or the page is entered. It is the local device
 * from MainWindow's device map, or, in LE multi-connection mode with a device chosen on the LEA
 * page, that device's handle id. Both buttons use that stored handle, so a later device choice
 * takes effect only after one of those refreshes.
 */
using DalvaTro.Logger;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DalvaTro.View
{
    /// <summary>
    /// Page_LogDump.xaml 的互動邏輯
    /// </summary>
    public partial class Page_LogDump : UserControl, IUiCallback
    {

        private MainWindow root = MainWindow.Current;

        private String TAG = "Page_Dump";
        private FileLogger gLogger = FileLogger.Instance;

        public static Page_LogDump dumpPage;

        /// <summary>
        /// Target of the dump commands; it equals local_handle unless multi-connection mode and a
        /// selected device redirect it.
        /// </summary>
        private int handle;
        private int local_handle;

        public Page_LogDump()
        {
            InitializeComponent();
            dumpPage = this;
            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
        }

        public void UpdateUi(MainWindow.SituationType type)
        {
            if (type == MainWindow.SituationType.CONNECTED)
            {
                String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                local_handle = root.device_map[key].handle;
                handle = local_handle;
                // In multi-connection mode, the device picked with Select on the LEA page and held
                // in MainWindow.selectConnDevice takes over; with none picked, the local handle
                // stays.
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
                gLogger.log(2, "tag = " + TAG + ", " + "notify = connected");


            }
        }

        public void registerUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = Change EXCEPTION DUMP page");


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
        }

        public void unregisterUiResultCallback()
        {
            gLogger.log(2, "tag = " + TAG + ", " + "step = Leave EXCEPTION DUMP page");
        }

        #region helper
        private void btnStartDump_Click(object sender, RoutedEventArgs e)
        {
            LibControl.StartLogDumpEx(handle);
        }

        private void btnTriggerDump_Click(object sender, RoutedEventArgs e)
        {
            LibControl.TriggerLogDumpEx(handle);
        }

        public void ProgressUpdateUI(Page_Connection.MsgInfo info)
        {

            // Progress arrives as text in extra3; it is decoded with the system default encoding,
            // and trailing NUL padding is trimmed.
            String progress = System.Text.Encoding.Default.GetString(info.extra3).Trim('\0');
            txtProgress.Text = progress;

        }
        #endregion
    }
}
