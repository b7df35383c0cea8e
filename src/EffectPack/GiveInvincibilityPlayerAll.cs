/*
 * Crowd Control effect that gives every player invincibility through
 * GiveInvincibilityBase.Apply(0, true); with the all flag set the index is ignored, and success on
 * any one player makes the whole effect Success.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData
	(
		ID = "GiveInvincibilityAll",
		Name = "Give Invincibility - All",
		Description = "Gives Invincibility to all Players",
		Price = 20,
		Categories = new string[] { "All Players"},
		Morality = Morality.Good
	)]
    class GiveInvincibilityPlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveInvincibilityBase.Apply(0, true);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating.
				Base.PrintError(ex, "GiveInvincibilityAll", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
