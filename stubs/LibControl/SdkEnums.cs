// Stand-in for the headset maker's device-control SDK: the enums it declares beside LibControl.
// One outcome has one number under all its names: the status codes follow DalvaTro.StatusCode,
// the message ids follow DalvaTro.MessageID and the DFU targets follow DalvaTroEnum.
namespace DalvaTro
{
    public enum FlagStatusCode
    {
        FLAGSTATUSOK = StatusCode.STATUS_SUCCESS,
        DFU_SUCCESS = StatusCode.STATUS_DFU_SUCCESS,
        DFU_TIMEOUT = StatusCode.STATUS_TIMEOUT,
        NOTIFYCANCELING = StatusCode.STATUS_CANCEL,
        DFU_FAILED = StatusCode.STATUS_FAIL,
        DFU_REBOOTING = StatusCode.STATUS_REBOOT,
        CLOSED = StatusCode.STATUS_DISCONNECT,
        CONNECTSTATUS = StatusCode.STATUS_REMOTE_CONNECT,
        DISCONNECTSTATUS = StatusCode.STATUS_REMOTE_DISCONNECT,
        DFU_PROGRESSING = StatusCode.STATUS_TX_PROGRESS,
    }

    /// <summary>
    /// The stress test page's names for the same status codes.
    /// </summary>
    public enum ResultCode
    {
        SDK_INIT_GARDAVEX_SDK = FlagStatusCode.FLAGSTATUSOK,
        SDK_DFU_SUCCESS = FlagStatusCode.DFU_SUCCESS,
        SDK_DFU_FAILURE = FlagStatusCode.DFU_FAILED,
        SDK_DFU_MCU_TYPE_ERROR = FlagStatusCode.DFU_REBOOTING,
        SDK_DFU_DISCONNECTED = FlagStatusCode.CLOSED,
        SDK_DFU_IN_PROGRESS = FlagStatusCode.DFU_PROGRESSING,
    }

    public enum Sdk_actionFlag
    {
        ACTION_NONE = MessageID.NOTIFY_FROM_DEVICE,
        CONNECT = MessageID.CONNECT,
        CONNECT_STATUS = MessageID.DEVICE_TYPE,
        GET_FW_VERSION = MessageID.QUERY_SINGLE_FOTA_INFO,
        GET_FW_INFO = MessageID.QUERY_DUAL_FOTA_INFO,
        GET_DFU_STATUS = MessageID.PROGRESS,
        USER_CANCEL = MessageID.DFU_USER_CANCEL,
        GET_DEBUG_INFO_STATUS = MessageID.LOG_DUMP_PROGRESS,
        GET_DEVICE_INFO = MessageID.DEVICE_INFO,
        GET_TWS_STATUS = MessageID.TWS_STATUS,
        GET_BATTERY_STATUS = MessageID.BATTERY_STATUS,
        GET_AGENT_CHANNEL = MessageID.AGENT_CHANNEL,
        GET_ANC_STATUS = MessageID.ANC_STATUS,
        GET_AUTO_PLAYPAUSE = MessageID.AUTO_PAUSE,
        SET_AUTO_PLAYPAUSE = MessageID.SET_AUTO_PAUSE,
        GET_INEAR_POWEROFF = MessageID.AUTO_POWER_OFF,
        SET_INEAR_POWEROFF = MessageID.SET_AUTO_POWER_OFF,
        GET_MULTIAI_STATUS = MessageID.MULTI_AI_STATUS,
        SET_MULTIAI_STATUS = MessageID.SET_MULTI_AI_STATUS,
        SET_FINDME = MessageID.SET_FIND_ME_STATUS,
        GET_SMARTCALLSWITCH = MessageID.SMART_SWITCH_STATUS,
        SET_SMARTCALLSWITCH = MessageID.SET_SMART_SWITCH_STATUS,
        GET_SEALING_STATUS = MessageID.SEALING_STATUS,
        GET_TOUCH_CONTROL = MessageID.TOUCH_STATUS,
        SET_TOUCH_CONTROL = MessageID.SET_TOUCH_STATUS,
        GET_SIDE_TONE_STATE = MessageID.SIDETONE_STATE,
        SET_SIDE_TONE_STATE = MessageID.SET_SIDETONE_STATE,
        SET_FACTORY_RESET = MessageID.SET_FACTORY_RESET,
        GET_VOICE_PROMPT_SWITCH = MessageID.VOICE_PROMPTS_STATUS,
        SET_VOICE_PROMPT_SWITCH = MessageID.SET_VOICE_PROMPTS_STATUS,
        GET_ADVANCED_PASSTHROUGH_STATUS = MessageID.ADVANCED_PASSTHROUGH_STATUS,
        SET_ADVANCED_PASSTHROUGH_STATUS = MessageID.SET_ADVANCED_PASSTHROUGH_STATUS,
        GET_PEQ_INFO = MessageID.PEQ_INFO,
        SET_PEQ_GLOBAL_GAIN = MessageID.RUNNING_PEQ_STATUS,
        SET_PEQ = MessageID.SET_EQ_INDEX,
        GET_CONN_INFO = MessageID.REALTIME_UPDATE_EQ,
        SET_PEQ_BY_TABLE_NAME = MessageID.SAVE_EQ_STATUS,
        GET_AIR_GESTURE_ACTION = MessageID.GESTURE_INFO,
        SET_AIR_GESTURE_ACTION = MessageID.SET_GESTURE_STATUS,
        GET_PHONE_OPERATION = MessageID.MMI_STATE,
        SET_PHONE_OPERATION = MessageID.HANDLE_PHONE_STATUS,
        GET_GAME_CHAT_RATIO = MessageID.GAME_CHAT_RATIO,
        GET_GAME_CHAT_VOLUME = MessageID.GAME_MIC_VOLUME,
        GET_ED = MessageID.ENVIRONMENT_DETECTION_INFO,
        GET_ED_STATUS = MessageID.ENVIRONMENT_DETECTION_STATUS,
        SET_ED_STATUS = MessageID.SET_ENVIRONMENT_DETECTION_STATUS,
        GET_DONGLE_LEADS = MessageID.LEA_DONGLE_STREAM_MODE,
        SET_DONGLE_LEADS = MessageID.SET_LEA_DONGLE_STREAM_MODE,
        READ_NV_DATA = MessageID.CUSTOM_READ_NV,
        WRITE_NV_DATA = MessageID.CUSTOM_WRITE_NV,
        CUSTOME_RACE_CMD_RSP = MessageID.CUSTOM_RACE,
        GET_LE_ADV_REPORT = MessageID.LEA_SCAN_NOTIFICATION,
        GET_REMOTE_DEVICE = MessageID.LEA_GET_REMOTE_DEVICE_LIST,
        GET_AUDIO_ACTIVE_DEVICE = MessageID.LEA_GET_AUDIO_ACTIVE_DEV,
        // No MessageID stands for it: the number after the last LE audio id.
        START_LE_ADV,
    }

    /// <summary>
    /// The stress test page's names for the same message ids.
    /// </summary>
    public enum SDK_MSG_ID
    {
        SDK_MSG_OPEN_DEVICE_DONE = Sdk_actionFlag.CONNECT,
        SDK_GET_FW_VERSION_COMPLETE = Sdk_actionFlag.GET_FW_VERSION,
        SDK_GET_FW_VERSION_PARTIAL = Sdk_actionFlag.GET_FW_INFO,
        SDK_DFU_STATE_UPDATE_PROGRESS = Sdk_actionFlag.GET_DFU_STATUS,
        SDK_DFU_STATE_UPDATE_BATTERY_LOW = MessageID.BATTERY_LOW,
        SDK_DFU_STATE_DISCONNECTED = SPP_COMMAND_ID.NOTIFY_DFU_SPP_CONNECTION_ERROR,
    }

    public enum SPP_COMMAND_ID
    {
        // The lost-link id (5002) that the DFU pages check for.
        NOTIFY_DFU_SPP_CONNECTION_ERROR = MessageID.MMI_STATE,
    }

    public enum StatusExtra
    {
        STATUS_EXTRA_TX_PROGRESS = Sdk_actionFlag.GET_DFU_STATUS,
        SYS_TIMEOUT_AUTH = MessageID.TASK_TIMEOUT_RETRY,
    }

    public enum DfuStatusCode
    {
        STATUS_REBOOTING = StatusCode.STATUS_REBOOT,
    }

    /// <summary>
    /// How a device is opened; the number is the GardavexDeviceType that answers over it.
    /// </summary>
    public enum DeviceConnType
    {
        SPP = GardavexDeviceType.HEADSET,
        HID = GardavexDeviceType.DONGLE,
    }

    public enum DeviceType
    {
        Gardavex = 0,
    }

    public enum RfuTargetDevice
    {
        RFU_TARGET_AGENT = DalvaTroEnum.LOCAL,
        RFU_TARGET_PARTNER = DalvaTroEnum.REMOTE,
        RFU_TARGET_DUAL_CHIP = DalvaTroEnum.DUAL,
        RFU_TARGET_EARBUD_BOTH = DalvaTroEnum.TWS,
        RFU_TARGET_MODE_REMOTE = DalvaTroEnum.REMOTE_DUAL,
        RFU_TARGET_BT_HID_DEV = DalvaTroEnum.BTHID,
    }

    public enum DUAL_TONE_RADIO_MODE
    {
        BT = DalvaTroEnum.LOCAL,
        BT_TO_PARTNER = DalvaTroEnum.REMOTE,
        BT_TO_AGENT = DalvaTroEnum.DUAL,
        BT_TO_AGENT_PARTNER = DalvaTroEnum.TWS,
        BT_TO_SP = DalvaTroEnum.REMOTE_DUAL,
        EDR_DONGLE = DalvaTroEnum.BTHID,
    }
}
