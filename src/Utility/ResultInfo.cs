/*
 * Bundles a StatusCode and a MessageID with two doubles, a string and raw bytes.
 */
using System;

namespace DalvaTro.Utility
{
    public class ResultInfo
    {
        public StatusCode statusCode;
        public MessageID msgID;
        public double data1;
        public double data2;
        public String data3;
        public byte[] data3_raw;
    }
}
