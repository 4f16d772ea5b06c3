/*
 * Drives a WPF firmware-update page that checks chosen package files against the connected device
 * and the selected mode, opens two SDK device handles, starts transfers and commits, and shows
 * results. Each handle is set up with its own log and result callbacks. The result callbacks only
 * copy each SDK result into a MsgInfo and queue it under a lock, with one queue per handle. Two
 * background loops, started by startMsgThread, poll those queues while isRunning is true and pass
 * each message to the UI dispatcher, where the status code sets button states, progress text,
 * messages and MainWindow flags. The buttons enable in this order: pick file(s), Request, Start,
 * then Commit once a reboot status arrives.
 */
using DalvaTro.Elements;
using DalvaTro.Logger;
using DalvaTro.Utility;
using Microsoft.Win32;
using log4net.Layout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;


namespace DalvaTro.View
{
    public partial class Page_DFU_Multi : UserControl, IUiCallback
    {
        /// <summary>
        /// Counts messages handled by the first message loop. When it reaches 300, the shared
        /// message area is cleared and the count starts again at 0.
        /// </summary>
        private int mLogCount = 0;
        /// <summary>
        /// Taken from MainWindow.Current when the page is built. Used to register this page's
        /// callbacks and to set page status and the running and cancel flags.
        /// </summary>
        private MainWindow root = MainWindow.Current;
        /// <summary>
        /// Serves both as the key UpdateUi is registered under and as the prefix of every log line
        /// from this page.
        /// </summary>
        private String TAG = "Page_DFU_Multi";
	    private FileLogger gLogger = FileLogger.Instance;

        /// <summary>
        /// Holds the status code, message id and decoded text of one SDK result, so the dispatcher
        /// lambda works on plain values instead of the SDK result object.
        /// </summary>
        public class MsgInfo
        {
            public int statusCode;
            public int msgID;
            public String msg;
        };
        /// <summary>
        /// msgQueue is filled by updateResult under mLock and drained by updateMsg. msgQueue2 pairs
        /// the same way with updateResult2, mLock2 and updateMsg2. Queue&lt;T&gt; is not
        /// thread-safe, so every enqueue and dequeue takes the matching lock.
        /// </summary>
        private Queue<MsgInfo> msgQueue = new Queue<MsgInfo>();
        private Queue<MsgInfo> msgQueue2 = new Queue<MsgInfo>();
        /// <summary>
        /// Set by the radio handler: true for single dongle, single headset and remote headset,
        /// false for the partner modes. The status handlers re-enable the partner file button only
        /// when this is false.
        /// </summary>
        private bool isSingle = true;
        /// <summary>
        /// Keyed by the vid and pid as two four-digit hex strings joined together. Only the first
        /// handle stored for a key is kept; a later successful init with the same vid and pid
        /// leaves the earlier entry in place.
        /// </summary>
        private Dictionary<string, LibControl.LocalDevice> device_map = new Dictionary<string, LibControl.LocalDevice>();




        /// <summary>
        /// Holds the Device0 result delegate passed to the SDK in InitParam, so the page still
        /// references it after RequestDfu_Click returns. render2 does the same for Device1.
        /// </summary>
        private static LibControl.SDK_ApiResultCallback render;
        private LibControl.SDK_LogCallback printlog;
        FileLogger2 gLogger2 = FileLogger2.Instance;

        private static LibControl.SDK_ApiResultCallback render2;
        private LibControl.SDK_LogCallback printlog2;

        /// <summary>
        /// mLock guards msgQueue and mLock2 guards msgQueue2. Each lock is shared by one SDK
        /// callback and one polling loop.
        /// </summary>
        private Object mLock = new System.Object();
        private Object mLock2 = new System.Object();
        private Thread mMsgProcessThread = null;
        private Thread mMsgProcessThread2 = null;
        /// <summary>
        /// Both polling loops read this flag on every pass. startMsgThread sets it to true before
        /// starting them, and stopMsgThread clears it.
        /// </summary>
        private bool isRunning = false;

        /// <summary>
        /// The reconnect dialog currently shown, or null. openReconnectWindow replaces it and
        /// closeReconnectWindow closes it.
        /// </summary>
        private CloseForm _formReconnect = null;


#region APP
        /// <summary>
        /// Registers UpdateUi under TAG and CancelDfu with MainWindow, starts both message loops,
        /// and selects Dual as the default mode.
        /// </summary>
        public Page_DFU_Multi()
        {
            InitializeComponent();

            root.registerUpdateUiCallback(TAG, new MainWindow.UpdateUiCallback(UpdateUi));
            root.registerCancelDfuCallback(new MainWindow.CancelDfuCallback(CancelDfu));

            startMsgThread();

            RadioDual.IsChecked = true;
        }

        /// <summary>
        /// Handles connection changes sent by MainWindow. CONNECTED resets the page so only the
        /// file and Request buttons are active, clears both paths, and restarts the loops.
        /// Restarting stops any running loops and clears both queues, so results from before the
        /// reconnect are dropped. DISCONNECTED only stops the loops; any other situation is
        /// ignored.
        /// </summary>
        public void UpdateUi(MainWindow.SituationType type)
        {
            switch (type)
            {
                case MainWindow.SituationType.CONNECTED:
                    btnOpenFile.IsEnabled = true;
                    btnOpenPartnerFile.IsEnabled = true;
                    btnRequest.IsEnabled = true;
                    btnStartDFU.IsEnabled = false;
                    btnCommit.IsEnabled = false;
                    btnStop.IsEnabled = false;

                    // Goes back to Dual mode on every connect, along with the cleared paths below,
                    // so a new session starts from the same state as a freshly built page.
                    RadioDual.IsChecked = true;
                    txtFilename.Text = "";
                    txtPartnerFilename.Text = "";

                    gLogger.log(Constants.INFO, "tag = " + TAG + ", notify = CONNECTED");

                    startMsgThread();
                    break;
                case MainWindow.SituationType.DISCONNECTED:
                    stopMsgThread();
                    break;
            }
        }

        /// <summary>
        /// Only logs that the DFU page was entered; no callbacks are registered here.
        /// </summary>
        public void registerUiResultCallback()
        {
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = Change DFU page");
        }

        /// <summary>
        /// Only logs that the DFU page was left; nothing is unregistered here.
        /// </summary>
        public void unregisterUiResultCallback()
        {
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = Leave DFU page");
        }
#endregion

        /// <summary>
        /// Decodes a fixed-size, NUL-padded byte field as UTF-8. If there is no NUL, or the first
        /// NUL is at or after size, size bytes are decoded. If the first NUL is inside the field,
        /// bytes up to it are decoded. Example: size 16 with the first NUL at index 5 gives the
        /// first 5 bytes as text. A NUL at index 0 matches neither branch, so the result is "".
        /// </summary>
        private string byteArrToString(byte[] arr, int size)
        {
            string out_string = "";
            int index = Array.IndexOf(arr, (byte)0);
            if (-1 == index || index >= size)
            {
                out_string = Encoding.UTF8.GetString(arr, 0, size);
            }
            else if (0 < index && index < size)
            {
                out_string = Encoding.UTF8.GetString(arr, 0, index);
            }
            return out_string;
        }

        /// <summary>
        /// Lets the user pick the agent package and checks it before Request is allowed. The SDK
        /// reads the package type and info fields, and the version, product type and IC name are
        /// shown. The IC name is parsed into a product category, and the connected device's
        /// category is read from the SDK. The device and package are then checked against the
        /// selected mode. On a mismatch one message box is shown, Start and Commit are disabled,
        /// and the method returns. On success the path is logged and Request is enabled once the
        /// files the mode needs are chosen.
        /// </summary>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";
            
            if (openFileDialog1.ShowDialog() == true)
            {
                // The path is written before any check, so a rejected file still shows in the text
                // box. Later path checks and StartDfu_Click read this text.
                txtFilename.Text = openFileDialog1.FileName;                

                LibControl.FotaPackageInformation fwpkg_info = new LibControl.FotaPackageInformation();
                // The package type is the SDK's return value cast to the enum. fwpkg_info receives
                // the name, category and version fields used below.
                GardavexFotaPackageType local_pkgtype = (GardavexFotaPackageType)LibControl.getDfuBinPackageInfo(txtFilename.Text, out fwpkg_info);

                GardavexProductCategory local_device_id = (GardavexProductCategory)LibControl.getProductCategory();

                string out_product_type = byteArrToString(fwpkg_info.fw_name, Constants.FW_NAME_STRING_SIZE);
                string out_ic_name = byteArrToString(fwpkg_info.product_category, Constants.MAX_INFORMATION_SIZE);
                string out_version = byteArrToString(fwpkg_info.version, Constants.VERSION_SIZE);
                    
                txtBinVersion.Text = out_version;
                txtBinProductType.Text = out_product_type;
                txtBinIcName.Text = out_ic_name;

                GardavexProductCategory local_ic_id = GardavexProductCategory.UNKNOWN;
                try
                {
                    // Case-insensitive parse, so a name like "ab1568_dual_chip" matches
                    // AB1568_dual_chip. A name that is not in the enum, or an empty string, throws
                    // and is replaced by UNKNOWN. A numeric string parses to that number even if
                    // no member has it.
                    local_ic_id = (GardavexProductCategory)Enum.Parse(typeof(GardavexProductCategory), out_ic_name, true);
                }
                catch (System.Exception ex)
                {
                    gLogger.log(Constants.ERROR, "tag = " + TAG + ", step = OpenFile_Click, " + ex.Message);
                    local_ic_id = GardavexProductCategory.UNKNOWN;
                }

                switch (local_pkgtype)
                {
                    // An unknown package stops here, before any mode check. btnRequest keeps
                    // whatever state it had.
                    case GardavexFotaPackageType.UNKNOWN:
                        System.Windows.MessageBox.Show("Unknown DFU package bin file");
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    default:
                        break;
                    
                }

                //Mapping pkgType with specific mode
                //Radio dongle
                if (RadioSingleDongle.IsChecked == true)
                {
                    // Single Dongle needs one of the three dongle categories connected and a
                    // DONGLE package. The device test runs first, so a wrong device with a wrong
                    // file shows only the device message.
                    if (!((local_device_id == GardavexProductCategory.AB1565_ULL1_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_DUAL_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_LEA_DONGLE) &&
                          local_pkgtype == GardavexFotaPackageType.DONGLE))
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_DUAL_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)
                        {
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        }
                        else if (local_pkgtype != GardavexFotaPackageType.DONGLE)
                        {
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        }
                        // Leaves Open File usable so another package can be picked. Request is
                        // left unchanged, so it may still be enabled from an earlier valid pick.
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                //Radio headset
                else if (RadioSingleHeadset.IsChecked == true)
                {
                    // Single Headset needs a HEADSET device and a HEADSET package.
                    if (local_device_id != GardavexProductCategory.HEADSET || local_pkgtype != GardavexFotaPackageType.HEADSET)
                    {
                        // Same order as the other modes: a wrong device is reported before a wrong
                        // package.
                        if (local_device_id != GardavexProductCategory.HEADSET)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_pkgtype != GardavexFotaPackageType.HEADSET)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }    
                }
                else if (RadioRemoteHeadset.IsChecked == true)
                {
                    // Remote Headset needs a dongle connected and a HEADSET package.
                    if (!((local_device_id == GardavexProductCategory.AB1565_ULL1_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_DUAL_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_LEA_DONGLE) &&
                          local_pkgtype == GardavexFotaPackageType.HEADSET))
                    {
                        // The device test is repeated to decide which message to show: a
                        // non-dongle device gives the device message, otherwise the package type
                        // was wrong.
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_DUAL_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)
                        {
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        }
                        else if (local_pkgtype != GardavexFotaPackageType.HEADSET)
                        {
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        }
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }                    
                }
                else if (RadioDual.IsChecked == true)
                {
                    // Dual mode tests the IC name parsed from the package, not the package type.
                    // The agent package must name AB1568_dual_chip, and the connected device must
                    // report that same category.
                    if (local_device_id != GardavexProductCategory.AB1568_dual_chip ||
                        local_ic_id != GardavexProductCategory.AB1568_dual_chip)
                    {
                        if (local_device_id != GardavexProductCategory.AB1568_dual_chip)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_ic_id != GardavexProductCategory.AB1568_dual_chip)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                else if (RadioRemoteDual.IsChecked == true)
                {
                    // Remote Dual needs a dongle connected and an agent package whose IC name is
                    // AB1568_dual_chip, the same package rule as local Dual.
                    if (!((local_device_id == GardavexProductCategory.AB1565_ULL1_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_DUAL_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_LEA_DONGLE) &&
                          local_ic_id == GardavexProductCategory.AB1568_dual_chip))
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_DUAL_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)                            
                        {
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        }
                        else if (local_ic_id != GardavexProductCategory.AB1568_dual_chip)
                        {
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        }
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                else if (RadioTWS.IsChecked == true)
                {
                    // TWS requires the AB1565 ULL1 dongle connected and an EARBUDS package.
                    if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE ||
                        local_pkgtype != GardavexFotaPackageType.EARBUDS)
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_pkgtype != GardavexFotaPackageType.EARBUDS)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                else if (RadioLEA_TWS.IsChecked == true)
                {
                    // LEA TWS uses the TWS rule, but requires the LEA dongle instead of the ULL1
                    // dongle.
                    if (local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE ||
                        local_pkgtype != GardavexFotaPackageType.EARBUDS)
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_pkgtype != GardavexFotaPackageType.EARBUDS)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }

                // Reached only when the package passed the check for the selected mode, or when no
                // mode radio is checked.
                MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + txtFilename.Text);
                
                // Single, single headset and remote headset modes need only the agent file. The
                // other modes also need a partner path, so Request turns on after whichever of the
                // two files is picked second.
                if (RadioSingleDongle.IsChecked == true || RadioSingleHeadset.IsChecked == true || RadioRemoteHeadset.IsChecked == true)
                {
                    if (txtFilename.Text != "")
                    {
                        btnRequest.IsEnabled = true;
                    }
                }
                else
                {
                    //Partner mode, so wait partner's bin file path
                    if (txtPartnerFilename.Text != "" && txtFilename.Text != "")
                    {
                        btnRequest.IsEnabled = true;
                    }
                }
            }
            
            // Also runs when the dialog is cancelled. The prompt appears only if no agent path has
            // been set yet; an earlier path, even a rejected one, suppresses it.
            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
                return;
            }
        }

        /// <summary>
        /// Partner-file counterpart of OpenFile_Click. It fills the P fields and runs the same
        /// package-type and device checks. There are branches only for Dual, Remote Dual, TWS and
        /// LEA TWS. In the single modes the partner button is disabled by the radio handler, and if
        /// none of these radios is checked no mode check runs.
        /// </summary>
        private void OpenPartnerFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";

            if (openFileDialog1.ShowDialog() == true)
            {
                txtPartnerFilename.Text = openFileDialog1.FileName;

                LibControl.FotaPackageInformation fwpkg_info = new LibControl.FotaPackageInformation();
                // Reads from the partner path just written above, so a rejected partner file also
                // stays in its text box.
                GardavexFotaPackageType local_pkgtype = (GardavexFotaPackageType)LibControl.getDfuBinPackageInfo(txtPartnerFilename.Text, out fwpkg_info);

                GardavexProductCategory local_device_id = (GardavexProductCategory)LibControl.getProductCategory();

                string out_product_type = byteArrToString(fwpkg_info.fw_name, Constants.FW_NAME_STRING_SIZE);
                string out_ic_name = byteArrToString(fwpkg_info.product_category, Constants.MAX_INFORMATION_SIZE);
                string out_version = byteArrToString(fwpkg_info.version, Constants.VERSION_SIZE);

                txtBinVersionP.Text = out_version;
                txtBinProductTypeP.Text = out_product_type;
                txtBinIcNameP.Text = out_ic_name;

                GardavexProductCategory local_ic_id = GardavexProductCategory.UNKNOWN;
                try
                {
                    local_ic_id = (GardavexProductCategory)Enum.Parse(typeof(GardavexProductCategory), out_ic_name, true);
                }
                catch (System.Exception ex)
                {
                    gLogger.log(Constants.ERROR, "tag = " + TAG + ", step = OpenPartnerFile_Click, " + ex.Message);
                    local_ic_id = GardavexProductCategory.UNKNOWN;
                }

                switch (local_pkgtype)
                {
                    case GardavexFotaPackageType.UNKNOWN:
                        System.Windows.MessageBox.Show("Unknown DFU package bin file");
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    default:
                        break;
                }
                //Mapping pkgType with specific mode
                //Dual
                if (RadioDual.IsChecked == true)
                {
                    // The partner side of Dual expects a package whose IC name is
                    // AB1565_dual_chip, while the agent side expects AB1568_dual_chip. The
                    // connected device must still be AB1568_dual_chip.
                    if (local_device_id != GardavexProductCategory.AB1568_dual_chip ||
                        local_ic_id != GardavexProductCategory.AB1565_dual_chip)
                    {
                        if (local_device_id != GardavexProductCategory.AB1568_dual_chip)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_ic_id != GardavexProductCategory.AB1565_dual_chip)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenPartnerFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                //Remote dual
                else if (RadioRemoteDual.IsChecked == true)
                {
                    // Remote Dual partner: any of the three dongles connected, with the partner
                    // package IC name AB1565_dual_chip.
                    if (!((local_device_id == GardavexProductCategory.AB1565_ULL1_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_DUAL_DONGLE ||
                           local_device_id == GardavexProductCategory.AB1565_LEA_DONGLE) &&
                          local_ic_id == GardavexProductCategory.AB1565_dual_chip))
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_DUAL_DONGLE &&
                            local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)
                        {
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        }
                        else if (local_ic_id != GardavexProductCategory.AB1565_dual_chip)
                        {
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        }
                        btnOpenPartnerFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                //TWS
                else if (RadioTWS.IsChecked == true)
                {
                    // TWS partner uses the same rule as the TWS agent: the ULL1 dongle connected
                    // and an EARBUDS package.
                    if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE ||
                    local_pkgtype != GardavexFotaPackageType.EARBUDS)
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_ULL1_DONGLE)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_pkgtype != GardavexFotaPackageType.EARBUDS)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenPartnerFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                //LEA TWS
                else if (RadioLEA_TWS.IsChecked == true)
                {
                    // LEA TWS partner: the LEA dongle connected and an EARBUDS package.
                    if (local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE ||
                        local_pkgtype != GardavexFotaPackageType.EARBUDS)
                    {
                        if (local_device_id != GardavexProductCategory.AB1565_LEA_DONGLE)
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                        else if (local_pkgtype != GardavexFotaPackageType.EARBUDS)
                            System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                        btnOpenPartnerFile.IsEnabled = true;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;
                        return;
                    }
                }
                MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + txtPartnerFilename.Text);

                // Request is enabled only if the agent path is already set, so picking the partner
                // first leaves it off until OpenFile_Click succeeds.
                if (txtPartnerFilename.Text != "" && txtFilename.Text != "")
                {
                    btnRequest.IsEnabled = true;
                }
            }
            // As in OpenFile_Click, this prompt appears only when no partner path has ever been
            // set, including after a cancelled dialog.
            if (string.IsNullOrEmpty(txtPartnerFilename.Text))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
                return;
            }
        }

        /// <summary>
        /// Opens the Device0 handle. It sets up the Device0 file logger, stores the log and result
        /// delegates in fields, and fills InitParam with vid, pid, device types and the callbacks.
        /// It then calls the SDK init. A return of -1 logs a failure message and leaves Start
        /// disabled. Any other value is recorded in device_map and enables Start.
        /// </summary>
        private void RequestDfu_Click(object sender, RoutedEventArgs e)
        {
            gLogger.initFileLogger("./ThirdPartyLib/log4net.config", "Device0", true);
            printlog = gLogger.log;
            render = updateResult;



            // The constructor values are placeholders; every field the SDK needs is set on the
            // following lines. This handle uses device types 0 and 0, while Open_LM_Click uses 2
            // and 5.
            LibControl.InitParam para = new LibControl.InitParam(-1, -1, -1, -1, null, null);
            para.vid = 0x0E8D;
            para.pid = 0x0809;
            para.conn_dev_type = 0;
            para.target_dev_type = 0;
            para.log_cb = printlog;
            para.result_cb = render;

            int handle = -1;
            handle = LibControl.InitializeGardavexSDKEx(para);
            if (handle == -1)
            {
                MessageAreaManager.Inst.SendMessage(1, "[Device0] Unable to open vid: 0x" + para.vid.ToString("X4") + ", pid: 0x" + para.pid.ToString("X4"));
                return;
            }
            // For vid 0x0E8D and pid 0x0809 the key is "0E8D0809". Device1 uses pid 0x0808, so its
            // key is "0E8D0808" and both handles can be stored in the map.
            String key = (para.vid.ToString("X4") + para.pid.ToString("X4"));
            if (!device_map.ContainsKey(key))
            {
                LibControl.LocalDevice dev = new LibControl.LocalDevice();
                // Narrowed to short to fit the LocalDevice field, so only handle values that fit
                // in a short keep their value in the map.
                dev.handle = (short)handle;
                device_map.Add(key, dev);
            }

            btnStartDFU.IsEnabled = true;
        }

        /// <summary>
        /// Starts the transfer on the Device0 handle. The handle is looked up again from the SDK by
        /// vid and pid, not read from device_map. A negative handle skips every SDK call, but the
        /// buttons below still switch to the running state. Both paths are passed; in single modes
        /// the partner path is the empty text the radio handler left.
        /// </summary>
        private void StartDfu_Click(object sender, RoutedEventArgs e)
        {
            LibControl.InitParam para = new LibControl.InitParam(-1, -1, -1, -1, null, null);
            para.vid = 0x0E8D;
            para.pid = 0x0809;
            int dev_hdl = LibControl.GetDeviceHandleEx(para);
            if (dev_hdl >= 0)
            {
                LibControl.SetBatteryLevelEx(dev_hdl, 20);
                LibControl.SetDfuAgentFilepathEx(dev_hdl, txtFilename.Text);
                LibControl.SetDfuPartnerFilepathEx(dev_hdl, txtPartnerFilename.Text);
                LibControl.StartDataTransferEx(dev_hdl);
            }

            btnOpenFile.IsEnabled = false;
            btnOpenPartnerFile.IsEnabled = false;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnStop.IsEnabled = true;

            // Reset to 0 here; later values come from STATUS_TX_PROGRESS results handled by
            // updateMsg.
            txtProgress.Text = "0";
        }

        /// <summary>
        /// Disables every DFU button, leaving the page to re-enable them when a status result
        /// (DFU_SUCCESS, FAIL, DISCONNECT or CANCEL) arrives.
        /// </summary>
        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same vid and pid as RequestDfu_Click, so it commits on the Device0 handle.
            int dev_hdl = LibControl.GetDeviceHandleEx(new LibControl.InitParam(-1, -1, -1, -1, null, null) { vid = 0x0E8D, pid = 0x0809 });
            LibControl.ApplyNewFirmwareEx(dev_hdl, 20);

            btnOpenFile.IsEnabled = false;
            btnOpenPartnerFile.IsEnabled = false;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnStop.IsEnabled = false;
        }

        /// <summary>
        /// Stops the transfer with a call that takes no handle. Open File is re-enabled, and the
        /// partner file button only in partner modes. Start and Commit are disabled. Stop and
        /// Request keep their current state.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            LibControl.StopDataTransfer();

            btnOpenFile.IsEnabled = true;
            btnOpenPartnerFile.IsEnabled = !isSingle;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
        }

        /// <summary>
        /// Called by MainWindow through the registered cancel callback. It stops the transfer like
        /// Stop_Click but changes no buttons; the page changes only if a STATUS_CANCEL result
        /// arrives later.
        /// </summary>
        public void CancelDfu()
        {
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = CancelDfu");
            LibControl.StopDataTransfer();
        }

        /// <summary>
        /// Device1 counterpart of RequestDfu_Click. It uses its own logger instance and pid 0x0808,
        /// and routes results to updateResult2 and msgQueue2. It enables no button on success.
        /// </summary>
        private void Open_LM_Click(object sender, RoutedEventArgs e)
        {
            gLogger2.initFileLogger("./ThirdPartyLib/log4net.config", "Device1", true);


            // Stored in fields so the delegates placed in InitParam stay referenced by the page
            // after this handler returns.
            printlog2 = gLogger2.log;
            render2 = updateResult2;



            LibControl.InitParam para = new LibControl.InitParam(-1, -1, -1, -1, null, null);
            para.vid = 0x0E8D;
            para.pid = 0x0808;
            para.conn_dev_type = 2;
            para.target_dev_type = 5;
            para.log_cb = printlog2;
            para.result_cb = render2;
            int handle = -1;
            handle = LibControl.InitializeGardavexSDKEx(para);
            if (handle == -1)
            {
                MessageAreaManager.Inst.SendMessage(1, "[Device1] Unable to open vid: 0x" + para.vid.ToString("X4") + ", pid: 0x" + para.pid.ToString("X4"));
                return;
            }
            String key = (para.vid.ToString("X4") + para.pid.ToString("X4"));
            if (!device_map.ContainsKey(key))
            {
                LibControl.LocalDevice dev = new LibControl.LocalDevice();
                dev.handle = (short)handle;
                device_map.Add(key, dev);
            }
        }

        private void Program_Commit_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the Device1 handle by its vid and pid and commits on it. Program Commit is
            // then disabled until the next STATUS_REBOOT from this handle.
            int dev_hdl = LibControl.GetDeviceHandleEx(new LibControl.InitParam(-1, -1, -1, -1, null, null) { vid = 0x0E8D, pid = 0x0808 });
            LibControl.ApplyNewFirmwareEx(dev_hdl, 20);
            btnProgramCommit.IsEnabled = false;
        }

        /// <summary>
        /// Starts a Device1 transfer. It passes one fixed package path for both agent and partner,
        /// not the paths in the text boxes. Program Commit is disabled first. Program itself is
        /// re-enabled only by the FAIL, DISCONNECT or DFU_SUCCESS handling in updateMsg2.
        /// </summary>
        private void Program_Click(object sender, RoutedEventArgs e)
        {
            btnProgramCommit.IsEnabled = false;

            int dev_hdl = LibControl.GetDeviceHandleEx(new LibControl.InitParam(-1, -1, -1, -1, null, null) { vid = 0x0E8D, pid = 0x0808 });
            if (dev_hdl >= 0)
            {

                LibControl.SetBatteryLevelEx(dev_hdl, 20);
                LibControl.SetDfuAgentFilepathEx(dev_hdl, "D:\\Test_Bin\\1565\\1210\\earbuds_fota_bin_1210.bin");
                LibControl.SetDfuPartnerFilepathEx(dev_hdl, "D:\\Test_Bin\\1565\\1210\\earbuds_fota_bin_1210.bin");
                LibControl.StartDataTransferEx(dev_hdl);
            }
            btnProgramLM.IsEnabled = false;
        }

        /// <summary>
        /// Device1 result callback, run on whatever thread the SDK uses. It decodes extra3 with the
        /// system default code page and trims NUL padding from both ends. Only the lock and Enqueue
        /// touch shared state, so the callback returns quickly.
        /// </summary>
        private void updateResult2(LibControl.Result result)
        {
            lock (mLock2)
            {
                MsgInfo msg = new MsgInfo();
                msg.statusCode = result.statusCode;
                msg.msgID = result.msgID;
                msg.msg = Encoding.Default.GetString(result.extra3).Trim('\0');
                msgQueue2.Enqueue(msg);
            }
        }

        /// <summary>
        /// Device0 result callback. It works like updateResult2 but feeds msgQueue under mLock,
        /// which updateMsg drains.
        /// </summary>
        private void updateResult(LibControl.Result result)
        {
            lock (mLock)
            {
                MsgInfo msg = new MsgInfo();
                msg.statusCode = result.statusCode;
                msg.msgID = result.msgID;
                msg.msg = Encoding.Default.GetString(result.extra3).Trim('\0');
                msgQueue.Enqueue(msg);
            }
        }

        /// <summary>
        /// Shared handler for the mode radios. It returns while btnOpenPartnerFile is still null,
        /// which happens if the event fires before the named controls are assigned. Otherwise it
        /// clears both paths and all shown package fields, so a file checked under one mode cannot
        /// be used under another. It then tells the SDK the target device for the checked mode and
        /// sets isSingle.
        /// </summary>
        private void RadioSingleRemote_Checked(object sender, RoutedEventArgs e)
        {
            if (btnOpenPartnerFile == null)
            {
                return;
            }

            btnOpenPartnerFile.IsEnabled = true;
            txtPartnerFilename.IsEnabled = true;

            txtPartnerFilename.Text = "";
            txtFilename.Text = "";

            txtBinVersion.Text = "";
            txtBinProductType.Text = "";
            txtBinIcName.Text = "";

            txtBinVersionP.Text = "";
            txtBinProductTypeP.Text = "";
            txtBinIcNameP.Text = "";

            if (RadioSingleDongle.IsChecked == true || RadioSingleHeadset.IsChecked == true)
            {
                // Single Dongle and Single Headset both target the agent, and the partner file
                // controls are disabled.
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_AGENT);

                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;

                txtPartnerFilename.Text = "";

                isSingle = true;
            }
            else if (RadioRemoteHeadset.IsChecked == true)
            {
                // Remote Headset targets the partner side, yet it still counts as a single-file
                // mode. Only the agent path is used, and it is checked against a HEADSET package
                // with a dongle connected.
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_PARTNER);

                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;

                txtPartnerFilename.Text = "";

                isSingle = true;
            }
            else if (RadioDual.IsChecked == true)
            {
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_DUAL_CHIP);

                isSingle = false;
            }
            else if (RadioTWS.IsChecked == true)
            {
                // TWS and LEA TWS set the same target; they differ only in which dongle
                // OpenFile_Click and OpenPartnerFile_Click require.
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_EARBUD_BOTH);

                isSingle = false;
            }
            else if (RadioLEA_TWS.IsChecked == true)
            {
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_EARBUD_BOTH);

                isSingle = false;
            }
            else if (RadioRemoteDual.IsChecked == true)
            {
                LibControl.setTargetDevice((int)RfuTargetDevice.RFU_TARGET_MODE_REMOTE);

                isSingle = false;
            }
        }

        /// <summary>
        /// Restarts the two polling loops. Any running loops are stopped first, so at most one pair
        /// is started from here. Both queues are cleared before isRunning is set, because the loops
        /// exit as soon as they see it false.
        /// </summary>
        private void startMsgThread()
        {
            // kill thread just in case.
            stopMsgThread();

            msgQueue.Clear();
            msgQueue2.Clear();
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = startMsgThread");
            isRunning = true;
            mMsgProcessThread = new Thread(updateMsg);
            mMsgProcessThread.Start();


            mMsgProcessThread2 = new Thread(updateMsg2);
            mMsgProcessThread2.Start();
        }

        /// <summary>
        /// Clears isRunning, then aborts and waits up to one second for each loop thread. The
        /// second thread is stopped only inside the check on the first. Any exception is logged
        /// with its stack trace instead of thrown. Only the first thread field is reset to null;
        /// the second is replaced on the next start.
        /// </summary>
        private void stopMsgThread()
        {
            try
            {
                if (mMsgProcessThread != null)
                {
                    lock (mMsgProcessThread)
                    {
                        if (mMsgProcessThread != null)
                        {
                            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = stopRxThread");
                            isRunning = false;
                            mMsgProcessThread.Abort();
                            mMsgProcessThread.Join(1000);


                            mMsgProcessThread2.Abort();
                            mMsgProcessThread2.Join(1000);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                gLogger.log(Constants.ERROR, "tag = " + TAG + ", " + e.StackTrace);
            }

            mMsgProcessThread = null;
        }

        /// <summary>
        /// Device0 polling loop on a background thread. It checks Count without the lock, but only
        /// this loop removes items, so a non-zero count still holds at the Dequeue. Each message
        /// goes to the UI dispatcher at Background priority. The lambda runs on the UI thread,
        /// which is why it can touch controls. Status codes without a case only add to the log
        /// count.
        /// </summary>
        private void updateMsg()
        {
            while (isRunning)
            {
                if (msgQueue.Count != 0)
                {
                    MsgInfo msg;
                    lock (mLock)
                    {
                        msg = msgQueue.Dequeue();
                    }
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                    switch (msg.statusCode)
                    {
                        // The only place btnCommit is enabled, so Commit_Click becomes usable only
                        // after the Device0 handle reports a reboot.
                        case (int)StatusCode.STATUS_REBOOT:
                            {
                                MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg.msg);
                                btnCommit.IsEnabled = true;
                                btnStartDFU.IsEnabled = false;
                                gLogger.log(Constants.INFO, "tag = " + TAG + ", status = STATUS_REBOOT");
                                break;
                            }
                        // Request is re-enabled so the handle can be set up again. Start and
                        // Commit are turned off until then.
                        case (int)StatusCode.STATUS_FAIL:
                        case (int)StatusCode.STATUS_DISCONNECT:
                            {
                                MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode = " + msg.statusCode + ", message= " + msg.msg);
                                btnOpenFile.IsEnabled = true;
                                if (!isSingle)
                                {
                                    btnOpenPartnerFile.IsEnabled = true;
                                }
                                btnRequest.IsEnabled = true;
                                btnStartDFU.IsEnabled = false;
                                btnCommit.IsEnabled = false;

                                // In the modes that go through a remote link, a FAIL or DISCONNECT
                                // with the SPP connection error msgID or 0 is reported as a lost
                                // SPP link.
                                if (RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true || RadioRemoteDual.IsChecked == true)
                                {
                                    // A msgID of 0 counts as a lost SPP link as well as the named
                                    // SPP error id, but only in the four remote modes.
                                    if (msg.msgID.Equals((int)SPP_COMMAND_ID.NOTIFY_DFU_SPP_CONNECTION_ERROR) ||
                                        msg.msgID.Equals(0))
                                    {
                                        System.Windows.MessageBox.Show("SPP is disconnected, please reconnect device with dongle.");
                                    }
                                }

                                // Failure, like DFU_SUCCESS, re-enables the stress test page and
                                // clears the running flag in MainWindow.
                                root.setPagesStatusByHeader("DFU STRESS TEST", true);
                                root.setDfuRunningFlag(false);
                                break;
                            }
                        case (int)StatusCode.STATUS_DFU_SUCCESS:
                            {
                                // After success Start stays enabled as well as Request, so another
                                // transfer can begin on the existing handle.
                                btnCommit.IsEnabled = false;
                                btnRequest.IsEnabled = true;
                                btnStartDFU.IsEnabled = true;
                                btnOpenFile.IsEnabled = true;
                                if (!isSingle)
                                {
                                    btnOpenPartnerFile.IsEnabled = true;
                                }

                                root.setPagesStatusByHeader("DFU STRESS TEST", true);
                                root.setDfuRunningFlag(false);

                                // Closes any reconnect dialog opened by an earlier warning; the
                                // flag passed is not read by closeReconnectWindow.
                                closeReconnectWindow(false);

                                MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);

                                break;
                            }
                        case (int)StatusCode.STATUS_CANCEL:
                            {
                                // Unlike DFU_SUCCESS, Start is left as it was. Instead of clearing
                                // the running flag, this sets MainWindow's cancel flag.
                                btnCommit.IsEnabled = false;
                                btnRequest.IsEnabled = true;
                                btnOpenFile.IsEnabled = true;
                                if (!isSingle)
                                {
                                    btnOpenPartnerFile.IsEnabled = true;
                                }

                                MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);
                                root.setDfuCancelFlag(true);
                                break;
                            }
                        case (int)StatusCode.STATUS_WARNING:
                            {
                                // The FW version and FW info msgIDs carry a firmware version string,
                                // which is shown in the FW Version box.
                                if (msg.msgID.Equals((int)Sdk_actionFlag.GET_FW_VERSION) || msg.msgID.Equals((int)Sdk_actionFlag.GET_FW_INFO))
                                {
                                    txtFwVersion.Text = msg.msg;
                                }
                                // In the remote modes, a warning with msgID 0 carries a number as
                                // text. Convert.ToByte parses it as decimal, so "1" opens the
                                // modal reconnect dialog and "0" does nothing. Text that is not a
                                // number in byte range throws inside this lambda.
                                if (msg.msgID.Equals(0))
                                {
                                    if (RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true || RadioRemoteDual.IsChecked == true)
                                    {
                                        if (Convert.ToByte(msg.msg) == 1)
                                        {
                                            openReconnectWindow();
                                        }
                                    }
                                }
                                // An authentication timeout disables Stop. Other buttons wait for
                                // a later status.
                                if (msg.msgID.Equals((int)StatusExtra.SYS_TIMEOUT_AUTH))
                                {
                                    btnStop.IsEnabled = false; 
                                }
                                MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);

                                break;
                            }
                        case (int)StatusCode.STATUS_RESET:
                            {
                                MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);
                                break;
                            }
                        case (int)StatusCode.STATUS_TX_PROGRESS:
                            {
                                // Only the progress msgID updates the progress box. Other
                                // TX_PROGRESS results are written to the message area.
                                if (msg.msgID.Equals((int)StatusExtra.STATUS_EXTRA_TX_PROGRESS))
                                {
                                    txtProgress.Text = msg.msg;
                                }
                                else
                                {
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg.msg);
                                }
                                break;
                            }
                    }
                
                // Counted on the UI thread inside the lambda, so every handled message counts,
                // whatever its status. For example, the 300th message clears message area 1 and
                // resets the count to 0.
                mLogCount++;
                if (mLogCount == 300)
                {
                    mLogCount = 0;
                    MessageAreaManager.Inst.CleanMessage(1);
                }
                    }));
                }
            }
        }

        /// <summary>
        /// Device1 polling loop. It mirrors updateMsg, except that REBOOT enables Program Commit,
        /// and FAIL, DISCONNECT and DFU_SUCCESS re-enable Program. Progress text goes to
        /// txtLMFilename, and there is no 300-message clear of the message area.
        /// </summary>
        private void updateMsg2()
        {
            while (isRunning)
            {
                if (msgQueue2.Count != 0)
                {
                    MsgInfo msg;
                    lock (mLock2)
                    {
                        msg = msgQueue2.Dequeue();
                    }
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        switch (msg.statusCode)
                        {
                            case (int)StatusCode.STATUS_REBOOT:
                                {
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg.msg);
                                    // Also disables btnStartDFU, which belongs to the Device0
                                    // flow, so a Device1 reboot affects both panels.
                                    btnProgramCommit.IsEnabled = true;
                                    btnStartDFU.IsEnabled = false;
                                    gLogger.log(Constants.INFO, "tag = " + TAG + ", status = STATUS_REBOOT");
                                    break;
                                }
                            case (int)StatusCode.STATUS_FAIL:
                            case (int)StatusCode.STATUS_DISCONNECT:
                                {
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode = " + msg.statusCode + ", message= " + msg.msg);
                                    btnOpenFile.IsEnabled = true;
                                    if (!isSingle)
                                    {
                                        btnOpenPartnerFile.IsEnabled = true;
                                    }

                                    // Program is re-enabled and Program Commit disabled, so a
                                    // failed Device1 run can be started again with Program_Click.
                                    btnProgramLM.IsEnabled = true;
                                    btnProgramCommit.IsEnabled = false;

                                    if (RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true || RadioRemoteDual.IsChecked == true)
                                    {
                                        if (msg.msgID.Equals((int)SPP_COMMAND_ID.NOTIFY_DFU_SPP_CONNECTION_ERROR) ||
                                            msg.msgID.Equals(0))
                                        {
                                            System.Windows.MessageBox.Show("SPP is disconnected, please reconnect device with dongle.");
                                        }
                                    }

                                    root.setPagesStatusByHeader("DFU STRESS TEST", true);
                                    root.setDfuRunningFlag(false);
                                    break;
                                }
                            case (int)StatusCode.STATUS_DFU_SUCCESS:
                                {
                                    btnProgramCommit.IsEnabled = false;
                                    // Program is turned back on for another Device1 run.
                                    // btnRequest is not touched here, unlike the Device0 success
                                    // case.
                                    btnProgramLM.IsEnabled = true;
                                    btnOpenFile.IsEnabled = true;
                                    if (!isSingle)
                                    {
                                        btnOpenPartnerFile.IsEnabled = true;
                                    }

                                    root.setPagesStatusByHeader("DFU STRESS TEST", true);
                                    root.setDfuRunningFlag(false);

                                    closeReconnectWindow(false);

                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);

                                    break;
                                }
                            case (int)StatusCode.STATUS_CANCEL:
                                {
                                    // Request is re-enabled even though it belongs to the Device0
                                    // flow, and MainWindow's cancel flag is set as in the Device0
                                    // loop.
                                    btnProgramCommit.IsEnabled = false;
                                    btnRequest.IsEnabled = true;
                                    btnOpenFile.IsEnabled = true;
                                    if (!isSingle)
                                    {
                                        btnOpenPartnerFile.IsEnabled = true;
                                    }
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);
                                    root.setDfuCancelFlag(true);
                                    break;
                                }
                            case (int)StatusCode.STATUS_WARNING:
                                {
                                    if (msg.msgID.Equals((int)Sdk_actionFlag.GET_FW_VERSION) || msg.msgID.Equals((int)Sdk_actionFlag.GET_FW_INFO))
                                    {
                                        txtFwVersion.Text = msg.msg;
                                    }
                                    if (msg.msgID.Equals(0))
                                    {
                                        if (RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true || RadioRemoteDual.IsChecked == true)
                                        {
                                            // Same numeric parse as in updateMsg: "1" opens the
                                            // modal reconnect dialog, and non-numeric text throws
                                            // inside the lambda.
                                            if (Convert.ToByte(msg.msg) == 1)
                                            {
                                                openReconnectWindow();
                                            }
                                        }
                                    }
                                    if (msg.msgID.Equals((int)StatusExtra.SYS_TIMEOUT_AUTH))
                                    {
                                        btnStop.IsEnabled = false;
                                    }
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);

                                    break;
                                }
                            case (int)StatusCode.STATUS_RESET:
                                {
                                    MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode=" + msg.statusCode + " : " + msg.msg);
                                    break;
                                }
                            case (int)StatusCode.STATUS_TX_PROGRESS:
                                {
                                    if (msg.msgID.Equals((int)StatusExtra.STATUS_EXTRA_TX_PROGRESS))
                                    {
                                        // Device1 progress text is written into txtLMFilename, not
                                        // txtProgress, so the two transfers do not overwrite each
                                        // other's progress.
                                        txtLMFilename.Text = msg.msg;
                                    }
                                    else
                                    {
                                        MessageAreaManager.Inst.SendMessage(1, "[DFU] " + msg.msg);
                                    }
                                    break;
                                }
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Closes and drops any earlier reconnect dialog, so the page holds at most one. It then
        /// shows a new top-most one modally. ShowDialog returns only when that dialog closes, for
        /// example through closeReconnectWindow on a later DFU_SUCCESS.
        /// </summary>
        private void openReconnectWindow()
        {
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

        /// <summary>
        /// Closes and drops the current reconnect dialog if there is one; with none open it does
        /// nothing. isShowNotify is not read.
        /// </summary>
        private void closeReconnectWindow(Boolean isShowNotify)
        {
            if (_formReconnect != null)
            {
                _formReconnect.close();
                _formReconnect = null;
            }
        }
    }
}
