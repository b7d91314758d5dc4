using System;
using System.Collections.Generic;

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
