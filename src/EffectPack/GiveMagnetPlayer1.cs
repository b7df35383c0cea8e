/*
 * Crowd Control effect that gives Player 1 a magnet by passing zero-based index 0, with the all
 * flag off, to GiveMagnetBase.Apply when CanBeRan allows.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData
	(
		ID = "GiveMagnet",
		Name = "Give Magnet - Player 1",
		Description = "Gives Magnet to Player 1",
		Price = 10,
		Categories = new string[] { "Player 1"},
		Morality = Morality.Good
	)]
    class GiveMagnetPlayer1 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return GiveMagnetBase.Apply(0, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged with this effect's ID and returned as Retry instead of
				// propagating.
				Base.PrintError(ex, "GiveMagnet", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
