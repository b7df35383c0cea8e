/*
 * Crowd Control effect that ends Player 4's active Emerald Power by passing zero-based index 3,
 * with the all flag off, to EndEmeraldPowerBase.Apply once CanBeRan allows it.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData
	(
		ID = "EndEmeraldPower4",
		Name = "End Active Emerald Power - Player 4",
		Description = "Ends the currently active Emerald Power on Player 4",
		Price = 10,
		Categories = new string[] { "Player 4"},
		Morality = Morality.Evil
	)]
    class EndEmeraldPowerPlayer4 : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return EndEmeraldPowerBase.Apply(3, false);
			}
			catch (System.Exception ex)
			{
				// Any exception is logged under this effect's ID and reported as Retry rather than
				// escaping the trigger.
				Base.PrintError(ex, "EndEmeraldPower4", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
