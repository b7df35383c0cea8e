// Stand-in for the game with BepInEx (IL2CPP) loading the plug-in: finds the plug-in's BasePlugin
// class in the built plug-in assembly, gives it its log and calls Load, then runs the game stand-in:
// loads the scene named on the command line (default Zone01_Act1) with the number of players named
// there (default 1) and steps frames at about 60 a second until its input ends, printing what the
// effects change. Typed lines: `scene NAME` loads another scene, `pause` toggles the pause.
using System.Collections.Concurrent;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using GameStandIn;
using OriEne;
using OriGmk;
using Orion;

string scene = args.Length > 0 ? args[0] : "Zone01_Act1";
int players = args.Length > 1 ? int.Parse(args[1]) : 1;

var pluginAssembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "EffectPack.dll"));
// Every BasePlugin subclass is loaded, whether or not it has a BepInPlugin attribute, and no
// dependencies are checked. BepInEx's chainloader loads only plug-in classes that carry
// BepInPlugin.
foreach (var type in pluginAssembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BasePlugin))))
{
    var plugin = (BasePlugin)Activator.CreateInstance(type);
    plugin.Log = new ManualLogSource(type.GetCustomAttribute<BepInPlugin>()?.Name ?? type.Name);
    plugin.Load();
}

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
        commands.Add(line.Trim());
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

GameLoop.LoadScene(scene, players);
Console.WriteLine($"host: scene {scene} loaded with {players} player(s)");
var shown = new Dictionary<string, string>();
var clock = System.Diagnostics.Stopwatch.StartNew();
long frame = 0;
while (!commands.IsCompleted)
{
    while (commands.TryTake(out var command))
    {
        if (command.StartsWith("scene "))
        {
            GameLoop.LoadScene(command[6..].Trim(), players);
            Console.WriteLine($"host: scene {command[6..].Trim()} loaded");
        }
        else if (command == "pause" && SysPauseManager.Instance)
        {
            SysPauseManager.Instance.SetPause(!SysPauseManager.Instance.IsPause);
            Console.WriteLine($"host: paused {SysPauseManager.Instance.IsPause}");
        }
        else if (command.Length > 0)
        {
            Console.WriteLine("host: commands are `scene NAME` and `pause`");
        }
    }

    GameLoop.Frame();
    Show(shown);
    frame++;
    var wait = TimeSpan.FromSeconds(frame / 60.0) - clock.Elapsed;
    if (wait > TimeSpan.Zero)
        Thread.Sleep(wait);
}

// Prints each watched value whose text changed since the last frame.
static void Show(Dictionary<string, string> shown)
{
    var now = new Dictionary<string, string>();
    var controller = GameSceneController.Instance;
    if (controller)
    {
        now["scene sequence"] = controller.Sequence.ToString();
        now["scene results"] = UIGameMain.Instance && UIGameMain.Instance.mainResultUI.gameObject.activeSelf ? $"shown, next act {UIGameMain.Instance.mainResultUI.nextActName ?? "(none)"}" : "hidden";
        foreach (var player in controller.activePlayerList)
        {
            string p = $"P{player.playerID + 1}";
            var pad = player.inputPlyCtlr.playerPad.nowPad;
            now[$"{p} character"] = player.playerType.ToString();
            now[$"{p} action"] = player.crntAction.ToString();
            now[$"{p} position"] = $"({player.transform.position.x:0}, {player.transform.position.y:0}, {player.transform.position.z:0})";
            now[$"{p} velocity"] = $"({player.VelocityX:0}, {player.VelocityY:0})";
            now[$"{p} rings"] = player.GetRingCnt().ToString();
            now[$"{p} shield"] = player.IsBarrierState.ToString();
            now[$"{p} invincibility"] = player.IsInvincibleItemState.ToString();
            now[$"{p} magnet"] = player.IsSorption.ToString();
            now[$"{p} speed shoes"] = (player.speedUpSec > 0).ToString();
            now[$"{p} super"] = player.IsSuper.ToString();
            now[$"{p} emerald power"] = player.IsEmeraldStateExecution() ? player.CrntEmeType.ToString() : "none";
            now[$"{p} pad"] = $"{pad.button} {pad.analogL}";
        }
    }
    foreach (var spawned in UnityEngine.Object.FindObjectsByType<EnemyBase>(UnityEngine.FindObjectsInactive.Include, UnityEngine.FindObjectsSortMode.None).Cast<UnityEngine.MonoBehaviour>()
        .Concat(UnityEngine.Object.FindObjectsByType<GmkBumperRound>(UnityEngine.FindObjectsInactive.Include, UnityEngine.FindObjectsSortMode.None)))
    {
        now[$"object {spawned.name}#{spawned.GetHashCode():x}"] = spawned.gameObject.activeSelf ? $"at {spawned.transform.position}" : "hidden";
    }

    foreach (var (key, value) in now)
    {
        if (!shown.TryGetValue(key, out var old) || old != value)
            Console.WriteLine($"game: {key}: {(old is null ? "" : old + " -> ")}{value}");
    }
    foreach (var key in shown.Keys.Except(now.Keys))
        Console.WriteLine($"game: {key}: gone");
    shown.Clear();
    foreach (var (key, value) in now)
        shown[key] = value;
}
