// Stand-in for the hub server that drives CameraControl, which can't be had here. A SignalR hub at
// http://localhost:5000/api. Lines typed on its standard input go to every connected client:
//   command N        -> ReceiveCommand(N)
//   property TYPE P  -> ReceiveCommandProperty(TYPE, P)
//   set P POS        -> ReceiveCommandSetValue(P, POS)
// Each call a client makes, and each connect and disconnect, prints one line.
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://localhost:5000");
builder.Services.AddSignalR();
var app = builder.Build();
app.MapHub<StandInHub>("/api");
await app.StartAsync();
Console.WriteLine("hub listening on http://localhost:5000/api");

var clients = app.Services.GetRequiredService<IHubContext<StandInHub>>().Clients.All;
string? line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 2 && words[0] == "command")
    {
        await clients.SendAsync("ReceiveCommand", int.Parse(words[1]));
    }
    else if (words.Length == 3 && words[0] == "property")
    {
        await clients.SendAsync("ReceiveCommandProperty", int.Parse(words[1]), int.Parse(words[2]));
    }
    else if (words.Length == 3 && words[0] == "set")
    {
        await clients.SendAsync("ReceiveCommandSetValue", int.Parse(words[1]), int.Parse(words[2]));
    }
    else if (words.Length > 0)
    {
        Console.WriteLine("unknown line: " + line);
    }
}
await app.WaitForShutdownAsync();

class StandInHub : Hub
{
    public override Task OnConnectedAsync()
    {
        Console.WriteLine("connected " + Context.ConnectionId);
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        Console.WriteLine("disconnected " + Context.ConnectionId);
        return Task.CompletedTask;
    }

    public void HandleMessage(string message) => Console.WriteLine($"HandleMessage {message}");

    public void HandleCommand(int command) => Console.WriteLine($"HandleCommand {command}");

    public void HandleCommandAndValue(int command, string value) => Console.WriteLine($"HandleCommandAndValue {command} {value}");

    public void HandleCommandAction(int type, int property, string value) => Console.WriteLine($"HandleCommandAction {type} {property} {value}");
}
