/*
 * Holds the shared logic for the End Emerald Power effects. The first Apply overload runs the
 * level-wide guards: restart cooldown, cutscene, completion, pause, missing singletons, results
 * screen and under 2 seconds of level time. It then picks targets: the leader player in battle
 * mode, every non-null player when all is true, and otherwise the player at playerID. The second
 * overload checks one player and ends their power. If that slot's Base.IsSuperP flag is set it
 * turns super off; otherwise it needs an active Emerald state. In both cases it resets the
 * selected Emeralds and zeroes emeraldActiveSec. There is no try block here, so exceptions reach
 * the caller.
 */
using Moon;
using arz.input;
using EvveTix.CrowdControl;
using BepInEx_CrowdControl.Effects.Data;
using BepInEx_CrowdControl.Effects;
using Orion;
using UnityEngine;
using OriUnit;
using OriColli;
using OriPlayer;
using static OriPlayer.PlayerBase;
using System.Text.Json;

namespace EffectPack
{
    static class EndEmeraldPowerBase
    {
        /// <summary>
        /// With the defaults (playerID 0, all false) only Player 1 is targeted.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {

                // Retry if On Restart cooldown timer is active (1 second)

                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if level cutscene is active

                if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if run completion sequence is initiated

                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve pause state - abort if paused

                var sysPauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;

                if (sysPauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve GameSceneController - required to access player character instance
                var controller = GameSceneController.Instance;

                if (controller == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve in-game time progression
                var timeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;

                if (timeController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Could not retrieve game time state", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if run completion sequence is active

                if (controller.isResultSequence || controller.Sequence == GameSceneControllerBase.ESequence.Result)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }


                // Abort if < 2 seconds have elapsed since level start

                if (timeController.ElapsedTime < 2f)
                {
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Game time is below 2 seconds", Base.LightBlue));
                    return EffectResult.Retry;
                }
            if (Base.InBattleMode)
            {
                // In battle mode the leader player is the target, and playerID and all are
                // ignored.
                return Apply(controller.LeaderPlayer);
            }

            if (all)
            {
                // The result starts at Retry and becomes Success if any player succeeds. For
                // example, if players 1 and 3 retry and player 2 succeeds, the result is Success.
                // An empty player list leaves Retry, and Unavailable from any single player is
                // never reported.
                EffectResult result = EffectResult.Retry;

                foreach (var player in controller.GetPlayerList())
                {
                    if (player != null)
                    {
                        if (Apply(player) == EffectResult.Success) result = EffectResult.Success;
                    }
                }

                return result;
            }
            // Retrieve specific player instance

            return Apply(controller.GetPlayerID(playerID));
        }
        /// <summary>
        /// Checks one player and ends their power. Each rejection returns Retry for states that
        /// pass with time, and Unavailable for an inactive player or a player who has reached the
        /// goal.
        /// </summary>
        public static EffectResult Apply(PlayerBase targetPlayer)
        {

            // Retrieve specific player instance
            if (targetPlayer == null) return EffectResult.Retry;


            // Abort if player is inactive/invalid

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Dead and retrying players return Retry, since those states end.
            switch (targetPlayer.crntAction)
            {
                case PlayerBase.EActionIndex.Dead:
                case PlayerBase.EActionIndex.RetryWait:
                case PlayerBase.EActionIndex.Retry:
                    Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player is dead", Base.LightBlue));
                    return EffectResult.Retry;
            }

            if (targetPlayer.crntAction == PlayerBase.EActionIndex.Goal)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            if (targetPlayer.crntAction == PlayerMain.EActionIndex.CO_DeadCameraSlipFullInto2D || targetPlayer.crntAction == PlayerMain.EActionIndex.CO_DeadCameraSlipFullInto || targetPlayer.crntAction == PlayerMain.EActionIndex.CO_DeadCameraSlip)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Only 2D players have the Emerald and super members used below. 3D and other types
            // retry.
            var player2D = targetPlayer.TryCast<OriPlayer.PlayerMain2D>();
            if (player2D == null)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
                return EffectResult.Retry;
            }

            var input = player2D.InputPlyCtlr;
            if (input == null)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (!input.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }


            // Disable super if active

            bool isSupered = false;

            // Super state comes from Base's per-slot flags, indexed by playerID 0 to 3. Any other
            // ID counts as not super.
            switch (targetPlayer.playerID)
            {
                case 0:
                    isSupered = Base.IsSuperP1;
                    break;
                case 1:
                    isSupered = Base.IsSuperP2;
                    break;
                case 2:
                    isSupered = Base.IsSuperP3;
                    break;
                case 3:
                    isSupered = Base.IsSuperP4;
                    break;
                default:
                    isSupered = false;
                    break;
            }

            // Super is ended before the Emerald-state check, so it succeeds even when
            // IsEmeraldStateExecution would be false. ChangeSuper takes its argument by ref, hence
            // the local variable.
            if (isSupered == true)
            {
                bool enableSuper = false;
                player2D.ChangeSuper(ref enableSuper);
                player2D.ResetSelectedEmeraldAll();
                player2D.emeraldActiveSec = 0;
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Success - Detected Super usage", Base.LightBlue));
                return EffectResult.Success;
            }

            // Abort if player doesn't have a valid Emerald active

            if (player2D.IsEmeraldStateExecution() == false)
            {
                Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Failed - No Emerald active", Base.LightBlue));
                return EffectResult.Retry;
            }



            // Reached only with an Emerald state running. The power is ended by clearing the
            // selection and zeroing its active timer.
            player2D.ResetSelectedEmeraldAll();
            player2D.emeraldActiveSec = 0;
            Base.Logger.LogMessage(Base.SetColor("EndEmeraldPower: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }
}
