/*
 * Puts a shield barrier on a chosen player, or on every player, as a Crowd Control effect. Five
 * effect classes gate on scene flags in CanBeRan and call GiveShieldBase.Apply, catching any
 * exception and reporting Retry. The public Apply checks the restart cooldown, cutscene, level
 * completion, pause, results screen and scene time. It then targets the leader in battle mode,
 * every listed player when all is set, or one player by index. The private overload accepts only
 * 2D players that have pad input enabled and no barrier, and then calls ApplyBarrier.
 */
using System;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using OriPlayer;
using Il2CppInterop.Runtime;
using Moon;
using EvveTix.CrowdControl;

namespace EffectPack
{
    /// <summary>
    /// Stateless; each call reads Base flags and game singletons at the time it runs, so results
    /// depend on the frame it is called in.
    /// </summary>
    internal static class GiveShieldBase
    {
        /// <summary>
        /// Checks run cheapest-first on Base flags, then on singletons. The results-screen test
        /// comes before the two-second time test, so a results screen reports Unavailable even
        /// early in a scene.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            var pauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (pauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var gameSceneController = GameSceneController.Instance;
            // The scene controller supplies the results flags, the leader and the player list, so
            // none of the later steps can run without it.
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            var timeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (timeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // ElapsedTime below 2.0 returns Retry; for example, 1.9 is rejected and 2.0 passes.
            if (timeController.ElapsedTime < 2.0f)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Battle mode overrides both playerID and all and targets only the leader player.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneController.LeaderPlayer);
            }

            // Starts from Retry and switches to Success if at least one player gets a shield. A
            // player who already has one yields Unavailable inside the loop, but that value is
            // dropped, so if all players are shielded the effect reports Retry.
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

            // A null from GetPlayerID reaches the overload and returns Retry with no log line.
            return Apply(gameSceneController.GetPlayerID(playerID));
        }

        /// <summary>
        /// Performs the per-player checks and applies the barrier. Inactive, goal-state and
        /// already-shielded players return Unavailable, and every other failure returns Retry.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            var actionIndex = targetPlayer.crntAction;
            if (actionIndex == PlayerBase.EActionIndex.Dead ||
                actionIndex == PlayerBase.EActionIndex.KillerPursuitDead ||
                actionIndex == PlayerBase.EActionIndex.NoDamageZoneDead)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (actionIndex == PlayerBase.EActionIndex.Goal)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Relies on the numeric order of EActionIndex: the inclusive range from SpCrown_Atc_E
            // to Crown_DamageReflection_E is rejected as a whole.
            if (actionIndex >= PlayerBase.EActionIndex.SpCrown_Atc_E && actionIndex <= PlayerBase.EActionIndex.Crown_DamageReflection_E)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Only PlayerMain2D is accepted here, unlike the ring effect, which also takes
            // PlayerShooting; TryCast gives null for any other type. The cast result is needed for
            // IsBarrierState and ApplyBarrier.
            var player = targetPlayer.TryCast<PlayerMain2D>();
            if (player == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Input must be present and enabled; a player whose pad input is disabled returns
            // Retry.
            var inputPlyCtlr = targetPlayer.InputPlyCtlr;
            if (inputPlyCtlr == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }
            if (!inputPlyCtlr.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }
            // Checked last, after the state and input tests, so a dead player with a shield
            // reports Retry rather than Unavailable.
            if (player.IsBarrierState)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveShield: Failed - Player already has a shield", Base.LightBlue));
                return EffectResult.Unavailable;
            }
            // ApplyBarrier takes its flag by reference, so a local set to true must be passed; its
            // value afterwards is not read.
            bool isBarrier = true;
            player.ApplyBarrier(ref isBarrier);

            Base.Logger.LogMessage(Base.SetColor("GiveShield: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }

    [MLCC_EffectData(
        ID = "GiveShield",
        Name = "Give Shield - Player 1",
        Description = "Gives Shield to Player 1",
        Price = 10,
        Categories = new[] { "Player 1" },
        Morality = Morality.Good
    )]
    internal class GiveShieldPlayer1 : MLCC_Effect
    {
        // Unlike the other four shield gates, this one does not exclude battle mode, so it is the
        // only shield effect whose gate allows battle mode, where Apply redirects to the leader.
        // Every shield gate excludes the last story, which the ring gates do not.
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        // Exceptions become a logged error plus Retry, which matches the result given by most
        // failed checks.
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveShieldBase.Apply();
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveShield", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveShield2",
        Name = "Give Shield - Player 2",
        Description = "Gives Shield to Player 2",
        Price = 10,
        Categories = new[] { "Player 2" },
        Morality = Morality.Good
    )]
    internal class GiveShieldPlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Adds the battle-mode exclusion to the Player 1 condition; the Player 3, Player 4 and
            // All gates repeat this condition.
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 is passed to GetPlayerID for the second player.
                return GiveShieldBase.Apply(1);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveShield2", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveShield3",
        Name = "Give Shield - Player 3",
        Description = "Gives Shield to Player 3",
        Price = 10,
        Categories = new[] { "Player 3" },
        Morality = Morality.Good
    )]
    internal class GiveShieldPlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveShieldBase.Apply(2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveShield3", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveShield4",
        Name = "Give Shield - Player 4",
        Description = "Gives Shield to Player 4",
        Price = 10,
        Categories = new[] { "Player 4" },
        Morality = Morality.Good
    )]
    internal class GiveShieldPlayer4 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveShieldBase.Apply(3);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveShield4", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// The all-player shield costs 10, the same as each single-player shield.
    /// </summary>
    [MLCC_EffectData(
        ID = "GiveShieldAll",
        Name = "Give Shield - All",
        Description = "Gives Shield to all Players",
        Price = 10,
        Categories = new[] { "All Players" },
        Morality = Morality.Good
    )]
    internal class GiveShieldPlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // all is true, so the index argument has no effect.
                return GiveShieldBase.Apply(0, true);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveShieldAll", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }
}
