// Example host: does the till host's part once its licence check has passed. It checks, grants
// or fakes no licence. Arguments: terminal name, restaurant name, department code.
using System;
using Resto.Front.Api;

PluginContext.Log = new ConsoleLog();
PluginContext.Operations = new HostOperations(new Terminal(Guid.NewGuid(), args[0]), new Restaurant(args[1], args[2]));

var plugin = new Plugin.EntryPoint();
Console.ReadLine();
plugin.Dispose();

internal sealed class ConsoleLog : ILog
{
    public void Info(string message) => Console.WriteLine($"INFO {message}");
    public void Warn(string message) => Console.WriteLine($"WARN {message}");
    public void Error(string message) => Console.WriteLine($"ERROR {message}");
    public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message} {exception}");
}

internal sealed class HostOperations(Terminal terminal, Restaurant restaurant) : IOperationService
{
    public Terminal GetHostTerminal() => terminal;
    public Restaurant GetHostRestaurant() => restaurant;
}
