/*
 * Registers IikoSink with a Serilog configuration chain, so a logger setup can call
 * .WriteTo.IikoSink() alongside other sinks.
 */
using System;
using Plugin.LogEventSinks;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Extensions {
    public static class LoggerSinkConfigurationExtensions
    {
        public static LoggerConfiguration IikoSink(this LoggerSinkConfiguration loggerConfiguration, IFormatProvider formatProvider = null)
        {
            // A null formatProvider is passed through unchanged to the sink.
            return loggerConfiguration.Sink(new IikoSink(formatProvider));
        }
    }
}
