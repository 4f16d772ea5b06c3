using System;

namespace DalvaTro
{
    /// <summary>
    /// One device found by an LE scan. The list box on the LEA page shows it through ToString.
    /// </summary>
    public class LEScanResult
    {
        public byte type;
        public byte[] le_address;
        public byte rssi;
        public byte link_type;
        public String address_str;
        public String device_name;
        public String link_type_str;

        /// <summary>
        /// The RSSI byte is read as signed, so 0xC4 shows as -60.
        /// </summary>
        public override String ToString()
        {
            return device_name + "  " + address_str + "  RSSI: " + ((sbyte)rssi).ToString() + "  " + link_type_str;
        }
    }
}
