/*
 * Collects the log level and message pairs that one import or export action reports, tagged with
 * that action's id. Add and Entries lock the same list, so writers on several threads and readers
 * do not overlap.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// What an import or export action reported.
    /// </summary>
    public class ImportExportReport
    {
        private readonly List<(LogLevel Level, string Message)> entries = new List<(LogLevel, string)>();

        public ImportExportReport(int actionId)
        {
            ActionId = actionId;
        }

        public int ActionId { get; }

        public IReadOnlyList<(LogLevel Level, string Message)> Entries
        {
            get
            {
                lock (entries)
                {
                    // The array is a copy, so later Add calls leave it unchanged.
                    return entries.ToArray();
                }
            }
        }

        public void Add(LogLevel level, string message)
        {
            lock (entries)
            {
                entries.Add((level, message));
            }
        }
    }
}
