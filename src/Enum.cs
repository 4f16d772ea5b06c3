/*
 * Defines the integer codes the library shares for status, connection state and mode, device roles
 * and types, FOTA package types, audio channels, MMI states, notify modules, product categories,
 * protocols, ANC filters, call handling and message identifiers. Members without an explicit value
 * take the previous value plus one, so inserting a member shifts every later one. Several enums
 * pin UNKNOWN to -1 so it stays apart from the zero-based values.
 */
namespace DalvaTro
{
    /// <summary>
    /// STATUS_SUCCESS is 0 and the rest count up implicitly, so STATUS_DFU_SUCCESS is 1 and
    /// STATUS_TX_PROGRESS is 14, while STATUS_UNKNOWN is fixed at -1.
    /// </summary>
    public enum StatusCode
    {
        STATUS_SUCCESS = 0,
        STATUS_DFU_SUCCESS,
        STATUS_TIMEOUT,
        STATUS_CANCEL,
        STATUS_FAIL,
        STATUS_REBOOT,
        STATUS_RECONNECT,
        STATUS_CONNECT,
        STATUS_DISCONNECT,
        STATUS_NOTIFY,
        STATUS_REMOTE_CONNECT,
        STATUS_REMOTE_DISCONNECT,
        STATUS_WARNING,
        STATUS_RESET,
        STATUS_TX_PROGRESS,
        STATUS_UNKNOWN = -1,
    }

    public enum GardavexConnectionMode
    {
        NONE,
        MULTI_DEVICES,
        COEXIST,
        SINGLE,
    }

    public enum GardavexConnectionStatus
    {
        UNKNOWN = -1,
        DISCONNECTED = 0,
        CONNECTED = 1,
    }

    /// <summary>
    /// DUAL restates the 4 it would get anyway, and later members continue from it, so TWS is 5 and
    /// BTHID_TWS is 8.
    /// </summary>
    public enum DalvaTroEnum
    {
        LOCAL = 0,
        REMOTE,
        LOCAL_RELAY_TO_PARTNER,
        REMOTE_RELAY_TO_PARTNER,
        DUAL = 4,
        TWS,
        REMOTE_DUAL,
        BTHID,
        BTHID_TWS,
    }

    /// <summary>
    /// Each role is one bit: CLIENT 16, PARTNER 32 and AGENT 64. UNKNOWN is 255, which has all
    /// three bits set, so a bit test against UNKNOWN matches every role and only an equality test
    /// tells it apart.
    /// </summary>
    public enum GardavexDeviceRole
    {
        UNKNOWN = 0xff,
        NONE = 0,
        CLIENT = 1 << 4,
        PARTNER = 1 << 5,
        AGENT = 1 << 6,
    }

    public enum GardavexDeviceType
    {
        UNKNOWN = -1,
        HEADSET = 0,
        EARBUDS = 1,
        DONGLE = 2,
    }

    /// <summary>
    /// Values are tied to GardavexDeviceType, so a package type casts one-to-one to a device type.
    /// </summary>
    public enum GardavexFotaPackageType
    {
        UNKNOWN = -1,
        HEADSET = (int)GardavexDeviceType.HEADSET,
        EARBUDS = (int)GardavexDeviceType.EARBUDS,
        DONGLE = (int)GardavexDeviceType.DONGLE
    }

    public enum GardavexLinkType
    {
        NONE = 0,
        LEA = 1,
        ULL2 = 2,
        BT = 3,
    }

    /// <summary>
    /// States sit in three numbered groups: BT_OFF 0 to HFP_MULTITPART_CALL 10, WIRED_MUSIC_PLAY at
    /// 16, and A2DP_PLAYING 24 to STATE_RESERVED7 31, leaving 11 to 15 and 17 to 23 unused.
    /// </summary>
    public enum GardavexMmiState
    {
        BT_OFF = 0x00,
        DISCONNECTED,
        CONNECTABLE,
        CONNECTED,
        HFP_INCOMING,
        HFP_OUTGOING,
        HFP_CALLACTIVE,
        HFP_CALLACTIVE_WITHOUT_SCO,
        HFP_TWC_INCOMING,
        HFP_TWC_OUTGOING,
        HFP_MULTITPART_CALL,

        WIRED_MUSIC_PLAY = 0x10,

        A2DP_PLAYING = 0x18,
        STATE_HELD_ACTIVE = 0x19,
        STATE_FIND_ME,
        STATE_VA,
        ULTRA_LOW_LATENCY_PLAYING,
        STATE_RESERVED5,
        STATE_RESERVED6,
        STATE_RESERVED7,

        /// <summary>
        /// Counting on from STATE_RESERVED7 makes this 32, one above the highest state, while only
        /// 20 states are defined.
        /// </summary>
        TOTAL_STATE_NO
    }

    public enum GardavexNotifyModuleId
    {
        NOTIFY_EQ_INDEX = 0x00,
        NOTIFY_ANC_STATUS = 0x05,
        NOTIFY_CUSTOMER_BASE = 0x64,
        NOTIFY_AGENT_BATTERY = 0x65,
        NOTIFY_PARTNER_BATTERY = 0x66,
        NOTIFY_BOX_BATTERY = 0x67,
        NOTIFY_AWS_STATE = 0x68,
        NOTIFY_TOUCH_STATE = 0xC8,
        NOTIFY_SIDETONE_LEVEL = 0xCE,
        NOTIFY_SIDETONE_ONOFF = 0xCF,
        NOTIFY_MMI_STATE = 0x12d, // 301
        NOTIFY_RHO = 0x0191,
    }

    /// <summary>
    /// Categories count 0 to 15 in declaration order and UNKNOWN follows at 16, not -1, so adding a
    /// category before it changes UNKNOWN's value too.
    /// </summary>
    public enum GardavexProductCategory
    {
        AB1565_ULL1_DONGLE = 0,
        HEADSET,
        AB1565_LEA_DONGLE,
        AB1565_DUAL_DONGLE,
        AB1568_dual_chip,
        AB1565_dual_chip,
        AB158x_HEADSET,
        AB158x_EARBUDS,
        AB158x_LEA_DONGLE,
        AB158x_ULL2_DONGLE,
        AB1565_ULL2_DONGLE,
        AB1585_dual_chip_BT,
        AB1585_dual_chip_ULL2_USB,
        AB1565_Earbuds,
        AB1568_Earbuds,
        AB1568_ULL2_DONGLE,
        UNKNOWN
    }

    /// <summary>
    /// Each protocol is one distinct bit, at positions 0, 4, 8, 12 and 16, because the literals
    /// step one hex digit at a time; PROTOCOL_USB is 65536.
    /// </summary>
    public enum ConnectionProtocol
    {
        PROTOCOL_UNKNOWN = 0x00,
        PROTOCOL_BLE = 0x0001,
        PROTOCOL_SPP = 0x0010,
        PROTOCOL_WIFI = 0x0100,
        PROTOCOL_CABLE = 0x1000,
        PROTOCOL_USB = 0x10000,
    }

    /// <summary>
    /// This uses 1 and 2 for left and right, while GardavexAudioChannel uses 0 and 1, so the two
    /// enums do not convert by a plain cast.
    /// </summary>
    public enum AudioChannel
    {
        UNKNOWN = -1,
        NONE_CHANNEL = 0,
        STEREO_LEFT   = 1,
        STEREO_RIGHT = 2
    }

    public enum GardavexAudioChannel
    {
        UNKNOWN = -1,
        LEFT = 0,
        RIGHT = 1
    }

    /// <summary>
    /// ANC4 is 7, placed after the pass-through filters at 4 to 6, so the ANC values are not one
    /// contiguous range and a check such as value &lt;= 3 misses ANC4.
    /// </summary>
    public enum AncFilter
    {
        OFF = 0, ANC1 = 1, ANC2 = 2, ANC3 = 3, PassThrough1 = 4, PassThrough2 = 5, PassThrough3 = 6, ANC4 = 7,
    }

    public enum HandlePhoneType
    {
        ACCEPT = 0,
        REJECT = 1,
        END = 2,
    }

    /// <summary>
    /// Identifiers fall into numeric bands starting at 0x03E9 (1001), 0x05DC (1500), 0x0BB9 (3001),
    /// 0x2710 (10000), 0x4E20 (20000) and others. Where a SET_ member repeats a query's name, its
    /// value is the query's plus one, as with DEVICE_NAME 0x03E9 and SET_DEVICE_NAME 0x03EA.
    /// </summary>
    public enum MessageID
    {
        UNKNOWN = -1,
        NOTIFY_FROM_DEVICE = 0x0000,
        FW_VERSION = 0x0001,

        DEVICE_NAME = 0x03E9,
        SET_DEVICE_NAME = 0x03EA,

        ANC_STATUS = 0x03EB,
        MULTI_AI_STATUS = 0x03EC,
        SET_MULTI_AI_STATUS = 0x03ED,

        FIND_ME_STATUS = 0x03EE,
        SET_FIND_ME_STATUS = 0x03EF,

        TWS_STATUS = 0x03F1,
        SEALING_STATUS = 0x03F2,

        DEVICE_INFO = 0x03F4,
        BATTERY_STATUS = 0x03F5,

        SMART_SWITCH_STATUS = 0x03F8,
        SET_SMART_SWITCH_STATUS = 0x03F9,

        TOUCH_STATUS = 0x05DC,
        SET_TOUCH_STATUS = 0x05DD,

        AUTO_PAUSE = 0x05DE,
        SET_AUTO_PAUSE = 0x05DF,

        AUTO_POWER_OFF = 0x05E0,
        SET_AUTO_POWER_OFF = 0x05E1,

        SIDETONE_LEVEL = 0x05E2,
        SET_SIDETONE_LEVEL = 0x05E3,

        SIDETONE_STATE = 0x05E4,
        SET_SIDETONE_STATE = 0x05E5,

        VOICE_PROMPTS_STATUS = 0x05E6,
        SET_VOICE_PROMPTS_STATUS = 0x05E7,

        PEQ_INFO = 0x0BB9,
        RUNNING_PEQ_STATUS = 0x0BBA,
        SET_EQ_INDEX = 0x0BBB,
        REALTIME_UPDATE_EQ = 0x0BBC,
        SAVE_EQ_STATUS = 0x0BBD,

        GESTURE_INFO = 0x0FA1,
        SET_GESTURE_STATUS = 0x0FA2,

        ANTENNA_INFO = 0x1389,

        MMI_STATE = 0x138A,

        HANDLE_PHONE_STATUS = 0x138B,

        SET_FACTORY_RESET = 0x138C,

        GET_GAME_CHAT_BALANCE_SETTINGS = 0x1770,
        SET_GAME_CHAT_BALANCE_SETTINGS = 0x1771,
        GAME_CHAT_RATIO = 0x1772,
        GAME_MIC_VOLUME = 0X1773,

        ADVANCED_PASSTHROUGH_STATUS = 0x1B58,
        SET_ADVANCED_PASSTHROUGH_STATUS = 0x1B59,

        ENVIRONMENT_DETECTION_INFO = 0x1B5A,
        ENVIRONMENT_DETECTION_STATUS = 0x1B5B,
        SET_ENVIRONMENT_DETECTION_STATUS = 0x1B5C,

        CHIP_SETTING = 0x2329,
        DEVICE_TYPE = 0x232a,

        AGENT_CHANNEL = 0x232B,
        SEND_CUSTOM_CMD = 0x270F,

        /// <summary>
        /// PROGRESS through LOG_DUMP_PROGRESS run consecutively from 0x2710 (10000) to 0x2721
        /// (10017).
        /// </summary>
        PROGRESS = 0x2710,
        NORMAL = 0x2711,
        TASK_TIMEOUT_RETRY = 0x2712,
        QUERY_SINGLE_FOTA_INFO = 0x2713,
        QUERY_DUAL_FOTA_INFO = 0x2714,
        DEVICE_CANCEL = 0x2715,
        DFU_PING = 0x2716,
        RECONNECT = 0x2717,
        CONNECT = 0x2718,
        COMMIT = 0x2719,
        FOTA_STATUS = 0x271A,

        INTEGRITY_CHECK_SUCCESS = 0x271B,

        DFU_SUCCESS = 0x271C,
        DFU_FAIL = 0x271D,
        DFU_USER_CANCEL = 0x271E,
        BATTERY_LOW = 0x271F,
        READ_WRITE_ERROR = 0x2720,
        LOG_DUMP_PROGRESS = 0x2721,

        LEA_DONGLE_STREAM_MODE = 0x36B0,
        SET_LEA_DONGLE_STREAM_MODE = 0x36B1,

        LEA_SCAN_NOTIFICATION = 0x3A98,
        LEA_GET_REMOTE_DEVICE_LIST = 0x3A99,
        LEA_REMOTE_CONNECTED = 0x3A9A,
        LEA_REMOTE_DISCONNECTED = 0x3A9B,
        LEA_GET_REMOTE_DEVICE_STATUS = 0x3A9C,
        LEA_GET_AUDIO_ACTIVE_DEV = 0x3A9D,

        MCU_COMMIT = 0x4E20,
        MCU_CHECK_INTEGRITY = 0x4E21,
        MCU_STATE = 0x4E22,
        MCU_UPDATE_SUCCESS = 0x4E23,

        UNKNOWN_NOTIFY_FROM_DEVICE = 0x4E24,

        CUSTOM_READ_NV = 0x4E25,
        CUSTOM_WRITE_NV = 0x4E26,
        CUSTOM_RACE = 0x4E27,
    }
}
