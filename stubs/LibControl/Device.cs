// Stand-in for the headset maker's device-control SDK: the simulated devices behind it, the
// thread that hands answers to the result callback, and the session calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace DalvaTro
{
    public static partial class LibControl
    {
        /// <summary>
        /// One simulated device. Its state outlives a close, as a real device's does, and a reopen
        /// of the same vid and pid gets the same handle back.
        /// </summary>
        private sealed partial class Device
        {
            public int handle;
            public GardavexDeviceType type;
            public GardavexProductCategory category;
            public bool open;
            public SDK_ApiResultCallback result_cb;
            public SDK_LogCallback log_cb;
            public int connectionMode = (int)ConnectionMode.CONNMODE_PURE_LOCAL_BASED;
        }

        /// <summary>
        /// Puts the settings a Set call can change back to the device's defaults.
        /// </summary>
        static partial void ResetSettings(Device device);

        private const int FIRST_LOCAL_HANDLE = 128;
        private const int OPEN_MS = 200;

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Device> localDevices = new Dictionary<int, Device>();
        private static readonly Dictionary<int, Device> handles = new Dictionary<int, Device>();
        private static readonly BlockingCollection<Action> answers = new BlockingCollection<Action>();
        private static Device current;
        /// <summary>
        /// Number of the last background run started (a transfer, a scan, a log dump).
        /// </summary>
        private static int lastRun;

        static LibControl()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action answer in answers.GetConsumingEnumerable())
                    answer();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Queues one answer. It reaches the device's result callback from the stand-in's own
        /// thread, after the call that caused it has returned, in call order.
        /// </summary>
        private static void Answer(Device device, FlagStatusCode status, int msgID, double extra1 = 0, double extra2 = 0, byte[] extra3 = null)
        {
            Result result = new Result
            {
                statusCode = (int)status,
                msgID = msgID,
                extra1 = extra1,
                extra2 = extra2,
                extra3 = extra3 ?? new byte[0],
            };
            SDK_ApiResultCallback callback = device.result_cb;
            SDK_LogCallback log = device.log_cb;
            answers.Add(() =>
            {
                log?.Invoke(2, "result: statusCode = " + result.statusCode + ", msgID = " + result.msgID + ", extra1 = " + result.extra1 + ", extra2 = " + result.extra2);
                callback?.Invoke(result);
            });
        }

        private static void Answer(Device device, FlagStatusCode status, int msgID, string text)
        {
            Answer(device, status, msgID, 0, 0, Encoding.Default.GetBytes(text));
        }

        /// <summary>
        /// The open device (local, or remote behind an open dongle) with this handle, or null.
        /// </summary>
        private static Device Find(int handle)
        {
            lock (sync)
            {
                Device device;
                return handles.TryGetValue(handle, out device) && device.open ? device : null;
            }
        }

        /// <summary>
        /// Text as a fixed-size, NUL-padded byte field.
        /// </summary>
        private static byte[] Field(string text, int size)
        {
            byte[] field = new byte[size];
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            Array.Copy(bytes, field, Math.Min(bytes.Length, size - 1));
            return field;
        }

        /// <summary>
        /// Opens the device named by vid and pid. How it is opened tells what answers: a headset
        /// over SPP, a dongle over HID. Returns the device's handle, or -1 when there is no such
        /// device (a vid or pid of 0).
        /// </summary>
        public static int InitializeGardavexSDKEx(InitParam param)
        {
            if (param.vid == 0 || param.pid == 0)
                return -1;
            Device device;
            lock (sync)
            {
                int key = ((ushort)param.vid << 16) | (ushort)param.pid;
                if (!localDevices.TryGetValue(key, out device))
                {
                    device = new Device();
                    device.handle = FIRST_LOCAL_HANDLE + localDevices.Count;
                    device.type = Enum.IsDefined(typeof(GardavexDeviceType), param.conn_dev_type) ? (GardavexDeviceType)param.conn_dev_type : GardavexDeviceType.HEADSET;
                    device.category = device.type == GardavexDeviceType.DONGLE ? GardavexProductCategory.AB1565_LEA_DONGLE
                        : device.type == GardavexDeviceType.EARBUDS ? GardavexProductCategory.AB1565_Earbuds : GardavexProductCategory.HEADSET;
                    ResetSettings(device);
                    localDevices.Add(key, device);
                    handles.Add(device.handle, device);
                }
                device.open = true;
                // An open without callbacks (a second session on the device) keeps the first's.
                device.result_cb = param.result_cb ?? device.result_cb;
                device.log_cb = param.log_cb ?? device.log_cb;
                current = device;
            }
            device.log_cb?.Invoke(1, "open vid 0x" + param.vid.ToString("X4") + ", pid 0x" + param.pid.ToString("X4") + ", handle " + device.handle);
            // The device takes a moment to open, so the caller is ready for its answer.
            answers.Add(() => Thread.Sleep(OPEN_MS));
            Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.CONNECT, (int)device.category);
            return device.handle;
        }

        /// <summary>
        /// The open device's handle for param's vid and pid, else -1.
        /// </summary>
        public static int GetDeviceHandleEx(InitParam param)
        {
            lock (sync)
            {
                Device device;
                int key = ((ushort)param.vid << 16) | (ushort)param.pid;
                return localDevices.TryGetValue(key, out device) && device.open ? device.handle : -1;
            }
        }

        /// <summary>
        /// Closes every open device; a running transfer stops. No answer.
        /// </summary>
        public static void CloseGardavexSDKEx()
        {
            lock (sync)
            {
                foreach (Device device in handles.Values)
                    Close(device);
            }
        }

        private static void Close(Device device)
        {
            device.open = false;
            device.transfer = 0;
        }

        public static int GetConnectiontMode(int handle)
        {
            Device device = Find(handle);
            return device == null ? -1 : device.connectionMode;
        }

        public static void SetConnectiontMode(int handle, ConnectionMode mode)
        {
            Device device = Find(handle);
            if (device != null)
                device.connectionMode = (int)mode;
        }

        public static int GetProductCategoryEx(int handle)
        {
            Device device = Find(handle);
            return device == null ? (int)GardavexProductCategory.UNKNOWN : (int)device.category;
        }

        /// <summary>
        /// The product category of the device opened last.
        /// </summary>
        public static int getProductCategory()
        {
            Device device = current;
            return device == null ? (int)GardavexProductCategory.UNKNOWN : GetProductCategoryEx(device.handle);
        }
    }
}
