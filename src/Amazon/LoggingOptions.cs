/*
 * Picks log targets as combinable flags, and when to log responses.
 */
namespace Amazon
{
    [System.Flags]
    public enum LoggingOptions
    {
        None = 0,
        Log4Net = 1,
        SystemDiagnostics = 2,
    }

    public enum ResponseLoggingOption
    {
        Never,
        OnError,
        Always,
    }
}
