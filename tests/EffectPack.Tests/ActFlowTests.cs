/*
 * Tests of how the game-state hooks set the shared Base flags, and of how the Win, Restart and
 * Change Character effects behave. They share one GameFixture through the "game" collection, so
 * xUnit runs them one after another rather than in parallel. Each test loads a scene through the
 * fixture, calls game methods or Unity-style components made on the spot, then checks Base flags
 * or the status that game.Status reports for an effect. Some tests also set static state such as
 * Base.IsInputBlocked or the shared SysGameManager game mode, and put it back in finally blocks,
 * so later tests in the collection do not see it.
 */
using EffectPack;
using EvveTix.CrowdControl;
using GameStandIn;
using Moon.Scene;
using OriEvent;
using OriGmk;
using OriPlayer;
using Orion;
using UnityEngine;
using static EvveTix.CrowdControl.EffectStatus;

namespace EffectPack.Tests;

/// <summary>
/// The game-state hooks, the results screen, Win, Restart and Change Character.
/// </summary>
[Collection("game")]
public class ActFlowTests(GameFixture game)
{
    private static T Make<T>() where T : Component, new() => new GameObject(typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// Each row pairs a scene name with the level the hooks should report; only the Zone12 row
    /// counts as the last story.
    /// </summary>
    [Theory]
    [InlineData("Zone01_Act1", GameLevel.BridgeIsland1)]
    [InlineData("Zone12_Act1", GameLevel.LastStory)]
    public void LevelScenesSetTheActiveLevel(string scene, GameLevel level)
    {
        game.Load(scene);

        Assert.True(Base.InLevel);
        Assert.Equal(level, Base.ActiveLevel);
        Assert.Equal(scene == "Zone12_Act1", Base.InLastStory);
    }

    [Fact]
    public void EachSceneKindSetsItsFlag()
    {
        game.Load("MiniAct_Zone01");
        Assert.True(Base.InFruitAct);
        // Switching from the fruit act straight to a level has to clear the fruit-act flag that
        // the previous scene set.
        GameLoop.LoadScene("Zone01_Act1");
        Assert.False(Base.InFruitAct);
        game.Load("BattleRoyal_01", 2);
        Assert.True(Base.InBattleMode);
        GameLoop.LoadScene("SpecialStage_01");
        // A special stage counts as a level, and it clears the battle-mode flag left by the battle
        // scene before it.
        Assert.True(Base.InSpecialStage && Base.InLevel && !Base.InBattleMode);
        GameLoop.LoadScene("BonusStage_01");
        Assert.True(Base.InBonusStage && !Base.InSpecialStage);
        GameLoop.LoadScene("MiniGame01");
        Assert.True(Base.InWarpGame && !Base.InBonusStage);
        GameLoop.LoadScene("Title");
        Assert.False(Base.InLevel || Base.InWarpGame);
        GameLoop.LoadScene("RushAdventure");
        Assert.True(Base.IsSonicRushModDetected);
    }

    [Fact]
    public void LeavingASideStageGoesBackToTheLevel()
    {
        game.Load();
        GameLoop.LoadScene("SpecialStage_01");
        // Unloading a side stage is the way back: it clears that stage's flag, keeps InLevel, and
        // drops the scene from LoadedScenes.
        GameLoop.UnloadSideStage("SpecialStage_01");
        Assert.False(Base.InSpecialStage);
        GameLoop.LoadScene("MiniGame01");
        GameLoop.UnloadSideStage("MiniGame01");
        Assert.False(Base.InWarpGame);
        Assert.True(Base.InLevel);
        Assert.DoesNotContain("MiniGame01", Scene_Manager.LoadedScenes);
    }

    [Fact]
    public void ACutsceneHoldsEffectsUntilItEnds()
    {
        game.Load();
        // A real component is needed so that its PushEnvironment and PopEnvironment calls reach
        // the hooks.
        var skipper = Make<EventTimelineSkipper>();

        skipper.PushEnvironment();
        Assert.True(Base.InLevelCutscene);
        // During the cutscene the effect is held (Retry) rather than refused, and the same request
        // succeeds once the cutscene is popped.
        Assert.Equal(Retry, game.Status("GiveRing"));
        skipper.PopEnvironment();
        Assert.Equal(Success, game.Status("GiveRing"));
    }

    [Fact]
    public void TheGoalCompletesTheLevelAndResetsTheLeaderAtGoGoal()
    {
        var controller = game.Load();
        var player = controller.GetPlayerID(0);
        bool on = true;
        player.ChangeSuper(ref on);
        Assert.True(Base.IsSuperP1);

        // The completion flag is set at once, but the GoGoal action and the super reset only show
        // after a frame, so the frame must run before those checks.
        controller.SystemLimit_Goal();
        Assert.True(Base.IsLevelCompleted);
        GameLoop.Frame();

        Assert.Equal(PlayerBase.EActionIndex.GoGoal, player.crntAction);
        Assert.False(Base.IsSuperP1);
        Assert.Equal(Retry, game.Status("GiveRing"));
    }

    [Fact]
    public void TheLastStoryGoalCountsOnlyFromX297()
    {
        var controller = game.Load("Zone12_Act1");
        // Worked threshold: x 296 is ignored and x 297 completes the level, so the check is x >=
        // 297.
        controller.LeaderPlayer.transform.position = new Vector3(296, 0, 0);
        controller.SystemLimit_Goal();
        Assert.False(Base.IsLevelCompleted);

        controller.LeaderPlayer.transform.position = new Vector3(297, 0, 0);
        controller.SystemLimit_Goal();
        Assert.True(Base.IsLevelCompleted);
    }

    [Fact]
    public void WaterFollowsOnlyTheWaterBit()
    {
        var player = game.Load().GetPlayerID(0);

        // Raw bit 1 on its own leaves the water flag off; only when OnWater is ORed in does it
        // turn on, so the hook tests that one bit and not just any bit.
        player.SetActDbState(true, (DB_PlayerStats.ETypeBit)1);
        Assert.False(Base.InWaterP1);
        player.SetActDbState(true, DB_PlayerStats.ETypeBit.OnWater | (DB_PlayerStats.ETypeBit)1);
        Assert.True(Base.InWaterP1);
    }

    [Fact]
    public void BothPixelFormTargetsAreFollowed()
    {
        var player = (PlayerMain2D)game.Load().GetPlayerID(0);
        // A second player made by hand with playerID 1 feeds the P2 flags.
        var rabbit = Make<PlayerRabbit2D>();
        rabbit.playerID = 1;

        player.ChangePixelPlayer(GmkMorphZone.EMorphType.RabbitVehicle);
        // RabbitVehicle sets both the pixel and rocket flags for P1, while the raw morph value
        // used here sets only the pixel flag for P2; DamagePlayer is refused while a pixel form is
        // on.
        rabbit.ChangePixelPlayer((GmkMorphZone.EMorphType)3);
        Assert.True(Base.InCyberPixelP1 && Base.InCyberPixelRocketP1);
        Assert.True(Base.InCyberPixelP2 && !Base.InCyberPixelRocketP2);
        Assert.Equal(Unavailable, game.Status("DamagePlayer"));

        // Going back to ModeMain clears both P1 flags.
        player.ChangePixelPlayer(GmkMorphZone.EMorphType.ModeMain);
        Assert.False(Base.InCyberPixelP1 || Base.InCyberPixelRocketP1);
    }

    [Fact]
    public void TheEpilogueStopsTheEffectsThatExcludeIt()
    {
        var controller = game.Load();

        // Starting the epilogue event sets InEpilogue, and effects that exclude it are then held
        // with Retry.
        controller.GetActEventEpilogue().EventStart();

        Assert.True(Base.InEpilogue);
        Assert.Equal(Retry, game.Status("GiveRing"));
    }

    [Fact]
    public void TheCheckpointGuideUnblocksChangesAndNeverLeadsToTheBonusStage()
    {
        // The Trip variant of the act starts with character changes blocked; StartGuide must lift
        // the block, and TransitionBonusStage must leave no bonus flag and load no bonus scene.
        game.Load("Zone01_Act1_Trip");
        Assert.True(Base.PreventCharacterChange);
        var checkpoint = Make<GmkCheckPointWay>();

        checkpoint.StartGuide();
        checkpoint.TransitionBonusStage();

        Assert.False(Base.PreventCharacterChange);
        Assert.False(Base.InBonusStage);
        Assert.DoesNotContain("BonusStage_01", Scene_Manager.LoadedScenes);
    }

    [Fact]
    public void PickingUpTheEventItemForcesAmyAndLocksChanges()
    {
        var controller = game.Load("Zone05_Act2");

        // Picking up the item swaps the leader to Amy and answers changes with Unavailable, not
        // Retry, so the lock is not just a delay.
        Make<EventZ05A2_Brie>().Pickup();

        Assert.Equal(PlayerBase.EPlayerType.Amy, controller.LeaderPlayer.playerType);
        Assert.Equal(Unavailable, game.Status("ChangeCharacterSonic"));
    }

    [Fact]
    public void ThePadIsNotPolledInALevelWhileControlsGoToChat()
    {
        var pad = game.Load().GetPlayerID(0).inputPlyCtlr.playerPad.nowPad;

        // While input is blocked the pad is not polled, so a button set before the frame is still
        // there afterwards; once input is unblocked, the next frame's poll resets it to NUL.
        Base.IsInputBlocked = true;
        pad.UpdateButton(arz.input.PlatformPad.Button.B);
        GameLoop.Frame();
        Assert.Equal(arz.input.PlatformPad.Button.B, pad.button);

        Base.IsInputBlocked = false;
        GameLoop.Frame();
        Assert.Equal(arz.input.PlatformPad.Button.NUL, pad.button);
    }

    [Fact]
    public void InvincibilityKeepsTheBodyDamageObjectOn()
    {
        var player = game.Load().GetPlayerID(0);
        bool on = true;

        // The body damage object has to stay active after invincibility starts and through a
        // pause; unpausing at the end restores the shared pause state.
        player.ApplyInbincible(ref on, false);
        Assert.True(player.CrntBodyDamageObj.activeSelf);
        SysPauseManager.Instance.SetPause(true);
        Assert.True(player.CrntBodyDamageObj.activeSelf);
        SysPauseManager.Instance.SetPause(false);
    }

    [Fact]
    public void TheResultsScreenForcesTheStoryCharacterBack()
    {
        var controller = game.Load("Zone02_Act1");
        Assert.Equal(Success, game.Status("ChangeCharacterTails"));

        // Opening the results restores the act's story character (Sonic here, after Tails was
        // allowed) and blocks further changes.
        UIGameMain.Instance.OpenMainResultUI();

        Assert.Equal(PlayerBase.EPlayerType.Sonic, controller.LeaderPlayer.playerType);
        Assert.True(Base.PreventCharacterChange);
    }

    [Fact]
    public void TheGoldModeForcesTripOnTheResultsScreen()
    {
        var controller = game.Load("Zone03_Act1");
        // The game mode lives on the shared SysGameManager singleton, so the finally block puts
        // Story back even when the call throws, keeping GoldOnly out of later tests.
        SysGameManager.Instance.gameMode = SysGameManager.GameMode.GoldOnly;
        try
        {
            UIGameMain.Instance.OpenMainResultUI();
        }
        finally
        {
            SysGameManager.Instance.gameMode = SysGameManager.GameMode.Story;
        }

        Assert.Equal(PlayerBase.EPlayerType.Tikal, controller.LeaderPlayer.playerType);
    }

    [Fact]
    public void TheNextActIsFilledInOnlyWhenTheEpilogueWasSkippedOrTheCharacterChanged()
    {
        game.Load();
        var result = UIGameMain.Instance.mainResultUI;

        // With neither condition met the next act stays null; setting SkipActEpilogue makes the
        // same call fill in the following act of the zone.
        result.SetNextActScene(null);
        Assert.Null(result.nextActName);
        Base.SkipActEpilogue = true;
        result.SetNextActScene(null);
        Assert.Equal("Zone01_Act2", result.nextActName);
    }

    [Fact]
    public void TheMiniActIsSkippedWhileControlsGoToChat()
    {
        game.Load("Zone07_Act1");
        var result = UIGameMain.Instance.mainResultUI;

        result.SetNextActScene("MiniAct_Zone07");
        Assert.Equal("MiniAct_Zone07", result.nextActName);
        Base.IsInputBlocked = true;
        // With input blocked, the mini-act target is replaced by the zone's Act 2, so the mini act
        // is skipped.
        result.SetNextActScene("MiniAct_Zone07");
        Assert.Equal("Zone07_Act2", result.nextActName);
    }

    [Fact]
    public void WinOpensTheResultsOnce()
    {
        var controller = game.Load();

        // Win has to enter the result sequence, show the results UI, skip the epilogue and
        // seamless act, and fill in the next act after one frame; a second Win is Unavailable
        // because the results are already open.
        Assert.Equal(Success, game.Status("Win"));
        Assert.True(controller.isResultSequence);
        Assert.Equal(GameSceneControllerBase.ESequence.Result, controller.Sequence);
        Assert.True(UIGameMain.Instance.mainResultUI.gameObject.activeSelf);
        Assert.Null(controller.GetActEventEpilogue());
        Assert.False(controller.IsSeamlessAct());
        GameLoop.Frame();
        Assert.Equal("Zone01_Act2", UIGameMain.Instance.mainResultUI.nextActName);
        Assert.Equal(Unavailable, game.Status("Win"));
    }

    [Fact]
    public void RestartStartsTheActOverAndHoldsOffAnother()
    {
        var controller = game.Load();
        // Three rings before the restart and zero after, on a new controller instance, show the
        // act was reloaded and not just reset in place.
        controller.GetPlayerID(0).AddRingCnt(3);

        Assert.Equal(Success, game.Status("Restart"));
        Assert.True(Base.CooldownRestart);
        Assert.NotSame(controller, GameSceneController.Instance);
        Assert.Equal(0, GameSceneController.Instance.GetPlayerID(0).GetRingCnt());
        Assert.Equal(Retry, game.Status("Restart"));
    }

    [Fact]
    public void TheRestartCooldownEndsFiveSecondsLater()
    {
        game.Load();

        // Still cooling at 4.5 s; the loop then polls every 10 ms for up to 3 s more (about 7.5 s
        // in all), leaving slack around the 5 s mark instead of sleeping for an exact time.
        GameSceneControllerBase.ReStart();
        System.Threading.Thread.Sleep(4500);
        Assert.True(Base.CooldownRestart);
        for (int wait = 0; wait < 300 && Base.CooldownRestart; wait++)
            System.Threading.Thread.Sleep(10);
        Assert.False(Base.CooldownRestart);
    }

    [Fact]
    public void RestartIsRefusedWhileUnsafe()
    {
        var controller = game.Load();
        // Each guard alone makes Restart Unavailable, and each is undone before the next so that
        // only one applies at a time.
        Base.PreventRestart = true;
        Assert.Equal(Unavailable, game.Status("Restart"));
        Base.PreventRestart = false;

        controller.isResultSequence = true;
        Assert.Equal(Unavailable, game.Status("Restart"));
        controller.isResultSequence = false;

        controller.LeaderPlayer.crntAction = PlayerBase.EActionIndex.eAct_Anim_Shared_Dead;
        Assert.Equal(Unavailable, game.Status("Restart"));
    }

    [Fact]
    public void RestartInTheSandboxModeForcesTripFirst()
    {
        game.Load();
        // In sandbox mode Restart still succeeds, and the new controller's leader is Tikal;
        // finally restores Story for later tests.
        SysGameManager.Instance.gameMode = SysGameManager.GameMode.eGameMode_Sandbox;
        try
        {
            Assert.Equal(Success, game.Status("Restart"));
        }
        finally
        {
            SysGameManager.Instance.gameMode = SysGameManager.GameMode.Story;
        }

        Assert.Equal(PlayerBase.EPlayerType.Tikal, GameSceneController.Instance.LeaderPlayer.playerType);
    }

    [Fact]
    public void ChangeCharacterSpawnsTheNewLeaderWithTheOldState()
    {
        var controller = game.Load();
        var old = controller.LeaderPlayer;
        // The old leader is at x 5 with a barrier, so the test can check that the new Knuckles
        // leader inherits both, that CharaID 2 is recorded for user 0, and that the old object is
        // only deactivated; a repeat is held with Retry.
        old.transform.position = new Vector3(5, 0, 0);
        bool shield = true;
        old.ApplyBarrier(ref shield);

        Assert.Equal(Success, game.Status("ChangeCharacterKnuckles"));

        var player = controller.LeaderPlayer;
        Assert.Equal(PlayerBase.EPlayerType.Knuckles, player.playerType);
        Assert.Equal(2, controller.PassingData.UserControlDatas[0].CharaID);
        Assert.Equal(5, player.transform.position.x, 1);
        Assert.True(player.IsBarrierState);
        Assert.False(old.gameObject.activeSelf);
        Assert.Equal(Retry, game.Status("ChangeCharacterKnuckles"));
    }

    [Fact]
    public void ChangingBackReusesTheKeptPlayer()
    {
        var controller = game.Load();
        Assert.Equal(Success, game.Status("ChangeCharacterAmy"));
        var amy = controller.LeaderPlayer;
        // Cleared by hand so that the next change is not held by the cooldown left behind.
        Base.CooldownRestart = false;
        Assert.Equal(Success, game.Status("ChangeCharacterTrip"));
        Assert.Equal(Success, game.Status("ChangeCharacterAmy"));

        // Changing back must reuse and reactivate the Amy object kept from the first change, not
        // spawn a new one.
        Assert.Same(amy, controller.LeaderPlayer);
        Assert.True(amy.gameObject.activeSelf);
    }

    [Fact]
    public void ChangeCharacterIsUnavailableInCoOp()
    {
        // A two-player load makes character changes Unavailable.
        game.Load("Zone01_Act1", 2);

        Assert.Equal(Unavailable, game.Status("ChangeCharacterSonic"));
    }
}
