// Stand-in for the headset maker's device-control SDK (LibControl) and the device behind it.
// The real SDK and device can't be had here; this declares only what the program calls.
namespace DalvaTro
{
    public static partial class LibControl
    {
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
