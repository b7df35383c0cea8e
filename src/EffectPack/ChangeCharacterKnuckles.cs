/*
 * Player 1 character-swap effect: when its level gate allows, it hands the constant 2 to the
 * shared ChangeCharacterBase.Apply and passes back that result, turning any thrown exception into
 * a logged Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(ID = "ChangeCharacterKnuckles", Name = "Change To Knuckles", Description = "Changes Player 1 to Knuckles", Price = 10, Categories = ["Player 1"], Morality = Morality.Neutral)]
    class ChangeCharacterKnuckles : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // InLevel must be true and every listed mode flag must be false; any one of those
            // flags blocks the effect.
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return ChangeCharacterBase.Apply(2);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(ChangeCharacterKnuckles), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }
}
