/*
 * Crowd Control effect that gives Player 1 invincibility by passing zero-based index 0, with the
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
		ID = "GiveInvincibility",
		Name = "Give Invincibility - Player 1",
		Description = "Gives Invincibility to Player 1",
		Price = 10,
		Categories = new string[] { "Player 1"},
		Morality = Morality.Good
	)]
    class GiveInvincibilityPlayer1 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveInvincibilityBase.Apply(0, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating out of the trigger.
				Base.PrintError(ex, "GiveInvincibility", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
