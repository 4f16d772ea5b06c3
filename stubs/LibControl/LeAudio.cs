// Stand-in for the headset maker's device-control SDK: LE audio (the dongle's scan, remote devices
// and active audio device), custom NV items and commands, and the log dump.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace DalvaTro
{
    public static partial class LibControl
    {
        private sealed partial class Device
        {
            // A remote LE device: its address (least significant byte first) and what it advertises.
            public byte addressType;
            public byte[] leAddress;
            /// <summary>
            /// The name it advertises from the factory; deviceName is the one it has now.
            /// </summary>
            public string name;
            public sbyte rssi;
            public GardavexLinkType linkType;
            public byte groupId;
            public GardavexDeviceRole role;

            // A dongle: the running scan's number (0 when none runs) and the active audio group.
            public int scan;
            public byte activeGroup;

            /// <summary>
            /// Custom NV items, keyed by target &lt;&lt; 16 | nv_id.
            /// </summary>
            public readonly Dictionary<int, byte[]> nv = new Dictionary<int, byte[]>();
            /// <summary>
            /// Number of the running log dump, 0 when none runs.
            /// </summary>
            public int logDump;
        }

        private const int SCAN_STEP_MS = 300;
        private const int LOG_DUMP_STEP_MS = 100;

        private static List<Device> inRange;

        /// <summary>
        /// The remote devices in range of a dongle, created once (under sync). Each has a handle of
        /// its own below the local range and is open while connected.
        /// </summary>
        private static List<Device> InRange()
        {
            if (inRange == null)
            {
                inRange = new List<Device>
                {
                    // 0A1B2C3D4E01
                    new Device { handle = 1, type = GardavexDeviceType.EARBUDS, category = GardavexProductCategory.AB1565_Earbuds, name = "DalvaTro Buds L",
                        addressType = 0, leAddress = new byte[] { 0x01, 0x4E, 0x3D, 0x2C, 0x1B, 0x0A }, rssi = -48, linkType = GardavexLinkType.LEA, groupId = 1, role = GardavexDeviceRole.AGENT },
                    // 0A1B2C3D4E02
                    new Device { handle = 2, type = GardavexDeviceType.EARBUDS, category = GardavexProductCategory.AB1565_Earbuds, name = "DalvaTro Buds R",
                        addressType = 0, leAddress = new byte[] { 0x02, 0x4E, 0x3D, 0x2C, 0x1B, 0x0A }, rssi = -52, linkType = GardavexLinkType.LEA, groupId = 1, role = GardavexDeviceRole.PARTNER },
                    // C3D4E5F60703
                    new Device { handle = 3, type = GardavexDeviceType.HEADSET, category = GardavexProductCategory.HEADSET, name = "DalvaTro Headset",
                        addressType = 1, leAddress = new byte[] { 0x03, 0x07, 0xF6, 0xE5, 0xD4, 0xC3 }, rssi = -67, linkType = GardavexLinkType.ULL2, groupId = 2, role = GardavexDeviceRole.AGENT },
                };
                foreach (Device remote in inRange)
                {
                    ResetSettings(remote);
                    handles[remote.handle] = remote;
                }
            }
            return inRange;
        }

        /// <summary>
        /// The open dongle with this handle, or null: only a dongle has LE devices in range.
        /// </summary>
        private static Device Dongle(int handle)
        {
            Device device = Find(handle);
            return device != null && device.type == GardavexDeviceType.DONGLE ? device : null;
        }

        /// <summary>
        /// The remote device in range with this address, or null (under sync).
        /// </summary>
        private static Device Remote(byte[] address)
        {
            return InRange().Find(remote => remote.leAddress.SequenceEqual(address));
        }

        /// <summary>
        /// [address type][6 address bytes], as the connect and disconnect answers carry it.
        /// </summary>
        private static byte[] Address(Device remote)
        {
            return new[] { remote.addressType }.Concat(remote.leAddress).ToArray();
        }

        private static RemoteDeviceStatus Status(Device remote)
        {
            if (remote == null)
                return new RemoteDeviceStatus { le_address = new byte[6] };
            return new RemoteDeviceStatus
            {
                type = remote.addressType,
                le_address = (byte[])remote.leAddress.Clone(),
                device_handle_id = (ushort)remote.handle,
                group_id = remote.groupId,
                role = (byte)remote.role,
                connect = (byte)(remote.open ? 1 : 0),
                link_type = (byte)remote.linkType,
            };
        }

        /// <summary>
        /// One GET_LE_ADV_REPORT per device in range, a step apart, until all have reported or
        /// StopScanRemoteDevice. extra3 = [link type][address type][6 address bytes][rssi][name].
        /// </summary>
        public static void ScanRemoteDevice(int handle, ScanParam param)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            int run;
            List<Device> remotes;
            lock (sync)
            {
                run = dongle.scan = ++lastRun;
                remotes = InRange();
            }
            Thread thread = new Thread(() =>
            {
                foreach (Device remote in remotes)
                {
                    Thread.Sleep(SCAN_STEP_MS);
                    lock (sync)
                    {
                        if (dongle.scan != run || !dongle.open)
                            return;
                        byte[] report = new[] { (byte)remote.linkType, remote.addressType }.Concat(remote.leAddress)
                            .Concat(new[] { (byte)remote.rssi }).Concat(Encoding.ASCII.GetBytes(remote.deviceName)).ToArray();
                        Answer(dongle, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.GET_LE_ADV_REPORT, 0, 0, report);
                    }
                }
                lock (sync)
                {
                    if (dongle.scan == run)
                        dongle.scan = 0;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void StopScanRemoteDevice(int handle)
        {
            Device dongle = Dongle(handle);
            if (dongle != null)
                lock (sync)
                    dongle.scan = 0;
        }

        /// <summary>
        /// Connects the device in range with param's address; it answers commands at its own
        /// handle through the dongle's callback. CONNECTSTATUS + LEA_REMOTE_CONNECTED,
        /// extra3 = [address type][6 address bytes].
        /// </summary>
        public static void ConnectRemoteDevice(int handle, ConnParam param)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            lock (sync)
            {
                Device remote = Remote(param.le_address);
                if (remote == null)
                    return;
                remote.open = true;
                remote.result_cb = dongle.result_cb;
                remote.log_cb = dongle.log_cb;
                Answer(dongle, FlagStatusCode.CONNECTSTATUS, (int)MessageID.LEA_REMOTE_CONNECTED, 0, 0, Address(remote));
            }
        }

        /// <summary>
        /// DISCONNECTSTATUS + LEA_REMOTE_DISCONNECTED, extra3 = [address type][6 address bytes].
        /// </summary>
        public static void DisconnectRemoteDevice(int handle, ConnParam param)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            lock (sync)
            {
                Device remote = Remote(param.le_address);
                if (remote == null)
                    return;
                Close(remote);
                Answer(dongle, FlagStatusCode.DISCONNECTSTATUS, (int)MessageID.LEA_REMOTE_DISCONNECTED, 0, 0, Address(remote));
            }
        }

        /// <summary>
        /// FLAGSTATUSOK + GET_REMOTE_DEVICE, extra1 = the number of connected devices.
        /// </summary>
        public static void QueryRemoteDeviceList(int handle)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            lock (sync)
                Answer(dongle, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.GET_REMOTE_DEVICE, InRange().Count(remote => remote.open));
        }

        /// <summary>
        /// The index-th connected device (all zero, with a zero address, when there is none).
        /// </summary>
        public static void GetRemoteDeviceListResult(int handle, int index, out RemoteDeviceStatus status)
        {
            Device dongle = Dongle(handle);
            lock (sync)
                status = Status(dongle == null ? null : InRange().Where(remote => remote.open).ElementAtOrDefault(index));
        }

        /// <summary>
        /// The device in range with param's address, connected or not.
        /// </summary>
        public static void GetRemoteDeviceStatus(int handle, ConnParam param, out RemoteDeviceStatus status)
        {
            Device dongle = Dongle(handle);
            lock (sync)
                status = Status(dongle == null ? null : Remote(param.le_address));
        }

        /// <summary>
        /// CONNECTSTATUS or DISCONNECTSTATUS (as the device is) + LEA_GET_REMOTE_DEVICE_STATUS,
        /// extra3 = [address type][6 address bytes], as page_lea's UpdateRemoteDeviceStatus reads it.
        /// </summary>
        public static void QueryRemoteDeviceStatus(int handle, ConnParam param)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            lock (sync)
            {
                Device remote = Remote(param.le_address);
                if (remote != null)
                    Answer(dongle, remote.open ? FlagStatusCode.CONNECTSTATUS : FlagStatusCode.DISCONNECTSTATUS, (int)MessageID.LEA_GET_REMOTE_DEVICE_STATUS, 0, 0, Address(remote));
            }
        }

        /// <summary>
        /// FLAGSTATUSOK + GET_AUDIO_ACTIVE_DEVICE, extra1 = the active group id (0: none yet).
        /// </summary>
        public static void GetAudioActiveDevice(int handle)
        {
            Device dongle = Dongle(handle);
            if (dongle != null)
                lock (sync)
                    Answer(dongle, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.GET_AUDIO_ACTIVE_DEVICE, dongle.activeGroup);
        }

        /// <summary>
        /// The group of the device with param's address becomes the active one. No answer.
        /// </summary>
        public static void SetAudioActiveDevice(int handle, ConnParam param)
        {
            Device dongle = Dongle(handle);
            if (dongle == null)
                return;
            lock (sync)
            {
                Device remote = Remote(param.le_address);
                if (remote != null)
                    dongle.activeGroup = remote.groupId;
            }
        }

        /// <summary>
        /// Stores the first nv_length bytes of data. FLAGSTATUSOK + WRITE_NV_DATA.
        /// </summary>
        public static void CustomWriteNvEx(int handle, NvSettings settings)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                device.nv[settings.target << 16 | settings.nv_id] = settings.data.Take(settings.nv_length).ToArray();
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.WRITE_NV_DATA);
            }
        }

        /// <summary>
        /// FLAGSTATUSOK + READ_NV_DATA, extra1 = length, extra3 = the stored bytes (none for an
        /// item never written).
        /// </summary>
        public static void CustomReadNvEx(int handle, NvSettings settings)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                byte[] data;
                if (!device.nv.TryGetValue(settings.target << 16 | settings.nv_id, out data))
                    data = new byte[0];
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.READ_NV_DATA, data.Length, 0, data);
            }
        }

        /// <summary>
        /// The simulated device echoes the command: FLAGSTATUSOK + CUSTOME_RACE_CMD_RSP,
        /// extra1 = length, extra3 = the first cmd_length bytes of cmd.
        /// </summary>
        public static void SendCustomCommandEx(int handle, CmdSettings settings)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            byte[] reply = settings.cmd.Take(settings.cmd_length).ToArray();
            Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.CUSTOME_RACE_CMD_RSP, reply.Length, 0, reply);
        }

        /// <summary>
        /// The simulated device sends one reply per command, so nothing is left to receive. No
        /// answer.
        /// </summary>
        public static void CustomCommandReceiverStopEx(int handle)
        {
        }

        public static void StartLogDumpEx(int handle)
        {
            LogDump(Find(handle));
        }

        public static void TriggerLogDumpEx(int handle)
        {
            LogDump(Find(handle));
        }

        /// <summary>
        /// DFU_PROGRESSING + GET_DEBUG_INFO_STATUS, extra3 = the percentage as text, 0 to 100 in
        /// steps of 10 on a thread of its own. A new dump or a close stops the one running.
        /// </summary>
        private static void LogDump(Device device)
        {
            if (device == null)
                return;
            int run;
            lock (sync)
                run = device.logDump = ++lastRun;
            Thread thread = new Thread(() =>
            {
                for (int percent = 0; percent <= 100; percent += 10)
                {
                    Thread.Sleep(LOG_DUMP_STEP_MS);
                    lock (sync)
                    {
                        if (device.logDump != run || !device.open)
                            return;
                        Answer(device, FlagStatusCode.DFU_PROGRESSING, (int)Sdk_actionFlag.GET_DEBUG_INFO_STATUS, percent.ToString());
                    }
                }
                lock (sync)
                {
                    if (device.logDump == run)
                        device.logDump = 0;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
