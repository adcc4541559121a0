using System;
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.LogEventSinks
{
    /// <summary>
    /// Forwards Serilog events to the host log, which has only Info, Warn and Error levels.
    /// </summary>
    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            // Rendered once, using the supplied format provider, or the current culture when none
            // is given.
            var message = logEvent.RenderMessage(_formatProvider);
            
            // Если уровень ошибка, и ошибка есть, тогда записываем с ошибкой
            if (logEvent.Level >= LogEventLevel.Error && logEvent.Exception != null)
            {
                PluginContext.Log.Error(message, logEvent.Exception);
                return;
            }

            // Если просто ошибка, то записываем без ошибки
            if (logEvent.Level >= LogEventLevel.Error)
            {
                // Reached when the event is Error or Fatal with no exception attached.
                PluginContext.Log.Error(message);
                return;
            }

            // Если инфо, то записываем сообщение
            if (logEvent.Level == LogEventLevel.Information)
            {
                // Verbose, Debug and Warning fall through to Warn.
                PluginContext.Log.Info(message);
                return;
            }
            
            // То что ни классифицировалось, пишем сообщением
            PluginContext.Log.Warn(message);
        }
    }
}
