/*
 * Crowd Control effect that gives Player 2 invincibility by passing zero-based index 1, with the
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
		ID = "GiveInvincibility2",
		Name = "Give Invincibility - Player 2",
		Description = "Gives Invincibility to Player 2",
		Price = 10,
		Categories = new string[] { "Player 2"},
		Morality = Morality.Good
	)]
    class GiveInvincibilityPlayer2 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveInvincibilityBase.Apply(1, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating out of the trigger.
				Base.PrintError(ex, "GiveInvincibility2", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
