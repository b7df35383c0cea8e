/*
 * A Crowd Control effect that changes Player 1's character by passing 3 to
 * ChangeCharacterBase.Apply. UpdateMenuState keeps the menu entry in step with the game. From a
 * shown state it hides the effect or makes it unselectable and tells Crowd Control. From a hidden
 * state it shows the effect again once CanBeRan and the extra checks pass.
 */
using System;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_EffectData(
    ID = "ChangeCharacterAmy", 
    Name = "Change To Amy",
    Description = "Changes Player 1 to Amy",
    Price = 10, 
    Categories = new[] {"Player 1"},
    Morality = Morality.Neutral
)]
internal class ChangeCharacterAmy : MLCC_Effect
{
    public override bool CanBeRan() => Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    public override void UpdateMenuState()
    {
        switch (CurrentMenuState)
        {
            case EffectStatus.Visible:
            case EffectStatus.Selectable:
                // These modes, and the detected mod, hide the entry entirely rather than just
                // disabling it.
                if (Base.InBattleMode || Base.InBonusStage || Base.InLastStory || Base.InSpecialStage || Base.IsSonicRushModDetected)
                {
                    // The status is sent first and then recorded, so the next call compares
                    // against what Crowd Control was last told.
                    CrowdControl.instance.SendJSON(new JSONProgramSend(DataAttribute.ID, 0, ResponseType.EffectStatus, EffectStatus.NotVisible));
                    CurrentMenuState = EffectStatus.NotVisible;
                }
                else if (!Base.InLevel || Base.InCyberPixelP1 || Base.IsLevelCompleted || Base.InWarpGame) //Additional checks to make "Selectable" false
                {
                    CrowdControl.instance.SendJSON(new JSONProgramSend(DataAttribute.ID, 0, ResponseType.EffectStatus, EffectStatus.NotSelectable));
                    CurrentMenuState = EffectStatus.NotSelectable;
                }
                break;
            case EffectStatus.NotVisible:
            case EffectStatus.NotSelectable:
            {
                // The detected mod, a pixel form and the goal keep the effect hidden even when
                // CanBeRan passes.
                if (CanBeRan() && !Base.IsSonicRushModDetected && !Base.InCyberPixelP1 && !Base.IsLevelCompleted)
                {
                    CrowdControl.instance.SendJSON(new JSONProgramSend(DataAttribute.ID, 0, ResponseType.EffectStatus, EffectStatus.Visible));
                    CurrentMenuState = EffectStatus.Visible;
                }
                break;
            }
        }
    }
    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
        try
        {
            // Any exception from the shared change is logged and becomes Retry.
            return ChangeCharacterBase.Apply(3);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "ChangeCharacterAmy", "OnTriggerEffect");
            return EffectResult.Retry;
        }
    }
}
