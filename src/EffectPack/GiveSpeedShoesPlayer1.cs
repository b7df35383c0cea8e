/*
 * Crowd Control effect that passes Player 1's request to GiveSpeedShoesBase.Apply with index 0 and
 * all set to false. CanBeRan limits it to normal in-level play. Any exception is logged under the
 * effect ID and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using UnityEngine;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "GiveSpeedShoes",
    Name = "Give Speed Shoes - Player 1",
    Description = "Gives Speed Shoes to Player 1",
    Price = 10,
    Categories = ["Player 1"],
    Morality = Morality.Good
)]
internal class GiveSpeedShoesPlayer1 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        // Battle mode is not excluded here, unlike the Player 2–4 and All variants, so Player 1
        // can get the effect during battle mode.
        return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return GiveSpeedShoesBase.Apply(0, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "GiveSpeedShoes", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
