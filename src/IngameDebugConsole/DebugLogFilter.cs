/*
 * Bit values for filtering log entries by severity; All is 1+2+4=7.
 */
namespace IngameDebugConsole
{
    public enum DebugLogFilter
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 4,
        All = 7
    }
}
