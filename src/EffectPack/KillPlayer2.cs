/*
 * Crowd Control effect that calls KillPlayerBase.Apply with index 1 (Player 2) and all set to
 * false. It is allowed in a level, outside bonus stages, battle mode and level cutscenes.
 * Exceptions are logged under KillPlayer2 and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "KillPlayer2",
    Name = "Kill Player 2",
    Description = "Kills Player 2",
    Price = 350,
    Categories = ["Player 2"],
    Morality = Morality.Evil
)]
internal class KillPlayer2 : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InLevelCutscene;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return KillPlayerBase.Apply(1, false);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "KillPlayer2", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
