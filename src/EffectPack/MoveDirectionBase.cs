/*
 * Pushes a fixed left-stick direction into a player's current pad state for the Chat Plays
 * movement effects. The public Apply requires input to already be blocked through
 * Base.IsInputBlocked, then runs shared checks and selects targets the same way the kill effect
 * does. The private Apply rejects players in a level cutscene or a LifeMate action, and players
 * that are not 2D, 3D or shooting types. It then writes analogL and increments
 * Base.ActiveMovementEffects. The timed effect classes decrement that counter in OnStop and zero
 * the stick once it reaches zero.
 */
using System;

using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Orion;
using OriPlayer;
using UnityEngine;
using static Orion.GameSceneControllerBase;
using OriColli;
using System.Runtime.CompilerServices;

namespace EffectPack
{
    /// <summary>
    /// Apply(direction, playerID, all) mirrors KillPlayerBase's checks but adds the input-blocked
    /// and level-cutscene gates. Direction values 1 to 4 select right, left, up and down. In battle
    /// mode only the leader player is moved.
    /// </summary>
    internal static class MoveDirectionBase
    {
        // Direction - 1: Right, 2:Left, 3: Up, 4: Down
        public static EffectResult Apply(int direction, int playerID = 0, bool all = false)
        {
            // Off unless control input is blocked by the Toggle Controls effect
            if (Base.IsInputBlocked == false)
            {
                // Uses a warning rather than a message and returns Unavailable, because this
                // effect depends on another effect having blocked input first.
                Base.Logger.LogWarning(Base.SetColor("MoveDirection: Failed - Player input is not blocked. Run 'Toggle Controls - STREAMER USE' effect", "38;2;255;255;0m"));
                return EffectResult.Unavailable;
            }

            // Disable On Restart
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if in cutscenes
            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if game is paused
            var pauseManager = SysPauseManager.Instance;
            if (pauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }
            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var controller = GameSceneController.Instance;
            if (controller == null)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if an act has been completed
            if (controller.isResultSequence || controller.Sequence == ESequence.eLS_MissionResult)
            {
                // Unlike the kill and restart effects, SkipActEpilogue does not bypass this
                // results-screen check.
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Get player instance to move
            if (Base.InBattleMode) return Apply(controller.LeaderPlayer, direction);

            if (all)
            {
                // Starts at Retry and turns to Success if at least one player is moved; null
                // entries are skipped.
                var result = EffectResult.Retry;

                var players = controller.GetPlayerList().GetEnumerator();
                while (players.MoveNext())
                {
                    var player = players.Current;
                    if (player != null && Apply(player, direction) == EffectResult.Success)
                        result = EffectResult.Success;
                }

                return result;
            }

            // A null player from GetPlayerID results in Retry in the private Apply.
            return Apply(controller.GetPlayerID(playerID), direction);
        }

        /// <summary>
        /// Checks one player and writes the direction into its pad, returning Success or Retry.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer, int direction)
        {
            if (targetPlayer == null) return EffectResult.Retry;

            var action = targetPlayer.crntAction;
            // Defaults to EAttr.Default when the player has no ground collider; the attribute is
            // only used in the log line.
            var groundColliAttr = ColliPathMesh.EAttr.Default;
            var groundColli = targetPlayer.CurrentGroundColli;
            if (groundColli != null)
            {
                groundColliAttr = groundColli.attr;
            }

            Base.Logger.LogMessage(Base.SetColor($"MoveDirection: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {action} - Ground Collision state: {groundColliAttr} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            // Off level cutscene state
            if (action == PlayerBase.EActionIndex.eAct_Pl2D_ToLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Player is in level cutscene state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off emerald passenger state
            if (action >= PlayerBase.EActionIndex.eAct_Pl_LifeMate && action <= PlayerBase.EActionIndex.eAct_Pl_LifeMate_Out)
            {
                // The range test includes both ends and relies on the LifeMate actions lying
                // between eAct_Pl_LifeMate and eAct_Pl_LifeMate_Out in the enum.
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Player is in PF1 energy field state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // These casts only validate the player type; the input is written through the base
            // player's controller.
            var player2D = targetPlayer.TryCast<PlayerMain2D>();
            var player3D = targetPlayer.TryCast<PlayerBase3D>();
            var playerShooting = targetPlayer.TryCast<PlayerShooting>();

            if (player2D == null && player3D == null && playerShooting == null)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Player is not a valid type for this effect. Must be: 2D, 3D, Shooting", Base.LightBlue));
                return EffectResult.Retry;
            }

            var inputPlayerController = targetPlayer.InputPlyCtlr;
            if (inputPlayerController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }
            // Input disabled by the game itself gives Retry, separate from the effect-level
            // IsInputBlocked gate.
            if (inputPlayerController.playerPad.InputEnable == false)
            {
                Base.Logger.LogMessage(Base.SetColor("MoveDirection: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Direction - 1: Right, 2:Left, 3: Up, 4: Down
            if (direction == 1)
            {
                // Each case writes a unit vector into nowPad.analogL. For example, direction 3
                // writes Vector2.up, which is (0, 1).
                inputPlayerController.playerPad.nowPad.analogL = Vector2.right;
            }
            else if (direction == 2)
            {
                inputPlayerController.playerPad.nowPad.analogL = Vector2.left;
            }
            else if (direction == 3)
            {
                inputPlayerController.playerPad.nowPad.analogL = Vector2.up;
            }
            else if (direction == 4)
            {
                inputPlayerController.playerPad.nowPad.analogL = Vector2.down;
            }     

            Base.Logger.LogMessage(Base.SetColor("MoveDirection: Success", Base.LightBlue));
            // Counts each successful move so that overlapping movement effects can share one stick
            // reset in OnStop.
            Base.ActiveMovementEffects++;

            return EffectResult.Success;
        }
    }
}
