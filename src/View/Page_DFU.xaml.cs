/*
 * Drives a device firmware update from a WPF page through LibControl calls on one integer handle.
 * The constructor registers UpdateUi under TAG and registers CancelDfu with the main window.
 * registerUiResultCallback resolves the handle and calls OpenFile_Click on the path held by the
 * static dfuPage. OpenFile_Click checks that package and device category fit together, then chains
 * into RequestDfu_Click and StartDfu_Click, so the transfer starts without further clicks. Device
 * notifications come back through the *UpdateUI methods: RebootUpdateUI chains into Commit_Click,
 * while the success, failure and cancel handlers restore buttons and re-enable page groups. The
 * handle, isCommit and isSingle fields carry state between these steps.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DalvaTro.Elements;
using DalvaTro.Logger;
using DalvaTro.Utility;
using Microsoft.Win32;
using static DalvaTro.MainWindow;

namespace DalvaTro.View
{
    /// <summary>
    /// Page_DFU.xaml 的互動邏輯
    /// </summary>
    public partial class Page_DFU : UserControl, IUiCallback
    {
        //log info
        FileLogger gLogger = FileLogger.Instance;
        /// <summary>
        /// Key under which UpdateUi is registered with the main window, and the prefix of every log
        /// line written by this page.
        /// </summary>
        string TAG = "Page_DFU";

        /// <summary>
        /// Set only by the first constructed instance. OpenFile_Click reads path and type through
        /// this reference, not through this, so only those fields on the first instance are
        /// consulted.
        /// </summary>
        public static Page_DFU dfuPage;
        /// <summary>
        /// Nothing in this class assigns it. OpenFile_Click copies it into the agent file box
        /// instead of showing a file dialog.
        /// </summary>
        public string path;
        /// <summary>
        /// OpenFile_Click compares it with "MIC" and "DONGLE" to pick a device/package pairing
        /// rule. Any other value, including null, skips the pairing check.
        /// </summary>
        public string type;
        /// <summary>
        /// Captured at construction. It supplies the device map, the VID/PID, the selected
        /// multi-connection device, callback registration and the enabling of page groups.
        /// </summary>
        MainWindow root = MainWindow.Current;

        /// <summary>
        /// The handle passed to every LibControl call on this page. In multi-connection
        /// remote-based mode it can be the selected device's id instead of local_handle.
        /// </summary>
        int handle;
        /// <summary>
        /// Handle looked up in root.device_map under the VID/PID key. It is the fallback whenever
        /// no selected device applies.
        /// </summary>
        int local_handle;
        /// <summary>
        /// True from Commit_Click until DfuSuccessUpdateUI. NotifyFromDeviceUpdateUI opens the
        /// reconnect window only while it is true.
        /// </summary>
        bool isCommit = false;
        /// <summary>
        /// False for the dual, TWS, LEA TWS and remote dual targets. The cancel, success and
        /// failure handlers re-enable the partner file button only when it is false.
        /// </summary>
        bool isSingle = true;
        /// <summary>
        /// The reconnect window currently shown, or null. openReconnectWindow will not create a
        /// second one while this is set.
        /// </summary>
        CloseForm _formReconnect = null;

        /// <summary>
        /// Guards the check-and-create of _formReconnect in openReconnectWindow.
        /// </summary>
        private object __lockObj = new object();

        #region Page Initial functions
        /// <summary>
        /// UI 初始化
        /// </summary>
        public Page_DFU()
        {
            // Must run before anything touches the named controls, because they are null until it
            // assigns them.
            this.InitializeComponent();

            // A later instance leaves dfuPage pointing at the first, so its own path and type are
            // never read by OpenFile_Click.
            if (dfuPage == null)
            {
                dfuPage = this;
            }

            //register Ui Update
            root.registerUpdateUiCallback(TAG, UpdateUi);

            //register CancelDfu
            root.registerCancelDfuCallback(CancelDfu);
        }

        /// <summary>
        /// update Ui callback
        /// </summary>
        /// <param name="type"></param>
        public void UpdateUi(MainWindow.SituationType type)
        {
            // Only CONNECTED is handled; every other situation type leaves the page unchanged.
            switch (type)
            {
                // Re-resolves the handle the same way the other entry points do, then resets the
                // page to a single-dongle target with empty file names.
                case SituationType.CONNECTED:
                    //for win7 swift device path issues
                    String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
                    // The key is VID then PID, each as four uppercase hex digits. For example, vid
                    // 0x1234 and pid 0xAB give "123400AB".
                    local_handle = root.device_map[key].handle;
                    // Starts from the local handle; only multi-connection remote-based mode may
                    // replace it below.
                    this.handle = local_handle;

                    //multiport : multiple handle
                    if (LibControl.GetConnectiontMode(this.handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
                    {
                        // In that mode, the selected remote device's handle wins. With nothing
                        // selected, the local handle is kept.
                        if (root.selectConnDevice != null)//for multiport using
                        {
                            this.handle = root.selectConnDevice.device_handle_id;
                        }
                        else
                        {
                            this.handle = local_handle;
                        }
                    }

                    // Opening files and Request become available. Start, Commit and Stop wait
                    // until the flow reaches them.
                    btnOpenFile.IsEnabled = true;
                    btnOpenPartnerFile.IsEnabled = true;
                    btnRequest.IsEnabled = true;
                    btnStartDFU.IsEnabled = false;
                    btnCommit.IsEnabled = false;
                    btnStop.IsEnabled = false;

                    // Restores the default single-dongle target and clears both file boxes, so a
                    // reconnect does not reuse stale paths.
                    RadioSingleDongle.IsChecked = true;
                    txtFilename.Text = "";
                    txtPartnerFilename.Text = "";

                    // Records the CONNECTED notification under this page's tag.
                    gLogger.log(Constants.INFO, "tag = " + TAG + ", notify = CONNECTED");
                    break;
            }
        }

        /// <summary>
        /// status needed to set here when pageChagne
        /// </summary>
        public void registerUiResultCallback()
        {
            // Runs on entering the page. After resolving the handle it calls OpenFile_Click
            // directly, so entering the page can start the whole open, request and start chain
            // when the package check passes.
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = Change DFU page");

            //for win7 swift device path issues
            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[key].handle;
            this.handle = local_handle;

            //multiport : multiple handle
            if (LibControl.GetConnectiontMode(this.handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice != null)//for multiport using
                {
                    this.handle = root.selectConnDevice.device_handle_id;
                }
                else
                {
                    this.handle = local_handle;
                }
            }

            // btnOpenFile is passed as sender to mimic a click. No dialog is shown; the file comes
            // from dfuPage.path.
            OpenFile_Click(btnOpenFile, new RoutedEventArgs());
        }

        /// <summary>
        /// status needed to set here when leave page
        /// </summary>
        public void unregisterUiResultCallback()
        {
            // Leaving only logs. A transfer in progress is not stopped here.
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = Leave DFU page");
        }
        #endregion

        #region UI function

        /// <summary>
        /// tools for cs data
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private string byteArrToString(byte[] arr, int size)
        {
            // Decodes UTF-8 up to the first zero byte, or the first size bytes when there is no
            // zero inside that window. For example, {0x41,0x42,0x00,...} with size 8 gives index 2
            // and "AB". When arr[0] is zero, index 0 matches neither branch and the result is
            // empty. size must not exceed arr.Length or GetString throws.
            string str = "";
            int index = Array.IndexOf(arr, (byte)0);
            // A zero beyond size lies outside the window, so the whole window of size bytes is
            // decoded.
            if (index == -1 || index >= size)
            {
                str = Encoding.UTF8.GetString(arr, 0, size);
            }
            else if (0 < index && index < size)
            {
                str = Encoding.UTF8.GetString(arr, 0, index);
            }

            return str;
        }

        /// <summary>
        /// operation before opening file
        /// </summary>
        private void operationBeforeOpenFile()
        {
            //fix for non-setting sound crash
            if (btnOpenPartnerFile == null)
            {
                // btnOpenPartnerFile is null until InitializeComponent assigns it. This returns
                // when the method runs before the controls exist.
                return;
            }

            //Open Partner Ui reset
            btnOpenPartnerFile.IsEnabled = true;
            // The partner box is briefly enabled and cleared, and all six package info boxes are
            // blanked, so details of a previous file do not remain visible.
            txtPartnerFilename.IsEnabled = true;
            txtPartnerFilename.Text = "";
            //default agent(RadioSingleRemote) filePathInfo init when pageChange
            txtFilename.Text = "";
            txtBinVersion.Text = "";
            txtBinProductType.Text = "";
            txtBinIcName.Text = "";
            txtBinVersionP.Text = "";
            txtBinProductTypeP.Text = "";
            txtBinIcNameP.Text = "";

            //for win7 swift device path issues
            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            // Same VID/PID key as UpdateUi. The next line picks the selected device's handle only
            // in multi-connection remote-based mode with a device selected.
            local_handle = root.device_map[key].handle;
            //multiport : the selected device keeps its handle
            this.handle = (LibControl.GetConnectiontMode(local_handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED && root.selectConnDevice != null) ? root.selectConnDevice.device_handle_id : local_handle;

            // Forces the agent target and disables the partner controls on every file open,
            // whatever radio is checked. The radio buttons themselves are not changed.
            LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_AGENT);
            btnOpenPartnerFile.IsEnabled = false;
            txtPartnerFilename.IsEnabled = false;
            txtPartnerFilename.Text = "";

            // Marks a single-file target, so the later cancel, success and failure handlers leave
            // the partner button disabled.
            isSingle = true;
        }

        /// <summary>
        /// click DFU Open File
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            //init operation when opening file
            operationBeforeOpenFile();

            // The agent path comes from the static page instance, not from a dialog. It may be
            // null or empty, in which case the chain stops at the end of this method.
            txtFilename.Text = dfuPage.path;

            LibControl.FotaPackageInformation info = new LibControl.FotaPackageInformation();
            // Returns the package type and fills info with fixed-size byte fields read from the
            // bin file, using the current handle.
            GardavexFotaPackageType updateFileType = (GardavexFotaPackageType)LibControl.GetDfuBinPackageInfoEx(this.handle, txtFilename.Text, out info);
            // The category is read from the connected device, not from the file. It is what the
            // type rules below compare against.
            GardavexProductCategory deviceType = (GardavexProductCategory)LibControl.GetProductCategoryEx(this.handle);

            // Each field is decoded with its own size constant and shown as version, package name
            // and category in the three agent info boxes.
            string tmp_package_type = byteArrToString(info.fw_name, Constants.FW_NAME_STRING_SIZE);
            string tmp_deviceType = byteArrToString(info.product_category, Constants.MAX_INFORMATION_SIZE);
            string tmp_version = byteArrToString(info.version, Constants.VERSION_SIZE);
            txtBinVersion.Text = tmp_version;
            txtBinProductType.Text = tmp_package_type;
            txtBinIcName.Text = tmp_deviceType;

            // Enum.Parse throws when the category text names no enum member, ignoring case. The
            // error is only logged and the method goes on.
            try
            {
                GardavexProductCategory _product_type = (GardavexProductCategory)Enum.Parse(typeof(GardavexProductCategory), tmp_deviceType, true);
            }
            catch (Exception ex)
            {
                gLogger.log(Constants.ERROR, "tag = " + TAG + ", step = OpenFile_Click, " + ex.Message);
            }

            // An unrecognised package stops here with Request, Start and Commit disabled. The
            // open-file button keeps its state.
            if (updateFileType == GardavexFotaPackageType.UNKNOWN)
            {
                System.Windows.MessageBox.Show("Unknown DFU package bin file");
                btnRequest.IsEnabled = false;
                btnStartDFU.IsEnabled = false;
                btnCommit.IsEnabled = false;
                return;
            }

            // The "MIC" type accepts only a HEADSET package on a headset category; every other
            // combination returns before Request.
            if (dfuPage.type == "MIC")
            {
                if ((deviceType == GardavexProductCategory.HEADSET || deviceType == GardavexProductCategory.AB158x_HEADSET) && updateFileType == GardavexFotaPackageType.HEADSET)
                {
                    //do nothing
                }
                else
                {
                    // Only the error message differs by case. For example, a headset category with
                    // a DONGLE package shows "Wrong bin file", while a dongle category with a
                    // HEADSET package falls to default and shows "Wrong Device".
                    switch (deviceType)
                    {
                        case GardavexProductCategory.HEADSET:
                        case GardavexProductCategory.AB158x_HEADSET:
                            // On a headset with a non-HEADSET package the file is blamed. On any
                            // other category the device is blamed.
                            if (updateFileType != GardavexFotaPackageType.HEADSET)
                            {
                                System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                            }
                            break;
                        default:
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                            break;
                    }

                    // On a mismatch the open-file button stays usable so another file can be
                    // tried; everything after it is blocked.
                    btnOpenFile.IsEnabled = true;
                    btnRequest.IsEnabled = false;
                    btnStartDFU.IsEnabled = false;
                    btnCommit.IsEnabled = false;

                    // Console trace of the rejected pairing in the "MIC" branch.
                    Console.WriteLine("update Fail!");

                    return;
                }
            }
            else if (dfuPage.type == "DONGLE")
            {
                // The "DONGLE" type accepts a DONGLE package only on one of the seven listed
                // dongle categories.
                if ((deviceType == GardavexProductCategory.AB1565_ULL1_DONGLE || // 1565-ull1 dongle
               deviceType == GardavexProductCategory.AB1565_DUAL_DONGLE ||     // 1565-dual chip(BT part) dongle
               deviceType == GardavexProductCategory.AB1565_LEA_DONGLE ||      // 1565-lea dongle
               deviceType == GardavexProductCategory.AB158x_LEA_DONGLE ||      // 158x-lea dongle
               deviceType == GardavexProductCategory.AB1565_ULL2_DONGLE ||     // 1565-ull2 dongle
               deviceType == GardavexProductCategory.AB1568_ULL2_DONGLE ||     // 1568-ull2 dongle
               deviceType == GardavexProductCategory.AB158x_ULL2_DONGLE)       // 158x-ull2 dongle
               && updateFileType == GardavexFotaPackageType.DONGLE)
                {
                    //do nothing
                }
                else
                {
                    // A listed dongle with a non-DONGLE package blames the file. Any unlisted
                    // category blames the device.
                    switch (deviceType)
                    {
                        case GardavexProductCategory.AB1565_ULL1_DONGLE: // 1565-ull1 dongle
                        case GardavexProductCategory.AB1565_DUAL_DONGLE: // 1565-dual chip(BT part) dongle
                        case GardavexProductCategory.AB1565_LEA_DONGLE: // 1565-lea dongle
                        case GardavexProductCategory.AB158x_LEA_DONGLE: // 158x-lea dongle
                        case GardavexProductCategory.AB1565_ULL2_DONGLE: // 1565-ull2 dongle
                        case GardavexProductCategory.AB1568_ULL2_DONGLE: // 1568-ull2 dongle
                        case GardavexProductCategory.AB158x_ULL2_DONGLE: // 158x-ull2 dongle
                            if (updateFileType != GardavexFotaPackageType.DONGLE)
                            {
                                System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                            }
                            break;
                        default:
                            System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                            break;
                    }

                    // Same rejection state as the "MIC" branch, leaving only file selection
                    // available.
                    btnOpenFile.IsEnabled = true;
                    btnRequest.IsEnabled = false;
                    btnStartDFU.IsEnabled = false;
                    btnCommit.IsEnabled = false;

                    return;
                }
            }

            // Reached when the package is known and the type rule passed, or when type is neither
            // "MIC" nor "DONGLE".
            MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + txtFilename.Text);


            /// AB155x SERIES
            if (RadioSingleDongle.IsChecked == true || RadioSingleHeadset.IsChecked == true || RadioRemoteHeadset.IsChecked == true || RadioBtHid.IsChecked == true)
            {
                // The single-dongle, single-headset, remote-headset and BT HID radios need only
                // the agent file to enable Request.
                if (txtFilename.Text != "")
                {
                    btnRequest.IsEnabled = true;
                }
            }

            /// AB156x SERIES
            else
            {
                // The remaining radios need both agent and partner paths before Request is
                // enabled.
                if (txtPartnerFilename.Text != "" && txtFilename.Text != "")
                {
                    btnRequest.IsEnabled = true;
                }
            }

            // A non-empty agent path goes straight into RequestDfu_Click whatever the state of
            // btnRequest, so a file that passes the checks starts the transfer without a click.
            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
            }
            else
            {
                // btnRequest is passed as sender to mimic a click; this is the link from opening a
                // file to requesting and starting.
                RequestDfu_Click(btnRequest, new RoutedEventArgs());    // DFU Request
            }
        }

        /// <summary>
        /// click DFU Open Partner File
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPartnerFile_Click(object sender, RoutedEventArgs e)
        {
            // The partner file is chosen by dialog. Cancelling skips all validation, and only the
            // empty-path message at the end may show.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";

            if (openFileDialog1.ShowDialog() == true)
            {
                txtPartnerFilename.Text = openFileDialog1.FileName;

                LibControl.FotaPackageInformation info = new LibControl.FotaPackageInformation();
                // Package type and info for the partner file are read over the same handle as the
                // agent file.
                GardavexFotaPackageType updateFileType = (GardavexFotaPackageType)LibControl.GetDfuBinPackageInfoEx(this.handle, txtPartnerFilename.Text, out info);
                GardavexProductCategory deviceType = (GardavexProductCategory)LibControl.GetProductCategoryEx(this.handle);

                // Partner details are decoded the same way as the agent's and shown in the three
                // P-suffixed boxes.
                string tmp_package_type = byteArrToString(info.fw_name, Constants.FW_NAME_STRING_SIZE);
                string tmp_device = byteArrToString(info.product_category, Constants.MAX_INFORMATION_SIZE);
                string tmp_version = byteArrToString(info.version, Constants.VERSION_SIZE);
                txtBinVersionP.Text = tmp_version;
                txtBinProductTypeP.Text = tmp_package_type;
                txtBinIcNameP.Text = tmp_device;

                // UNKNOWN is the default, so a failed parse yields a category that matches none of
                // the dual rules.
                GardavexProductCategory partnerCategory = GardavexProductCategory.UNKNOWN;

                try
                {
                    // Case-insensitive parse of the category text stored in the partner package.
                    // It is what the dual and remote dual rules compare.
                    partnerCategory = (GardavexProductCategory)Enum.Parse(typeof(GardavexProductCategory), tmp_device, true);
                }
                catch (Exception ex)
                {
                    gLogger.log(Constants.ERROR, "tag = " + TAG + ", step = OpenPartnerFile_Click, " + ex.Message);
                    partnerCategory = GardavexProductCategory.UNKNOWN;
                }

                // An unrecognised partner package blocks Request, Start and Commit, as for the
                // agent.
                if (updateFileType == GardavexFotaPackageType.UNKNOWN)
                {
                    System.Windows.MessageBox.Show("Unknown DFU package bin file");
                    btnRequest.IsEnabled = false;
                    btnStartDFU.IsEnabled = false;
                    btnCommit.IsEnabled = false;
                    return;
                }

                // The partner rules are chosen by the checked radio. Dual and remote dual check
                // the parsed partner category; TWS and LEA TWS check the package type.
                if (RadioDual.IsChecked == true)
                {
                    // Dual accepts exactly two device/partner category pairs; any other
                    // combination is rejected below.
                    if ((deviceType == GardavexProductCategory.AB1568_dual_chip && partnerCategory == GardavexProductCategory.AB1565_dual_chip) ||
                        (deviceType == GardavexProductCategory.AB1585_dual_chip_ULL2_USB && partnerCategory == GardavexProductCategory.AB1585_dual_chip_BT))
                    {
                        //do nothing
                    }
                    else
                    {
                        // A cross pairing, such as the first dual device category with the second
                        // partner category, shows no message here but still returns with Request
                        // disabled.
                        switch (deviceType)
                        {
                            case GardavexProductCategory.AB1568_dual_chip:
                            case GardavexProductCategory.AB1585_dual_chip_ULL2_USB:
                                if (partnerCategory != GardavexProductCategory.AB1565_dual_chip && partnerCategory != GardavexProductCategory.AB1585_dual_chip_BT)
                                {
                                    System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                                }
                                break;
                            default:
                                System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                                break;
                        }

                        // Partner selection stays open for another try; Request, Start and Commit
                        // are blocked.
                        btnOpenPartnerFile.IsEnabled = true;
                        btnRequest.IsEnabled = false;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;

                        return;
                    }
                }
                else if (RadioRemoteDual.IsChecked == true)
                {
                    // Remote dual accepts any of the seven listed dongle categories paired with
                    // either dual-chip partner category.
                    if ((deviceType == GardavexProductCategory.AB1565_ULL1_DONGLE || // 1565-ull1 dongle
                   deviceType == GardavexProductCategory.AB1565_DUAL_DONGLE ||     // 1565-dual chip(BT part) dongle
                   deviceType == GardavexProductCategory.AB1565_LEA_DONGLE ||      // 1565-lea dongle
                   deviceType == GardavexProductCategory.AB158x_LEA_DONGLE ||      // 158x-lea dongle
                   deviceType == GardavexProductCategory.AB1565_ULL2_DONGLE ||     // 1565-ull2 dongle
                   deviceType == GardavexProductCategory.AB1568_ULL2_DONGLE ||     // 1568-ull2 dongle
                   deviceType == GardavexProductCategory.AB158x_ULL2_DONGLE)       // 158x-ull2 dongle
                   && (partnerCategory == GardavexProductCategory.AB1565_dual_chip || partnerCategory == GardavexProductCategory.AB1585_dual_chip_BT))
                    {
                        //do nothing
                    }
                    else
                    {
                        // As in the other branches, a listed dongle with the wrong partner blames
                        // the file; an unlisted device blames the device.
                        switch (deviceType)
                        {
                            case GardavexProductCategory.AB1565_ULL1_DONGLE: // 1565-ull1 dongle
                            case GardavexProductCategory.AB1565_DUAL_DONGLE: // 1565-dual chip(BT part) dongle
                            case GardavexProductCategory.AB1565_LEA_DONGLE: // 1565-lea dongle
                            case GardavexProductCategory.AB158x_LEA_DONGLE: // 158x-lea dongle
                            case GardavexProductCategory.AB1565_ULL2_DONGLE: // 1565-ull2 dongle
                            case GardavexProductCategory.AB1568_ULL2_DONGLE: // 1568-ull2 dongle
                            case GardavexProductCategory.AB158x_ULL2_DONGLE: // 158x-ull2 dongle
                                if (partnerCategory != GardavexProductCategory.AB1565_dual_chip && partnerCategory != GardavexProductCategory.AB1585_dual_chip_BT)
                                {
                                    System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                                }
                                break;
                            default:
                                System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                                break;
                        }

                        // Same rejection state as the dual branch.
                        btnOpenPartnerFile.IsEnabled = true;
                        btnRequest.IsEnabled = false;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;

                        return;
                    }
                }
                else if (RadioTWS.IsChecked == true)
                {
                    // TWS accepts the four listed ULL dongle categories with an EARBUDS partner
                    // package. The parsed partner category is not consulted.
                    if ((deviceType == GardavexProductCategory.AB1565_ULL1_DONGLE ||
                    deviceType == GardavexProductCategory.AB158x_ULL2_DONGLE || deviceType == GardavexProductCategory.AB1565_ULL2_DONGLE || deviceType == GardavexProductCategory.AB1568_ULL2_DONGLE) &&
                    updateFileType == GardavexFotaPackageType.EARBUDS)
                    {
                        //do nothing
                    }
                    else
                    {
                        // A listed ULL dongle with a non-EARBUDS package blames the file; any
                        // other category blames the device.
                        switch (deviceType)
                        {
                            case GardavexProductCategory.AB1565_ULL1_DONGLE:
                            case GardavexProductCategory.AB158x_ULL2_DONGLE:
                            case GardavexProductCategory.AB1565_ULL2_DONGLE:
                            case GardavexProductCategory.AB1568_ULL2_DONGLE:
                                if (updateFileType != GardavexFotaPackageType.EARBUDS)
                                {
                                    System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                                }
                                break;
                            default:
                                System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                                break;
                        }

                        // Same rejection state, leaving only partner selection usable.
                        btnOpenPartnerFile.IsEnabled = true;
                        btnRequest.IsEnabled = false;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;

                        return;
                    }
                }
                else if (RadioLEA_TWS.IsChecked == true)
                {
                    // LEA TWS accepts only the two LEA dongle categories with an EARBUDS package.
                    if ((deviceType == GardavexProductCategory.AB1565_LEA_DONGLE ||
                        deviceType == GardavexProductCategory.AB158x_LEA_DONGLE) &&
                        updateFileType == GardavexFotaPackageType.EARBUDS)
                    {
                        //do nothing
                    }
                    else
                    {
                        switch (deviceType)
                        {
                            case GardavexProductCategory.AB1565_LEA_DONGLE:
                            case GardavexProductCategory.AB158x_LEA_DONGLE:
                                if (updateFileType != GardavexFotaPackageType.EARBUDS)
                                {
                                    System.Windows.MessageBox.Show("Wrong bin file, please check selected bin file.");
                                }
                                break;
                            default:
                                System.Windows.MessageBox.Show("Wrong Device, please check connected device.");
                                break;
                        }

                        // Same rejection state as the other partner branches.
                        btnOpenPartnerFile.IsEnabled = true;
                        btnRequest.IsEnabled = false;
                        btnStartDFU.IsEnabled = false;
                        btnCommit.IsEnabled = false;

                        return;
                    }
                }

                // Reached when the package is known and the rule for the checked radio passed, or
                // when a single-file radio is checked, which has no partner rule.
                MessageAreaManager.Inst.SendMessage(1, "[DFU] DFU bin file path: " + txtPartnerFilename.Text);
                // Request is enabled only if an agent file is also present. Unlike OpenFile_Click,
                // this does not chain into the request.
                if (txtPartnerFilename.Text != "" && txtFilename.Text != "")
                {
                    btnRequest.IsEnabled = true;
                }
            }

            // Also runs after a cancelled dialog, so an empty partner box always produces the
            // prompt.
            if (string.IsNullOrEmpty(txtPartnerFilename.Text))
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select bin file");
            }
        }

        /// <summary>
        /// get DFU request Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequestDfu_Click(object sender, RoutedEventArgs e)
        {
            // Clears message area channel 1, the channel all DFU messages on this page use.
            MessageAreaManager.Inst.CleanMessage(1);

            //show device type on UI side
            GardavexProductCategory deviceType = (GardavexProductCategory)LibControl.GetProductCategoryEx(this.handle);
            // Shows the connected device's category name before the request is sent.
            txtDeviceType.Text = deviceType.ToString();

            // StartDfu_Click is called directly after this call returns, so enabling Start here
            // lasts only until StartDfu_Click disables it again.
            LibControl.RequestDFUInfoEx(this.handle);
            btnStartDFU.IsEnabled = true;

            StartDfu_Click(btnStartDFU, new RoutedEventArgs());
            Console.WriteLine("start send file!");
        }

        /// <summary>
        /// start DFU Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartDfu_Click(object sender, RoutedEventArgs e)
        {
            // Start checks the files again, because it can be reached both by the chain from
            // OpenFile_Click and by its own button.
            if (txtFilename.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("Please select a bin file for agent.");
                return;
            }

            // The four two-file radios also need a partner path.
            if (RadioDual.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true || RadioRemoteDual.IsChecked == true)
            {
                if (txtPartnerFilename.Text == string.Empty)
                {
                    System.Windows.MessageBox.Show("Please select a bin file for partner.");
                    return;
                }
            }

            //init battery value
            LibControl.SetBatteryLevelEx(handle, 20);

            // Both paths are set before StartDataTransferEx. For single-file targets the partner
            // path is whatever the box holds, normally the empty string.
            LibControl.SetDfuAgentFilepathEx(this.handle, txtFilename.Text);
            LibControl.SetDfuPartnerFilepathEx(this.handle, txtPartnerFilename.Text);
            LibControl.StartDataTransferEx(this.handle);

            // Page Ui Button Enable
            btnOpenFile.IsEnabled = false;
            // During the transfer only Stop stays enabled, which blocks a second start or commit.
            btnOpenPartnerFile.IsEnabled = false;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnRequest.IsEnabled = false;
            btnStop.IsEnabled = true;
            // Clearing isCommit keeps reboot notifications during this transfer from opening the
            // reconnect window until Commit_Click runs.
            this.isCommit = false;

            // Progress resets to "0"; ProgressUpdateUI overwrites it with device-reported text.
            this.txtProgress.Text = "0";

            //DFU stress test pages disabled while DFU is running
            root.setPagesStatusByHeader("DFU STRESS TEST", false);
            //Multi devices pages disabled while DFU is running
            root.setPagesStatusByHeader("MULTI-DEVICE", false);
            // The running flag and both disabled page groups are restored by DfuSuccessUpdateUI or
            // FailOrTimeoutUpdateUI. NotifyCancelUpdateUI re-enables only MULTI-DEVICE and sets
            // the cancel flag instead.
            root.setDfuRunningFlag(true);
        }

        /// <summary>
        /// commit button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            // Reached from RebootUpdateUI once the file has been sent. It applies the transferred
            // firmware on the current handle.
            LibControl.ApplyNewFirmwareEx(this.handle, 20);

            // Page Ui Button Enable
            btnOpenFile.IsEnabled = false;
            btnOpenPartnerFile.IsEnabled = false;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnRequest.IsEnabled = false;
            btnStop.IsEnabled = false;
            // Marks the commit phase. Every button is disabled, and isCommit lets a later
            // rebooting status on remote targets open the reconnect window.
            this.isCommit = true;
        }

        /// <summary>
        /// stop DFU button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // Stops the transfer and reopens file selection. Stop itself stays enabled, and page
            // groups and the running flag are not changed here.
            LibControl.StopDataTransferEx(this.handle);

            // Page Ui Button Enable
            btnOpenFile.IsEnabled = true;
            btnOpenPartnerFile.IsEnabled = true;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnRequest.IsEnabled = false;
        }

        /// <summary>
        /// Cancel dfu steps
        /// </summary>
        public void CancelDfu()
        {
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = CancelDfu");
            // Registered with the main window in the constructor. It only stops the transfer on
            // the current handle and leaves all buttons as they are.
            LibControl.StopDataTransferEx(this.handle);
        }

        /// <summary>
        /// click Open LM File
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_LM_Click(object sender, RoutedEventArgs e)
        {
            // The LM file is handled separately from the DFU chain; selecting one only enables the
            // Program button.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Gardavex DFU Bin File(*.bin)|*.bin";

            if (openFileDialog1.ShowDialog() == true)
            {
                txtLMFilename.Text = openFileDialog1.FileName;
                MessageAreaManager.Inst.SendMessage(1, "[DFU] LM bin file path: " + txtLMFilename.Text);

                if (txtLMFilename.Text != "")
                {
                    btnProgramLM.IsEnabled = true;
                }
            }

            // Runs even after a cancelled dialog, so an empty LM box always produces the prompt.
            if (txtLMFilename.Text == "")
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] Please select LM bin file");
            }
        }

        /// <summary>
        /// click Program LM File
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Program_Click(object sender, RoutedEventArgs e)
        {
            // Passes the chosen path and fixed numeric arguments straight through. The button is
            // enabled only after a path was selected.
            LibControl.programCustomPartition(txtLMFilename.Text, 137625600, 0, 0);
        }

        /// <summary>
        /// Handles a change of target radio. It clears both file boxes and info boxes, re-resolves
        /// the handle, then sets the LibControl target and isSingle from the checked radio.
        /// </summary>
        private void RadioSingleRemote_Checked(object sender, RoutedEventArgs e)
        {
            //fix for non-setting sound crash
            if (btnOpenPartnerFile == null)
            {
                // Returns while the controls are still null, before InitializeComponent has
                // assigned them.
                return;
            }

            //Open Partner Ui reset
            btnOpenPartnerFile.IsEnabled = true;
            txtPartnerFilename.IsEnabled = true;
            txtPartnerFilename.Text = "";
            //default agent(RadioSingleRemote) filePathInfo init when pageChange
            txtFilename.Text = "";
            txtBinVersion.Text = "";
            txtBinProductType.Text = "";
            txtBinIcName.Text = "";
            txtBinVersionP.Text = "";
            txtBinProductTypeP.Text = "";
            txtBinIcNameP.Text = "";

            // Same VID/PID key and multi-connection handle choice as UpdateUi and
            // registerUiResultCallback.
            String key = root.init_param.vid.ToString("X4") + root.init_param.pid.ToString("X4");
            local_handle = root.device_map[key].handle;
            this.handle = local_handle;

            //multiport : multiple handle
            if (LibControl.GetConnectiontMode(this.handle) == (int)LibControl.ConnectionMode.CONNMODE_LE_MULTICONN_REMOTE_BASED)
            {
                if (root.selectConnDevice != null)//for multiport using
                {
                    this.handle = root.selectConnDevice.device_handle_id;
                }
                else
                {
                    this.handle = local_handle;
                }
            }

            // Single dongle and single headset map to the agent target, and remote headset to the
            // partner target; all three disable the partner file controls. If no radio matches,
            // the target is left unchanged.
            if (RadioSingleDongle.IsChecked == true || RadioSingleHeadset.IsChecked == true)
            {
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_AGENT);
                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;
                txtPartnerFilename.Text = "";
                isSingle = true;
            }
            else if (RadioRemoteHeadset.IsChecked == true)
            {
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_PARTNER);
                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;
                txtPartnerFilename.Text = "";
                isSingle = true;
            }
            else if (RadioDual.IsChecked == true)
            {
                // Dual, TWS/LEA TWS and remote dual leave the partner controls enabled, because
                // these targets need a second file.
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_DUAL_CHIP);
                isSingle = false;
            }
            else if (RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true)
            {
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_EARBUD_BOTH);
                isSingle = false;
            }
            else if (RadioRemoteDual.IsChecked == true)
            {
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_MODE_REMOTE);
                isSingle = false;
            }
            else if (RadioBtHid.IsChecked == true)
            {
                // BT HID is a single-file target, so it disables the partner controls like the
                // agent case.
                LibControl.SetTargetDeviceEx(this.handle, (int)RfuTargetDevice.RFU_TARGET_BT_HID_DEV);
                btnOpenPartnerFile.IsEnabled = false;
                txtPartnerFilename.IsEnabled = false;
                txtPartnerFilename.Text = "";
                isSingle = true;
            }
        }
        #endregion

        #region SPP Protocol CallBack

        private void openReconnectWindow()
        {
            // The null check under the lock lets only one reconnect window exist. A later call
            // returns while _formReconnect is set.
            lock (__lockObj)
            {
                if (_formReconnect != null)
                {
                    return;
                }

                _formReconnect = new CloseForm();
                _formReconnect.setMessage("Remote is disconnected, \nplease wait for reconnect.");
                _formReconnect.TopMost = true;

                _formReconnect.ShowDialog();
            }
        }

        private void closeReconnectWindow(bool isShowNotify)
        {
            // Clearing the field after closing lets the next rebooting status open a fresh window.
            if (_formReconnect != null)
            {
                _formReconnect.close();
                _formReconnect = null;
            }
        }

        public void SetFwVersionUpdateUI(Page_Connection.MsgInfo info)
        {
            //for contrlled device Label update
            string version = Encoding.Default.GetString(info.extra3).Trim('\0');
            // extra3 is decoded with the system default encoding, and NUL characters are trimmed
            // from both ends before display.
            txtFwVersion.Text = version;
        }

        public void NotifyFromDeviceUpdateUI(Page_Connection.MsgInfo info)
        {
            //Open Reconnect window
            if ((bool)RadioRemoteHeadset.IsChecked || (bool)RadioTWS.IsChecked || (bool)RadioLEA_TWS.IsChecked || (bool)RadioRemoteDual.IsChecked)
            {
                // Only remote targets in the commit phase react, since they lose the link when the
                // device reboots.
                if (isCommit)
                {
                    // The status text is parsed as a decimal byte; for example, "3" becomes 3 and
                    // is compared with STATUS_REBOOTING. Non-numeric text throws FormatException,
                    // and values above 255 throw OverflowException.
                    if (Convert.ToByte(Encoding.Default.GetString(info.extra3).Trim('\0')) == (int)DfuStatusCode.STATUS_REBOOTING)
                    {
                        openReconnectWindow();
                    }
                }
            }
        }

        public void TwsStatusUpdateUI(Page_Connection.MsgInfo info)
        {
            // A partner disconnect only posts a message; the transfer and buttons are left alone.
            if (info.extra1 == Constants.CONNECTION_DISCONNECT)
            {
                MessageAreaManager.Inst.SendMessage(1, "[DFU] partner is not connected.");
            }
        }

        public void UserCancelUpdateUI()
        {
            // A user cancel only disables Stop; the other buttons keep their state.
            btnStop.IsEnabled = false;
        }

        public void NotifyCancelUpdateUI()
        {
            // A cancel restores Request and file selection but not Start. The partner button
            // returns only for two-file targets.
            btnCommit.IsEnabled = false;
            btnRequest.IsEnabled = true;
            btnOpenFile.IsEnabled = true;

            if (!isSingle)
            {
                btnOpenPartnerFile.IsEnabled = true;
            }

            // Sets the cancel flag but not the running flag, and re-enables only the MULTI-DEVICE
            // group.
            root.setDfuCancelFlag(true);

            //Multi devices pages enabled again
            root.setPagesStatusByHeader("MULTI-DEVICE", true);
        }

        public void DfuSuccessUpdateUI()
        {
            // Success ends the commit phase, restores both page groups, clears the running flag
            // and closes any reconnect window.
            isCommit = false;
            btnCommit.IsEnabled = false;
            btnRequest.IsEnabled = true;
            btnOpenFile.IsEnabled = true;

            if (!isSingle)
            {
                btnOpenPartnerFile.IsEnabled = true;
            }

            //DFU stress test pages enabled again
            root.setPagesStatusByHeader("DFU STRESS TEST", true);
            //Multi devices pages enabled again
            root.setPagesStatusByHeader("MULTI-DEVICE", true);
            root.setDfuRunningFlag(false);

            // The reconnect window opened during the commit phase is closed here; the argument is
            // not consulted.
            closeReconnectWindow(false);
        }

        public void ProgressUpdateUI(Page_Connection.MsgInfo info)
        {
            // Progress text is shown as the device sent it, for example "57", after NUL trimming.
            string progress = Encoding.Default.GetString(info.extra3).Trim('\0');
            txtProgress.Text = progress;
        }

        public void RebootUpdateUI(Page_Connection.MsgInfo info)
        {
            string message = Encoding.Default.GetString(info.extra3).Trim('\0');
            // A reboot status means the file was sent; the device's message is posted to the DFU
            // channel.
            MessageAreaManager.Inst.SendMessage(1, "[DFU] " + message);

            btnCommit.IsEnabled = true;   // Commit 按鈕設為可按
            btnStartDFU.IsEnabled = false;
            btnRequest.IsEnabled = false;
            gLogger.log(Constants.INFO, "tag = " + TAG + ", step = STATUS_REBOOT");
            Console.WriteLine("Send File Success!");
            // Commit runs immediately without a user click. Commit_Click disables Commit again, so
            // enabling it above lasts only until this call.
            Commit_Click(btnCommit, new RoutedEventArgs());
        }

        public void FailOrTimeoutUpdateUI(Page_Connection.MsgInfo info)
        {
            // The status code and decoded message are posted together so a failure can be traced.
            string message = Encoding.Default.GetString(info.extra3).Trim('\0');
            MessageAreaManager.Inst.SendMessage(1, "[DFU] StatusCode = " + info.statusCode + ", message= " + message);

            btnOpenFile.IsEnabled = true;
            if (!isSingle)
            {
                btnOpenPartnerFile.IsEnabled = true;
            }
            // After a failure, Request and file selection are usable again, with the partner
            // button only for two-file targets.
            btnRequest.IsEnabled = true;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;

            if (RadioRemoteHeadset.IsChecked == true || RadioTWS.IsChecked == true || RadioLEA_TWS.IsChecked == true ||
                RadioRemoteDual.IsChecked == true)
            {
                // For remote targets, a connection-error notification or a msgID of 0 disables
                // Request again until the device is reconnected.
                if (info.msgID.Equals((int)SPP_COMMAND_ID.NOTIFY_DFU_SPP_CONNECTION_ERROR) || info.msgID.Equals(0))
                {
                    btnRequest.IsEnabled = false;

                    System.Windows.MessageBox.Show("Remote is disconnected, please reconnect device with dongle.");
                }
            }

            // Failure restores both page groups and clears the running flag, as success does, but
            // leaves isCommit and any reconnect window as they are.
            root.setPagesStatusByHeader("DFU STRESS TEST", true);    // DFU/FOTA Stress Test group
            root.setPagesStatusByHeader("MULTI-DEVICE", true);       // Multi-Device group
            root.setDfuRunningFlag(false);
        }

        public void ResetDFUUI()
        {
            // Returns the page to the single-dongle target with only Open File enabled. Flags,
            // page groups and the handle are untouched.
            RadioSingleDongle.IsChecked = true;
            btnOpenFile.IsEnabled = true;
            btnOpenPartnerFile.IsEnabled = false;
            btnRequest.IsEnabled = false;
            btnStartDFU.IsEnabled = false;
            btnCommit.IsEnabled = false;
            btnStop.IsEnabled = false;
            txtFilename.Text = "";
            txtPartnerFilename.Text = "";
        }

        #endregion
    }
}
