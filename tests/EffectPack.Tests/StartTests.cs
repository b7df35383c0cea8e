/*
 * Sends one GiveRing request with id 1 and checks that the answer carries that id and Success, and
 * that player 1 gained exactly one ring. A request naming the absent player 2 must be Retry.
 */
using EvveTix.CrowdControl;
using GameStandIn;

namespace EffectPack.Tests;

[Collection("game")]
public class StartTests(GameFixture game)
{
    [Fact]
    public void GiveRingRequestRunsOnTheMainThreadAndIsAnswered()
    {
        var controller = game.Load("Zone01_Act1", 1);
        var player = controller.GetPlayerID(0);
        int rings = player.GetRingCnt();

        game.SendRaw("{\"id\":1,\"code\":\"GiveRing\",\"type\":1}");
        var answer = game.Answer(1);

        Assert.Equal(1u, answer.GetProperty("id").GetUInt32());
        Assert.Equal((uint)EffectStatus.Success, answer.GetProperty("status").GetUInt32());
        Assert.Equal(rings + 1, player.GetRingCnt());
        Assert.Equal((uint)EffectStatus.Retry, game.Request("GiveRing2").GetProperty("status").GetUInt32());
    }
}
