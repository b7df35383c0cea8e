/*
 * Adds a Crowd Control effect that takes away the Bullet Emerald power during a level.
 * OnTriggerEffect first runs a chain of guards. Short-lived states return Retry: restart cooldown,
 * cutscene, level completion, pause and missing singletons. Fewer than two Emeralds, the results
 * screen and GoldenCapital2 return Unavailable. It then hands each player to
 * RemoveEmeraldFromPlayer, which clears Bullet if it is the active power, or cancels a pending
 * manual or induced Bullet selection and records that in selectionCancelled. Unless some player's
 * active Bullet was cleared or Bullet is already in the first select UI's disable list, it finally
 * calls SetBossBattleChaosEmeraldActiveUI with Bullet and false.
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
    [MLCC_EffectData(
        ID = "DisableBulletPower",
        Name = "Disable Bullet Emerald Power",
        Description = "Disables the Bullet Emerald Power",
        Price = 10,
        Categories = ["Emerald Power"],
        Morality = EvveTix.CrowdControl.Legacy.Morality.Evil)]
    class DisableBulletPower : MLCC_Effect
    {
        // Set when a player's Bullet selection or induction was cancelled during this request.
        bool selectionCancelled;

        /// <summary>
        /// The effect can run only inside a level, and not in the last story, special stage, bonus
        /// stage, warp game, battle mode or epilogue.
        /// </summary>
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }
        // Main effect logic
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            // Any exception from the game objects is logged through Base.PrintError and turned
            // into Retry, so a throw never reports Success.
            try
            {

                // Retry if On Restart cooldown timer is active (1 second)

                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - On Restart cooldown", Base.LightBlue));
                    // Retry is used for states that can pass on their own. The Emerald count,
                    // results screen and level checks further down return Unavailable instead.
                    return EffectResult.Retry;
                }


                // Abort if level cutscene is active

                if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if run completion sequence is initiated

                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve pause state - abort if paused

                var sysPauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;

                // The pause manager is fetched as a singleton and may be null, for example between
                // scenes, so it is checked before IsPause is read.
                if (sysPauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Retrieve GameSceneController - required to access player character instance
                var controller = GameSceneController.Instance;

                if (controller == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Abort if Emerald Power is unavailable for your player character

                if (controller.GetEmeraldNum() < 2)
                {
                    // With 0 or 1 Emeralds the request is Unavailable. With 2 or more it goes on.
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Bullet power not acquired", Base.LightBlue));
                    return EffectResult.Unavailable;
                }


                // Abort if run completion sequence is active

                if (controller.isResultSequence || controller.Sequence == GameSceneControllerBase.ESequence.Result)
                {
                    // Both the results flag and the Result sequence are checked, and either one
                    // alone rejects the request.
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }


                // Ignore GC2's manual Emerald respawn

                if (Base.ActiveLevel == GameLevel.GoldenCapital2)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Cannot use on GC2", Base.LightBlue));
                    return EffectResult.Unavailable;
                }


                // Retrieve UIGameMain UI - required to check/update disabled status and retrieve player list

                var uiGameMain = MonoSingleton<UIGameMain, ConstantBool._true, ConstantBool._false>.Instance;

                if (uiGameMain == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - UIGameMain is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }


                // Run disable check for every player (Player 1->4)
                selectionCancelled = false;
                // selectionCancelled was reset just above so that a cancel from an earlier request
                // cannot turn this one into a Success. The loop stops at the first player whose
                // active Bullet was cleared and returns Success, skipping the UI step. Players
                // visited before that one may already have had selections cancelled.
                foreach (var player in controller.GetPlayerList())
                {
                    // Null entries in the player list are skipped rather than treated as a
                    // failure.
                    if (player != null)
                    {
                        if (RemoveEmeraldFromPlayer(player)) return EffectResult.Success;
                    }
                }


                // Abort if Emerald Power is already disabled
                foreach (var indicator in uiGameMain.chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList)
                {
                    // Only the first select UI's disable list is read. If Bullet is already
                    // listed, a second disable would do nothing, so the viewer is refunded
                    // unless a selection was cancelled above.
                    if (indicator == EEmerald.Bullet)
                    {
                        Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Failed - Bullet already disabled", Base.LightBlue));
                        // A cancelled selection still changed the game, so that is no refund.
                        return selectionCancelled ? EffectResult.Success : EffectResult.Unavailable;
                    }
                }
                // Reached when no entry in the disable list is Bullet, which includes an empty
                // list.
                Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Success - No indicators showing disabled", Base.LightBlue));

                // This is the only UI change the effect makes. After it, control leaves the try
                // block and the method returns Success.
                uiGameMain.SetBossBattleChaosEmeraldActiveUI(EEmerald.Bullet, false);
            }
            catch (Exception e)
            {
                // The effect and method names are passed so that the logged error can be traced to
                // this handler.
                Base.PrintError(e, "DisableBulletPower", "OnTriggerEffect");
                return EffectResult.Retry;
            }
            return EffectResult.Success;
        }
        /// <summary>
        /// Returns true only when Bullet was the player's current power and was cleared. Cancelling
        /// a manual or induced Bullet selection returns false but sets selectionCancelled, so the
        /// caller moves on to the next player and then to the UI step. Players who are dead or
        /// retrying, are not PlayerMain2D, have no input controller or have pad input disabled are
        /// left untouched and give false.
        /// </summary>
        bool RemoveEmeraldFromPlayer(PlayerBase player)
        {
            switch (player.crntAction)
            {
                case PlayerBase.EActionIndex.Dead:
                case PlayerBase.EActionIndex.RetryWait:
                case PlayerBase.EActionIndex.Retry:
                    return false;
            }
            // Only PlayerMain2D exposes the Emerald selection and induction members used below.
            // Any other character type is skipped.
            var player2D = player.TryCast<OriPlayer.PlayerMain2D>();
            if (player2D == null)
            {
                return false;
            }
            var input = player2D.InputPlyCtlr;
            if (input == null)
            {
                return false;
            }
            if (!input.playerPad.InputEnable)
            {
                return false;
            }
            // After the game's reset methods run, the current type, the induced type and the
            // active timer are also written directly, with StockMax in both type fields and 0 in
            // the timer.
            if (player2D.CrntEmeType == EEmerald.Bullet)
            {
                player2D.ResetSelectedEmeraldAll();
                player2D.ForceResetInductionEmerald();
                player2D.emeraldActiveSec = 0;
                player2D.crntEmeType = EEmerald.StockMax;
                player2D.inductionEmerald = EEmerald.StockMax;
                Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Success - Emerald was already in use", Base.LightBlue));
                return true;
            }
            // This test is independent of the induction test below, so a player with Bullet both
            // selected manually and induced has both cleared.
            if (player2D.ManualSelectedEmerald == EEmerald.Bullet)
            {
                player2D.CancelSelectedEmerald(true);
                selectionCancelled = true;
                Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Success - Emerald was selected by player", Base.LightBlue));
            }
            if (player2D.InductionEmerald == EEmerald.Bullet)
            {
                player2D.ForceResetInductionEmerald();
                player2D.inductionEmerald = EEmerald.StockMax;
                selectionCancelled = true;
                Base.Logger.LogMessage(Base.SetColor("DisableBulletPower: Success - Emerald was selected by game", Base.LightBlue));
            }
            // Also reached when nothing matched Bullet. In that case selectionCancelled is left as
            // it was.
            return false;
        }
    }
}
