/*
 * Crowd Control effect that passes index 1 (Player 2) and all set to false to
 * GiveSpeedShoesBase.Apply. CanBeRan requires being in a level and outside the last story, battle
 * mode, special and bonus stages, warp game and epilogue. Exceptions are logged under
 * GiveSpeedShoes2 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "GiveSpeedShoes2",
    Name = "Give Speed Shoes - Player 2",
    Description = "Gives Speed Shoes to Player 2",
    Price = 10,
    Categories = ["Player 2"],
    Morality = Morality.Good
)]
internal class GiveSpeedShoesPlayer2 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return GiveSpeedShoesBase.Apply(1, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "GiveSpeedShoes2", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
