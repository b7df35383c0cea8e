/*
 * Crowd Control effect that kills Player 1 by calling KillPlayerBase.Apply with index 0 and all
 * set to false. It is allowed in a level, outside bonus stages and level cutscenes. On connection
 * it also copies every registered effect into Base.Effects. Exceptions raised while triggering are
 * logged and returned as Retry.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using OriPlayer;
using Orion;
using UnityEngine.SceneManagement;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "KillPlayer",
    Name = "Kill Player 1",
    Description = "Kills Player 1",
    Price = 350,
    Categories = ["Player 1"],
    Morality = Morality.Evil
)]
internal class KillPlayer : MLCC_Effect
{
    [DllImport("kernel32.dll", EntryPoint = "GetConsoleMode")]
    private static extern bool GetConsoleMode(nint hConsoleHandle, out uint lpMode);

    [DllImport("kernel32.dll", EntryPoint = "SetConsoleMode")]
    private static extern bool SetConsoleMode(nint hConsoleHandle, uint dwMode);

    [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true)]
    private static extern nint GetStdHandle(int nStdHandle);

    internal static MethodInfo SetSandwichedDeadMethod { get; set; } = null!;

    public override void OnConnected()
    {
        // ToArray copies the registry's current values, so an effect registered after connection
        // is missing from Base.Effects until OnConnected runs again.
        Base.Effects = CrowdControl.instance.effectsByID.Values.ToArray();
    }

    public override bool CanBeRan()
    {
        // Battle mode is not excluded for Player 1, while the Player 2–4 and All kill effects
        // exclude it.
        return Base.InLevel && !Base.InBonusStage && !Base.InLevelCutscene;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return KillPlayerBase.Apply(0, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "KillPlayer", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
