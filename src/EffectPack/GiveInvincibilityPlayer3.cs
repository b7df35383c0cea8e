/*
 * Crowd Control effect that gives Player 3 invincibility by passing zero-based index 2, with the
 * all flag off, to GiveInvincibilityBase.Apply when CanBeRan allows.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData
	(
		ID = "GiveInvincibility3",
		Name = "Give Invincibility - Player 3",
		Description = "Gives Invincibility to Player 3",
		Price = 10,
		Categories = new string[] { "Player 3"},
		Morality = Morality.Good
	)]
    class GiveInvincibilityPlayer3 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveInvincibilityBase.Apply(2, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating out of the trigger.
				Base.PrintError(ex, "GiveInvincibility3", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
