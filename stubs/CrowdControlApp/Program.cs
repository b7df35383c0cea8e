// Stand-in for the Crowd Control desktop app (its simple TCP connector): listens for the game plug-in, sends effect requests typed on stdin and prints every message the game sends back.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

var address = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CC_ADDRESS");
if (string.IsNullOrWhiteSpace(address)) address = "127.0.0.1:58430";
var colon = address.LastIndexOf(':');
IPEndPoint? endPoint = null;
if (colon > 0 && int.TryParse(address[(colon + 1)..], out var port) && port is > 0 and <= 65535)
{
    var host = address[..colon].Trim('[', ']');
    var ip = IPAddress.TryParse(host, out var parsed) ? parsed : Dns.GetHostAddresses(host).FirstOrDefault();
    if (ip is not null) endPoint = new IPEndPoint(ip, port);
}
if (endPoint is null)
{
    Console.Error.WriteLine($"bad address '{address}', expected host:port");
    return 1;
}

var listener = new TcpListener(endPoint);
listener.Start();
Console.WriteLine($"listening on {endPoint}");

var gate = new object();
Socket? game = null;
var lastIdByCode = new Dictionary<string, long>();
long nextId = 1;

// Accept loop: one game at a time; the reader runs on this background thread until the game goes away.
new Thread(() =>
{
    while (true)
    {
        Socket client;
        try { client = listener.AcceptSocket(); }
        catch (SocketException) { return; }
        lock (gate) game = client;
        Console.WriteLine("game connected");
        ReadMessages(client);
        lock (gate) if (game == client) game = null;
        client.Dispose();
        Console.WriteLine("game disconnected");
    }
}) { IsBackground = true }.Start();

while (Console.ReadLine() is { } line)
{
    line = line.Trim();
    if (line.Length == 0) continue;
    if (line == "quit") break;

    lock (gate)
    {
        if (game is null) { Console.WriteLine("no game connected"); continue; }
        string json;
        if (line.StartsWith("stop ", StringComparison.Ordinal))
        {
            var code = line[5..].Trim();
            if (!lastIdByCode.TryGetValue(code, out var stopId))
            {
                Console.WriteLine($"no request sent yet for '{code}'");
                continue;
            }
            json = Request(stopId, code, 2);
        }
        else
        {
            var id = nextId++;
            lastIdByCode[line] = id;
            json = Request(id, line, 1);
        }
        try
        {
            game.Send([.. Encoding.UTF8.GetBytes(json), (byte)0]);
            Console.WriteLine("-> " + json);
        }
        catch (SocketException e) { Console.WriteLine($"send failed: {e.Message}"); }
    }
}

listener.Stop();
lock (gate) game?.Dispose();
return 0;

// Only Start (type 1) and Stop (type 2) requests are sent here, with the viewer, duration,
// parameters and quantity fixed; the real app also sends Test and KeepAlive requests.
static string Request(long id, string code, int type) => JsonSerializer.Serialize(new
{
    id,
    code,
    type,
    viewer = "stdin",
    duration = 0,
    parameters = new Dictionary<string, object>(),
    targets = Array.Empty<object>(),
    viewers = Array.Empty<object>(),
    quantity = 1,
});

// Reads the socket until it closes, splitting on NUL and printing each message as it arrives.
static void ReadMessages(Socket client)
{
    var pending = new List<byte>();
    var buffer = new byte[4096];
    while (true)
    {
        int read;
        try { read = client.Receive(buffer); }
        catch (Exception e) when (e is SocketException or ObjectDisposedException) { return; }
        if (read == 0) return;
        for (var i = 0; i < read; i++)
        {
            if (buffer[i] != 0) { pending.Add(buffer[i]); continue; }
            Console.WriteLine("<- " + Encoding.UTF8.GetString(pending.ToArray()));
            pending.Clear();
        }
    }
}
