/*
 * Parses the arguments, imports every input into one shared CAD document from the toolkit factory,
 * and then writes that document out when an output path is given. Each import and the final export
 * get their own action id, counting up from 1 in the order they run, and the id is passed to the
 * format. Report runs each action, turns a missing format or a thrown exception into a failed
 * result, and prints one status line for it. The exit code is 2 for bad arguments, 1 if any action
 * failed and 0 otherwise.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace CoreWrapper
{
    /// <summary>
    /// Reads every input into one document, then writes it with -o. Prints one line per action and
    /// exits with 1 when an action failed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CoreWrapperCommandLine commandLine;
            try
            {
                // Parse reports bad arguments by throwing ArgumentException. The process then
                // prints the message and usage and stops with 2 before any file is touched.
                commandLine = CoreWrapperCommandLine.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: CoreWrapper.exe INPUT... [-o OUTPUT] [-f \"FORMAT NAME\"] [KEY=VALUE]...");
                return 2;
            }

            var factory = CoreToolkitFactory.Instance;
            var document = (ICadDocument)factory.GetDocument(EFactoryTypes.CadDocument);
            int actionId = 0;
            bool failed = false;
            foreach (string input in commandLine.Inputs)
            {
                // Pre-increment, so the first input gets action id 1 and the export gets one more
                // than the last import.
                int importActionId = ++actionId;
                CadFileFormat format = factory.GetImportFormat(input);
                // "|= !" records a failure without stopping the loop, so every input is still
                // attempted after one fails.
                failed |= !Report("read " + input, format,
                    () => format.ReadDocument(input, document, importActionId, commandLine.NamedOptions));
            }

            if (commandLine.Output != null)
            {
                int exportActionId = ++actionId;
                // A format named with -f wins over choosing the format from the output path.
                CadFileFormat format = commandLine.FormatName != null
                    ? factory.GetFormatByPopularName(commandLine.FormatName)
                    : factory.GetExportFormat(commandLine.Output);
                failed |= !Report("write " + commandLine.Output, format,
                    () => format.WriteDocument(commandLine.Output, document, exportActionId, out _, commandLine.NamedOptions));
            }
            return failed ? 1 : 0;
        }

        private static bool Report(string action, CadFileFormat format, Func<IOutputArgs> run)
        {
            IOutputArgs result;
            // When no format matches, run is never called and the action counts as failed.
            if (format == null)
            {
                result = new CoreOutputArgs { Success = false, ErrorMessage = "No file format handles it." };
            }
            else
            {
                try
                {
                    result = run();
                }
                catch (Exception e)
                {
                    // Any exception becomes a failed result of the form "TypeName: message", so
                    // one bad file does not end the run.
                    result = new CoreOutputArgs { Success = false, ErrorMessage = e.GetType().Name + ": " + e.Message };
                }
            }
            // "-" stands in the status line when no format was found.
            string name = format?.GetPopularName() ?? "-";
            Console.WriteLine(result.Success
                ? $"{action}: {name}: Success"
                : $"{action}: {name}: Failed: {result.ErrorMessage}");
            return result.Success;
        }
    }
}
