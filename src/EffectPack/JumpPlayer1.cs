/*
 * Crowd Control effect that asks JumpBase.Apply to make Player 1 (index 0) jump. CanBeRan only
 * checks the broad game mode; JumpBase makes the finer state checks. Exceptions are logged and
 * returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "Jump",
    Name = "Jump - Player 1",
    Description = "Makes Player 1 jump",
    Price = 1,
    Categories = ["Chat Plays"],
    Morality = Morality.Good
)]
internal class JumpPlayer1 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        // Battle mode is allowed here; in battle mode JumpBase targets the leader player instead
        // of Player 1.
        return Base.InLevel && !Base.InEpilogue && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return JumpBase.Apply(0, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "Jump", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
