/*
 * The loggers' log methods compare against these numbers, so renumbering changes routing.
 */
namespace DalvaTro.Logger
{
    public enum LogLevel
    {
        Error = 0,
        Info = 1,
        Debug = 2,
    }
}
