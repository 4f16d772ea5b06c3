/*
 * Holds an EQ payload as plain get/set fields: an index, calibration, sample rate, left and right
 * gains, a band count and a list of EQIDParam bands. DataConverter.ConvertToEqPayload fills every
 * field from a LibControl payload, while ConvertToEqPayloadStruct reads only a band list. The band
 * count is stored separately and is not derived from the list, so the two can disagree.
 */
using System.Collections.Generic;

namespace DalvaTro.Model
{
    public class GardavexEQPayload
    {
        /// <summary>
        /// One band: an integer band type plus float gain, frequency and Q value, which
        /// DataConverter copies one-to-one into LibControl.EqParameter.
        /// </summary>
        public class EQIDParam
        {
            private int bandType;
            private float gainValue;
            private float frequency;
            private float qValue;

            public int getBandType()
            {
                return bandType;
            }

            public void setBandType(int bandType)
            {
                this.bandType = bandType;
            }

            public float getGainValue()
            {
                return gainValue;
            }

            public void setGainValue(float gainValue)
            {
                this.gainValue = gainValue;
            }

            public float getFrequency()
            {
                return frequency;
            }

            public void setFrequency(float frequency)
            {
                this.frequency = frequency;
            }

            public float getQValue()
            {
                return qValue;
            }

            public void setQValue(float qValue)
            {
                this.qValue = qValue;
            }
        }

        /// <summary>
        /// Until set, index is -1 and sampleRate is 44100; the other numbers are 0 and iirParams is
        /// null.
        /// </summary>
        private int index = -1;
        private float calibration;
        private int sampleRate = 44100;
        private float leftGain;
        private float rightGain;
        private float bandCount;

        /// <summary>
        /// getIirParams returns this same list object, not a copy, so a caller that modifies it
        /// changes the payload.
        /// </summary>
        private List<EQIDParam> iirParams;

        public int getIndex()
        {
            return index;
        }

        public void setIndex(int index)
        {
            this.index = index;
        }

        public float getCalibration()
        {
            return calibration;
        }

        public void setCalibration(float calibration)
        {
            this.calibration = calibration;
        }

        public int getSampleRate()
        {
            return sampleRate;
        }

        public void setSampleRate(int sampleRate)
        {
            this.sampleRate = sampleRate;
        }

        public float getLeftGain()
        {
            return leftGain;
        }

        public void setLeftGain(float leftGain)
        {
            this.leftGain = leftGain;
        }

        public float getRightGain()
        {
            return rightGain;
        }

        public void setRightGain(float rightGain)
        {
            this.rightGain = rightGain;
        }

        public float getBandCount()
        {
            return bandCount;
        }

        public void setBandCount(float bandCount)
        {
            this.bandCount = bandCount;
        }

        public List<EQIDParam> getIirParams()
        {
            return iirParams;
        }

        public void setIirParams(List<EQIDParam> iirParams)
        {
            this.iirParams = iirParams;
        }
    }
}
