/*
 * Registers five Crowd Control effects that clone an enemy already present in the current act next
 * to one player or next to every player, plus one effect that switches game input between Crowd
 * Control and the real controller. Each spawn effect uses the same level-state check in CanBeRan,
 * then passes its zero-based player index to SpawnEnemyBase.Apply. Any exception thrown on that
 * path is logged under the effect's ID and turned into a Retry result. Each MLCC_EffectData
 * attribute supplies the ID, display name, price, category and morality for its effect.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using System;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(
    ID = "SpawnEnemy",
    Name = "Spawn Enemy - Player 1",
    Description = "Spawns Enemy native to this Act in front of Player 1",
    Price = 10,
    Categories = new string[] { "Player 1" },
    Morality = Morality.Evil
    )]
    class SpawnEnemyPlayer1 : MLCC_Effect
    {
        // The effect is offered only while inside a level, and not in the final story, battle
        // mode, a special or bonus stage, the warp game or the epilogue; all five spawn effects
        // repeat these same conditions.
        public override bool CanBeRan() =>
            Base.InLevel
            && !Base.InLastStory
            && !Base.InBattleMode
            && !Base.InSpecialStage
            && !Base.InBonusStage
            && !Base.InWarpGame
            && !Base.InEpilogue;

        // Player 1 relies on the default arguments of Apply, which are index 0 and a single
        // target.
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            // Exceptions from the game objects are caught here, so a failed spawn becomes a logged
            // error with a result instead of propagating into the effect host.
            try
            {
                return SpawnEnemyBase.Apply();
            }
            catch (Exception e)
            {
                Base.PrintError(e, "SpawnEnemy", "OnTriggerEffect");
                // Retry is returned, not Unavailable, so an unexpected error is reported the same
                // way as a temporary game state.
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "SpawnEnemy2",
    Name = "Spawn Enemy - Player 2",
    Description = "Spawns Enemy native to this Act in front of Player 2",
    Price = 10,
    Categories = new string[] { "Player 2" },
    Morality = Morality.Evil)]
    class SpawnEnemyPlayer2 : MLCC_Effect
    {
        // Same level gate as the player 1 effect; change all five together so the effects stay
        // consistent.
        public override bool CanBeRan() =>
            Base.InLevel
            && !Base.InLastStory
            && !Base.InBattleMode
            && !Base.InSpecialStage
            && !Base.InBonusStage
            && !Base.InWarpGame
            && !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 selects the second player, because Apply passes the value to GetPlayerID
                // as a zero-based index.
                return SpawnEnemyBase.Apply(1);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "SpawnEnemy2", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "SpawnEnemy3",
    Name = "Spawn Enemy - Player 3",
    Description = "Spawns Enemy native to this Act in front of Player 3",
    Price = 10,
    Categories = new string[] { "Player 3" },
    Morality = Morality.Evil)]
    class SpawnEnemyPlayer3 : MLCC_Effect
    {
        public override bool CanBeRan() =>
    Base.InLevel
    && !Base.InLastStory
    && !Base.InBattleMode
    && !Base.InSpecialStage
    && !Base.InBonusStage
    && !Base.InWarpGame
    && !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 2 selects the third player.
                return SpawnEnemyBase.Apply(2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "SpawnEnemy3", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "SpawnEnemy4",
    Name = "Spawn Enemy - Player 4",
    Description = "Spawns Enemy native to this Act in front of Player 4",
    Price = 10,
    Categories = new string[] { "Player 4" },
    Morality = Morality.Evil
    )]
    class SpawnEnemyPlayer4 : MLCC_Effect
    {
        public override bool CanBeRan() =>
    Base.InLevel
    && !Base.InLastStory
    && !Base.InBattleMode
    && !Base.InSpecialStage
    && !Base.InBonusStage
    && !Base.InWarpGame
    && !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 3 selects the fourth player.
                return SpawnEnemyBase.Apply(3);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "SpawnEnemy4", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "SpawnEnemyAll",
    Name = "Spawn Enemy - All",
    Description = "Spawns Enemy native to this Act in front of all Players",
    Price = 20,
    Categories = new string[] { "All Players" },
    Morality = Morality.Evil
    )]
    class SpawnEnemyPlayerAll : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel
            && !Base.InLastStory
            && !Base.InBattleMode
            && !Base.InSpecialStage
            && !Base.InBonusStage
            && !Base.InWarpGame
            && !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // With all set, Apply ignores the index 0 and tries every player in the list, so
                // the effect reports Success if at least one spawn succeeds.
                return SpawnEnemyBase.Apply(0, true);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "SpawnEnemyAll", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "ToggleControls",
    Name = "Toggle Controls - STREAMER USE",
    Description = "Use for starting/ending a 'Chat Plays' run. Toggles where the game will accept input from",
    Price = 1,
    Categories = new string[] { "Chat Plays" },
    Morality = Morality.Neutral)]
    class ToggleControls : MLCC_Effect
    {
        // Always available, so the streamer can switch input at any time, including outside a
        // level.
        public override bool CanBeRan() => true;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            // Flips the shared flag, so every trigger alternates the input source and two triggers
            // return to the starting state.
            Base.IsInputBlocked = !Base.IsInputBlocked;
            Base.Logger.LogMessage(Base.SetColor("ToggleControls: Success - " + (Base.IsInputBlocked ? "Game Input set to CC" : "Game Input set to real controller/keyboard"), Base.LightBlue));
            // Always returns Success because flipping the flag has no failure case here.
            return EffectResult.Success;
        }
    }
}
