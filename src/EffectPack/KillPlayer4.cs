/*
 * Crowd Control effect that calls KillPlayerBase.Apply with index 3 (Player 4) and all set to
 * false. It is allowed in a level, outside bonus stages, battle mode and level cutscenes.
 * Exceptions are logged under KillPlayer4 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "KillPlayer4",
    Name = "Kill Player 4",
    Description = "Kills Player 4",
    Price = 350,
    Categories = ["Player 4"],
    Morality = Morality.Evil
)]
internal class KillPlayer4 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InLevelCutscene;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return KillPlayerBase.Apply(3, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "KillPlayer4", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
