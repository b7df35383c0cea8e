/*
 * Crowd Control effect that calls KillPlayerBase.Apply with index 2 (Player 3) and all set to
 * false. It is allowed in a level, outside bonus stages, battle mode and level cutscenes.
 * Exceptions are logged under KillPlayer3 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "KillPlayer3",
    Name = "Kill Player 3",
    Description = "Kills Player 3",
    Price = 350,
    Categories = ["Player 3"],
    Morality = Morality.Evil
)]
internal class KillPlayer3 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InLevelCutscene;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return KillPlayerBase.Apply(2, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "KillPlayer3", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
