/*
 * Crowd Control effect that passes index 3 (Player 4) and all set to false to
 * GiveSpeedShoesBase.Apply. CanBeRan requires being in a level and outside the last story, battle
 * mode, special and bonus stages, warp game and epilogue. Exceptions are logged under
 * GiveSpeedShoes4 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "GiveSpeedShoes4",
    Name = "Give Speed Shoes - Player 4",
    Description = "Gives Speed Shoes to Player 4",
    Price = 10,
    Categories = ["Player 4"],
    Morality = Morality.Good
)]
internal class GiveSpeedShoesPlayer4 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return GiveSpeedShoesBase.Apply(3, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "GiveSpeedShoes4", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
