/*
 * Adds a timed Crowd Control effect that blocks Player 1's controls for its 3-second duration.
 * OnStart repeats ShouldRun, then runs the same kind of guard chain as the Emerald effects. That
 * chain adds a check that Base.IsInputBlocked is not already set and that at least 2 seconds of
 * level time have passed. It logs the player's level, character, action, ground attribute and
 * position. It then rejects dead, goal, level-change and co-op death states, and characters that
 * are neither 2D nor 3D. On success it raises Base.IsInputBlocked and empties the current pad
 * frame. OnStop lowers the flag again, so the flag is the state shared between start and stop.
 */
using System;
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
    [MLCC_TimedEffectData(
        ID = "DisableControls",
        Name = "Disable Controls - Player 1",
        Description = "Disables all controls for 3 seconds on Player 1",
        Duration = 3f,
        Price = 40u,
        Categories = [ "Player 1"],
        Morality = EvveTix.CrowdControl.Legacy.Morality.Evil)]
    class DisableControlsPlayer1 : MLCC_TimedEffect
    {

        /// <summary>
        /// The effect can start only inside a level, outside the epilogue and outside level
        /// cutscenes.
        /// </summary>
        public override bool ShouldRun()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
        }

        // Main effect logic
        public override EffectResult OnStart(CCEffectInstance effectInstance)
        {
            try
            {

                // ShouldRun already includes not being in a level cutscene, so a cutscene at this
                // point gives Unavailable here. The separate cutscene check below, which returns
                // Retry, is then not the one that fires.
                if (!ShouldRun())
                {
                    return EffectResult.Unavailable;
                }


                // Retry if On Restart cooldown timer is active (1 second)

                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if level cutscene is active

                if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retry if another iteration of this effect is still active

                if (Base.IsInputBlocked)
                {
                    // The flag is raised at the end of OnStart and lowered in OnStop. A second
                    // request made during the 3 seconds therefore retries instead of stacking.
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Input is already blocked", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if run completion sequence is initiated

                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve pause state - abort if paused

                var sysPauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;

                if (sysPauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve GameSceneController - required to access player character instance
                var controller = GameSceneController.Instance;

                if (controller == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve in-game time progression
                var gameSceneTimeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;

                // Elapsed level time is needed for the 2-second check below. A missing time
                // controller retries rather than skipping that check.
                if (gameSceneTimeController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Could not retrieve game time state", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if run completion sequence is active

                if (controller.isResultSequence || controller.Sequence == GameSceneControllerBase.ESequence.Result)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }


                // Abort if < 2 seconds have elapsed since level start

                if (gameSceneTimeController.ElapsedTime < 2f)
                {
                    // For example, an ElapsedTime of 1.5 returns Retry, while 2.0 or more passes.
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Game time is below 2 seconds", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve specific player instance
                var player = controller.GetPlayerID(0);
                // Index 0 is Player 1. A null player retries without writing a log line.
                if (player == null) return EffectResult.Retry;
                var action = player.crntAction;
                var colli = player.CurrentGroundColli;
                // When the player has no ground collision the attribute is logged as 0.
                var attr = colli != null ? colli.attr : 0;
                // The diagnostic line is written before the player checks, so every attempt that
                // gets this far records its state even if it is then rejected.
                Base.Logger.LogMessage(Base.SetColor($"DisableControls: Zone: {Base.ActiveLevel} - Character: {player.playerType} - Player Action: {action} - Ground Collision state: {attr} - Player Position: {player.transform.position.x} {player.transform.position.y} {player.transform.position.z}", Base.LightBlue));


                // Abort if player is inactive/invalid

                if (!player.isActiveAndEnabled)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player not active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // Death and retry states return Retry because they end. Goal returns Unavailable.
                switch (action)
                {
                    case PlayerBase.EActionIndex.Dead:
                    case PlayerBase.EActionIndex.RetryWait:
                    case PlayerBase.EActionIndex.Retry:
                        Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player is dead", Base.LightBlue));
                        return EffectResult.Retry;
                }

                if (action == PlayerBase.EActionIndex.Goal)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player is in goal state", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                if (action == PlayerBase.EActionIndex.LevelChange)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player is in level cutscene state", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // These co-op death actions are compared through PlayerMain.EActionIndex, while
                // the checks above use PlayerBase.EActionIndex.
                if (action == PlayerMain.EActionIndex.CO_DeadCameraSlipFullInto2D || action == PlayerMain.EActionIndex.CO_DeadCameraSlipFullInto || action == PlayerMain.EActionIndex.CO_DeadCameraSlip)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player is in co-op death state", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Either cast succeeding is enough. The casts are used only for this type check,
                // and input is read from the base player below.
                var player2D = player.TryCast<OriPlayer.PlayerMain2D>();
                var player3D = player.TryCast<OriPlayer.PlayerBase3D>();

                if (player2D == null && player3D == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player is not a valid type for this effect. Must be: 2D, 3D", Base.LightBlue));
                    return EffectResult.Retry;
                }

                var input = player.InputPlyCtlr;
                if (input == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Could not retrieve input status", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // If the game has already turned the pad off, the effect waits and retries.
                if (!input.playerPad.InputEnable)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableControls: Failed - Player input is disabled", Base.LightBlue));
                    return EffectResult.Retry;
                }
                // The flag is raised only after every guard has passed, so a rejected request
                // never sets it.
                Base.IsInputBlocked = true;

                // Both analog sticks are zeroed and the buttons are updated with Button.None on
                // the pad's current frame, clearing that frame's input.
                var pad = input.playerPad.nowPad;
                pad.analogL = Vector2.zero;
                pad.analogR = Vector2.zero;
                pad.UpdateButton(PlatformPad.Button.None);
                Base.Logger.LogMessage(Base.SetColor("DisableControls: Success", Base.LightBlue));
            }
            catch (Exception e)
            {
                Base.PrintError(e, "DisableControls", "OnStart");
                return EffectResult.Retry;
            }
            return EffectResult.Success;
        }


        /// <summary>
        /// The flag is cleared whether the stop is forced or not, and the stop always reports true.
        /// </summary>
        public override bool OnStop(CCEffectInstance effectInstance, bool force)
        {
            Base.IsInputBlocked = false;
            return true;
        }
    }
}
