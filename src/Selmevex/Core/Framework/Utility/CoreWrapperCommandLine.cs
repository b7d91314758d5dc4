using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The command line of CoreWrapper: INPUT... [-o OUTPUT] [-f "FORMAT NAME"] [KEY=VALUE]...
    /// </summary>
    public class CoreWrapperCommandLine
    {
        public List<string> Inputs { get; } = new List<string>();

        public string Output { get; private set; }

        /// <summary>
        /// The popular name of the export handler, when -f gives one.
        /// </summary>
        public string FormatName { get; private set; }

        public Dictionary<string, string> NamedOptions { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Whether the program was started by Inventor.
        /// </summary>
        public static bool IsParentProcessNamedInventor()
        {
            try
            {
                // On Linux the parent's id is the fourth field of /proc/self/stat.
                string stat = File.ReadAllText("/proc/self/stat");
                int parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1], CultureInfo.InvariantCulture);
                return ProcessUtility.IsAutodeskInventorProcess(Process.GetProcessById(parentId));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the licence server lets the caller use the handlers that only internal
        /// programs may use.
        /// </summary>
        public static bool IsAuthorizedCaller() => Licensing.CoreLicenseManager.IsAuthorizedCaller();

        public static CoreWrapperCommandLine Parse(string[] args)
        {
            var commandLine = new CoreWrapperCommandLine();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "-o" || arg == "-f")
                {
                    if (i + 1 == args.Length)
                    {
                        throw new ArgumentException(arg + " needs a value.");
                    }
                    if (arg == "-o")
                    {
                        commandLine.Output = args[++i];
                    }
                    else
                    {
                        commandLine.FormatName = args[++i];
                    }
                }
                else if (arg.IndexOf('=') > 0)
                {
                    int split = arg.IndexOf('=');
                    commandLine.NamedOptions[arg.Substring(0, split)] = arg.Substring(split + 1);
                }
                else
                {
                    commandLine.Inputs.Add(arg);
                }
            }
            if (commandLine.Inputs.Count == 0)
            {
                throw new ArgumentException("No input file given.");
            }
            return commandLine;
        }
    }
}
