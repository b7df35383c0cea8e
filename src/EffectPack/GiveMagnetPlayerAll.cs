/*
 * Crowd Control effect that gives every player a magnet through GiveMagnetBase.Apply(0, true); the
 * index is ignored with the all flag set, and one player succeeding makes the whole effect
 * Success.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData
	(
		ID = "GiveMagnetAll",
		Name = "Give Magnet - All",
		Description = "Gives Magnet to all Players",
		Price = 20,
		Categories = new string[] { "All Players"},
		Morality = Morality.Good
	)]
    class GiveMagnetPlayerAll : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveMagnetBase.Apply(0, true);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating.
				Base.PrintError(ex, "GiveMagnetAll", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
