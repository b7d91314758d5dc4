using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.TranslationLogging
{
    /// <summary>
    /// A logger that an import disposes when it is done.
    /// </summary>
    public interface IDisposableLogger : ILogger, IDisposable
    {
    }

    /// <summary>
    /// Builds the logger of a translation: messages from a level up go to the trace output, to an
    /// import/export report, or both.
    /// </summary>
    public class TranslationLoggerBuilder
    {
        private readonly List<Action<LogLevel, string>> sinks = new List<Action<LogLevel, string>>();

        public TranslationLoggerBuilder Debug(LogLevel minimumLevel)
        {
            sinks.Add((level, message) =>
            {
                if (level >= minimumLevel)
                {
                    Trace.WriteLine(level + ": " + message);
                }
            });
            return this;
        }

        public TranslationLoggerBuilder Report(LogLevel minimumLevel, ImportExportReport report)
        {
            sinks.Add((level, message) =>
            {
                if (level >= minimumLevel)
                {
                    report.Add(level, message);
                }
            });
            return this;
        }

        public IDisposableLogger Build() => new TranslationLogger(sinks.ToArray());

        private sealed class TranslationLogger : IDisposableLogger
        {
            private Action<LogLevel, string>[] sinks;

            public TranslationLogger(Action<LogLevel, string>[] sinks)
            {
                this.sinks = sinks;
            }

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && sinks.Length > 0;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                string message = formatter(state, exception);
                foreach (var sink in sinks)
                {
                    sink(logLevel, message);
                }
            }

            /// <summary>
            /// Messages after the import has ended go nowhere.
            /// </summary>
            public void Dispose() => sinks = new Action<LogLevel, string>[0];
        }
    }
}
