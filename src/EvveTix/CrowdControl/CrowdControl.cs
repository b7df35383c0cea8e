using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace EvveTix.CrowdControl
{
    /// <summary>
    /// The connection to the Crowd Control app's simple TCP connector on this PC. The app listens;
    /// this side connects, retrying until it can, and again after the app goes away. Each message
    /// is one JSON object followed by a NUL byte. Requests are handed to the main thread through
    /// ActionQueue.
    /// </summary>
    public class CrowdControl
    {
        public const string GameKey = "TheGame";

        /// <summary>
        /// host:port of the app; the CC_ADDRESS environment variable sets it.
        /// </summary>
        public static string Address { get; set; } = Environment.GetEnvironmentVariable("CC_ADDRESS") ?? "127.0.0.1:58430";

        public static CrowdControl instance { get; private set; }

        /// <summary>
        /// Drained on the game's main thread by EffectProcessing.
        /// </summary>
        public static Queue<Action> ActionQueue { get; set; } = new Queue<Action>();

        public Dictionary<string, CCEffectBase> effectsByID = new Dictionary<string, CCEffectBase>();

        private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions { IncludeFields = true };
        private static readonly MyJsonContext WriteContext = new MyJsonContext(new JsonSerializerOptions { IncludeFields = true });
        private readonly object _sendLock = new object();
        private Socket _socket;
        private int _tickQueued;

        public CrowdControl()
        {
            instance = this;
        }

        public void Connect()
        {
            new Thread(Run) { IsBackground = true, Name = "CrowdControl" }.Start();
            // One update at a time is queued for the main thread, connected or not, so timed
            // effects end while the app is away. A thread of its own, as a pool timer waits
            // whenever the pool's threads are busy.
            new Thread(() =>
            {
                while (true)
                {
                    if (Interlocked.Exchange(ref _tickQueued, 1) == 0)
                    {
                        Enqueue(() =>
                        {
                            _tickQueued = 0;
                            foreach (var effect in effectsByID.Values)
                                effect.Tick();
                        });
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true, Name = "CrowdControl updates" }.Start();
        }

        public void SendJSON(JSONProgramSend message)
        {
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(message, WriteContext.CrowdControlJSON);
            lock (_sendLock)
            {
                try
                {
                    _socket?.Send([.. json, 0]);
                }
                catch (Exception) { /* The reader notices the lost connection. */ }
            }
        }

        private void Run()
        {
            string[] address = Address.Split(':');
            while (true)
            {
                try
                {
                    using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(address[0], int.Parse(address[1]));
                    _socket = socket;
                    Enqueue(() =>
                    {
                        foreach (var effect in effectsByID.Values)
                        {
                            // A new app knows no menu state yet: the next update tells it again.
                            effect.CurrentMenuState = EffectStatus.Visible;
                            effect.OnConnected();
                        }
                    });
                    Read(socket);
                }
                catch (Exception) { /* The app is not listening yet, or went away. */ }
                _socket = null;
                Thread.Sleep(1000);
            }
        }

        private void Read(Socket socket)
        {
            var buffer = new byte[4096];
            var message = new List<byte>();
            while (true)
            {
                int read = socket.Receive(buffer);
                if (read == 0)
                    return;
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] != 0)
                    {
                        message.Add(buffer[i]);
                        continue;
                    }
                    Handle(Encoding.UTF8.GetString(message.ToArray()));
                    message.Clear();
                }
            }
        }

        private void Handle(string json)
        {
            JSONProgramGet request;
            try
            {
                request = JsonSerializer.Deserialize<JSONProgramGet>(json, ReadOptions);
            }
            catch (JsonException)
            {
                return;
            }
            switch (request.m_type)
            {
                case JSONProgramGet.JSONProgramGetType.KeepAlive:
                    SendJSON(new JSONProgramSend(ResponseType.KeepAlive));
                    break;
                case JSONProgramGet.JSONProgramGetType.Test:
                case JSONProgramGet.JSONProgramGetType.Start:
                    if (!effectsByID.TryGetValue(request.m_code, out var effect))
                    {
                        SendJSON(new JSONProgramSend(request.m_code, request.m_id, ResponseType.EffectRequest, EffectStatus.Unavailable));
                        break;
                    }
                    Enqueue(() => effect.Trigger(new CCEffectInstance(request)));
                    break;
                case JSONProgramGet.JSONProgramGetType.Stop:
                    if (effectsByID.TryGetValue(request.m_code, out var running))
                        Enqueue(() => running.Stop(request.m_id));
                    break;
            }
        }

        private static void Enqueue(Action action)
        {
            lock (ActionQueue)
            {
                ActionQueue.Enqueue(action);
            }
        }
    }
}
