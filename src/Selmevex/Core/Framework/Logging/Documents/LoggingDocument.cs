/*
 * Collects entries in one process-wide list guarded by a lock and echoes each to Trace.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Selmevex.Core.Framework.Logging.Documents
{
    /// <summary>
    /// The program's log: it keeps each entry and traces it.
    /// </summary>
    public class LoggingDocument
    {
        private readonly List<(LoggingLevel Level, string Category, string Message)> entries = new List<(LoggingLevel, string, string)>();

        public static LoggingDocument Instance { get; } = new LoggingDocument();

        public IReadOnlyList<(LoggingLevel Level, string Category, string Message)> Entries
        {
            get
            {
                lock (entries)
                {
                    // Returns a copy, so callers can enumerate while other threads keep logging.
                    return entries.ToArray();
                }
            }
        }

        public void Log(LoggingLevel level, string category, string message)
        {
            lock (entries)
            {
                entries.Add((level, category, message));
            }
            // Tracing happens outside the lock, so under concurrency trace order can differ from
            // list order.
            Trace.WriteLine($"{level} {category}: {message}");
        }
    }
}
