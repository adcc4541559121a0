/*
 * Logs the plug-in's start and stop through Serilog's static logger. Run reads the terminal and
 * restaurant names from PluginContext, so PluginContext.Initialize must run before it.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace SailPlayPlugin
{
    public static class Plugin
    {
        /// <summary>
        /// Запускает плагин
        /// </summary>
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            // A null terminal or restaurant makes this call throw NullReferenceException while its
            // arguments are built, so no start message is written.
            Log.Information(
                "SailPlay plugin runs: project {ProjectName}, version {ReleaseVersion}, type {ReleaseType}, terminal {TerminalName}, restaurant {RestaurantName}",
                projectName,
                releaseVersion,
                releaseType,
                PluginContext.Terminal.Name,
                PluginContext.Restaurant.Name
            );
        }

        /// <summary>
        /// Останавливает плагин
        /// </summary>
        public static void Stop()
        {
            Log.Information("SailPlay plugin stopped.");
        }
    }
}
