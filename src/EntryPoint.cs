using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;
using Plugin.Extensions;

namespace Plugin
{
    /// <summary>
    /// Точка входа в плагин.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin
    {
        /// <summary>
        /// Builds the whole plugin at load time; any failure is written to the host log and
        /// swallowed, so a broken start leaves the host running without the integration.
        /// </summary>
        public EntryPoint()
        {
            // Created before the try block so that Dispose can always drain it, even when startup
            // threw partway through.
            subscriptions = new Stack<IDisposable>();

            try
            {
                // Must run before Run, which logs through the static Serilog logger and host
                // context that this sets up.
                InitializeComponents();

                // Подписаться на появление вьюх, чтобы была возможность их модифицировать. Вызывается на UI-потоке.
                // Подписаться в конструкторе, чтобы гарантированно получить первый код заказа.
                ViewSession.Initialize();

                // Запускает плагин
                SailPlayPlugin.Plugin.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
                // Logged at Warning rather than Information so that, with MinimumEventLevel at
                // Warning, every start reaches Sentry as an event.
                Log.Warning(
                    "Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    Consts.ProjectName,
                    Consts.ReleaseVersion,
                    Consts.ReleaseType
                );
            }
            catch (Exception ex)
            {
                // Uses the host log directly because the Serilog logger may be the thing that
                // failed to initialize.
                PluginContext.Log.Error(ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Инициализирует необходимые компоненты плагина
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private void InitializeComponents()
        {
            // The logger comes first so that errors in later initialization can be logged through
            // it.
            InitializeLogger();
            SailPlayPlugin.PluginContext.Initialize();
        }

        /// <summary>
        /// Replaces the global Log.Logger, so every static Log call in the plugin, including those
        /// in SailPlayPlugin, goes to both Sentry and the host log.
        /// </summary>
        private static void InitializeLogger()
        {
            // Настоящая конфигурация сервисов для начала логгирования. Сервисы добавляются по-отдельности.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Sentry(item =>
                    {
                        item.Dsn = Consts.SentryDsn;
                        // Sends personal data with events, so reports can contain user or machine
                        // details.
                        item.SendDefaultPii = true;
                        item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                        item.MaxBreadcrumbs = 100;
                        item.Environment = Consts.ReleaseType;
                        item.Release = Consts.ReleaseVersion;
                        // Information events are kept only as breadcrumbs; Warning and above
                        // become Sentry events.
                        item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                        item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                        // DefaultTags.Add is a dictionary add, so a repeated key throws and aborts
                        // logger setup.
                        item.DefaultTags.Add(nameof(Consts.ProjectName), Consts.ProjectName);
                        item.DefaultTags.Add(nameof(Consts.SourceName), Consts.SourceName);
                        item.DefaultTags.Add(nameof(Consts.ReleaseVersion), Consts.ReleaseVersion);
                        item.DefaultTags.Add(nameof(Consts.ReleaseType), Consts.ReleaseType);

                        // Reads host terminal and restaurant data, so it needs the host's
                        // PluginContext to be ready when the logger is built.
                        AddIikoTags(item);
                    }
                )
                .WriteTo.IikoSink()
                .CreateLogger();
        }

        /// <summary>
        /// Добавить теги сервера
        /// </summary>
        /// <param name="item">Настройки отправки отчетов</param>
        private static void AddIikoTags(Sentry.Serilog.SentrySerilogOptions item)
        {
            // Tags are captured once at startup; a later change to the terminal or restaurant is
            // not reflected in reports.
            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal.Name);
            
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant.DepartmentCode);
        }

        // ------------------------------------------
        // ---------------- ОСВОБОЖДЕНИЕ ------------
        // ------------------------------------------
        #region Освобождение

        // Подписки на события будут храниться здесь, чтобы их можно было освободить при завершении работы плагина.
        // Что бы ни происходило в плагине, он всегда должен освобождать все свои ресурсы.
        private readonly Stack<IDisposable> subscriptions;

        /// <summary>
        /// The order is Stop, then the subscriptions, then ViewSession, then the logger, and each
        /// step has its own try so that one failure does not skip the rest.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Останавливает плагин. Внутри метода используется статичный логгер, поэтому шатдаун должен быть до отключения логгера. 
                SailPlayPlugin.Plugin.Stop();
            }
            catch (InvalidComObjectException)
            {
                // INFO: В презентер попадает нестабильный набор свойств. Ниже по стеку вызовов происходит
                // непредвиденный Com Exception, поэтому кэшируем такую непонятную ошибку
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
            
            // Отписывается от событий
            while (subscriptions.Any())
            {
                // Выталкиваем подписки из стека и освобождаем их по очереди.
                // Так гарантируется освобождение ресурсов в обратном порядке необходимости. 
                try
                {
                    // Pop happens before Dispose, so a subscription that throws is still removed
                    // and the loop cannot spin forever.
                    subscriptions.Pop().Dispose();
                }
                catch (InvalidComObjectException)
                {
                    // INFO: В презентер попадает нестабильный набор свойств. Ниже по стеку вызовов происходит
                    // непредвиденный Com Exception, поэтому кэшируем такую непонятную ошибку
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(ex.Message, ex);
                }
            }

            try
            {
                // Runs after the subscriptions are released so that no handler can reach a view
                // session that is already shut down.
                ViewSession.Shutdown();                
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            // Завершение работы логгера
            Log.CloseAndFlush();

            // Логгирует остановку плагина. Това метода остановки всегда должен быть последним.
            PluginContext.Log.Info("Plugin stopped.");
        }

        #endregion
    }

    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        /// <summary>
        /// Messages are enriched with these constants, and the same constants are used as Sentry
        /// tags, so renaming a field also renames its tag key.
        /// </summary>
        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/15";
        public const string ElkUrl = "https://logs.example";
        
        public const string ReleaseVersion = "4.5.29";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        /// <summary>
        /// Holds the type name, so renaming the SailPlayPlugin namespace changes this value.
        /// </summary>
        public const string PluginName = nameof(SailPlayPlugin);
    }
}
