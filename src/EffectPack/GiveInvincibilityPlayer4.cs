/*
 * Crowd Control effect that gives Player 4 invincibility by passing zero-based index 3, with the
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
		ID = "GiveInvincibility4",
		Name = "Give Invincibility - Player 4",
		Description = "Gives Invincibility to Player 4",
		Price = 10,
		Categories = new string[] { "Player 4"},
		Morality = Morality.Good
	)]
    class GiveInvincibilityPlayer4 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveInvincibilityBase.Apply(3, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating out of the trigger.
				Base.PrintError(ex, "GiveInvincibility4", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
