/*
 * Turns a button request into a single write to a player's pad after a chain of guards. The public
 * Apply checks global state first: input must already be blocked, no restart cooldown may be
 * active, and the pause manager and scene controller must exist with the game unpaused. It then
 * picks the target: the leader player in battle mode, every listed player when all is set,
 * otherwise the player at playerID. The private Apply checks that player's action, type and input,
 * writes the button and raises Base.ActiveButtonEffects, which the effects' OnStop handlers lower
 * again.
 */
using System;
using arz.input;
using Orion;
using OriPlayer;
using OriUnit;
using EvveTix.CrowdControl;
using OriColli;
using Moon;

namespace EffectPack;

internal static class ButtonPressBase
{
    public static EffectResult Apply(PlatformPad.Button button, int playerID = 0, bool all = false)
    {
        // This gives Unavailable rather than Retry; the warning names the effect that sets the
        // blocked flag.
        if (!Base.IsInputBlocked)
        {
            Base.Logger.LogWarning("ButtonPress: Failed - Player input is not blocked. Run 'Toggle Controls - STREAMER USE' effect".SetColor("38;2;255;255;0m"));
            return EffectResult.Unavailable;
        }
        if (Base.CooldownRestart)
        {
            Base.Logger.LogMessage("ButtonPress: Failed - On Restart cooldown".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        var pauseManager = SysPauseManager.Instance;
        if (pauseManager == null) 
        {
            Base.Logger.LogMessage("ButtonPress: Failed - SysPauseManager is null!".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        if (pauseManager.IsPause) 
        {
            Base.Logger.LogMessage("ButtonPress: Failed - Game is paused".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        var instance = GameSceneController.Instance;
        if (instance == null) 
        {
            Base.Logger.LogMessage("ButtonPress: Failed - GameSceneController is null!".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        // Battle mode ignores both playerID and all.
        if (Base.InBattleMode) return Apply(instance.LeaderPlayer, button);
        if (all)
        {
            // Starts at Retry and becomes Success if any one player succeeds; for example, three
            // players where only the second passes gives Success. Null entries are skipped.
            EffectResult overallResult = EffectResult.Retry;
            foreach (var player in instance.GetPlayerList())
            {
                if (player == null) continue;
                if (Apply(player, button) == EffectResult.Success)
                {
                    overallResult = EffectResult.Success;
                }
            }
            return overallResult;
        }
        return Apply(instance.GetPlayerID(playerID), button);
    }
    /// <summary>
    /// Every failure here returns Retry, including a null player from GetPlayerID.
    /// </summary>
    private static EffectResult Apply(PlayerBase? targetPlayer, PlatformPad.Button button)
    {
        if (targetPlayer == null) return EffectResult.Retry;
        PlayerBase.EActionIndex currentPlayerAction = targetPlayer.crntAction;
        var currentGroundCollision = targetPlayer.CurrentGroundColli; //Current collision
        // Without a ground collision the logged state stays NUL; this value feeds only the log
        // line below.
        var currentGroundCollisionState = ColliPathMesh.EAttr.NUL; //None
        if (currentGroundCollision != null)
        {
            currentGroundCollisionState = currentGroundCollision.attr;
        }
        Base.Logger.LogMessage(("ButtonPress: Zone: " + 
                                  $"{Base.ActiveLevel} - Character: " + 
                                  $"{targetPlayer.playerType} - Player Action: " + 
                                  $"{currentPlayerAction} - Ground Collision state: " +
                                  $"{currentGroundCollisionState} - Player Position: " +  
                                  $"{targetPlayer.transform.position.x} " +
                                  $"{targetPlayer.transform.position.y} " +
                                  $"{targetPlayer.transform.position.z}"
                ).SetColor(Base.LightBlue));

        if (currentPlayerAction == PlayerBase.EActionIndex.LEVELCUTSCENE)
        {
            Base.Logger.LogMessage("ButtonPress: Failed - Player is in level cutscene state".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        // The casts serve only as a type test, and a player matching none of the three types is
        // rejected.
        var player2D = targetPlayer.TryCast<PlayerMain2D>();
        var player3D = targetPlayer.TryCast<PlayerBase3D>();
        var playerShooting = targetPlayer.TryCast<PlayerShooting>();
        if (player2D == null && player3D == null && playerShooting == null)
        {
            Base.Logger.LogMessage("ButtonPress: Failed - Player is not a valid type for this effect. Must be: 2D, 3D, Shooting".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        var input = targetPlayer.InputPlyCtlr;
        if (input == null)
        {
            Base.Logger.LogMessage("ButtonPress: Failed - Could not retrieve input status".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        if (!input.playerPad.InputEnable)
        {
            Base.Logger.LogMessage("ButtonPress: Failed - Player input is disabled".SetColor(Base.LightBlue));
            return EffectResult.Retry;
        }
        Base.Logger.LogMessage($"ButtonPress: Request for button {button}".SetColor(Base.LightBlue));
        // OnStop later writes NUL to this same nowPad to release the button.
        input.playerPad.nowPad.UpdateButton(button);
        Base.Logger.LogMessage("ButtonPress: Success".SetColor(Base.LightBlue));
        // Raised only on success, so an all-players press adds one for each player that succeeded.
        Base.ActiveButtonEffects++;
        return EffectResult.Success;
    }
}
