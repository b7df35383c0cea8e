/*
 * Grants one ring to a chosen player, or to every player, as a Crowd Control effect. Each of the
 * five effect classes gates on scene flags in CanBeRan. It then calls GiveRingBase.Apply with a
 * zero-based player index or the all flag, inside a catch-all that logs the error and returns
 * Retry. The public Apply checks global game state and chooses the targets, and the private
 * overload checks each player's own state and type before adding the ring. Every failed check
 * writes a light-blue log line and returns either Retry or Unavailable.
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
    /// Holds no state of its own: every call reads the global flags on Base and the game's
    /// singleton instances afresh.
    /// </summary>
    internal static class GiveRingBase
    {
        /// <summary>
        /// playerID is a zero-based index handed to GetPlayerID, and the wrappers pass 0 to 3 for
        /// players 1 to 4. The first failing check decides the result. So on the results screen at
        /// 1.0 seconds of scene time the caller gets Unavailable, not Retry, because the results
        /// test runs before the time test.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The pause manager must be fetched and null-checked before IsPause is read; a missing
            // instance is reported as Retry, the same as a pause.
            var pauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (pauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var gameSceneController = GameSceneController.Instance;
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            var timeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (timeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Either flag counts as the results sequence; this is the only global check that
            // returns Unavailable rather than Retry.
            if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Effects are held back for the first two seconds of scene time: ElapsedTime 1.5
            // returns Retry, while 2.0 passes.
            if (timeController.ElapsedTime < 2.0f)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // In battle mode the leader player is the only target, and both playerID and all are
            // ignored.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneController.LeaderPlayer);
            }

            // result starts as Retry and becomes Success once any player succeeds; per-player
            // Unavailable results are never passed on. With two players, one dead and one
            // eligible, the effect reports Success and only the eligible one gains a ring. If
            // every player returns Unavailable, the effect reports Retry.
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

            // If GetPlayerID yields null, the overload returns Retry without writing a log line.
            return Apply(gameSceneController.GetPlayerID(playerID));
        }

        /// <summary>
        /// Checks one player and grants the ring; it is reached only after all global checks pass.
        /// An inactive player or one in the goal state gives Unavailable, while death, a co-op
        /// death state, a wrong player type or disabled input give Retry.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            var actionIndex = targetPlayer.crntAction;
            if (actionIndex == PlayerBase.EActionIndex.Dead ||
                actionIndex == PlayerBase.EActionIndex.KillerPursuitDead ||
                actionIndex == PlayerBase.EActionIndex.NoDamageZoneDead)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (actionIndex == PlayerBase.EActionIndex.Goal)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Inclusive range test on the enum, so it depends on the declared numeric order of
            // EActionIndex: every value from SpCrown_Atc_E through Crown_DamageReflection_E is
            // rejected.
            if (actionIndex >= PlayerBase.EActionIndex.SpCrown_Atc_E && actionIndex <= PlayerBase.EActionIndex.Crown_DamageReflection_E)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Il2CppInterop's TryCast returns null when the object is not of that type. Both casts
            // serve only as a type filter, because the ring is added through the PlayerBase
            // reference.
            var player2d = targetPlayer.TryCast<PlayerMain2D>();
            var playerShooting = targetPlayer.TryCast<PlayerShooting>();
            if (player2d == null && playerShooting == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player is not a valid type for this effect. Must be: 2D or Shooting", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The controller must be non-null before its pad is read, and a player whose pad input
            // is off gets no ring.
            var inputPlyCtlr = targetPlayer.InputPlyCtlr;
            if (inputPlyCtlr == null)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }
            if (!inputPlyCtlr.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("GiveRing: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }
            // Adds one ring per eligible player per call, so the all effect in a four-player game
            // adds at most four rings.
            targetPlayer.AddRingCnt(1, false);

            Base.Logger.LogMessage(Base.SetColor("GiveRing: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }

    [MLCC_EffectData(
        ID = "GiveRing",
        Name = "Give Ring - Player 1",
        Description = "Gives 1 Ring to Player 1",
        Price = 1,
        Categories = new[] { "Player 1" },
        Morality = Morality.Good
    )]
    internal class GiveRingPlayer1 : MLCC_Effect
    {
        // Requires being in a level and outside battle mode, special, bonus and warp stages and
        // the epilogue; all five ring effects use this same condition.
        public override bool CanBeRan()
        { 
            return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        // Any exception thrown while reading game objects is logged with the effect ID and method
        // name and turned into Retry.
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // The default arguments give index 0 with all false.
                return GiveRingBase.Apply();
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveRing", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveRing2",
        Name = "Give Ring - Player 2",
        Description = "Gives 1 Ring to Player 2",
        Price = 1,
        Categories = new[] { "Player 2" },
        Morality = Morality.Good
    )]
    internal class GiveRingPlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveRingBase.Apply(1);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveRing2", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveRing3",
        Name = "Give Ring - Player 3",
        Description = "Gives 1 Ring to Player 3",
        Price = 1,
        Categories = new[] { "Player 3" },
        Morality = Morality.Good
    )]
    internal class GiveRingPlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveRingBase.Apply(2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveRing3", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "GiveRing4",
        Name = "Give Ring - Player 4",
        Description = "Gives 1 Ring to Player 4",
        Price = 1,
        Categories = new[] { "Player 4" },
        Morality = Morality.Good
    )]
    internal class GiveRingPlayer4 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return GiveRingBase.Apply(3);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveRing4", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// The all-player ring costs 2, whereas each single-player ring costs 1.
    /// </summary>
    [MLCC_EffectData(
        ID = "GiveRingAll",
        Name = "Give Ring - All",
        Description = "Gives 1 Ring to all Players",
        Price = 2,
        Categories = new[] { "All Players" },
        Morality = Morality.Good
    )]
    internal class GiveRingPlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // With all set to true, the index 0 is not used.
                return GiveRingBase.Apply(0, true);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "GiveRingAll", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }
}
