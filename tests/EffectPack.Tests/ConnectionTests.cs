/*
 * Tests of request handling over the fixture's connection and of the menu states sent for effects,
 * plus a plain class for the client's data helpers. game.Request and game.Status send one effect
 * request and read its answer, SendRaw sends text as it is, and Receive pops the next message, or
 * null when none is waiting. MenuStates runs frames and collects the EffectStatus messages sent
 * for one code. Several tests call it once and drop the result, which flushes earlier menu updates
 * so the next call sees only the changes. DataHelperTests has no collection attribute and builds
 * its objects without the game.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using EffectPack;
using EvveTix.CrowdControl;
using GameStandIn;
using OriEvent;
using OriGmk;
using OriPlayer;
using Orion;
using UnityEngine;
using static EvveTix.CrowdControl.EffectStatus;

namespace EffectPack.Tests;

/// <summary>
/// Request handling over the connection, and the menu states.
/// </summary>
[Collection("game")]
public class ConnectionTests(GameFixture game)
{
    /// <summary>
    /// The menu states sent for the effect while the frames run.
    /// </summary>
    private List<EffectStatus> MenuStates(string code, int frames = 12)
    {
        // In arrival order: an empty list means no status was sent for the code during the frames,
        // which tests use to show that a state did not change.
        var states = new List<EffectStatus>();
        for (int i = 0; i < frames; i++)
        {
            GameLoop.Frame();
            // Drains every waiting message after each frame, then keeps only status messages whose
            // code matches.
            while (game.Receive() is { } message)
            {
                if (message.GetProperty("type").GetUInt32() == (uint)ResponseType.EffectStatus && message.GetProperty("code").GetString() == code)
                    states.Add((EffectStatus)message.GetProperty("status").GetUInt32());
            }
        }
        return states;
    }

    [Fact]
    public void AnUnknownEffectIsAnsweredUnavailable()
    {
        // An unknown code is answered Unavailable and the answer echoes the code back.
        var answer = game.Request("NoSuchEffect");

        Assert.Equal((uint)Unavailable, answer.GetProperty("status").GetUInt32());
        Assert.Equal("NoSuchEffect", answer.GetProperty("code").GetString());
    }

    [Fact]
    public void AKeepAliveIsAnswered()
    {
        // Drained first so that an older message is not taken as the answer; Receive is then
        // polled up to 40 times because the keep-alive reply comes back asynchronously.
        game.Drain();
        game.SendRaw("{\"id\":0,\"type\":255}");

        JsonElement? answer = null;
        for (int i = 0; i < 40 && answer is null; i++)
            answer = game.Receive();
        Assert.Equal((uint)ResponseType.KeepAlive, answer.Value.GetProperty("type").GetUInt32());
    }

    [Fact]
    public void AMalformedRequestIsSkippedAndTheConnectionStays()
    {
        game.Load();
        // A valid request after the bad text still succeeds, which shows the connection survived.
        game.SendRaw("{not json");

        Assert.Equal(Success, game.Status("GiveRing"));
    }

    [Fact]
    public void AnEffectThatCannotRunIsRetriedWithoutTriggering()
    {
        var player = game.Load().GetPlayerID(0);
        GameLoop.LoadScene("BonusStage_01");

        // A Retry answer here must not trigger the effect: the ring count stays 0, and in the
        // second case input stays unblocked.
        Assert.Equal(Retry, game.Status("GiveRing"));
        Assert.Equal(0, player.GetRingCnt());

        game.Load();
        new GameObject().AddComponent<EventTimelineSkipper>().PushEnvironment();
        Assert.Equal(Retry, game.Status("DisableControls"));
        Assert.False(Base.IsInputBlocked);
    }

    [Fact]
    public void AQueuedActionThatThrowsRunsAgainOnTheNextFrame()
    {
        int runs = 0;
        // The queue is locked while enqueuing, as for any shared access to it.
        lock (CrowdControl.ActionQueue)
        {
            CrowdControl.ActionQueue.Enqueue(() =>
            {
                // Throws on the first run only; the test expects it to run again on the next frame
                // and then not at all (runs stays at 2).
                if (++runs == 1)
                    throw new InvalidOperationException("not yet");
            });
        }

        GameLoop.Frame();
        Assert.Equal(1, runs);
        GameLoop.Frame();
        Assert.Equal(2, runs);
        GameLoop.Frame();
        Assert.Equal(2, runs);
    }

    [Fact]
    public void ThePlugInReconnectsAndRunsOnConnectedEachTime()
    {
        game.Load();
        // Nulling Effects and seeing it refilled with one entry per registered effect after the
        // reconnect proves OnConnected ran again.
        Base.Effects = null;

        game.App.Close();
        game.Accept();

        Assert.Equal(CrowdControl.instance.effectsByID.Count, Base.Effects.Length);
        Assert.Equal(Success, game.Status("GiveRing"));
    }

    [Fact]
    public void AReconnectInABattleStageSendsNotVisibleAgain()
    {
        game.Load();
        GameLoop.LoadScene("BattleRoyal_01", 2);
        MenuStates("ChangeCharacterAmy");

        game.App.Close();
        game.Accept();

        // After the reconnect, NotVisible is sent once more, even though the menu state did not
        // change since the earlier flush.
        Assert.Equal([NotVisible], MenuStates("ChangeCharacterAmy"));
    }

    [Fact]
    public void ATimedEffectEndsWhileTheAppIsAway()
    {
        game.Load();
        Assert.Equal(Success, game.Status("DisableControls"));

        game.CloseApp();
        // Up to 80 steps of 50 ms (about 4 s) for the timed block to end while no app is
        // connected; the flag is read before Accept so the reconnect cannot be what clears it.
        for (int i = 0; i < 80 && Base.IsInputBlocked; i++)
        {
            Thread.Sleep(50);
            GameLoop.Frame();
        }
        bool blocked = Base.IsInputBlocked;
        game.Accept();

        Assert.False(blocked);
    }

    [Fact]
    public void TheAmyMenuEntryHidesInBattleModeAndShowsAgainInALevel()
    {
        game.Load();
        MenuStates("ChangeCharacterAmy");

        GameLoop.LoadScene("BattleRoyal_01", 2);
        Assert.Equal([NotVisible], MenuStates("ChangeCharacterAmy"));
        GameLoop.LoadScene("Title");
        GameLoop.LoadScene("Zone01_Act1");
        // Title then a level sends Visible once, so Title itself sends nothing for this entry, as
        // the last test below also shows.
        Assert.Equal([Visible], MenuStates("ChangeCharacterAmy"));
    }

    [Fact]
    public void TheAmyMenuEntryIsGreyedOutWhileTheChangeIsOnlyBlockedForNow()
    {
        var controller = game.Load();
        MenuStates("ChangeCharacterAmy");

        ((PlayerMain2D)controller.GetPlayerID(0)).ChangePixelPlayer((GmkMorphZone.EMorphType)3);
        // Temporary blocks such as pixel form, a warp game or a finished level grey the entry out
        // with NotSelectable instead of hiding it; leaving the block sends Visible again.
        Assert.Equal([NotSelectable], MenuStates("ChangeCharacterAmy"));
        GameLoop.LoadScene("Zone01_Act1");
        Assert.Equal([Visible], MenuStates("ChangeCharacterAmy"));
        GameLoop.LoadScene("MiniGame01");
        Assert.Equal([NotSelectable], MenuStates("ChangeCharacterAmy"));
        GameLoop.UnloadSideStage("MiniGame01");
        Assert.Equal([Visible], MenuStates("ChangeCharacterAmy"));
        GameSceneController.Instance.SystemLimit_Goal();
        Assert.Equal([NotSelectable], MenuStates("ChangeCharacterAmy"));
        GameLoop.LoadScene("Title");
        Assert.Empty(MenuStates("ChangeCharacterAmy"));
    }

    [Fact]
    public void TheRushModSceneKeepsTheAmyMenuEntryHidden()
    {
        game.Load();
        MenuStates("ChangeCharacterAmy");

        GameLoop.LoadScene("RushAdventure");
        Assert.Equal([NotVisible], MenuStates("ChangeCharacterAmy"));
        GameLoop.LoadScene("Zone01_Act1");
        // Loading a level sends nothing because the mod flag stays set; clearing it by hand lets
        // Visible go out.
        Assert.Empty(MenuStates("ChangeCharacterAmy"));
        Base.IsSonicRushModDetected = false;
        Assert.Equal([Visible], MenuStates("ChangeCharacterAmy"));
    }
}

/// <summary>
/// The client's data helpers.
/// </summary>
public class DataHelperTests
{
    [Fact]
    public void ABidWarChangesItsWinnerOnlyOnAHigherBidFromAnother()
    {
        // PlaceBid returns true only when the winner changes: an equal bid from B fails, A's raise
        // to 7 returns false but raises HighestBid, and bids of 0 or 1 change nothing, until B's 8
        // wins.
        var bids = new CCBidWarLibrary();

        Assert.True(bids.PlaceBid("A", 5));
        Assert.False(bids.PlaceBid("B", 5));
        Assert.False(bids.PlaceBid("A", 7));
        Assert.Equal(7u, bids.HighestBid);
        Assert.False(bids.PlaceBid("B", 0));
        Assert.False(bids.PlaceBid("A", 1));
        Assert.Equal(("A", 7u), (bids.CurrentWinner, bids.HighestBid));
        Assert.True(bids.PlaceBid("B", 8));
    }

    [Fact]
    public void AParameterOptionIdIsItsParentAndItsLowerCaseName()
    {
        // Worked: the parent "spawn" plus "Big Fish!" lower-cased with the space and the '!'
        // dropped gives "spawn_bigfish"; Name keeps the original text.
        var option = new ParameterOption("Big Fish!", "spawn");

        Assert.Equal("spawn_bigfish", option.ID);
        Assert.Equal("Big Fish!", option.Name);
    }

    [Fact]
    public void ALoginTokenPayloadIsDecodedWithItsPadding()
    {
        // The '=' padding is trimmed from the payload so the test checks that DecodeToken adds it
        // back; a token with no dot has no payload part and throws.
        string payload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"sub\":\"ab\"}")).TrimEnd('=');
        var login = new JSONLoginSuccess { m_token = $"head.{payload}.sig" };

        Assert.Equal("{\"sub\":\"ab\"}", login.DecodeToken());
        Assert.Throws<IndexOutOfRangeException>(() => new JSONLoginSuccess { m_token = "nodot" }.DecodeToken());
    }

    [Fact]
    public void AUrlSafeLoginTokenPayloadIsDecoded()
    {
        // The payload holds '-', the URL-safe form of '+', which DecodeToken has to accept.
        Assert.Equal("{\"n\":\"??>\"}", new JSONLoginSuccess { m_token = "h.eyJuIjoiPz8-In0.s" }.DecodeToken());
    }

    [Fact]
    public void EffectOverridesCarryOneEntryForTheGamePack()
    {
        // IncludeFields is needed because these messages carry their data in fields; each one has
        // to name the game pack and hold exactly one "game" override for the effect, with its own
        // property.
        var options = new JsonSerializerOptions { IncludeFields = true };
        object[] messages = [new JSONEffectChangePrice("GiveRing", 5), new JSONEffectChangeSessionMax("GiveRing", 3), new JSONEffectChangeNonPoolable("GiveRing", true)];
        string[] names = ["price", "sessionMax", "unpoolable"];

        for (int i = 0; i < messages.Length; i++)
        {
            var json = JsonDocument.Parse(JsonSerializer.Serialize(messages[i], options)).RootElement;
            Assert.Equal(CrowdControl.GameKey, json.GetProperty("gamePackID").GetString());
            var entry = Assert.Single(json.GetProperty("effectOverrides").EnumerateArray());
            Assert.Equal("GiveRing", entry.GetProperty("effectID").GetString());
            Assert.Equal("game", entry.GetProperty("type").GetString());
            Assert.True(entry.TryGetProperty(names[i], out _));
        }
    }
}
