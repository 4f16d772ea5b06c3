// Stand-in for the headset maker's device-control SDK (LibControl) and the device behind it.
// The real SDK and device can't be had here; this declares only what the program calls. It is
// compiled into the program (its LocalDevice carries the program's GardavexProductCategory).
namespace DalvaTro
{
    public static partial class LibControl
    {
        public delegate void SDK_LogCallback(int log_level, string log);
        public delegate void SDK_ApiResultCallback(Result result);

        public enum ConnectionMode
        {
            CONNMODE_NONE = GardavexConnectionMode.NONE,
            CONNMODE_LE_MULTICONN_REMOTE_BASED = GardavexConnectionMode.MULTI_DEVICES,
            CONNMODE_LE_COEXIST = GardavexConnectionMode.COEXIST,
            CONNMODE_PURE_LOCAL_BASED = GardavexConnectionMode.SINGLE,
        }

        public enum TARGET
        {
            LOCAL = 0,
            REMOTE = 1,
        }

        public struct InitParam
        {
            public short vid;
            public short pid;
            public int conn_dev_type;
            public int target_dev_type;
            public SDK_LogCallback log_cb;
            public SDK_ApiResultCallback result_cb;

            public InitParam(short vid, short pid, int conn_dev_type, int target_dev_type, SDK_LogCallback log_cb, SDK_ApiResultCallback result_cb)
            {
                this.vid = vid;
                this.pid = pid;
                this.conn_dev_type = conn_dev_type;
                this.target_dev_type = target_dev_type;
                this.log_cb = log_cb;
                this.result_cb = result_cb;
            }
        }

        public struct Result
        {
            public int statusCode;
            public int msgID;
            public double extra1;
            public double extra2;
            public byte[] extra3;
        }

        public struct LocalDevice
        {
            public short handle;
            public GardavexProductCategory product_category;
        }

        public struct FotaPackageInformation
        {
            public byte[] fw_name;
            public byte[] product_category;
            public byte[] version;
        }

        public struct DeviceInformation
        {
            public byte[] firmware_version;
            public byte[] device_vid;
            public byte[] device_pid;
            public byte[] device_mid;
            public byte[] device_mac;
            public byte[] device_name;
            public byte[] role;
            public byte[] device_uid;
            public int channel;
            public int connectable;
            public int preferred_protocol;
        }

        public struct AncSettings
        {
            public int filter_index;
            public int anc_mode;
            public double anc_gain;
            public double passthrough_gain;
        }

        public struct SidetoneInfo
        {
            public byte onoff;
            public short level;
        }

        public struct EnvironmentDetectionInfo
        {
            public int level;
            public int ff_gain;
            public int fb_gain;
            public int left_stationary_noise;
            public int right_stationary_noise;
        }

        public struct NvSettings
        {
            public byte target;
            public ushort nv_id;
            public ushort nv_length;
            public byte[] data;
        }

        public struct CmdSettings
        {
            public byte target;
            public ushort cmd_length;
            public byte resp_type;
            public byte[] cmd;
        }

        public struct ScanParam
        {
            public int timeout;
        }

        public struct ConnParam
        {
            public byte type;
            public byte[] le_address;
            public byte link_type;
        }

        public struct RemoteDeviceStatus
        {
            public byte type;
            public byte[] le_address;
            public ushort device_handle_id;
            public byte group_id;
            public byte role;
            public byte connect;
            public byte link_type;
        }

        public struct EqParameter
        {
            public int bandType;
            public double gainValue;
            public double frequency;
            public double qValue;

            public EqParameter(int bandType, double gainValue, double frequency, double qValue)
            {
                this.bandType = bandType;
                this.gainValue = gainValue;
                this.frequency = frequency;
                this.qValue = qValue;
            }
        }

        public struct EqPayload
        {
            public int index;
            public int bandCount;
            public int sampleRate;
            public double calibration;
            public double leftGain;
            public double rightGain;
            public EqParameter[] parameters;

            public EqPayload(int index, int bandCount, int sampleRate, double calibration, double leftGain, double rightGain, EqParameter[] parameters)
            {
                this.index = index;
                this.bandCount = bandCount;
                this.sampleRate = sampleRate;
                this.calibration = calibration;
                this.leftGain = leftGain;
                this.rightGain = rightGain;
                this.parameters = parameters;
            }
        }

        public struct EqSettings
        {
            public int categoryId;
            public int status;
            public EqPayload[] payload;
        }

        public struct GestureSettings
        {
            public int side_id;
            public int single_tap_left_action;
            public int single_tap_right_action;
            public int double_tap_left_action;
            public int double_tap_right_action;
            public int long_press_left_action;
            public int long_press_right_action;
            public int triple_tap_left_action;
            public int triple_tap_right_action;
            public int dlong_left_action;
            public int dlong_right_action;
        }
    }
}
