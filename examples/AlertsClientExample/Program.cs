// Example of the Alerts client: connects as a user, prints the alerts it receives, raises one
// alert to its organisation, waits, and disconnects.
// Usage: AlertsClientExample <serverUrl> <userID> <sysDB> <orgDB> [seconds]
using CalvoTo.Alerts.Client;

if (args.Length < 4)
{
    Console.WriteLine("Usage: AlertsClientExample <serverUrl> <userID> <sysDB> <orgDB> [seconds]");
    return 1;
}

var client = new AlertClient();
client.ReceivedAlert += (sender, e) => Console.WriteLine($"Alert received: [{e.Importance}] {e.Message}");
client.Connect(args[0], args[1], args[2], args[3]);
Console.WriteLine($"Connected: {client.IsConnected}");
if (!client.IsConnected)
{
    return 2;
}

client.RaiseAlert("Example-" + args[1], "Medium", $"Hello from {args[1]} of {args[3]}");
await Task.Delay(TimeSpan.FromSeconds(args.Length > 4 ? int.Parse(args[4]) : 10));
client.Disconnect();
Console.WriteLine($"Disconnected, connected: {client.IsConnected}");
return 0;
