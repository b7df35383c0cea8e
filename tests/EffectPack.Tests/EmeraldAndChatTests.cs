/*
 * Drives emerald and input effects through the shared GameFixture. Each test loads a fresh act,
 * sends requests by effect code, and checks the status that comes back and the game state the
 * effect changed. The emerald tests read and seed the disabled-emerald list through Spent, so that
 * list carries state from one request to the next. Timed button, stick and control effects are
 * started with Send. They are stopped with a type-2 request that reuses the same id, and end when
 * a Finished answer for that id arrives.
 */
using EffectPack;
using EvveTix.CrowdControl;
using GameStandIn;
using OriGmk;
using OriPlayer;
using Orion;
using UnityEngine;
using static arz.input.PlatformPad;
using static EvveTix.CrowdControl.EffectStatus;

namespace EffectPack.Tests;

/// <summary>
/// Emerald powers, super form and the chat plays.
/// </summary>
[Collection("game")]
public class EmeraldAndChatTests(GameFixture game)
{
    /// <summary>
    /// Evaluated on every access, so after a Load it reads whatever UIGameMain.Instance is current.
    /// The tests treat an emerald in this list as a power already used.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<PlayerBase.EEmerald> Spent => UIGameMain.Instance.chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList;

    [Fact]
    public void ToggleSuperTurnsSuperOnWithFiveRingsThenOffWithTheEmeraldsReset()
    {
        // Load steps past the act's first 2.1 seconds and clears the plug-in's lasting flags, so
        // the player starts with no effect applied.
        var player = game.Load().GetPlayerID(0);

        Assert.Equal(Success, game.Status("ToggleSuper"));
        Assert.True(player.IsSuper && Base.IsSuperP1);
        Assert.Equal(5, player.GetRingCnt());
        Assert.Equal(PlayerBase.EEmerald.White, player.startEmeraldCost);

        // Selecting Water before toggling off lets the test check that turning super off resets
        // the manual selection to ChaosEmeraldMax. The ring count stays at 5.
        player.ManualSelectedEmerald = PlayerBase.EEmerald.Water;
        Assert.Equal(Success, game.Status("ToggleSuper"));
        Assert.False(player.IsSuper);
        Assert.Equal(5, player.GetRingCnt());
        Assert.Equal(PlayerBase.EEmerald.ChaosEmeraldMax, player.ManualSelectedEmerald);
    }

    [Fact]
    public void ToggleSuperAllTogglesEveryPlayer()
    {
        // Two players are loaded so Assert.All covers more than the first player.
        var controller = game.Load("Zone01_Act1", 2);

        Assert.Equal(Success, game.Status("ToggleSuperAll"));
        Assert.All(controller.activePlayerList, player => Assert.True(player.IsSuper));
    }

    [Fact]
    public void ToggleSuperIsRefusedInAPixelFormAndWhileEmeraldsAreDisabled()
    {
        var controller = game.Load();
        ((PlayerMain2D)controller.GetPlayerID(0)).ChangePixelPlayer((GmkMorphZone.EMorphType)3);
        Assert.Equal(Unavailable, game.Status("ToggleSuper"));

        // A second Load replaces the pixel-form player, so only the forced emerald disable is in
        // play. That case is Retry, a refusal the app may try again.
        controller = game.Load();
        controller.isEmeraldForceDisable = true;
        Assert.Equal(Retry, game.Status("ToggleSuper"));
    }

    [Fact]
    public void EndEmeraldPowerEndsSuperThenTheActivePowerThenRetries()
    {
        var player = game.Load().GetPlayerID(0);
        // ChangeSuper takes its flag by ref, hence the local. The first EndEmeraldPower has to end
        // super before it touches any emerald power.
        bool on = true;
        player.ChangeSuper(ref on);

        Assert.Equal(Success, game.Status("EndEmeraldPower"));
        Assert.False(player.IsSuper);

        // A current emerald type plus a positive active time is how the test puts the player in a
        // running Water power. The second request ends it, and with nothing left to end the third
        // is Retry.
        player.crntEmeType = PlayerBase.EEmerald.Water;
        player.emeraldActiveSec = 5;
        Assert.Equal(Success, game.Status("EndEmeraldPower"));
        Assert.False(player.IsEmeraldStateExecution());
        Assert.Equal(Retry, game.Status("EndEmeraldPower"));
    }

    [Fact]
    public void DisableAvatarPowerTakesTheActivePowerFromThePlayer()
    {
        var player = game.Load().GetPlayerID(0);
        player.crntEmeType = PlayerBase.EEmerald.Avatar;
        player.emeraldActiveSec = 5;

        Assert.Equal(Success, game.Status("DisableAvatarPower"));
        Assert.False(player.IsEmeraldStateExecution());
        // Taking a power that is already running leaves Spent empty. When no power is running, as
        // in the next test, Avatar is recorded instead.
        Assert.Empty(Spent);
    }

    [Fact]
    public void DisableAvatarPowerMarksItUsedOnceAndNeedsAnEmerald()
    {
        var controller = game.Load();

        // With no power running, the effect marks Avatar used. A second request then finds it
        // spent and is Unavailable, until Avatar is the manual selection, when the effect succeeds
        // by clearing that selection.
        Assert.Equal(Success, game.Status("DisableAvatarPower"));
        Assert.Equal([PlayerBase.EEmerald.Avatar], Spent);
        Assert.Equal(Unavailable, game.Status("DisableAvatarPower"));
        controller.GetPlayerID(0).ManualSelectedEmerald = PlayerBase.EEmerald.Avatar;
        Assert.Equal(Success, game.Status("DisableAvatarPower"));
        Assert.Equal(PlayerBase.EEmerald.ChaosEmeraldMax, controller.GetPlayerID(0).ManualSelectedEmerald);

        controller = game.Load();
        // With zero emeralds collected there is no power to take, so the request is Unavailable.
        controller.emeraldNum = 0;
        Assert.Equal(Unavailable, game.Status("DisableAvatarPower"));
    }

    [Fact]
    public void DisableBulletPowerCancelsASelectionAndStillMarksItUsed()
    {
        var player = game.Load().GetPlayerID(0);
        player.ManualSelectedEmerald = PlayerBase.EEmerald.Bullet;
        // The effect resets the manual selection to ChaosEmeraldMax and the induction emerald to
        // StockMax, and still records Bullet in Spent.
        player.inductionEmerald = PlayerBase.EEmerald.Bullet;

        Assert.Equal(Success, game.Status("DisableBulletPower"));
        Assert.Equal(PlayerBase.EEmerald.ChaosEmeraldMax, player.ManualSelectedEmerald);
        Assert.Equal(PlayerBase.EEmerald.StockMax, player.InductionEmerald);
        Assert.Equal([PlayerBase.EEmerald.Bullet], Spent);
        // Bullet is already in Spent here, yet a manual Bullet selection still lets the request
        // succeed by cancelling it.
        player.ManualSelectedEmerald = PlayerBase.EEmerald.Bullet;
        Assert.Equal(Success, game.Status("DisableBulletPower"));
        Assert.Equal(PlayerBase.EEmerald.ChaosEmeraldMax, player.ManualSelectedEmerald);

        // One collected emerald, an empty Spent list and no selection leave Bullet Unavailable.
        GameSceneController.Instance.emeraldNum = 1;
        Spent.Clear();
        Assert.Equal(Unavailable, game.Status("DisableBulletPower"));
    }

    [Fact]
    public void RestoreEmeraldPowersReenablesAsManyAsWereCollected()
    {
        var controller = game.Load();
        Spent.Add(PlayerBase.EEmerald.Avatar);
        Spent.Add(PlayerBase.EEmerald.Bullet);
        // Worked case: two powers are spent and one emerald is collected, so one restore
        // re-enables only Avatar and leaves Bullet. Raising emeraldNum to 7 lets the next restore
        // clear the rest, and a third restore with nothing spent is Unavailable.
        controller.emeraldNum = 1;

        Assert.Equal(Success, game.Status("RestoreEmeraldPowers"));
        Assert.Equal([PlayerBase.EEmerald.Bullet], Spent);
        controller.emeraldNum = 7;
        Assert.Equal(Success, game.Status("RestoreEmeraldPowers"));
        Assert.Empty(Spent);
        Assert.Equal(Unavailable, game.Status("RestoreEmeraldPowers"));

        // With no emeralds collected, a spent power cannot be restored, so the request is
        // Unavailable even though Spent is not empty.
        controller.emeraldNum = 0;
        Spent.Add(PlayerBase.EEmerald.Avatar);
        Assert.Equal(Unavailable, game.Status("RestoreEmeraldPowers"));
    }

    [Fact]
    public void ToggleControlsFlipsTheInputAnywhere()
    {
        game.Load();
        // Switching to the Title scene shows that ToggleControls succeeds outside an act, unlike
        // the player effects.
        GameLoop.LoadScene("Title");

        Assert.Equal(Success, game.Status("ToggleControls"));
        Assert.True(Base.IsInputBlocked);
        Assert.Equal(Success, game.Status("ToggleControls"));
        Assert.False(Base.IsInputBlocked);
    }

    [Fact]
    public void UseWaterEmeraldPowerHoldsYForFourFramesWithWaterSelected()
    {
        var player = game.Load().GetPlayerID(0);
        var pad = player.inputPlyCtlr.playerPad.nowPad;
        // The water power is Unavailable while input is not blocked. Once Base.IsInputBlocked is
        // set, the same request is accepted.
        Assert.Equal(Unavailable, game.Status("UseWaterEmeraldPower"));
        Base.IsInputBlocked = true;

        Assert.Equal(Success, game.Status("UseWaterEmeraldPower"));
        Assert.Equal(PlayerBase.EEmerald.Water, player.CrntEmeType);
        // Y is checked three times with a frame stepped after each. One more frame after the loop
        // makes four, after which the pad reads NONE.
        for (int frame = 1; frame < 4; frame++)
        {
            Assert.Equal(Button.Y, pad.button);
            GameLoop.Frame();
        }
        GameLoop.Frame();
        Assert.Equal(Button.NONE, pad.button);
    }

    [Theory]
    [InlineData("UseAvatarEmeraldPower", PlayerBase.EEmerald.Avatar)]
    [InlineData("UseBulletEmeraldPower", PlayerBase.EEmerald.Bullet)]
    public void AnEmeraldAlreadyUsedIsUnavailable(string code, PlayerBase.EEmerald emerald)
    {
        game.Load();
        Base.IsInputBlocked = true;
        // Marking the emerald spent makes its power Unavailable, and clearing Spent makes the same
        // request succeed. The list alone decides between the two answers.
        Spent.Add(emerald);

        Assert.Equal(Unavailable, game.Status(code));
        Spent.Clear();
        Assert.Equal(Success, game.Status(code));
    }

    [Fact]
    public void PressAHoldsTheButtonUntilItFinishes()
    {
        var pad = game.Load().GetPlayerID(0).inputPlyCtlr.playerPad.nowPad;
        // A button press is also Unavailable until input is blocked.
        Assert.Equal(Unavailable, game.Status("ButtonPressA"));
        Base.IsInputBlocked = true;

        // Send is used instead of Status because the id is needed later to wait for the Finished
        // answer. The first answer reports 1000 in timeRemaining.
        uint id = game.Send("ButtonPressA");
        var answer = game.Answer(id);
        Assert.Equal((uint)Success, answer.GetProperty("status").GetUInt32());
        Assert.Equal(1000u, answer.GetProperty("timeRemaining").GetUInt32());
        Assert.Equal(Button.A, pad.button);

        // No stop is sent, so the press ends by itself. Afterwards the pad reads NUL, not the NONE
        // the water power leaves.
        game.Answer(id, Finished);
        Assert.Equal(Button.NUL, pad.button);
        // A results sequence makes a button press Unavailable.
        GameSceneController.Instance.isResultSequence = true;
        Assert.Equal(Unavailable, game.Status("ButtonPressA"));
    }

    [Fact]
    public void OverlappingPressesReleaseOnlyWhenTheLastStops()
    {
        var pad = game.Load().GetPlayerID(0).inputPlyCtlr.playerPad.nowPad;
        Base.IsInputBlocked = true;

        // B and then X are pressed under separate ids. Stopping B with a type-2 request on the
        // first id leaves X on the pad, and only stopping X as well returns the pad to NUL.
        uint first = game.Send("ButtonPressB");
        game.Answer(first);
        uint second = game.Send("ButtonPressX");
        game.Answer(second);
        game.Send("ButtonPressB", 2, first);
        game.Answer(first, Finished);
        Assert.Equal(Button.X, pad.button);
        game.Send("ButtonPressX", 2, second);
        game.Answer(second, Finished);
        Assert.Equal(Button.NUL, pad.button);
    }

    [Theory]
    [InlineData("MoveUp", 0, 1)]
    [InlineData("MoveDown", 0, -1)]
    [InlineData("MoveLeft", -1, 0)]
    [InlineData("MoveRight", 1, 0)]
    public void MoveWritesTheStickUntilStopped(string code, float x, float y)
    {
        var pad = game.Load().GetPlayerID(0).inputPlyCtlr.playerPad.nowPad;
        Base.IsInputBlocked = true;

        // Each direction writes a unit vector to analogL; MoveLeft, for example, gives (-1, 0).
        // The answer reports 3000 in timeRemaining, against 1000 for a button press.
        uint id = game.Send(code);
        Assert.Equal(3000u, game.Answer(id).GetProperty("timeRemaining").GetUInt32());
        Assert.Equal(new Vector2(x, y), pad.analogL);
        // A type-2 stop with the same id, followed by the Finished answer, returns the stick to
        // zero.
        game.Send(code, 2, id);
        game.Answer(id, Finished);
        Assert.Equal(Vector2.zero, pad.analogL);
    }

    [Fact]
    public void DisableControlsBlocksInputOnceUntilItEnds()
    {
        var pad = game.Load().GetPlayerID(0).inputPlyCtlr.playerPad.nowPad;
        // The stick is preset to the right so the test can see DisableControls clear it to zero
        // when it starts.
        pad.analogL = Vector2.right;

        uint id = game.Send("DisableControls");
        Assert.Equal(3000u, game.Answer(id).GetProperty("timeRemaining").GetUInt32());
        Assert.True(Base.IsInputBlocked);
        Assert.Equal(Vector2.zero, pad.analogL);
        // While one DisableControls runs, another request is Retry, so it applies only once at a
        // time.
        Assert.Equal(Retry, game.Status("DisableControls"));

        // No stop is sent, because the effect must end on its own. The wait is allowed 400 frames
        // instead of the default 200, and afterwards input is unblocked.
        game.Answer(id, Finished, 400);
        Assert.False(Base.IsInputBlocked);
    }
}
