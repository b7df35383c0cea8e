/*
 * Toggles a player's Super form as a Crowd Control effect. Five effect classes share one level
 * gate in CanBeRan and call ToggleSuperBase.Apply with a player index or with all set. The public
 * Apply checks game-wide state (restart cooldown, cutscene, level completion, pause, emerald
 * lockout, results screen, under two seconds elapsed) and then resolves the targets. The private
 * Apply checks each target's action, ground, type, input, depth and pixel state before flipping
 * Super on or off. Each check logs its reason and returns at the first failure, and any exception
 * becomes a logged Retry.
 */
using System;
using EvveTix.CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using OriPlayer;
using Moon;
using OriColli;
using UnityEngine;

namespace EffectPack
{
    /// <summary>
    /// Failures come back as Unavailable for the results screen, an inactive player, the goal state
    /// and a pixel state, and as Retry for every other blocked case.
    /// </summary>
    internal static class ToggleSuperBase
    {
        /// <summary>
        /// With the default arguments player index 0 is targeted, and playerID is used only when
        /// neither battle mode nor all applies. The gates run in a fixed order and the first
        /// failing one returns, so the log names only that reason.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            // Check if on a restart cooldown
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - On Restart cooldown"));
                return EffectResult.Retry;
            }

            // Check if in cutscene
            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Level cutscene is active"));
                return EffectResult.Retry;
            }

            // Check if level is completed
            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Signpost or Capsule hit"));
                return EffectResult.Retry;
            }

            // Capture pause manager instance
            SysPauseManager pauseManager = SysPauseManager.Instance;
            // Null is checked before IsPause is read, which avoids dereferencing a missing pause
            // manager.
            if (pauseManager is null)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - SysPauseManager is null!"));
                return EffectResult.Retry;
            }

            // Abort if in pause state
            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Game is paused"));
                return EffectResult.Retry;
            }

            // Capture Game Scene Controller instance
            GameSceneController gameSceneController = GameSceneController.Instance;
            // This controller serves the emerald and results checks below and also resolves the
            // target players at the end.
            if (gameSceneController is null)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - GameSceneController is null!"));
                return EffectResult.Retry;
            }

            // Check if emerald powers are disabled
            if (gameSceneController.isEmeraldForceDisable)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Emerald powers disabled"));
                return EffectResult.Retry;
            }

            // Capture Game Scene Time Controller instance
            GameSceneTimeController gameTimeController = GameSceneTimeController.Instance;
            // Only ElapsedTime is read from this controller, in the two-second gate below.
            if (gameTimeController is null)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Could not retrieve game time state"));
                return EffectResult.Retry;
            }

            // Check Results / Stats Screen
            if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
            {
                // Either the result flag or the Result sequence value blocks the effect here, and
                // unlike the other game-wide gates this one returns Unavailable.
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Results screen is active"));
                return EffectResult.Unavailable;
            }

            // Check if game time is below 2 / allow level (game) time to elapse first as well
            if (gameTimeController.ElapsedTime < 2f)
            {
                // ElapsedTime is compared as a float against 2, so a value of 1.5 fails and 2.0
                // passes.
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Game time is below 2 seconds"));
                return EffectResult.Retry;
            }

            if (Base.InBattleMode)
            {
                // In battle mode the playerID and all arguments are ignored and only the leader
                // player is toggled. A null leader comes back as Retry from the private overload.
                return Apply(gameSceneController.LeaderPlayer);
            }

            if (all)
            {
                // The result starts as Retry and becomes Success once any player succeeds, so an
                // individual Unavailable is never passed out. For example, one Success and one
                // Unavailable gives Success, while two Unavailable results give Retry.
                EffectResult result = EffectResult.Retry;

                foreach (var player in gameSceneController.GetPlayerList())
                {
                    // Null entries are skipped. Each remaining player is tried on its own, so one
                    // blocked player does not stop the others from toggling.
                    if (player is not null && Apply(player) == EffectResult.Success)
                    {
                        result = EffectResult.Success;
                    }
                }

                return result;
            }

            // GetPlayerID turns the index into a PlayerBase, and a null result is returned as
            // Retry by the private overload.
            return Apply(gameSceneController.GetPlayerID(playerID));
        }

        /// <summary>
        /// The current action is read once into playerAction, so every action check below tests the
        /// same value even if the game changes it meanwhile.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer is null)
            {
                return EffectResult.Retry;
            }

            PlayerBase.EActionIndex playerAction = targetPlayer.crntAction;
            ColliPathMesh colliPathMesh = targetPlayer.CurrentGroundColli;
            // This stays 0 when the player has no current ground mesh, and that 0 is what the log
            // and the tunnel check see.
            ColliPathMesh.EAttr groundAttr = 0;

            if (colliPathMesh is not null)
            {
                groundAttr = colliPathMesh.attr;
            }

            // The log is written before any per-player check, so every attempt, failed ones
            // included, records zone, character, action, ground attribute and position.
            Base.Logger.LogMessage(
                    Base.SetColor($"ToggleSuper: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - " +
                    $"Player Action: {playerAction} - Ground Collision state: {groundAttr} - Player Position: " +
                    $"{targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}")
            );

            // Check if player is inactive
            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player not active"));
                // An inactive player gives Unavailable rather than Retry.
                return EffectResult.Unavailable;
            }

            // Check if the player is in death state
            if (playerAction == PlayerBase.EActionIndex.DEAD_COMMON ||
                playerAction == PlayerBase.EActionIndex.DEAD_COMMON_DAMEGE ||
                playerAction == PlayerBase.EActionIndex.DEAD_DROWN)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is dead"));
                // Three separate dead actions are matched here, and the co-op lifeless actions are
                // handled by their own check further down.
                return EffectResult.Retry;
            }

            // Check if the player is in goal state
            if (playerAction == PlayerBase.EActionIndex.GOAL)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in goal state"));
                // Goal is the only action check that returns Unavailable; every other action state
                // returns Retry.
                return EffectResult.Unavailable;
            }

            // Check if the player is in level cutscene state
            if (playerAction == PlayerBase.EActionIndex.STS_EVENT)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in level cutscene state"));
                return EffectResult.Retry;
            }

            // Check if the player has just entered a Special/Bonus stage
            if (playerAction == PlayerBase.EActionIndex.SPECIAL_STAGE_ENTER)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is exiting a Special/Bonus stage"));
                return EffectResult.Retry;
            }

            // Check if the player is in co-op death state
            if (playerAction is PlayerBase.EActionIndex.DEAD_COMMON_LIFELESS_ENTER or PlayerBase.EActionIndex.DEAD_COMMON_LIFELESS or PlayerBase.EActionIndex.DEAD_COMMON_LIFELESS_END)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in co-op death state"));
                return EffectResult.Retry;
            }

            // Check if the player is in damage state
            if (playerAction == PlayerBase.EActionIndex.BE_DAMAGED)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in damage state"));
                return EffectResult.Retry;
            }

            // Check if the player is on a swing
            if (playerAction == PlayerBase.EActionIndex.GENERALGIMMICK)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is on swing"));
                return EffectResult.Retry;
            }

            // Check if the player is in pipe state
            if (playerAction is PlayerBase.EActionIndex.GIMMICK_ENTRY_PIPE or PlayerBase.EActionIndex.GIMMICK_EXIT_PIPE)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in pipe"));
                return EffectResult.Retry;
            }

            // Check if the player is in unique gimmick state (Example: Waterfall)
            if (playerAction == PlayerBase.EActionIndex.GIMMICK_UNIQUE_TAIL)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in a unique gimmick state"));
                return EffectResult.Retry;
            }

            // Check if the player is in PF1 energy field state
            if (playerAction is PlayerBase.EActionIndex.GIMMICK_PF1 or PlayerBase.EActionIndex.GIMMICK_PF1_EXECEPTION or PlayerBase.EActionIndex.GIMMICK_PF1_RELEASE)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in PF1 energy field state"));
                return EffectResult.Retry;
            }

            // Check if the player is affected by zero gravity
            if (playerAction is PlayerBase.EActionIndex.ZERO_GRAVITY or PlayerBase.EActionIndex.ZERO_GRAVITY_AIR or PlayerBase.EActionIndex.ZERO_GRAVITY_WATER)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is affected by zero gravity"));
                return EffectResult.Retry;
            }

            // Check if the player is in EF air flow state
            if (playerAction == PlayerBase.EActionIndex.GIMMICK_EF_AIR_FLOW)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in EF air flow state"));
                return EffectResult.Retry;
            }

            // Check if the player is in a tunnel
            if (groundAttr is ColliPathMesh.EAttr.TunnelInside or ColliPathMesh.EAttr.TunnelEdge)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is in a tunnel"));
                // Both tunnel attributes are read from the ground mesh captured above, not from
                // the player action.
                return EffectResult.Retry;
            }

            // Cast the base player to the 2D subclass
            PlayerMain2D targetPlayer2D = targetPlayer.TryCast<PlayerMain2D>();

            // TryCast gives null when the player is not a PlayerMain2D. The ring, Super and
            // emerald calls below are all made on that reference, so a failed cast stops here.
            if (targetPlayer2D is null)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is not a valid type for this effect. Must be: 2D"));
                return EffectResult.Retry;
            }

            // Check if input for the player is enabled
            InputPlayerController inputPlayerController = targetPlayer2D.InputPlyCtlr;

            // The input controller is reached only through the 2D subclass, which is why this
            // check comes after the cast.
            if (inputPlayerController is null)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Could not retrieve input status"));
                return EffectResult.Retry;
            }

            // Check if targetPlayer input is enabled
            if (!inputPlayerController.playerPad.InputEnable)
            {
                // The effect is blocked while the game has input turned off for this player.
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player input is disabled"));
                return EffectResult.Retry;
            }

            // If player is not in a safe Z axis state, then don't do anything
            float targetPlayerZ = targetPlayer.transform.position.z;
            // Only depths of exactly 0, 3 or -3 pass. The float comparison is exact, so 2.999 or
            // 0.5 fails.
            if (targetPlayerZ is not 0f and not 3f and not -3f)
            {
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is not in a safe Z axis state"));
                return EffectResult.Retry;
            }

            // If target player is moving in the z axis, then don't do anything
            if (targetPlayer.VelocityZ != 0)
            {
                // Any nonzero VelocityZ fails this check, even when the depth matched one of the
                // allowed values.
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player is moving in the Z axis"));
                return EffectResult.Retry;
            }

            // Check if the player is in a special pixel state
            bool inCyberPixelState = targetPlayer.playerID switch
            {
                0 => Base.InCyberPixelP1,
                1 => Base.InCyberPixelP2,
                2 => Base.InCyberPixelP3,
                3 => Base.InCyberPixelP4,
                _ => false
            };

            // If player is in a special pixel state, abort
            if (inCyberPixelState)
            {
                // Player IDs 0 to 3 map to the four Base pixel flags, and any other ID gives
                // false, so such a player is never blocked here.
                Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Failed - Player in special Pixel state"));
                // A pixel state returns Unavailable rather than Retry.
                return EffectResult.Unavailable;
            }

            // True means Super is to be turned on. For example, playerID 1 with Base.IsSuperP2
            // false gives true. IDs outside 0 to 3 give false, so such a player is treated as
            // turning Super off.
            bool shouldTransform = targetPlayer.playerID switch
            {
                0 => !Base.IsSuperP1,
                1 => !Base.IsSuperP2,
                2 => !Base.IsSuperP3,
                3 => !Base.IsSuperP4,
                _ => false
            };

            // Five rings are added only when Super is being turned on and the count is zero, so
            // the form starts with a nonzero ring count. A player who already holds rings, or who
            // is leaving Super, keeps their count.
            if (shouldTransform && targetPlayer2D.GetRingCnt() == 0)
            {
                targetPlayer2D.AddRingCnt(5);
            }

            // Toggle form
            targetPlayer2D.ChangeSuper(ref shouldTransform);

            // Update selected emeralds
            if (!shouldTransform)
            {
                // shouldTransform was passed by reference to ChangeSuper, so this branch reads the
                // value it holds after that call. When it is false, all selected emeralds are
                // cleared.
                targetPlayer2D.ResetSelectedEmeraldAll();
            }
            else
            {
                PlayerBase.EEmerald emerald = PlayerBase.EEmerald.White;
                // On entering Super, White is passed by reference as the starting emerald for the
                // cost setup.
                targetPlayer2D.SetStartEmeraldCost(ref emerald);
            }

            // Log
            Base.Logger.LogMessage(Base.SetColor("ToggleSuper: Success"));

            // Success is returned only after every gate has passed and the toggle calls have
            // completed without throwing.
            return EffectResult.Success;
        }
    }

    /// <summary>
    /// ToggleSuperPlayer1
    /// </summary>
    [MLCC_EffectData(
    ID = "ToggleSuper",
    Name = "Toggle Super - Player 1",
    Description = "Toggles Super form on Player 1",
    Price = 10,
    Categories = ["Player 1"],
    Morality = Morality.Neutral)]

    internal class ToggleSuperPlayer1 : MLCC_Effect
    {
        /// <summary>
        /// Every effect in this file uses this same gate. It allows a run only inside a level and
        /// outside the last story, battle mode, special and bonus stages, the warp game and the
        /// epilogue.
        /// </summary>
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        /// <summary>
        /// Player 1 relies on Apply's defaults: index 0, with all false.
        /// </summary>
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return ToggleSuperBase.Apply();
            }
            catch (Exception e)
            {
                // Any exception is logged with this effect's ID and method name and reported as
                // Retry, so it is not passed up to the caller.
                Base.PrintError(e, "ToggleSuper", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// ToggleSuperPlayer2
    /// </summary>
    [MLCC_EffectData(
    ID = "ToggleSuper2",
    Name = "Toggle Super - Player 2",
    Description = "Toggles Super form on Player 2",
    Price = 10,
    Categories = ["Player 2"],
    Morality = Morality.Neutral)]

    internal class ToggleSuperPlayer2 : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 goes to GetPlayerID, and the rest of the flow matches the Player 1
                // effect.
                return ToggleSuperBase.Apply(playerID: 1);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "ToggleSuper2", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// ToggleSuperPlayer3
    /// </summary>
    [MLCC_EffectData(
    ID = "ToggleSuper3",
    Name = "Toggle Super - Player 3",
    Description = "Toggles Super form on Player 3",
    Price = 10,
    Categories = ["Player 3"],
    Morality = Morality.Neutral)]

    internal class ToggleSuperPlayer3 : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 2 goes to GetPlayerID for the third player.
                return ToggleSuperBase.Apply(playerID: 2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "ToggleSuper3", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// ToggleSuperPlayer4
    /// </summary>
    [MLCC_EffectData(
    ID = "ToggleSuper4",
    Name = "Toggle Super - Player 4",
    Description = "Toggles Super form on Player 4",
    Price = 10,
    Categories = ["Player 4"],
    Morality = Morality.Neutral)]

    internal class ToggleSuperPlayer4 : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 3 goes to GetPlayerID for the fourth player, the highest ID the Super and
                // pixel flag switches map.
                return ToggleSuperBase.Apply(playerID: 3);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "ToggleSuper4", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// ToggleSuperPlayerAll
    /// </summary>
    [MLCC_EffectData(
    ID = "ToggleSuperAll",
    Name = "Toggle Super - All",
    Description = "Toggles Super form on all Players",
    Price = 20,
    Categories = ["All Players"],
    Morality = Morality.Neutral)]

    internal class ToggleSuperPlayerAll : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // With all set to true, Apply tries each listed player and reports Success if at
                // least one of them toggled.
                return ToggleSuperBase.Apply(all: true);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "ToggleSuperPlayerAll", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }
}
