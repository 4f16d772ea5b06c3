using DalvaTro.Logger;

namespace DalvaTro
{
    /// <summary>
    /// Log levels and buffer sizes shared by the DFU pages.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// FileLogger.log takes the level as a plain int, so these are LogLevel values cast to int.
        /// </summary>
        public const int INFO = (int)LogLevel.Info;
        public const int ERROR = (int)LogLevel.Error;

        /// <summary>
        /// Byte lengths of the fields of a FOTA package information block.
        /// </summary>
        public const int FW_NAME_STRING_SIZE = 64;
        public const int MAX_INFORMATION_SIZE = 64;
        public const int VERSION_SIZE = 28;

        /// <summary>
        /// TWS status value (extra1) for a partner that is not connected.
        /// </summary>
        public const int CONNECTION_DISCONNECT = 0;
    }
}
