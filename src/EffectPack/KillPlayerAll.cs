/*
 * Crowd Control effect that calls KillPlayerBase.Apply with index 0 and all set to true, so the
 * request covers every player. It is allowed in a level, outside bonus stages, battle mode and
 * level cutscenes. Exceptions are logged and returned as Retry.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "KillPlayerAll",
    Name = "Kill All Players",
    Description = "Kills all Players",
    Price = 500,
    Categories = ["All Players"],
    Morality = Morality.Evil
)]
internal class KillPlayerAll : MLCC_Effect
{
    public override bool CanBeRan()
    {
        return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InLevelCutscene;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            return KillPlayerBase.Apply(0, true);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "KillPlayerAll", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
