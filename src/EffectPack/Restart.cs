/*
 * Restarts the current act through GameSceneControllerBase.ReStart once a series of checks passes.
 * These cover restart cooldown, the PreventRestart flag, level completion, pause, scene
 * controller, results screen and the leader player's state. In Sandbox mode it first forces the
 * character to eType_Trap through ChangeCharacterBase.ForceApply. On two specific levels it also
 * sets Base.PreventCharacterChange before restarting. Exceptions are logged and give Retry, and
 * Success is returned only after ReStart has been called.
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

namespace EffectPack
{
    [MLCC_EffectData(ID = "Restart", Name = "Restart", Description = "Restarts the Act", Price = 500, Categories = new[] { "Act" }, Morality = Morality.Evil)]
    internal class Restart : MLCC_Effect
    {
        // The only precondition checked before triggering is being in a level; the rest is checked
        // in OnTriggerEffect.
        public override bool CanBeRan()
        {
            return Base.InLevel;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Disable On Restart
                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Unavailable rather than Retry, so this flag is treated differently from the
                // cooldown above.
                if(Base.PreventRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Restart effect prevented for safety reasons", Base.LightBlue));
                    return EffectResult.Unavailable;
                }             

                // Off if signpost or capsule touched
                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Off if game is paused
                var pauseManager = SysPauseManager.Instance;
                if (pauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }
                if (pauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }

                var controller = GameSceneController.Instance;
                if (controller == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Off if an act has been completed
                if (controller.isResultSequence || controller.Sequence == ESequence.eLS_MissionResult)
                {
                    // As in KillPlayerBase, SkipActEpilogue lets the restart go ahead during the
                    // results screen.
                    if (!Base.SkipActEpilogue)
                    {
                        Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Results screen is active", Base.LightBlue));
                        return EffectResult.Unavailable;
                    }
                }

                // Only the leader player is inspected, whatever the player count.
                var player = controller.LeaderPlayer;
                if (player == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Player is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                Base.Logger.LogMessage(Base.SetColor($"Restart: Zone: {Base.ActiveLevel} - Character: {player.playerType} - Player Action: {player.crntAction} - Player Position: {player.transform.position.x} {player.transform.position.y} {player.transform.position.z}", Base.LightBlue));

                // Off if player inactive
                if (!player.isActiveAndEnabled)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Player not active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // Off if already dead
                var action = player.crntAction;
                if (action == PlayerBase.EActionIndex.eAct_Anim_Shared_Dead || action == PlayerBase.EActionIndex.eAct_Anim_Shared_NetDead || action == PlayerBase.EActionIndex.eAct_Shooting_Dead)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Player is dead", Base.LightBlue));
                    // Returns Unavailable here, whereas KillPlayerBase returns Retry for the same
                    // dead actions.
                    return EffectResult.Unavailable;
                }

                // Change to Trip if mode is Sandbox - Fixes game crash on certain levels
                var sysGameManager = SysGameManager.Instance;
                if (sysGameManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Restart: Failed - SysGameManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }
                // The character swap and level flag below run only in Sandbox mode; other modes go
                // straight to ReStart.
                if (sysGameManager.GetGameMode() == SysGameManager.GameMode.eGameMode_Sandbox)
                {
                    // Change to Trip if Not Trip
                    if (player.playerType != PlayerBase.EPlayerType.eType_Trap)
                    {
                        // A failed forced swap aborts the restart with Unavailable, and the
                        // skipped swap is logged as a spawn failure.
                        if (!ChangeCharacterBase.ForceApply((int)PlayerBase.EPlayerType.eType_Trap))
                        {
                            Base.Logger.LogMessage(Base.SetColor("Restart: Failed - Could not spawn Trip", Base.LightBlue));
                            return EffectResult.Unavailable;
                        }
                    }

                    // Only if Trip
                    switch (Base.ActiveLevel)
                    {
                        // Base.ActiveLevel is matched against two levels; any other level leaves
                        // PreventCharacterChange untouched.
                        case GameLevel.BridgeIsland1_Trip:
                        case GameLevel.PressFactory2_Trip:
                            Base.PreventCharacterChange = true;
                            break;
                    }
                }


                Base.Logger.LogMessage(Base.SetColor("Restart: Success", Base.LightBlue));
                // Called as a static method, so no controller instance is needed. Success is
                // returned after the try block.
                GameSceneControllerBase.ReStart();
            }
            catch (Exception ex)
            {
                Base.PrintError(ex, "Restart", "OnTriggerEffect");
                return EffectResult.Retry;
            }

            return EffectResult.Success;
        }
    }
}
