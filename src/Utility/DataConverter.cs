/*
 * Converts between this library's model classes and LibControl structs in both directions, and
 * formats bytes as hex. EQ bands go from list to struct through ConvertToEqPayloadStruct and from
 * struct to model through ConvertToEqPayload, which ConvertToEqSettings reuses for its first
 * payload. Gesture data goes from struct to list through ConvertToGestureInfoList and from list to
 * struct through ConvertToGestureSettings, keyed by GardavexGestureInfo.GestureId. Each method
 * builds a new result and keeps no state.
 */
using DalvaTro.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DalvaTro.Utility
{
    public static class DataConverter
    {
        /// <summary>
        /// Appends each byte as two uppercase hex digits followed by Sep, then cuts the trailing
        /// separator. For example, {0x0A, 0xFF} gives "0A:FF" with ":" and "0AFF" with an empty
        /// Sep. Null or empty input returns an empty string.
        /// </summary>
        public static string byteArrayToHexString(byte[] Data, string Sep)
        {
            if (Data == null || Data.Length == 0)
                return "";

            StringBuilder builder = new StringBuilder("");
            foreach (byte value in Data)
            {
                builder.Append(value.ToString("X2"));
                builder.Append(Sep);
            }
            string hex = builder.ToString();
            return hex.Substring(0, hex.Length - Sep.Length);
        }

        /// <summary>
        /// Only the band list is converted. The index is 0, the sample rate is 44100 (the same as
        /// GardavexEQPayload's default) and the three double arguments are 0. The count passed is
        /// the list's length, not any stored band count.
        /// </summary>
        public static LibControl.EqPayload ConvertToEqPayloadStruct(List<GardavexEQPayload.EQIDParam> eqParam)
        {
            int count = eqParam.Count;
            LibControl.EqParameter[] parameters = new LibControl.EqParameter[count];
            for (int i = 0; i < count; i++)
            {
                GardavexEQPayload.EQIDParam param = eqParam[i];
                parameters[i] = new LibControl.EqParameter(param.getBandType(), param.getGainValue(), param.getFrequency(), param.getQValue());
            }
            return new LibControl.EqPayload(0, count, 44100, 0d, 0d, 0d, parameters);
        }

        /// <summary>
        /// Copies each source parameter, in source order, into a new EQIDParam, then copies the
        /// header fields, casting calibration, gains, frequency and Q to float. An empty parameters
        /// array yields an empty, non-null band list.
        /// </summary>
        public static GardavexEQPayload ConvertToEqPayload(LibControl.EqPayload struc)
        {
            List<GardavexEQPayload.EQIDParam> iirParams = new List<GardavexEQPayload.EQIDParam>();
            foreach (var source in struc.parameters)
            {
                GardavexEQPayload.EQIDParam param = new GardavexEQPayload.EQIDParam();
                param.setBandType(source.bandType);
                param.setFrequency((float)source.frequency);
                param.setGainValue((float)source.gainValue);
                param.setQValue((float)source.qValue);
                iirParams.Add(param);
            }

            GardavexEQPayload payload = new GardavexEQPayload();
            payload.setIndex(struc.index);
            payload.setCalibration((float)struc.calibration);
            payload.setSampleRate(struc.sampleRate);
            payload.setLeftGain((float)struc.leftGain);
            payload.setRightGain((float)struc.rightGain);
            payload.setBandCount(struc.bandCount);
            payload.setIirParams(iirParams);
            return payload;
        }

        /// <summary>
        /// Only a category id above 100 carries a payload. For 101, struc.payload[0] is converted
        /// and any later elements are ignored; for 100 or below, the payload is set to null
        /// whatever struc.payload holds.
        /// </summary>
        public static GardavexEQSettings ConvertToEqSettings(LibControl.EqSettings struc)
        {
            GardavexEQSettings settings = new GardavexEQSettings();
            settings.setCategoryId(struc.categoryId);
            settings.setStatus(struc.status);
            if (struc.categoryId > 100)
                settings.setEqPayload(ConvertToEqPayload(struc.payload[0]));
            else
                settings.setEqPayload(null);
            return settings;
        }

        /// <summary>
        /// Always returns ten entries: the five left gestures first, then the five right ones, each
        /// side in single, double, long, triple, DLONG order. This differs from GestureId's numeric
        /// order, which alternates left and right, so entries should be found by getGestureId
        /// rather than by index.
        /// </summary>
        public static List<GardavexGestureInfo> ConvertToGestureInfoList(LibControl.GestureSettings settings)
        {
            List<GardavexGestureInfo> list = new List<GardavexGestureInfo>();
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_LEFT, settings.single_tap_left_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_LEFT, settings.double_tap_left_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_LEFT, settings.long_press_left_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_LEFT, settings.triple_tap_left_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_LEFT, settings.dlong_left_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.SINGLE_TAP_RIGHT, settings.single_tap_right_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DOUBLE_TAP_RIGHT, settings.double_tap_right_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.LONG_PRESS_RIGHT, settings.long_press_right_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.TRIPLE_TAP_RIGHT, settings.triple_tap_right_action));
            list.Add(new GardavexGestureInfo((int)GardavexGestureInfo.GestureId.DLONG_RIGHT, settings.dlong_right_action));
            return list;
        }

        /// <summary>
        /// Starts from a default struct, sets side_id from sideId, then assigns each entry's action
        /// to the field for its gesture id. Gestures missing from the list keep their default
        /// value, a repeated id keeps the last entry's action, and ids outside the ten
        /// single-gesture codes, such as LEFT_ALL or ALL, are ignored.
        /// </summary>
        public static LibControl.GestureSettings ConvertToGestureSettings(GardavexGestureInfo.SideId sideId, List<GardavexGestureInfo> infoList)
        {
            LibControl.GestureSettings settings = default(LibControl.GestureSettings);
            settings.side_id = (int)sideId;
            foreach (GardavexGestureInfo info in infoList)
            {
                switch (info.getGestureId())
                {
                    case (int)GardavexGestureInfo.GestureId.SINGLE_TAP_LEFT:
                        settings.single_tap_left_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.DOUBLE_TAP_LEFT:
                        settings.double_tap_left_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.LONG_PRESS_LEFT:
                        settings.long_press_left_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.TRIPLE_TAP_LEFT:
                        settings.triple_tap_left_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.DLONG_LEFT:
                        settings.dlong_left_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.SINGLE_TAP_RIGHT:
                        settings.single_tap_right_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.DOUBLE_TAP_RIGHT:
                        settings.double_tap_right_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.LONG_PRESS_RIGHT:
                        settings.long_press_right_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.TRIPLE_TAP_RIGHT:
                        settings.triple_tap_right_action = info.getActionId();
                        break;
                    case (int)GardavexGestureInfo.GestureId.DLONG_RIGHT:
                        settings.dlong_right_action = info.getActionId();
                        break;
                }
            }
            return settings;
        }
    }
}
