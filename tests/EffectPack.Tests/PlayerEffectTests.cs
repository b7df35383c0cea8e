/*
 * Checks player-targeted effects one at a time against fresh acts from the shared GameFixture. It
 * then runs every effect code through the same refusal rules using theory data. A code with no
 * suffix targets player 1, and a trailing digit names a player counted from 1. A code ending in
 * All targets every active player. The shared rules are Retry while the act cannot take an effect
 * yet or the named player is absent, and Unavailable on the results screen or for an inactive
 * player. In battle mode the effect targets the leader.
 */
using EffectPack;
using EvveTix.CrowdControl;
using GameStandIn;
using OriEne;
using OriEvent;
using OriGmk;
using OriPlayer;
using Orion;
using UnityEngine;
using static EvveTix.CrowdControl.EffectStatus;

namespace EffectPack.Tests;

/// <summary>
/// Rings, shield, invincibility, magnet, speed shoes, damage, kill, jump, shove, slap,
/// reverse, spawn enemy and spawn bumper, and the rules every family rests on.
/// </summary>
[Collection("game")]
public class PlayerEffectTests(GameFixture game)
{
    /// <summary>
    /// These are the player-1 codes, and the theories below run each one through the shared wait
    /// and refusal rules.
    /// </summary>
    public static TheoryData<string> Player1Effects => new TheoryData<string>
    {
        "GiveRing", "GiveShield", "GiveInvincibility", "GiveMagnet", "GiveSpeedShoes", "DamagePlayer", "KillPlayer",
        "Jump", "Shove", "Slap", "Reverse", "SpawnEnemy", "SpawnBumper",
    };

    /// <summary>
    /// These are the All codes, and each one is checked against one inactive player and against
    /// every player inactive.
    /// </summary>
    public static TheoryData<string> AllPlayersEffects => new TheoryData<string>
    {
        "GiveRingAll", "GiveShieldAll", "GiveInvincibilityAll", "GiveMagnetAll", "GiveSpeedShoesAll", "DamagePlayerAll", "KillPlayerAll",
        "ShoveAll", "SlapAll", "ReverseAll", "SpawnEnemyAll", "SpawnBumperAll",
    };

    [Fact]
    public void GiveRingAllGivesEachPlayerARing()
    {
        // Each player ending with exactly one ring relies on both players starting this act with
        // none.
        var controller = game.Load("Zone01_Act1", 2);

        Assert.Equal(Success, game.Status("GiveRingAll"));
        Assert.All(controller.activePlayerList, player => Assert.Equal(1, player.GetRingCnt()));
    }

    [Fact]
    public void GiveShieldRaisesTheBarrierOnce()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("GiveShield"));
        Assert.True(player.IsBarrierState);
        // A second shield while the barrier is up is Unavailable rather than Retry. The magnet
        // below follows the same rule.
        Assert.Equal(Unavailable, game.Status("GiveShield"));
    }

    [Fact]
    public void GiveInvincibilityGoesToTheNamedPlayer()
    {
        var controller = game.Load("Zone01_Act1", 3);

        // Suffix 3 maps to GetPlayerID(2), because suffixes count from 1 and player ids count from
        // 0.
        Assert.Equal(Success, game.Status("GiveInvincibility3"));
        Assert.True(controller.GetPlayerID(2).IsInvincibleItemState);
        Assert.False(controller.GetPlayerID(0).IsInvincibleItemState);
    }

    [Fact]
    public void GiveMagnetAppliesTheRingMagnetOnce()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("GiveMagnet"));
        Assert.True(player.IsSorption);
        Assert.Equal(Unavailable, game.Status("GiveMagnet"));
    }

    [Fact]
    public void GiveMagnetIsUnavailableAfterACharacterChangeInTheAct()
    {
        game.Load();
        // Load clears HasChangedCharacter but not HasChangedCharacterInZone, so this test sets the
        // latter directly.
        Base.HasChangedCharacterInZone = true;

        Assert.Equal(Unavailable, game.Status("GiveMagnet"));
    }

    [Fact]
    public void GiveSpeedShoesAppliesTheSpeedUp()
    {
        var controller = game.Load("Zone01_Act1", 4);

        Assert.Equal(Success, game.Status("GiveSpeedShoes4"));
        // The test needs speedUpSec only to be above zero, not to hold a set duration.
        Assert.True(controller.GetPlayerID(3).speedUpSec > 0);
    }

    [Fact]
    public void DamageHurtsThePlayer()
    {
        var player = game.Load().GetPlayerID(0);
        // Ten rings make the hit visible: damage drops the count to 0 and sets the Damage action.
        player.AddRingCnt(10);

        Assert.Equal(Success, game.Status("DamagePlayer"));
        Assert.Equal(0, player.GetRingCnt());
        Assert.Equal(PlayerBase.EActionIndex.Damage, player.crntAction);
    }

    [Fact]
    public void DamageIsRefusedWhileInvincibleInIFramesOrSuper()
    {
        var player = game.Load().GetPlayerID(0);
        bool on = true;

        // ApplyInbincible takes its flag by ref, so one local serves both calls. Each protection
        // is undone before the next is set, so item invincibility, invincibleSec and super are
        // each tested alone.
        player.ApplyInbincible(ref on, false);
        Assert.Equal(Retry, game.Status("DamagePlayer"));
        player.invincibleItemSec = 0;
        player.invincibleSec = 1;
        Assert.Equal(Retry, game.Status("DamagePlayer"));
        player.invincibleSec = 0;
        player.ChangeSuper(ref on);
        Assert.Equal(Retry, game.Status("DamagePlayer"));
    }

    [Fact]
    public void KillCrushesA2DPlayer()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("KillPlayer"));
        Assert.Equal(PlayerBase.EActionIndex.Dead, player.crntAction);
        // A player who is already dead is Retry.
        Assert.Equal(Retry, game.Status("KillPlayer"));
    }

    [Fact]
    public void KillGivesAnotherKindOfPlayerTheSharedDeadAction()
    {
        var controller = game.Load("Zone01_Act1", 1);
        // A PlayerShooting with playerID 1 is added as the second player so that KillPlayer2
        // reaches it. This kind of player gets eAct_Anim_Shared_Dead instead of Dead.
        var shooter = new GameObject("Shooter").AddComponent<PlayerShooting>();
        shooter.playerID = 1;
        controller.AddPlayer(shooter);

        Assert.Equal(Success, game.Status("KillPlayer2"));
        Assert.Equal(PlayerBase.EActionIndex.eAct_Anim_Shared_Dead, shooter.crntAction);
    }

    [Fact]
    public void JumpLiftsAGroundedPlayerAFrameLater()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("Jump"));
        // The request succeeds while the player is still grounded. The lift shows only after the
        // next frame, with VelocityY above 9.
        Assert.True(player.IsOnGround);
        GameLoop.Frame();
        Assert.False(player.IsOnGround);
        Assert.True(player.VelocityY > 9);
    }

    [Fact]
    public void ShoveSendsThePlayerForwardAndReverseBackward()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("Shove"));
        // From rest on the ground, Shove gives +7.5 in VelocityX and Reverse gives -7.5, each
        // within 0.2.
        Assert.Equal(7.5f, player.VelocityX, 0.2f);
        player.VelocityX = 0;
        Assert.Equal(Success, game.Status("Reverse"));
        Assert.Equal(-7.5f, player.VelocityX, 0.2f);
    }

    [Fact]
    public void ShoveInTheAirFollowsTheWayThePlayerMoves()
    {
        var player = game.Load().GetPlayerID(0);
        // Worked case in the air: moving left at -1 with VelocityY 20, Shove pushes along the
        // direction of motion and ends at -11.
        player.IsOnGround = false;
        player.VelocityY = 20;
        player.VelocityX = -1;

        Assert.Equal(Success, game.Status("Shove"));
        Assert.Equal(-11f, player.VelocityX, 0.2f);
    }

    [Fact]
    public void ReverseOnTheGroundAtSpeedPushesHard()
    {
        var player = game.Load().GetPlayerID(0);
        // Already moving right at 3 on the ground, Reverse ends at -19.5, far past the -7.5 it
        // gives from rest.
        player.VelocityX = 3;

        Assert.Equal(Success, game.Status("Reverse"));
        Assert.Equal(-19.5f, player.VelocityX, 0.2f);
    }

    [Fact]
    public void ReverseInTheAirInAReverseActGoesRight()
    {
        var player = game.Load().GetPlayerID(0);
        player.IsOnGround = false;
        player.VelocityY = 20;
        // IsPlayerReverseAct is static, so the finally resets it even if the assert fails and
        // keeps it from reaching later tests in the shared game. In a reverse act, Reverse in the
        // air gives +7.5.
        GameScene_Helper.IsPlayerReverseAct = true;
        try
        {
            Assert.Equal(Success, game.Status("Reverse"));
        }
        finally
        {
            GameScene_Helper.IsPlayerReverseAct = false;
        }

        Assert.Equal(7.5f, player.VelocityX, 0.2f);
    }

    [Fact]
    public void SlapSendsAGroundedPlayerUp()
    {
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("Slap"));
        Assert.False(player.IsOnGround);
        // Slap gives about 16 upward, checked within 1.
        Assert.Equal(16f, player.VelocityY, 1f);
    }

    [Fact]
    public void SpawnEnemyCopiesALiveEnemyAheadOfThePlayer()
    {
        game.Load();

        Assert.Equal(Success, game.Status("SpawnEnemy"));
        // Two active enemies remain afterwards, and one of them is the copy placed at x = 0.1.
        var enemies = UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        Assert.Equal(2, enemies.Length);
        Assert.Contains(enemies, enemy => enemy.transform.position.x == 0.1f);
    }

    [Fact]
    public void SpawnEnemyIsUnavailableWithNoLiveEnemy()
    {
        game.Load();
        // Every EnemyNormalBase is marked dead, inactive ones included, so no live enemy is left
        // to copy.
        foreach (var enemy in UnityEngine.Object.FindObjectsByType<EnemyNormalBase>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            enemy.isDead = true;

        Assert.Equal(Unavailable, game.Status("SpawnEnemy"));
    }

    [Fact]
    public void SpawnBumperCopiesTheTemplateAheadOfThePlayerAndHidesIt6SecondsLater()
    {
        // Zone04_Act1 is loaded first so that Base.Bumper holds an inactive template. Back in the
        // default act, the spawn must reuse that same template object.
        game.Load("Zone04_Act1");
        var template = Base.Bumper;
        Assert.False(template.gameObject.activeSelf);
        game.Load();

        Assert.Equal(Success, game.Status("SpawnBumper"));
        var spawned = UnityEngine.Object.FindObjectsByType<GmkBumperRound>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(bumper => bumper.transform.position.x == 0.2f);
        Assert.Same(template, Base.Bumper);
        // The wait runs on real time, 6.2 seconds plus one frame, to pass the 6-second hide.
        var until = Time.realtimeSinceStartup + 6.2f;
        while (Time.realtimeSinceStartup < until)
            GameLoop.Frame();
        GameLoop.Frame();
        Assert.False(spawned.gameObject.activeSelf);
    }

    [Theory]
    [MemberData(nameof(Player1Effects))]
    public void EffectsWaitWhileTheActCannotTakeThem(string code)
    {
        var controller = game.Load();

        // Each wait condition is set alone and undone before the next one, so each Retry comes
        // from that one condition.
        Base.CooldownRestart = true;
        Assert.Equal(Retry, game.Status(code));
        Base.CooldownRestart = false;

        Base.IsLevelCompleted = true;
        Assert.Equal(Retry, game.Status(code));
        Base.IsLevelCompleted = false;

        // Pushing an EventTimelineSkipper environment is how the test enters a cutscene, and
        // clearing Base.InLevelCutscene undoes it.
        new GameObject().AddComponent<EventTimelineSkipper>().PushEnvironment();
        Assert.Equal(Retry, game.Status(code));
        Base.InLevelCutscene = false;

        SysPauseManager.Instance.SetPause(true);
        Assert.Equal(Retry, game.Status(code));
        SysPauseManager.Instance.SetPause(false);

        // A reload gives a clean act. Setting ElapsedTime back to 0 undoes the 2.1 seconds that
        // Load steps through, and that too gives Retry.
        game.Load();
        GameSceneTimeController.Instance.ElapsedTime = 0;
        Assert.Equal(Retry, game.Status(code));
    }

    [Theory]
    [MemberData(nameof(Player1Effects))]
    public void EffectsAreUnavailableOnTheResultsScreenAndForAnInactivePlayer(string code)
    {
        var controller = game.Load();

        // Unlike the wait conditions above, these give Unavailable.
        controller.isResultSequence = true;
        Assert.Equal(Unavailable, game.Status(code));
        controller.isResultSequence = false;

        controller.GetPlayerID(0).gameObject.SetActive(false);
        Assert.Equal(Unavailable, game.Status(code));
    }

    [Theory]
    [MemberData(nameof(AllPlayersEffects))]
    public void AllPlayersSucceedsWhenOneTakesItAndRetriesWhenNoneDoes(string code)
    {
        var controller = game.Load("Zone01_Act1", 2);
        // With player 2 inactive, an All effect still succeeds because player 1 takes it. With
        // every player inactive it is Retry, not the Unavailable a single inactive player gets.
        controller.GetPlayerID(1).gameObject.SetActive(false);
        Assert.Equal(Success, game.Status(code));

        game.Load("Zone01_Act1", 2);
        foreach (var player in GameSceneController.Instance.activePlayerList)
            player.gameObject.SetActive(false);
        Assert.Equal(Retry, game.Status(code));
    }

    [Theory]
    [InlineData("GiveRing2")]
    [InlineData("GiveShield3")]
    [InlineData("GiveInvincibility4")]
    [InlineData("GiveMagnet2")]
    [InlineData("GiveSpeedShoes3")]
    [InlineData("DamagePlayer4")]
    [InlineData("KillPlayer2")]
    [InlineData("Shove3")]
    [InlineData("Slap4")]
    [InlineData("Reverse2")]
    [InlineData("SpawnEnemy3")]
    [InlineData("SpawnBumper4")]
    public void AMissingPlayerIsRetried(string code)
    {
        // Only one player is loaded, so any code naming player 2 to 4 is Retry.
        game.Load();

        Assert.Equal(Retry, game.Status(code));
    }

    [Theory]
    [InlineData("GiveShield")]
    [InlineData("GiveSpeedShoes")]
    [InlineData("Jump")]
    [InlineData("DamagePlayer")]
    [InlineData("KillPlayer")]
    public void BattleModeTargetsTheLeader(string code)
    {
        // In BattleRoyal_01 with player 2 made leader, a player-1 code must change the leader's
        // barrier, item invincibility, speed-up or action. Player 1 must stay in Normal.
        var controller = game.Load("BattleRoyal_01", 2);
        var leader = controller.GetPlayerID(1);
        controller.FixLeaderDesignatePlayer(leader);
        var before = (leader.IsBarrierState, leader.invincibleItemSec, leader.speedUpSec, leader.crntAction);

        Assert.Equal(Success, game.Status(code));
        Assert.NotEqual(before, (leader.IsBarrierState, leader.invincibleItemSec, leader.speedUpSec, leader.crntAction));
        Assert.Equal(PlayerBase.EActionIndex.Normal, controller.GetPlayerID(0).crntAction);
    }
}
