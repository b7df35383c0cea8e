/*
 * Gives speed shoes to a player by calling ApplySpeedUp after the same global game-state checks
 * that the ring and shield code uses. The public Apply takes a zero-based player index or the all
 * flag, and targets the leader in battle mode regardless of either. The private overload rejects
 * players who are inactive, dead, in the goal or co-op death states, not 2D, or without enabled
 * input. Failures are logged and returned as Retry or Unavailable, with no exception handling in
 * this class.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using OriPlayer;
using Il2CppInterop.Runtime;
using Moon;
using EvveTix.CrowdControl;

namespace EffectPack
{
    internal static class GiveSpeedShoesBase
    {
        /// <summary>
        /// The first failing check decides the result. Only the results screen returns Unavailable
        /// here, while every other global failure returns Retry, for instance a pause or
        /// ElapsedTime of 1.0.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            var pauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (pauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var gameSceneController = GameSceneController.Instance;
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            var timeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (timeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Scene time under two seconds returns Retry: 1.99 is rejected and 2.0 passes.
            if (timeController.ElapsedTime < 2.0f)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // In battle mode the leader is the sole target, whatever playerID or all hold.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneController.LeaderPlayer);
            }

            // Success if any player is sped up; otherwise Retry, even when every player returned
            // Unavailable.
            if (all)
            {
                var result = EffectResult.Retry;
                foreach (var player in gameSceneController.GetPlayerList())
                {
                    if (player == null) continue;
                    if (Apply(player) == EffectResult.Success) result = EffectResult.Success;
                }
                return result;
            }

            // A null player from GetPlayerID returns Retry without a log line.
            return Apply(gameSceneController.GetPlayerID(playerID));
        }

        /// <summary>
        /// Inactive and goal-state players return Unavailable, while death, a co-op death state, a
        /// non-2D player and disabled input return Retry.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            var actionIndex = targetPlayer.crntAction;
            if (actionIndex == PlayerBase.EActionIndex.Dead ||
                actionIndex == PlayerBase.EActionIndex.KillerPursuitDead ||
                actionIndex == PlayerBase.EActionIndex.NoDamageZoneDead)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (actionIndex == PlayerBase.EActionIndex.Goal)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Inclusive enum range test, dependent on EActionIndex's numeric order.
            if (actionIndex >= PlayerBase.EActionIndex.SpCrown_Atc_E && actionIndex <= PlayerBase.EActionIndex.Crown_DamageReflection_E)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // TryCast yields null for any type but PlayerMain2D, and the cast is needed to reach
            // ApplySpeedUp.
            var player = targetPlayer.TryCast<PlayerMain2D>();
            if (player == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
                return EffectResult.Retry;
            }

            var inputPlyCtlr = targetPlayer.InputPlyCtlr;
            if (inputPlyCtlr == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }
            if (!inputPlyCtlr.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }
            // ApplySpeedUp takes its flag by reference, so it needs a local set to true; the value
            // afterwards is not read.
            bool isActive = true;
            player.ApplySpeedUp(ref isActive);

            Base.Logger.LogMessage(Base.SetColor("GiveSpeedShoes: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }
}
