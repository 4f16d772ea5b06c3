using System;

namespace DalvaTro
{
    /// <summary>
    /// One remote device reported by the SDK's device list. Commands for it go to
    /// device_handle_id. The list boxes on the LEA page show it through ToString.
    /// </summary>
    public class LEConnectDeviceInfo
    {
        public byte type;
        public byte[] le_address;
        public ushort device_handle_id;
        public byte group_id;
        public GardavexDeviceRole role;
        public bool is_connect;
        public byte link_type;
        public String address_str;
        public String link_type_str;

        public override String ToString()
        {
            return address_str + "  " + role.ToString() + "  Group: " + group_id.ToString() + "  " + link_type_str + (is_connect ? "  Connected" : "  Disconnected");
        }
    }
}
