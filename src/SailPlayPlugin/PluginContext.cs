using Resto.Front.Api;

namespace SailPlayPlugin
{
    /// <summary>
    /// Host context that the plug-in logs through.
    /// </summary>
    public static class PluginContext
    {
        internal static Terminal Terminal { get; private set; }
        internal static Restaurant Restaurant { get; private set; }

        /// <summary>
        /// Takes the host terminal and restaurant from the host.
        /// </summary>
        public static void Initialize()
        {
            Terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
            Restaurant = Resto.Front.Api.PluginContext.Operations.GetHostRestaurant();
        }
    }
}
