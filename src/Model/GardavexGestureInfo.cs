/*
 * Holds one gesture-to-action pairing as two plain ints, along with enums of gesture, side and
 * action codes. DataConverter expands a LibControl gesture struct into ten of these and maps them
 * back by matching getGestureId.
 */
namespace DalvaTro.Model
{
    public class GardavexGestureInfo
    {
        /// <summary>
        /// Codes form separate groups, 0 to 10 (with 4 and 9 unassigned), 160 to 170 and 208 to
        /// 211. The stored ints are not checked against this enum.
        /// </summary>
        public enum ActionId
        {
            ACTION_NONE = 0,
            VOLUME_UP = 1,
            VOLUME_DOWN,
            ANC,
            PASS_THROUGH = 5,
            NEXT_TRACK,
            PREVIOUS_TRACK,
            PLAY_PAUSE,
            SWITCH_ANC_AND_PASSTHROUGH = 10,

            WAKE_UP_SIRI = 160,
            WAKE_UP_SIRI_NOTIFY,
            GSOUND_CANCEL,
            GSOUND_NOTIFY,
            GSOUND_QUERY,
            WAKE_UP_ALEXA_TAP,
            WAKE_UP_ALEXA_HOLD,
            WAKE_UP_XIAOWEI_TAP,
            WAKE_UP_XIAOWEI_HOLD,
            WAKE_UP_XIAOAI_TAP,
            WAKE_UP_XIAOAI_HOLD,

            SWITCH_EQ = 208,
            ACTION_DEFAULT,
            SHARE_MODE_SWITCH,
            SHARE_MODE_FOLLOWER_SWITCH,
        }

        /// <summary>
        /// Left gestures take odd numbers and right gestures the next even number, 1 to 10. The
        /// side-wide values 0xFD to 0xFF match SideId.
        /// </summary>
        public enum GestureId
        {
            SINGLE_TAP_LEFT = 1,
            SINGLE_TAP_RIGHT,
            DOUBLE_TAP_LEFT,
            DOUBLE_TAP_RIGHT,
            LONG_PRESS_LEFT,
            LONG_PRESS_RIGHT,
            TRIPLE_TAP_LEFT,
            TRIPLE_TAP_RIGHT,
            DLONG_LEFT,
            DLONG_RIGHT,
            LEFT_ALL = 0xFD,
            RIGHT_ALL = 0XFE,
            ALL = 0XFF,
        }

        public enum SideId
        {
            LEFT_ALL = 0XFD,
            RIGHT_ALL = 0XFE,
            ALL = 0XFF,
        }

        int _gesture_id;
        int _action_id;

        public GardavexGestureInfo()
        {

        }

        public GardavexGestureInfo(int gestureId, int actionId)
        {
            _gesture_id = gestureId;
            _action_id = actionId;
        }

        public int getGestureId()
        {
            return _gesture_id;
        }

        public void setGestureId(int gestureId)
        {
            _gesture_id = gestureId;
        }

        public int getActionId()
        {
            return _action_id;
        }

        public void setActionId(int actionId)
        {
            _action_id = actionId;
        }


        /// <summary>
        /// Yields, for example, GestureInfo{gestureId=1, actionId=8}. It is a separate method, not
        /// an override of ToString.
        /// </summary>
        public string toString()
        {
            return "GestureInfo{" +
                "gestureId=" + _gesture_id +
                ", actionId=" + _action_id +
                "}";
        }
    }
}
