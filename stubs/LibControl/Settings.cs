// Stand-in for the headset maker's device-control SDK: the device settings of the simulated
// device (status, device info, ANC, MMI switches, sidetone, EQ, gestures, calls, game/chat,
// environment detection, LE audio dongle stream mode). A Set stores, the matching Get reads back.
using System;
using System.Collections.Generic;
using System.Text;
using DalvaTro.Model;

namespace DalvaTro
{
    public static partial class LibControl
    {
        private sealed partial class Device
        {
            public string deviceName;
            public AncSettings anc;
            public int autoPlayPause;
            public int autoPowerOff;
            public int multiAi;
            public int findMeSide;
            public int findMeMed;
            public int smartSwitch;
            public int touch;
            public SidetoneInfo sidetone;
            public int voicePrompts;
            public int advancedPassthrough;
            public int environmentDetection;
            public int gameChatRatio;
            public int gameMicVolume;
            public int leaStreamMode;
            /// <summary>
            /// The EQ entries in sequence order; exactly one has status 1 (running).
            /// </summary>
            public EqSettings[] eqs;
            public Dictionary<string, string> eqExtraParams;
            public GestureSettings gestures;
            /// <summary>
            /// The call state: not a setting, so a factory reset leaves it. A call rings at start.
            /// </summary>
            public GardavexMmiState mmiState = GardavexMmiState.HFP_INCOMING;
        }

        private static readonly int[] EQ_FREQUENCIES = { 32, 64, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };

        static partial void ResetSettings(Device device)
        {
            device.deviceName = device.name ?? (device.type == GardavexDeviceType.DONGLE ? "DalvaTro Dongle"
                : device.type == GardavexDeviceType.EARBUDS ? "DalvaTro Earbuds" : "DalvaTro Headset");
            device.anc = new AncSettings { filter_index = (int)AncFilter.OFF };
            device.autoPlayPause = 1;
            device.autoPowerOff = 30;
            device.multiAi = (int)GardavexMultiAiInfo.AI.GOOGLE_AI;
            device.findMeSide = 0;
            device.findMeMed = 0;
            device.smartSwitch = 1;
            device.touch = 1;
            device.sidetone = new SidetoneInfo { onoff = 0, level = 0 };
            device.voicePrompts = (int)GardavexVoicePromptsInfo.Language.ENGLISH;
            device.advancedPassthrough = 0;
            device.environmentDetection = 0;
            device.gameChatRatio = 10;
            device.gameMicVolume = 50;
            device.leaStreamMode = 1;

            // Presets 1 to 3 (the first one running), then the user EQs 101 to 104 with flat bands.
            int[] categories = { 1, 2, 3, 101, 102, 103, 104 };
            device.eqs = new EqSettings[categories.Length];
            for (int i = 0; i < categories.Length; i++)
            {
                EqPayload[] payload = new EqPayload[0];
                if (categories[i] > 100)
                {
                    EqParameter[] bands = new EqParameter[EQ_FREQUENCIES.Length];
                    for (int b = 0; b < bands.Length; b++)
                        bands[b] = new EqParameter(2, 0, EQ_FREQUENCIES[b], 2);
                    payload = new[] { new EqPayload(i + 1, bands.Length, 44100, 0, 0, 0, bands) };
                }
                device.eqs[i] = new EqSettings { categoryId = categories[i], status = i == 0 ? 1 : 0, payload = payload };
            }
            device.eqExtraParams = new Dictionary<string, string>();

            device.gestures = new GestureSettings
            {
                side_id = (int)GardavexGestureInfo.SideId.ALL,
                single_tap_left_action = (int)GardavexGestureInfo.ActionId.PLAY_PAUSE,
                single_tap_right_action = (int)GardavexGestureInfo.ActionId.PLAY_PAUSE,
                double_tap_left_action = (int)GardavexGestureInfo.ActionId.PREVIOUS_TRACK,
                double_tap_right_action = (int)GardavexGestureInfo.ActionId.NEXT_TRACK,
                triple_tap_left_action = (int)GardavexGestureInfo.ActionId.VOLUME_DOWN,
                triple_tap_right_action = (int)GardavexGestureInfo.ActionId.VOLUME_UP,
                long_press_left_action = (int)GardavexGestureInfo.ActionId.WAKE_UP_SIRI_NOTIFY,
                long_press_right_action = (int)GardavexGestureInfo.ActionId.WAKE_UP_SIRI_NOTIFY,
                dlong_left_action = (int)GardavexGestureInfo.ActionId.ACTION_DEFAULT,
                dlong_right_action = (int)GardavexGestureInfo.ActionId.ACTION_DEFAULT,
            };
        }

        /// <summary>
        /// Answers FLAGSTATUSOK + msgID with values read from the device under the lock.
        /// </summary>
        private static void AnswerSetting(int handle, Sdk_actionFlag msgID, Func<Device, double> extra1, Func<Device, double> extra2 = null)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)msgID, extra1(device), extra2 == null ? 0 : extra2(device));
        }

        /// <summary>
        /// Changes the device under the lock and answers FLAGSTATUSOK + msgID.
        /// </summary>
        private static void ChangeSetting(int handle, int msgID, Action<Device> change)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                change(device);
                Answer(device, FlagStatusCode.FLAGSTATUSOK, msgID);
            }
        }

        // ---- Status and device information

        /// <summary>
        /// Has the device look at its partner link again. The simulated link never changes, so
        /// nothing answers.
        /// </summary>
        public static void CheckRemoteStatusEx(int handle)
        {
        }

        public static void GetDeviceTypeEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.CONNECT_STATUS, d => (int)d.type);
        }

        /// <summary>
        /// 1 (connected) for earbuds, whose partner is always there; 0 for a headset or a dongle.
        /// </summary>
        public static void GetTwsConnectStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_TWS_STATUS,
                d => (int)(d.type == GardavexDeviceType.EARBUDS ? GardavexConnectionStatus.CONNECTED : GardavexConnectionStatus.DISCONNECTED));
        }

        /// <summary>
        /// The agent is the left side.
        /// </summary>
        public static void GetAgentChannelEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_AGENT_CHANNEL, d => (int)GardavexAudioChannel.LEFT);
        }

        /// <summary>
        /// extra1 = left (or the headset's) level, extra2 = right level.
        /// </summary>
        public static void GetBatteryInfoEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_BATTERY_STATUS, d => 90, d => 80);
        }

        public static void GetDeviceInfoEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_DEVICE_INFO, d => 0);
        }

        /// <summary>
        /// The agent's and the partner's information; the partner's is empty unless the device is
        /// a pair of earbuds.
        /// </summary>
        public static void GetDeviceInfoResultEx(int handle, out DeviceInformation agent, out DeviceInformation partner)
        {
            Device device = Find(handle);
            lock (sync)
            {
                agent = Information(device, false);
                partner = Information(device, true);
            }
        }

        private static DeviceInformation Information(Device device, bool partner)
        {
            bool exists = device != null && (!partner || device.type == GardavexDeviceType.EARBUDS);
            int key = 0;
            foreach (KeyValuePair<int, Device> pair in localDevices)
                if (exists && pair.Value == device)
                    key = pair.Key;
            string mac = exists ? string.Format("02:00:00:{0:X2}:{1:X2}:{2:X2}", (device.handle >> 8) & 0xFF, device.handle & 0xFF, partner ? 2 : 1) : "";
            return new DeviceInformation
            {
                firmware_version = Field(exists ? device.firmwareVersion : "", INFORMATION_SIZE),
                device_vid = Field(exists ? ((key >> 16) & 0xFFFF).ToString("X4") : "", INFORMATION_SIZE),
                device_pid = Field(exists ? (key & 0xFFFF).ToString("X4") : "", INFORMATION_SIZE),
                device_mid = Field(exists ? "0001" : "", INFORMATION_SIZE),
                device_mac = Field(mac, INFORMATION_SIZE),
                device_name = Field(exists ? device.deviceName : "", INFORMATION_SIZE),
                role = Field(exists ? (partner ? GardavexDeviceRole.PARTNER : GardavexDeviceRole.AGENT).ToString() : "", INFORMATION_SIZE),
                device_uid = Field(mac.Replace(":", ""), INFORMATION_SIZE),
                channel = (int)(!exists ? AudioChannel.NONE_CHANNEL : partner ? AudioChannel.STEREO_RIGHT : AudioChannel.STEREO_LEFT),
                connectable = exists ? 1 : 0,
                preferred_protocol = (int)(!exists ? ConnectionProtocol.PROTOCOL_UNKNOWN
                    : device.type == GardavexDeviceType.DONGLE ? ConnectionProtocol.PROTOCOL_USB : ConnectionProtocol.PROTOCOL_SPP),
            };
        }

        public static void SetDeviceNameEx(int handle, string name)
        {
            ChangeSetting(handle, (int)MessageID.SET_DEVICE_NAME, d => d.deviceName = name);
        }

        public static void SetFactoryResetEx(int handle)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_FACTORY_RESET, d => ResetSettings(d));
        }

        // ---- ANC and the MMI switches

        public static void GetAncSettingsEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_ANC_STATUS, d => d.anc.filter_index);
        }

        public static void GetAncSettingsResultEx(int handle, out AncSettings settings)
        {
            Device device = Find(handle);
            lock (sync)
                settings = device == null ? new AncSettings() : device.anc;
        }

        /// <summary>
        /// Stores the settings, saved or not, and answers with the ANC status message, whose
        /// reader shows the stored settings: the SDK's messages have no separate "set ANC".
        /// </summary>
        public static void SetAncSettingsEx(int handle, AncSettings settings, int save)
        {
            ChangeSetting(handle, (int)MessageID.ANC_STATUS, d => d.anc = settings);
        }

        public static void GetAutoPlayPauseStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_AUTO_PLAYPAUSE, d => d.autoPlayPause);
        }

        public static void SetAutoPlayPauseStatusEx(int handle, byte onoff)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_AUTO_PLAYPAUSE, d => d.autoPlayPause = onoff);
        }

        public static void GetAutoPowerOffStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_INEAR_POWEROFF, d => d.autoPowerOff);
        }

        public static void SetAutoPowerOffStatusEx(int handle, int interval)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_INEAR_POWEROFF, d => d.autoPowerOff = interval);
        }

        public static void GetMultiAIStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_MULTIAI_STATUS, d => d.multiAi);
        }

        public static void SetMultiAIStatusEx(int handle, int ai)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_MULTIAI_STATUS, d => d.multiAi = ai);
        }

        public static void SetFindMyBudsEx(int handle, int side, int med)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_FINDME, d =>
            {
                d.findMeSide = side;
                d.findMeMed = med;
            });
        }

        /// <summary>
        /// Both sides sealed: extra1 = left, extra2 = right GardavexSealingInfo.ResultId READY.
        /// </summary>
        public static void GetSealingStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_SEALING_STATUS, d => (int)GardavexSealingInfo.ResultId.READY, d => (int)GardavexSealingInfo.ResultId.READY);
        }

        public static void GetSmartSwitchStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_SMARTCALLSWITCH, d => d.smartSwitch);
        }

        public static void SetSmartSwitchStatusEx(int handle, byte mode)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_SMARTCALLSWITCH, d => d.smartSwitch = mode);
        }

        public static void GetTouchStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_TOUCH_CONTROL, d => d.touch);
        }

        public static void SetTouchStatusEx(int handle, byte onoff)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_TOUCH_CONTROL, d => d.touch = onoff);
        }

        /// <summary>
        /// extra1 = on/off, extra2 = level.
        /// </summary>
        public static void GetSidetoneStateEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_SIDE_TONE_STATE, d => d.sidetone.onoff, d => d.sidetone.level);
        }

        public static void SetSidetoneStateEx(int handle, SidetoneInfo setting)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_SIDE_TONE_STATE, d => d.sidetone = setting);
        }

        public static void GetVoicePromptsStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_VOICE_PROMPT_SWITCH, d => d.voicePrompts);
        }

        public static void SetVoicePromptsStatusEx(int handle, byte language)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_VOICE_PROMPT_SWITCH, d => d.voicePrompts = language);
        }

        public static void GetAdvancedPassthroughStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_ADVANCED_PASSTHROUGH_STATUS, d => d.advancedPassthrough);
        }

        public static void SetAdvancedPassthroughStatusEx(int handle, byte onoff)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_ADVANCED_PASSTHROUGH_STATUS, d => d.advancedPassthrough = onoff);
        }

        // ---- Environment detection, game/chat, LE audio dongle

        public static void GetEnvironmentDetectionStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_ED_STATUS, d => d.environmentDetection);
        }

        public static void SetEnvironmentDetectionStatusEx(int handle, byte onoff)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_ED_STATUS, d => d.environmentDetection = onoff);
        }

        public static void GetEnvironmentDetectionInfoEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_ED, d => 0);
        }

        /// <summary>
        /// The device's current readings, which the simulated device keeps fixed.
        /// </summary>
        public static void GetEnvironmentDetectionInfoResultEx(int handle, out EnvironmentDetectionInfo info)
        {
            info = new EnvironmentDetectionInfo { level = 2, ff_gain = 0, fb_gain = 0, left_stationary_noise = 38, right_stationary_noise = 40 };
        }

        public static void GetGameChatMixRatioEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_GAME_CHAT_RATIO, d => d.gameChatRatio);
        }

        /// <summary>
        /// The device reports the new value as it does for a Get, so the page shows it.
        /// </summary>
        public static void SetGameChatMixRatioEx(int handle, int ratio)
        {
            ChangeSetting(handle, (int)MessageID.SET_GAME_CHAT_BALANCE_SETTINGS, d => d.gameChatRatio = ratio);
            GetGameChatMixRatioEx(handle);
        }

        public static void GetGameMicVolumeEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_GAME_CHAT_VOLUME, d => d.gameMicVolume);
        }

        public static void SetGameMicVolumeEx(int handle, int volume)
        {
            ChangeSetting(handle, (int)MessageID.SET_GAME_CHAT_BALANCE_SETTINGS, d => d.gameMicVolume = volume);
            GetGameMicVolumeEx(handle);
        }

        public static void GetLeaDongleStreamModeEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_DONGLE_LEADS, d => d.leaStreamMode);
        }

        public static void SetLeaDongleStreamModeEx(int handle, byte mode)
        {
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_DONGLE_LEADS, d => d.leaStreamMode = mode);
        }

        // ---- EQ

        /// <summary>
        /// extra1 = the number of EQ entries, read one by one with GetEqSettingsBySeqNumEx.
        /// </summary>
        public static void GetAllEQSettingsEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_PEQ_INFO, d => d.eqs.Length);
        }

        /// <summary>
        /// The entry at this place in the sequence: 0, or -1 when there is none.
        /// </summary>
        public static int GetEqSettingsBySeqNumEx(int handle, int seqNum, out EqSettings settings)
        {
            settings = default(EqSettings);
            Device device = Find(handle);
            if (device == null)
                return -1;
            lock (sync)
            {
                if (seqNum < 0 || seqNum >= device.eqs.Length)
                    return -1;
                settings = CopyEq(device.eqs[seqNum]);
                return 0;
            }
        }

        /// <summary>
        /// The entry with this category id: 0, or -1 when there is none.
        /// </summary>
        public static int GetEqSettingsByCategoryIdEx(int handle, int categoryId, out EqSettings settings)
        {
            settings = default(EqSettings);
            Device device = Find(handle);
            if (device == null)
                return -1;
            lock (sync)
            {
                int index = Array.FindIndex(device.eqs, e => e.categoryId == categoryId);
                if (index < 0)
                    return -1;
                settings = CopyEq(device.eqs[index]);
                return 0;
            }
        }

        private static EqSettings CopyEq(EqSettings eq)
        {
            EqPayload[] payload = (EqPayload[])eq.payload.Clone();
            for (int i = 0; i < payload.Length; i++)
                payload[i].parameters = (EqParameter[])payload[i].parameters?.Clone();
            return new EqSettings { categoryId = eq.categoryId, status = eq.status, payload = payload };
        }

        /// <summary>
        /// Answers SET_PEQ_GLOBAL_GAIN (3002), whose extra1 is an index: the running entry's
        /// place in the sequence plus one.
        /// </summary>
        public static void GetRunningEQSettingEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.SET_PEQ_GLOBAL_GAIN, d => Array.FindIndex(d.eqs, e => e.status == 1) + 1);
        }

        /// <summary>
        /// Makes the category the running EQ and, when the payload has bands, stores it as the
        /// category's payload. Answers SET_PEQ_BY_TABLE_NAME when saved (save 1), else SET_PEQ,
        /// with extra1 = the category id.
        /// </summary>
        public static void SetEQSettingEx(int handle, int categoryId, EqPayload payload, int save)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                int index = Array.FindIndex(device.eqs, e => e.categoryId == categoryId);
                if (index >= 0)
                {
                    if (payload.parameters != null)
                    {
                        payload.parameters = (EqParameter[])payload.parameters.Clone();
                        device.eqs[index].payload = new[] { payload };
                    }
                    for (int i = 0; i < device.eqs.Length; i++)
                        device.eqs[i].status = i == index ? 1 : 0;
                }
                Answer(device, FlagStatusCode.FLAGSTATUSOK, save == 1 ? (int)Sdk_actionFlag.SET_PEQ_BY_TABLE_NAME : (int)Sdk_actionFlag.SET_PEQ, categoryId);
            }
        }

        /// <summary>
        /// Stores the pair; no answer.
        /// </summary>
        public static void SetEQExtraParamEx(int handle, string name, string value)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
                device.eqExtraParams[name] = value;
        }

        // ---- Gestures

        public static void GetGestureStatusEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_AIR_GESTURE_ACTION, d => 0);
        }

        public static void GetGestureStatusResultEx(int handle, out GestureSettings settings)
        {
            Device device = Find(handle);
            lock (sync)
                settings = device == null ? new GestureSettings() : device.gestures;
        }

        /// <summary>
        /// Stores the actions of the side that side_id names: 0xFD left, 0xFE right, 0xFF both.
        /// </summary>
        public static void SetGestureStatusEx(int handle, GestureSettings settings)
        {
            bool left = settings.side_id == (int)GardavexGestureInfo.SideId.LEFT_ALL || settings.side_id == (int)GardavexGestureInfo.SideId.ALL;
            bool right = settings.side_id == (int)GardavexGestureInfo.SideId.RIGHT_ALL || settings.side_id == (int)GardavexGestureInfo.SideId.ALL;
            ChangeSetting(handle, (int)Sdk_actionFlag.SET_AIR_GESTURE_ACTION, d =>
            {
                if (left)
                {
                    d.gestures.single_tap_left_action = settings.single_tap_left_action;
                    d.gestures.double_tap_left_action = settings.double_tap_left_action;
                    d.gestures.long_press_left_action = settings.long_press_left_action;
                    d.gestures.triple_tap_left_action = settings.triple_tap_left_action;
                    d.gestures.dlong_left_action = settings.dlong_left_action;
                }
                if (right)
                {
                    d.gestures.single_tap_right_action = settings.single_tap_right_action;
                    d.gestures.double_tap_right_action = settings.double_tap_right_action;
                    d.gestures.long_press_right_action = settings.long_press_right_action;
                    d.gestures.triple_tap_right_action = settings.triple_tap_right_action;
                    d.gestures.dlong_right_action = settings.dlong_right_action;
                }
            });
        }

        // ---- Calls

        public static void GetMmiStateEx(int handle)
        {
            AnswerSetting(handle, Sdk_actionFlag.GET_PHONE_OPERATION, d => (int)d.mmiState);
        }

        /// <summary>
        /// 0 accepts a ringing call, 1 rejects it, 2 ends an active one; a request that doesn't fit
        /// the state leaves it. Answers SET_PHONE_OPERATION with extra1 = the request, then
        /// notifies the state (NOTIFY_MMI_STATE, extra2 = state).
        /// </summary>
        public static void HandlePhoneEx(int handle, int request)
        {
            Device device = Find(handle);
            if (device == null)
                return;
            lock (sync)
            {
                if (request == (int)HandlePhoneType.ACCEPT && device.mmiState == GardavexMmiState.HFP_INCOMING)
                    device.mmiState = GardavexMmiState.HFP_CALLACTIVE;
                else if (request == (int)HandlePhoneType.REJECT && device.mmiState == GardavexMmiState.HFP_INCOMING)
                    device.mmiState = GardavexMmiState.CONNECTED;
                else if (request == (int)HandlePhoneType.END && device.mmiState == GardavexMmiState.HFP_CALLACTIVE)
                    device.mmiState = GardavexMmiState.CONNECTED;
                Answer(device, FlagStatusCode.FLAGSTATUSOK, (int)Sdk_actionFlag.SET_PHONE_OPERATION, request);
                Answer(device, FlagStatusCode.DFU_PROGRESSING, (int)Sdk_actionFlag.ACTION_NONE, (int)GardavexNotifyModuleId.NOTIFY_MMI_STATE, (int)device.mmiState,
                    Encoding.Default.GetBytes(((int)device.mmiState).ToString()));
            }
        }
    }
}
