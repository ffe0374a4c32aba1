/*
 * Severity levels in ascending order, so level comparisons treat Trace as lowest.
 */
namespace DORRAVEL.Logger
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
