/*
 * Player 1 swap effect that calls ChangeCharacterBase.Apply with the constant 4 once the level
 * gate allows, and logs any exception before answering Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(ID = "ChangeCharacterTrip", Name = "Change To Trip", Description = "Changes Player 1 to Trip", Price = 10, Categories = ["Player 1"], Morality = Morality.Neutral)]
    class ChangeCharacterTrip : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Battle mode is refused here, whereas the Player 1 damage gate in this pack admits
            // it; every other listed flag must also be false.
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // The argument 4 selects this character.
                return ChangeCharacterBase.Apply(4);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(ChangeCharacterTrip), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }
}
