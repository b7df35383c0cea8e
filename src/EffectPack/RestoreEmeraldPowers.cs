/*
 * Lets a Crowd Control viewer reset the boss-battle emerald UI for the emeralds the player holds.
 * OnTriggerEffect runs a chain of guards over Base flags and game singletons: the pause manager,
 * the scene controller, the main UI, the leader player and its input controller. Each failed guard
 * logs a reason and returns Retry or Unavailable. Only when every guard passes does it call
 * RestoreEmeralds with the emerald count, which resets the UI entry for each emerald kind that
 * count covers, in a fixed order. Any exception thrown during the trigger is logged and reported
 * as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Moon;
using Orion;
using EvveTix.CrowdControl;
using static OriPlayer.PlayerBase;

namespace EffectPack
{
    /// <summary>
    /// Declarative metadata for the effect framework; nothing in this class reads the price,
    /// morality or category itself.
    /// </summary>
    [MLCC_EffectData
    (
        ID = "RestoreEmeraldPowers",
        Name = "Restore All Emerald Powers",
        Description = "Restores All Emerald Powers",
        Morality = Morality.Good,
        Price = 10,
        Categories = new[]
        {
            "Emerald Power"
        }
    )]
    class RestoreEmeraldPowers : MLCC_Effect
    {
        // Coarse availability check that reads only Base flags. It allows the effect inside a
        // regular level and returns false in the final story, battle mode, special and bonus
        // stages, the warp game and the epilogue. The moment-to-moment checks are left to
        // OnTriggerEffect.
        public override bool CanBeRan()
        {
            if (!Base.InLevel || Base.InLastStory || Base.InBattleMode || Base.InSpecialStage || Base.InBonusStage || Base.InWarpGame || Base.InEpilogue)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // The first three guards read Base flags before any singleton is fetched. Retry is
                // returned for these and for pause, death, disabled input and missing objects.
                // Unavailable is returned for the results screen, zero emeralds, GoldenCapital2,
                // an inactive player, the goal state and an empty disabled list.
                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }
                else if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }
                else if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // The pause manager singleton can be null, and that case gives Retry instead of a
                // NullReferenceException.
                SysPauseManager sysPauseManagerInstance = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
                if (sysPauseManagerInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManagerInstance.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }

                GameSceneController gameSceneControllerInstance = GameSceneController.Instance;
                if (gameSceneControllerInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Either flag marks the results screen, so both are tested and either one being
                // set is enough to give Unavailable.
                if (gameSceneControllerInstance.isResultSequence || gameSceneControllerInstance.Sequence == GameSceneControllerBase.ESequence.ResultSequence)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // The count is both a guard and the input to RestoreEmeralds; zero means there is
                // nothing to reset, so the effect is Unavailable.
                int emeraldCount = gameSceneControllerInstance.GetEmeraldNum();
                if (emeraldCount == 0)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - No Emeralds acquired", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // GoldenCapital2 is excluded by level even when every other guard would pass.
                if (Base.ActiveLevel == GameLevel.GoldenCapital2)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Cannot use on GC2", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                UIGameMain uiGameMainInstance = MonoSingleton<UIGameMain, ConstantBool._true, ConstantBool._false>.Instance;
                if (uiGameMainInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - UIGameMain is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Only the leader player is checked for activity, death, goal state, 2D type and
                // input; other players do not affect the result.
                OriPlayer.PlayerBase playerInstance = gameSceneControllerInstance.LeaderPlayer;
                if (playerInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (!playerInstance.isActiveAndEnabled)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player not active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                EActionIndex playerCurrentAction = playerInstance.crntAction;

                // All three death actions (MarioDead, TweenRiderDead, BuddyDead) give Retry, while
                // GOAL gives Unavailable.
                if (playerCurrentAction == EActionIndex.MarioDead ||
                    playerCurrentAction == EActionIndex.TweenRiderDead ||
                    playerCurrentAction == EActionIndex.BuddyDead)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player is dead", Base.LightBlue));
                    return EffectResult.Retry;
                }
                else if (playerCurrentAction == EActionIndex.GOAL)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player is in goal state", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // TryCast yields null when the leader is not a PlayerMain2D, and only that type
                // exposes the InputPlyCtlr read next.
                OriPlayer.PlayerMain2D mainPlayer2DInstance = playerInstance.TryCast<OriPlayer.PlayerMain2D>();
                if (mainPlayer2DInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player is not a valid 2D object", Base.LightBlue));
                    return EffectResult.Retry;
                }

                OriPlayer.InputPlayerController inputPlayerControllerInstance = mainPlayer2DInstance.InputPlyCtlr;
                if (inputPlayerControllerInstance == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Could not retrieve input status", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Disabled pad input gives Retry, so the effect waits until the player can act
                // again.
                if (!inputPlayerControllerInstance.playerPad.InputEnable)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - Player input is disabled", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // Only the first entry of chaosEmeraldSelectUIs is read. An empty array throws
                // here, and the catch below turns that into Retry. An empty disabled list means
                // there is nothing to restore, so the effect is Unavailable.
                Il2CppSystem.Collections.Generic.List<OriPlayer.PlayerBase.EEmerald> bossDisableEmeraldList = uiGameMainInstance.chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList;
                if (bossDisableEmeraldList.Count == 0)
                {
                    Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Failed - No Emerald Powers disabled", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // RestoreEmeralds does not read bossDisableEmeraldList. It resets every emerald
                // kind covered by the count, whether or not that kind appears in the list.
                RestoreEmeralds(emeraldCount, uiGameMainInstance);
                Base.Logger.LogMessage(Base.SetColor("RestoreEmeraldPowers: Success", Base.LightBlue));
            }
            catch (System.Exception ex)
            {
                // Any exception from the singletons, casts or UI calls is logged with the effect
                // and method name and becomes Retry, so the return below is skipped.
                Base.PrintError(ex, "RestoreEmeraldPowers", nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }

            // Only reached if every guard passes and RestoreEmeralds completes without throwing.
            return EffectResult.Success;
        }

        // Maps the emerald count to a prefix of the fixed order S_0, FREEZING, ROTOR, AMY, BANDIT,
        // FLAME, LIT and calls ResetBossBattleChaosEmeraldActiveUI once per kind in that prefix.
        // For example, a count of 3 resets S_0, FREEZING and ROTOR, and a count of 7 resets all
        // seven. Counts outside 1 to 7 match no case and make no call. Each case repeats the
        // previous case's calls and adds one more, so inserting or reordering a kind means editing
        // every case after it.
        public void RestoreEmeralds(int emeraldCount, UIGameMain uiGameMainInstance)
        {
            switch (emeraldCount)
            {
                // One emerald resets only S_0, the first kind in the order.
                case 1:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);
                        break;
                    }
                case 2:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);
                        break;
                    }
                case 3:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.ROTOR);
                        break;
                    }
                case 4:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.ROTOR);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.AMY);
                        break;
                    }
                case 5:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.ROTOR);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.AMY);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.BANDIT);
                        break;
                    }
                case 6:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.ROTOR);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.AMY);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.BANDIT);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FLAME);
                        break;
                    }
                // Seven is the largest count handled and the only case that reaches LIT.
                case 7:
                    {
                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.S_0);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FREEZING);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.ROTOR);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.AMY);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.BANDIT);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.FLAME);

                        uiGameMainInstance.ResetBossBattleChaosEmeraldActiveUI(OriPlayer.PlayerBase.EEmerald.LIT);
                        break;
                    }
            }
        }
    }
}
