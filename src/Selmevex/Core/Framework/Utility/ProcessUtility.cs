/*
 * Finds running processes with a caller's test, kills a set of them, and polls until none that
 * pass the test is left. Every call on a process goes through Try, so a process that exits or
 * cannot be read partway through is treated as not matching or skipped, and no exception is
 * thrown. WaitForProcessesToExit calls GetProcesses again every 100 ms until it returns nothing or
 * the deadline passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Selmevex.Core.Framework.Utility
{
    public static class ProcessUtility
    {
        public static Process[] GetProcesses(Func<Process, bool> predicate)
        {
            // If the predicate throws one of the exception kinds Try catches, that process is left
            // out of the result and is not passed on.
            return Process.GetProcesses().Where(p => Try(() => predicate(p))).ToArray();
        }

        public static void KillProcesses(IEnumerable<Process> processes)
        {
            foreach (var process in processes)
            {
                Try(() =>
                {
                    // A failure of one of the caught kinds is swallowed, so the loop goes on with
                    // the remaining processes. Kill does not wait for the process to end, which is
                    // why callers poll with WaitForProcessesToExit.
                    process.Kill();
                    return true;
                });
            }
        }

        /// <summary>
        /// Whether, within the time, no process that the predicate takes is left.
        /// </summary>
        public static bool WaitForProcessesToExit(Func<Process, bool> predicate, int milliseconds)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (GetProcesses(predicate).Length > 0)
            {
                // With milliseconds 0 or less the deadline has already passed at the first check,
                // so a single lookup decides the result.
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public static bool IsAutodeskInventorProcess(Process process)
        {
            return string.Equals(process.ProcessName, "Inventor", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A process that ends while it is looked at answers false.
        /// </summary>
        private static bool Try(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception || e is NotSupportedException)
            {
                // Any other exception type still propagates to the caller, including one that the
                // predicate itself throws.
                return false;
            }
        }
    }
}
