// Stand-in for the headset maker's device-control SDK: the firmware update (DFU) of the simulated
// device. It reads the files it is given and reports progress over their bytes.
using System;
using System.IO;
using System.Threading;

namespace DalvaTro
{
    public static partial class LibControl
    {
        private sealed partial class Device
        {
            public string firmwareVersion = "1.0.0";
            public int target;
            public int batteryLevel;
            public string agentPath = "";
            public string partnerPath = "";
            /// <summary>
            /// Number of the running transfer, 0 when none runs; a stop or close sets it to 0.
            /// </summary>
            public int transfer;
            /// <summary>
            /// The version the transferred firmware gets once it is applied, null when none waits.
            /// </summary>
            public string newFirmwareVersion;
        }

        private const int FW_NAME_SIZE = 64;
        private const int INFORMATION_SIZE = 64;
        private const int VERSION_SIZE = 28;
        private const int TRANSFER_STEP_MS = 20;


        /// <summary>
        /// A firmware file's bytes, or null when it is missing or empty.
        /// </summary>
        private static byte[] ReadFirmware(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            byte[] data = File.ReadAllBytes(path);
            return data.Length == 0 ? null : data;
        }

        /// <summary>
        /// A firmware file's version: its size and a 16-bit sum of its bytes.
        /// </summary>
        private static string FirmwareVersion(byte[] data)
        {
            int sum = 0;
            foreach (byte b in data)
                sum = (sum + b) & 0xFFFF;
            return data.Length + "-" + sum.ToString("X4");
        }

        private static bool NeedsPartner(int target)
        {
            return target == (int)DalvaTroEnum.DUAL || target == (int)DalvaTroEnum.TWS || target == (int)DalvaTroEnum.REMOTE_DUAL;
        }

        public static void SetTargetDeviceEx(int handle, int target)
        {
            Device device = Find(handle);
            if (device != null)
                device.target = target;
        }

        public static void setTargetDevice(int target)
        {
            if (current != null)
                SetTargetDeviceEx(current.handle, target);
        }

        public static void SetBatteryLevelEx(int handle, int level)
        {
            Device device = Find(handle);
            if (device != null)
                device.batteryLevel = level;
        }

        public static void SetDfuAgentFilepathEx(int handle, string path)
        {
            Device device = Find(handle);
            if (device != null)
                device.agentPath = path;
        }

        public static void SetDfuPartnerFilepathEx(int handle, string path)
        {
            Device device = Find(handle);
            if (device != null)
                device.partnerPath = path;
        }

        /// <summary>
        /// Reads the file: UNKNOWN (-1) when it is missing or empty, else the package type that
        /// matches the device, with info filled from the file and the device.
        /// </summary>
        public static int GetDfuBinPackageInfoEx(int handle, string file, out FotaPackageInformation info)
        {
            info = new FotaPackageInformation { fw_name = new byte[FW_NAME_SIZE], product_category = new byte[INFORMATION_SIZE], version = new byte[VERSION_SIZE] };
            Device device = Find(handle);
            byte[] data = ReadFirmware(file);
            if (device == null || data == null)
                return (int)GardavexFotaPackageType.UNKNOWN;
            info.fw_name = Field(Path.GetFileName(file), FW_NAME_SIZE);
            info.product_category = Field(device.category.ToString(), INFORMATION_SIZE);
            info.version = Field(FirmwareVersion(data), VERSION_SIZE);
            return (int)device.type;
        }

        public static int getDfuBinPackageInfo(string file, out FotaPackageInformation info)
        {
            return GetDfuBinPackageInfoEx(current == null ? -1 : current.handle, file, out info);
        }

        /// <summary>
        /// Answers the device's firmware version.
        /// </summary>
        public static void RequestDFUInfoEx(int handle)
        {
            Device device = Find(handle);
            if (device != null)
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.GET_FW_VERSION, device.firmwareVersion);
        }

        /// <summary>
        /// Sends the agent file, and the partner file where the target needs one: progress as a
        /// percentage of their bytes, then DFU_REBOOTING. A missing file fails at once.
        /// </summary>
        public static void StartDataTransferEx(int handle)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            byte[] agent = ReadFirmware(device.agentPath);
            byte[] partner = NeedsPartner(device.target) ? ReadFirmware(device.partnerPath) : new byte[0];
            if (agent == null || partner == null)
            {
                string missing = agent == null ? device.agentPath : device.partnerPath;
                Answer(device, FlagStatusCode.DFU_FAILED, (int)MessageID.READ_WRITE_ERROR, "Cannot read DFU bin file: " + missing);
                return;
            }
            int transfer;
            lock (sync)
            {
                transfer = ++lastRun;
                device.transfer = transfer;
                device.newFirmwareVersion = null;
            }
            Thread thread = new Thread(() => Transfer(device, transfer, agent.Length + partner.Length, FirmwareVersion(agent)));
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Transfer(Device device, int transfer, int total, string version)
        {
            int step = Math.Max(1, total / 100);
            int lastPercent = -1;
            for (int sent = 0; ; sent = Math.Min(total, sent + step))
            {
                Thread.Sleep(TRANSFER_STEP_MS);
                int percent = (int)((long)sent * 100 / total);
                lock (sync)
                {
                    if (device.transfer != transfer)
                        return;
                    if (percent != lastPercent)
                        Answer(device, FlagStatusCode.DFU_PROGRESSING, (int)Sdk_actionFlag.GET_DFU_STATUS, percent.ToString());
                }
                lastPercent = percent;
                if (sent == total)
                    break;
            }
            lock (sync)
            {
                if (device.transfer != transfer)
                    return;
                device.transfer = 0;
                device.newFirmwareVersion = version;
                Answer(device, FlagStatusCode.DFU_REBOOTING, (int)MessageID.COMMIT, "Transfer done, ready to reboot");
            }
        }

        /// <summary>
        /// After DFU_REBOOTING the transferred firmware becomes the device's: DFU_SUCCESS.
        /// </summary>
        public static void ApplyNewFirmwareEx(int handle, int level)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                if (device.newFirmwareVersion == null)
                {
                    Answer(device, FlagStatusCode.DFU_FAILED, (int)MessageID.DFU_FAIL, "No transferred firmware to apply");
                    return;
                }
                device.firmwareVersion = device.newFirmwareVersion;
                device.newFirmwareVersion = null;
                Answer(device, FlagStatusCode.DFU_SUCCESS, (int)MessageID.DFU_SUCCESS, "DFU success, firmware " + device.firmwareVersion);
            }
        }

        /// <summary>
        /// Stops a running transfer: USER_CANCEL, then NOTIFYCANCELING.
        /// </summary>
        public static void StopDataTransferEx(int handle)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                if (device.transfer == 0)
                    return;
                device.transfer = 0;
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.USER_CANCEL, "User cancel");
                Answer(device, FlagStatusCode.NOTIFYCANCELING, (int)Sdk_actionFlag.USER_CANCEL, "DFU canceled");
            }
        }

        public static void StopDataTransfer()
        {
            if (current != null)
                StopDataTransferEx(current.handle);
        }

        /// <summary>
        /// Frees the device's firmware update: a running transfer stops and the files and the
        /// transferred firmware are dropped. No answer.
        /// </summary>
        public static void ClearResourceEx(int handle)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                device.transfer = 0;
                device.newFirmwareVersion = null;
                device.agentPath = "";
                device.partnerPath = "";
            }
        }

        /// <summary>
        /// Writes the file to a custom partition of the device opened last: 0, or -1 when the file
        /// can't be read.
        /// </summary>
        public static int programCustomPartition(string file, int address, int a, int b)
        {
            return current != null && current.open && ReadFirmware(file) != null ? 0 : -1;
        }
    }
}
