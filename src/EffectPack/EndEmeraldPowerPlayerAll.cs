/*
 * Crowd Control effect for every player that calls EndEmeraldPowerBase.Apply with index 0 and the
 * all flag set, once CanBeRan finds a normal level outside the excluded modes.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
	[MLCC_EffectData
	(
		ID = "EndEmeraldPowerAll",
		Name = "End Active Emerald Power - All",
		Description = "Ends the currently active Emerald Power on all Players",
		Price = 20,
		Categories = new string[] { "All Players"},
		Morality = Morality.Evil
	)]
    class EndEmeraldPowerPlayerAll : MLCC_Effect
    {
		public override bool CanBeRan()
		{
			return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
		}

		public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
		{
			try
			{
				return EndEmeraldPowerBase.Apply(0, true);
			}
			catch (System.Exception ex)
			{
				// Exceptions are logged under the "EndEmeraldPowerAll" ID and become Retry, so
				// they do not escape OnTriggerEffect.
				Base.PrintError(ex, "EndEmeraldPowerAll", "OnTriggerEffect");
				return EffectResult.Retry;
			}
		}
	}
}
