/*
 * Crowd Control effect that calls GiveSpeedShoesBase.Apply with index 0 and all set to true, so
 * the request covers every player. CanBeRan requires being in a level and outside the last story,
 * battle mode, special and bonus stages, warp game and epilogue. Exceptions are logged and
 * returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using UnityEngine;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "GiveSpeedShoesAll",
    Name = "Give Speed Shoes - All",
    Description = "Gives Speed Shoes to all Players",
    Price = 20,
    Categories = ["All Players"],
    Morality = Morality.Good
)]
internal class GiveSpeedShoesPlayerAll : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return GiveSpeedShoesBase.Apply(0, true);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "GiveSpeedShoesAll", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
