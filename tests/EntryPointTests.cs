/*
 * Checks the plug-in's start and stop against a recording host log. Each test gets a log that
 * stores every message with its level and exception, and a fake host whose terminal and restaurant
 * the plug-in reads. It then creates and disposes an EntryPoint and compares the recorded entries,
 * or the Sentry events caught by a scope processor, with expected values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Plugin;
using Plugin.Extensions;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;

// The plug-in keeps global state: Serilog's Log.Logger, the Sentry SDK and PluginContext.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    public class EntryPointTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty log.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();

        /// <summary>
        /// Runs before every test and resets the static host context, because a test such as the
        /// null-terminal one leaves it changed.
        /// </summary>
        public EntryPointTests()
        {
            PluginContext.Log = _log;
            PluginContext.Operations = new HostOperations(new Terminal(Guid.NewGuid(), "Till 1"), new Restaurant("Cafe", "D-01"));
        }

        [Fact]
        public void StartLogsRunThenStartProject()
        {
            new EntryPoint().Dispose();

            var run = _log.Entries.FindIndex(e => e.Level == "INFO" && e.Message.Contains("runs") && e.Message.Contains("\"Till 1\"") && e.Message.Contains("\"Cafe\""));
            var start = _log.Entries.FindIndex(e => e.Level == "WARN" && e.Message == "Start project:\"iiko-sailplay\", version:\"4.5.29\", env:\"dev\"");
            // Passes only when both entries exist and the run entry comes first: if start is -1,
            // the range becomes 0 to -2 and fails.
            Assert.InRange(run, 0, start - 1);
        }

        [Fact]
        public void StartFailureIsLoggedAndSwallowed()
        {
            // A null terminal makes reading the terminal name throw during start; the test expects
            // EntryPoint to log it with its exception instead of letting it escape.
            PluginContext.Operations = new HostOperations(null, new Restaurant("Cafe", "D-01"));

            new EntryPoint().Dispose();

            Assert.Contains(_log.Entries, e => e.Level == "ERROR" && e.Exception is NullReferenceException);
        }

        [Fact]
        public void StopLogsPluginStoppedLast()
        {
            var plugin = new EntryPoint();
            // Drops the start messages so that only what Dispose logs is compared, in order.
            _log.Entries.Clear();

            plugin.Dispose();

            Assert.Equal(new[] { "INFO SailPlay plugin stopped.", "INFO Plugin stopped." }, _log.Entries.ConvertAll(e => e.Level + " " + e.Message));
        }

        [Fact]
        public void IikoSinkMapsLevelsToHostLog()
        {
            // German culture formats 1.5 as "1,5", which shows that the sink renders values with
            // the culture passed in.
            var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.IikoSink(new CultureInfo("de-DE")).CreateLogger();
            var exception = new InvalidOperationException();

            logger.Error(exception, "error {Value}", 1.5);
            logger.Error("error");
            logger.Fatal(exception, "fatal");
            logger.Information("info");
            logger.Warning("warning");

            // Fatal maps to ERROR like Error, and the exception reaches the host log only when the
            // event carries one.
            Assert.Equal(
                new (string, string, Exception)[] { ("ERROR", "error 1,5", exception), ("ERROR", "error", null), ("ERROR", "fatal", exception), ("INFO", "info", null), ("WARN", "warning", null) },
                _log.Entries.ConvertAll(e => (e.Level, e.Message, e.Exception)));
        }

        [Fact]
        public void WarningBecomesSentryEventWithTags()
        {
            var plugin = new EntryPoint();
            var events = new List<SentryEvent>();
            // The processor records each event and returns null, which drops it, so the SDK sends
            // nothing.
            SentrySdk.ConfigureScope(s => s.AddEventProcessor(e =>
            {
                events.Add(e);
                return null;
            }));

            // Information stays below the event level and becomes a breadcrumb, so only the
            // warning is expected as an event.
            Log.Information("only a breadcrumb");
            Log.Warning("reported");
            plugin.Dispose();

            var reported = Assert.Single(events);
            Assert.Equal("reported", reported.Message.Message);
            Assert.Equal("dev", reported.Environment);
            Assert.Equal("4.5.29", reported.Release);
            // TerminalId is read back from the fake host, whose id is a fresh Guid in each test.
            Assert.Equal(new Dictionary<string, string>
            {
                ["ProjectName"] = "iiko-sailplay",
                ["SourceName"] = "plugin",
                ["ReleaseVersion"] = "4.5.29",
                ["ReleaseType"] = "dev",
                ["TerminalId"] = PluginContext.Operations.GetHostTerminal().Id.ToString(),
                ["TerminalName"] = "Till 1",
                ["RestaurantName"] = "Cafe",
                ["DepartmentCode"] = "D-01",
            }, reported.Tags);
        }

        private sealed class RecordingLog : ILog
        {
            public readonly List<(string Level, string Message, Exception Exception)> Entries = new List<(string, string, Exception)>();

            public void Info(string message) => Entries.Add(("INFO", message, null));
            public void Warn(string message) => Entries.Add(("WARN", message, null));
            public void Error(string message) => Entries.Add(("ERROR", message, null));
            public void Error(string message, Exception exception) => Entries.Add(("ERROR", message, exception));
        }

        private sealed class HostOperations(Terminal terminal, Restaurant restaurant) : IOperationService
        {
            public Terminal GetHostTerminal() => terminal;
            public Restaurant GetHostRestaurant() => restaurant;
        }
    }
}
