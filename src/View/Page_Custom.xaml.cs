/*
 * Lets the user read and write non-volatile entries and send raw custom commands to a connected
 * device through LibControl, with results shown in the shared message area. When the main window
 * reports CONNECTED, or when registerUiResultCallback is called, the page looks up the local
 * device by a vid/pid key and picks the handle that later button clicks use. The Local/Remote
 * radio buttons set a target byte that each read, write and custom command carries. UpdateReadNVUI
 * and UpdateCustomRaceUI show the returned bytes as hex, and UpdateWriteNVUI reports a completed
 * write.
 */
using DalvaTro.Logger;
using DalvaTro.Utility;
using DalvaTro.View;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace DalvaTro.View
{
    /// <summary>
    /// Interaction logic for Page_Custom.xaml
    /// </summary>
    public partial class Page_Custom : UserControl, IUiCallback
    {
        /// <summary>
        /// Static reference to the most recently constructed instance, set in the constructor, so
        /// other code can reach the page without holding it.
        /// </summary>
        public static Page_Custom CustomPage;
        private MainWindow root = MainWindow.Current;
        FileLogger gLogger = FileLogger.Instance;
        String TAG = "CUSTOM_UI";
        /// <summary>
        /// Handle passed to every LibControl call here; it equals local_handle unless a remote
        /// device is selected in LE multi-connection mode.
        /// </summary>
        int handle = 0;
        int local_handle = 0;
        /// <summary>
        /// Stays 0 until a radio button is checked, and is copied into the target of every read,
        /// write and custom command.
        /// </summary>
        byte device_target = 0;

        public Page_Custom()
        {
            InitializeComponent();
            CustomPage = this;
            // Registers UpdateUi under the "CUSTOM_UI" tag so the main window can notify this page
            // of connection changes.
            root.registerUpdateUiCallback(TAG, UpdateUi);            
        }
        
        public void UpdateUi(MainWindow.SituationType type)
        {
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    {
                        // The key is vid then pid, each as four uppercase hex digits, so vid
                        // 0x1234 and pid 0x00AB give "123400AB". The dictionary indexer throws if
                        // no device is mapped under that key.
                        string key = String.Format("{0:X4}{1:X4}", root.init_param.vid, root.init_param.pid);
                        LibControl.LocalDevice mapping_item = root.device_map[key];

                        local_handle = mapping_item.handle;
                        handle = local_handle;

                        // In LE multi-connection mode, commands go to the selected connected
                        // device's handle.
                        // Without a selection, and on any other connection mode, they go to the
                        // local handle.
                        if(LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                        {
                            if(root.selectConnDevice == null)
                            {
                                handle = local_handle;
                            }
                            else
                            {
                                handle = root.selectConnDevice.device_handle_id;
                            }
                        }

                        gLogger.log(2, "tag = " + TAG + ", notify = connected");

                        break;
                    }
            }

        }

        public void registerUiResultCallback()
        {            
            gLogger.log(2, "tag = " + TAG + ", step = Change DFU page");

            string key = String.Format("{0:X4}{1:X4}", root.init_param.vid, root.init_param.pid);
            LibControl.LocalDevice mapping_item = root.device_map[key];

            local_handle = mapping_item.handle;
            handle = local_handle;

            // Same handle choice as in UpdateUi; the early return only skips the remote assignment
            // and leaves the local handle in place.
            if (LibControl.GetConnectiontMode(handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice == null)
                {
                    handle = local_handle;
                    return;
                }
                handle = root.selectConnDevice.device_handle_id;
            }
        }

        public void unregisterUiResultCallback()
        {
        }

        public void UpdateReadNVUI(Page_Connection.MsgInfo info)
        {
            string read_data = "";
            // extra1 gives how many leading bytes of data3_raw are valid, and each byte becomes
            // two lowercase hex digits, so 0x0A, 0xFF give "0aff".
            for (int i = 0; i < info.extra1; i++)
            {
                read_data += info.data3_raw[i].ToString("x2");
            }
            MessageAreaManager.Inst.SendMessage(1, "CUSTOM_READ_NV: "+ read_data);
        }

        public void UpdateWriteNVUI(Page_Connection.MsgInfo info)
        {
            MessageAreaManager.Inst.SendMessage(1, "CUSTOM_WRITE_NV OK");
        }

        public void UpdateCustomRaceUI(Page_Connection.MsgInfo info)
        {
            // Stops custom command reception on the current handle before the reply is shown.
            LibControl.CustomCommandReceiverStopEx(handle);
            string data = "";
            for (int i = 0; i < info.extra1; i++)
            {
                // Uppercase hex here, unlike the lowercase NV read output, so 0x0A, 0xFF give
                // "0AFF".
                data += info.data3_raw[i].ToString("X2");
            }
            MessageAreaManager.Inst.SendMessage(1, "CUSTOM_RACE RECEIVE: " + data);
        }

        private void btnReadNv_Click(object sender, RoutedEventArgs e)
        {
            LibControl.NvSettings nv_settings = new LibControl.NvSettings();
            
            // The ID is parsed as hex, so "F0A" becomes 0x0F0A. Empty text, non-hex text or values
            // above FFFF throw; the message area reports it and nothing is sent.
            try
            {
                nv_settings.nv_id = Convert.ToUInt16(tbUserDefinedNvIdRead.Text, 16);
            }
            catch (Exception ex)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: invalid input: " + ex.Message);
                return;
            }
            nv_settings.target = device_target;
            LibControl.CustomReadNvEx(handle, nv_settings);
        }

        private void btnWriteNv_Click(object sender, RoutedEventArgs e)
        {
            LibControl.NvSettings nv_settings = new LibControl.NvSettings();

            try
            {
                nv_settings.nv_id = Convert.ToUInt16(tbUserDefinedNvIdWrite.Text, 16);
                nv_settings.target = device_target;
                byte[] data = StringToByteArray(tbUserDefinedNvData.Text);
                // The length is the parsed byte count, and the data is copied into a fixed
                // 512-byte buffer. Input longer than 512 bytes throws inside the try, so it is
                // reported and nothing is sent.
                nv_settings.nv_length = (UInt16)data.Length;
                nv_settings.data = new byte[512];
                Array.Copy(data, 0, nv_settings.data, 0, nv_settings.nv_length);
            }
            catch (Exception ex)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: invalid input: " + ex.Message);
                return;
            }
            LibControl.CustomWriteNvEx(handle, nv_settings);
        }

        private void btnSendRace_Click(object sender, RoutedEventArgs e)
        {
            LibControl.CmdSettings cmd_settings = new LibControl.CmdSettings();

            cmd_settings.target = device_target;
            try
            {
                byte[] cmd = StringToByteArray(tbUserDefinedCmdData.Text);
                cmd_settings.cmd_length = (UInt16)cmd.Length;
                // The response type is parsed as one hex byte, so "5B" becomes 0x5B. Empty or
                // invalid text is reported and nothing is sent.
                cmd_settings.resp_type = Convert.ToByte(tbUserDefinedRespType.Text, 16);
                cmd_settings.cmd = new byte[512];
                Array.Copy(cmd, 0, cmd_settings.cmd, 0, cmd_settings.cmd_length);
            }
            catch (Exception ex)
            {
                MessageAreaManager.Inst.SendMessage(1, "FAIL: invalid input: " + ex.Message);
                return;
            }
            LibControl.SendCustomCommandEx(handle, cmd_settings);
        }

        private void RadioLocalRemote_Checked(object sender, RoutedEventArgs e)
        {
            // Handles the Checked event for both radio buttons; whichever one is checked decides
            // the target byte.
            if (DeviceLocal.IsChecked == true)
            {
                device_target = (byte)LibControl.TARGET.LOCAL;
            }
            else if (DeviceRemote.IsChecked == true)
            {
                device_target = (byte)LibControl.TARGET.REMOTE;
            }
        }
        byte[] StringToByteArray(string hex)
        {

            // Parses two characters as a hex byte at each even index, so "0A1B" gives {0x0A,
            // 0x1B}. Odd-length text makes the last Substring throw, and empty text gives an empty
            // array.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
    }
}
