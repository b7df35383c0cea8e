using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using BepInEx.Logging;
using BepInEx_CrowdControl;
using EffectPack;
using EvveTix.CrowdControl;
using GameStandIn;
using Orion;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EffectPack.Tests;

/// <summary>
/// One game for all tests: the plug-in loaded as BepInEx loads it, patched into the game
/// stand-in, and connected to a listener that plays the Crowd Control app.
/// </summary>
public sealed class GameFixture : IDisposable
{
    private TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<byte> _pending = new List<byte>();
    private Socket _app;
    private uint _nextId = 1;

    public GameFixture()
    {
        _listener.Start();
        CrowdControl.Address = $"127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";
        new Plugin { Log = new ManualLogSource("EffectPack") }.Load();
        Accept();
    }

    public Socket App => _app;

    /// <summary>
    /// Waits for the plug-in to connect and lets its OnConnected calls run.
    /// </summary>
    public void Accept()
    {
        _listener.Start();
        var accept = _listener.AcceptSocketAsync();
        if (!accept.Wait(TimeSpan.FromSeconds(10)))
            throw new TimeoutException("the plug-in did not connect");
        _app = accept.Result;
        _app.ReceiveTimeout = 50;
        _pending.Clear();
        // The reader answers a KeepAlive only after the connect step is queued.
        SendRaw("{\"id\":0,\"type\":255}");
        for (int i = 0; i < 200 && Receive() is null; i++) { }
        for (int i = 0; i < 5; i++)
            GameLoop.Frame();
    }

    /// <summary>
    /// Closes the app and stops listening, as when the app is closed; Accept starts it again.
    /// </summary>
    public void CloseApp()
    {
        _app.Close();
        var endpoint = (IPEndPoint)_listener.LocalEndpoint;
        _listener.Stop();
        _listener = new TcpListener(endpoint);
    }

    /// <summary>
    /// A fresh act, reached through a menu as in the game, whose first two seconds have passed,
    /// with the plug-in's lasting flags cleared.
    /// </summary>
    public GameSceneController Load(string scene = "Zone01_Act1", int players = 1)
    {
        Base.CooldownRestart = false;
        Base.IsInputBlocked = false;
        Base.SkipActEpilogue = false;
        Base.HasChangedCharacter = false;
        Base.PreventRestart = false;
        Base.IsSonicRushModDetected = false;
        Base.ActiveButtonEffects = 0;
        Base.ActiveMovementEffects = 0;
        GameLoop.LoadScene("Title");
        GameLoop.LoadScene(scene, players);
        GameLoop.Frame(2.1f);
        Drain();
        return GameSceneController.Instance;
    }

    public uint Send(string code, int type = 1, uint? id = null)
    {
        uint requestId = id ?? _nextId++;
        SendRaw($"{{\"id\":{requestId},\"code\":\"{code}\",\"type\":{type}}}");
        return requestId;
    }

    public void SendRaw(string json) => _app.Send([.. Encoding.UTF8.GetBytes(json), 0]);

    /// <summary>
    /// Sends a Start request and steps frames until its answer comes back.
    /// </summary>
    public JsonElement Request(string code) => Answer(Send(code));

    /// <summary>
    /// The status a Start request for the effect is answered with.
    /// </summary>
    public EffectStatus Status(string code) => (EffectStatus)Request(code).GetProperty("status").GetUInt32();

    /// <summary>
    /// Steps frames until an answer to this request id (with this status, if named) arrives.
    /// </summary>
    public JsonElement Answer(uint id, EffectStatus? status = null, int frames = 200)
    {
        for (int i = 0; i < frames; i++)
        {
            GameLoop.Frame();
            while (Receive() is { } message)
            {
                if (message.GetProperty("id").GetUInt32() == id && message.GetProperty("type").GetUInt32() == 0
                    && (status is null || message.GetProperty("status").GetUInt32() == (uint)status))
                    return message;
            }
        }
        throw new TimeoutException($"no answer for request {id}");
    }

    /// <summary>
    /// The next message the plug-in sent, or null when none is waiting.
    /// </summary>
    public JsonElement? Receive()
    {
        while (true)
        {
            int end = _pending.IndexOf(0);
            if (end >= 0)
            {
                var json = Encoding.UTF8.GetString(_pending.GetRange(0, end).ToArray());
                _pending.RemoveRange(0, end + 1);
                return JsonDocument.Parse(json).RootElement;
            }
            var buffer = new byte[4096];
            try
            {
                int read = _app.Receive(buffer);
                if (read == 0)
                    return null;
                _pending.AddRange(buffer.Take(read));
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Throws away the messages waiting.
    /// </summary>
    public void Drain()
    {
        while (Receive() is not null) { }
    }

    public void Dispose()
    {
        _app?.Dispose();
        _listener.Stop();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
