/*
 * Takes away the Avatar emerald power, acting first on a player who has it active and otherwise on
 * the boss-battle emerald indicator. OnTriggerEffect runs scene-wide checks, then calls
 * RemoveEmeraldFromPlayer for each listed player. That helper either clears an active Avatar power
 * and returns true, or cancels a pending manual or game-chosen selection, records that in
 * selectionCancelled and returns false. When no player had the power active, the first selection
 * UI's disabled list is read, and unless Avatar is already in it, the Avatar indicator is marked
 * inactive.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(ID = "DisableAvatarPower",
                     Name = "Disable Avatar Emerald Power",
                     Description = "Disables the Avatar Emerald Power",
                     Price = 10,
                     Categories = ["Emerald Power"],
                     Morality = Morality.Evil)]
    class DisableAvatarPower : MLCC_Effect
    {
        // Set when a player's Avatar selection or induction was cancelled during this request.
        private bool selectionCancelled;

        /// <summary>
        /// Same refusals as the character swaps: a level is required, and last story, special,
        /// bonus and warp stages, battle mode and the epilogue are refused.
        /// </summary>
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }

                var sysPauseManager = Orion.SysPauseManager.Instance;
                if (sysPauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }

                var gameSceneController = Orion.GameSceneController.Instance;
                if (gameSceneController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // An emerald count below one is logged as the power not being acquired and returns
                // Unavailable.
                if (gameSceneController.GetEmeraldNum() < 1)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Avatar power not acquired", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                if (gameSceneController.isResultSequence || gameSceneController.Sequence == Orion.GameSceneControllerBase.ESequence.ResultSequence)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                if (Base.ActiveLevel == GameLevel.GoldenCapital2)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Cannot use on GC2", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                var uiGameMain = Orion.UIGameMain.Instance;
                if (uiGameMain == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - UIGameMain is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Reset on every trigger because the field lives on the effect instance and
                // RemoveEmeraldFromPlayer only ever sets it to true.
                selectionCancelled = false;
                foreach (var player in gameSceneController.GetPlayerList())
                {
                    if (player == null)
                    {
                        continue;
                    }

                    // The first player whose active power is cleared ends the request with
                    // Success; later players are not visited and the indicator step below is
                    // skipped. Players that only had a selection cancelled let the loop continue.
                    if (RemoveEmeraldFromPlayer(player))
                    {
                        return EffectResult.Success;
                    }
                }

                // Only the disabled list of the first selection UI, index 0, is consulted.
                // Example: no player had the power active, one had it manually selected, and
                // Avatar is already listed, so the result is Success; with nothing cancelled it
                // would be Unavailable.
                foreach (var disabledEmerald in uiGameMain.chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList)
                {
                    if (disabledEmerald == OriPlayer.PlayerBase.EEmerald.Avatar)
                    {
                        Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Failed - Avatar already disabled", Base.LightBlue));
                        // A cancelled selection still changed the game, so that is no refund.
                        return selectionCancelled ? EffectResult.Success : EffectResult.Unavailable;
                    }
                }

                Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Success - No indicators showing disabled", Base.LightBlue));
                // Reached only when no player had the power active and Avatar was not yet listed;
                // Success is then returned after the try block.
                uiGameMain.SetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.Avatar, false);
            }
            catch (System.Exception ex)
            {
                // Any exception in the checks, the player loop or the UI access is logged and
                // becomes Retry, even if selectionCancelled was already set.
                Base.PrintError(ex, nameof(DisableAvatarPower), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }

            return EffectResult.Success;
        }

        /// <summary>
        /// Returns true only when an active Avatar power was cleared; cancelling a pending
        /// selection or induction sets selectionCancelled yet returns false, so the caller keeps
        /// looking.
        /// </summary>
        private bool RemoveEmeraldFromPlayer(OriPlayer.PlayerBase player)
        {
            var playerAction = player.crntAction;

            // Dead, non-2D and input-disabled players return false and leave selectionCancelled
            // untouched.
            if (playerAction == OriPlayer.PlayerBase.EActionIndex.Dead ||
                playerAction == OriPlayer.PlayerBase.EActionIndex.DeadNoRingLoss ||
                playerAction == OriPlayer.PlayerBase.EActionIndex.DeadNoRingLossPrepare)
            {
                return false;
            }

            var playerMain2D = player.TryCast<OriPlayer.PlayerMain2D>();
            if (playerMain2D == null)
            {
                return false;
            }

            var inputPlayerController = playerMain2D.InputPlyCtlr;
            if (inputPlayerController == null)
            {
                return false;
            }

            if (!inputPlayerController.playerPad.InputEnable)
            {
                return false;
            }

            // Active power: both reset calls run first, then the active timer is zeroed and both
            // emerald fields are set to ChaosEmeraldMax, so these writes are the final values.
            if (playerMain2D.CrntEmeType == OriPlayer.PlayerBase.EEmerald.Avatar)
            {
                playerMain2D.ResetSelectedEmeraldAll();
                playerMain2D.ForceResetInductionEmerald();
                playerMain2D.emeraldActiveSec = 0f;
                playerMain2D.crntEmeType = OriPlayer.PlayerBase.EEmerald.ChaosEmeraldMax;
                playerMain2D.inductionEmerald = OriPlayer.PlayerBase.EEmerald.ChaosEmeraldMax;
                Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Success - Emerald was already in use", Base.LightBlue));
                return true;
            }

            // The manual and induction checks are independent, so a player with both set to Avatar
            // has both cleared in one call.
            if (playerMain2D.ManualSelectedEmerald == OriPlayer.PlayerBase.EEmerald.Avatar)
            {
                playerMain2D.CancelSelectedEmerald(true);
                selectionCancelled = true;
                Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Success - Emerald was selected by player", Base.LightBlue));
            }

            if (playerMain2D.InductionEmerald == OriPlayer.PlayerBase.EEmerald.Avatar)
            {
                playerMain2D.ForceResetInductionEmerald();
                playerMain2D.inductionEmerald = OriPlayer.PlayerBase.EEmerald.ChaosEmeraldMax;
                selectionCancelled = true;
                Base.Logger.LogMessage(Base.SetColor("DisableAvatarPower: Success - Emerald was selected by game", Base.LightBlue));
            }

            return false;
        }
    }
}
