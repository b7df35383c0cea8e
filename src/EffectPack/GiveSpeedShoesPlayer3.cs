/*
 * Crowd Control effect that passes index 2 (Player 3) and all set to false to
 * GiveSpeedShoesBase.Apply. CanBeRan requires being in a level and outside the last story, battle
 * mode, special and bonus stages, warp game and epilogue. Exceptions are logged under
 * GiveSpeedShoes3 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "GiveSpeedShoes3",
    Name = "Give Speed Shoes - Player 3",
    Description = "Gives Speed Shoes to Player 3",
    Price = 10,
    Categories = ["Player 3"],
    Morality = Morality.Good
)]
internal class GiveSpeedShoesPlayer3 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return GiveSpeedShoesBase.Apply(2, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "GiveSpeedShoes3", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
