/*
 * Severity levels, ordered from DEBUG as 0 to ERROR as 3.
 */
namespace Selmevex.Core.Framework.Logging
{
    public enum LoggingLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR,
    }
}
