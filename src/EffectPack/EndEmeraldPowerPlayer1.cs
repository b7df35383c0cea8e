/*
 * Declares three Crowd Control effects that end the active Emerald power on Player 1, 2 or 3. Each
 * calls EndEmeraldPowerBase.Apply with player index 0, 1 or 2 and all left false. All three use
 * the same CanBeRan gate. Each catches any exception from Apply, logs it under its own effect ID
 * and returns Retry. Apart from that, Apply's result is returned unchanged.
 */
using System;
using Moon;
using arz.input;
using EvveTix.CrowdControl;
using BepInEx_CrowdControl.Effects.Data;
using BepInEx_CrowdControl.Effects;
using Orion;
using UnityEngine;
using OriUnit;
using OriColli;
using OriPlayer;
using static OriPlayer.PlayerBase;
using System.Text.Json;

namespace EffectPack
{
    [MLCC_EffectData(
        ID = "EndEmeraldPower",
        Name = "End Active Emerald Power - Player 1",
        Description = "Ends the currently active Emerald Power on Player 1",
        Price = 10,
        Categories = ["Player 1"],
        Morality = EvveTix.CrowdControl.Legacy.Morality.Evil)]
    class EndEmeraldPowerPlayer1 : MLCC_Effect
    {
        public override bool CanBeRan() {
            // Battle mode is excluded here, so Apply's leader-player branch is reached from these
            // effects only if Base.InBattleMode changes between this check and the trigger.
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }

        // Main effect logic
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance) {
            try
            {
                // Called with no arguments, which means index 0 and all false: Player 1 alone.
                return EndEmeraldPowerBase.Apply();
            }
            catch (Exception e)
            {
                Base.PrintError(e, "EndEmeraldPower", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "EndEmeraldPower2",
        Name = "End Active Emerald Power - Player 2",
        Description = "Ends the currently active Emerald Power on Player 2",
        Price = 10,
        Categories = ["Player 2"],
        Morality = EvveTix.CrowdControl.Legacy.Morality.Evil)]
    class EndEmeraldPowerPlayer2 : MLCC_Effect {
        public override bool CanBeRan() {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }


        // Main effect logic
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 is Player 2.
                return EndEmeraldPowerBase.Apply(1);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "EndEmeraldPower2", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
        ID = "EndEmeraldPower3",
        Name = "End Active Emerald Power - Player 3",
        Description = "Ends the currently active Emerald Power on Player 3",
        Price = 10,
        Categories = ["Player 3"],
        Morality = EvveTix.CrowdControl.Legacy.Morality.Evil)]
    class EndEmeraldPowerPlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }


        // Main effect logic
        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 2 is Player 3.
                return EndEmeraldPowerBase.Apply(2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "EndEmeraldPower3", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }
}
