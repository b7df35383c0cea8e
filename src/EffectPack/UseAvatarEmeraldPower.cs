/*
 * Triggers emerald powers as two Crowd Control effects that call UseEmeraldPowerBase.Apply,
 * passing emeraldPower 1 for Avatar and 2 for Bullet. Both share the level gate used by the Super
 * toggle effects and report any exception as a logged Retry.
 */
using System;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(
    ID = "UseAvatarEmeraldPower",
    Name = "Use Avatar Emerald Power",
    Description = "Activates Avatar Emerald Power",
    Price = 1,
    Categories = ["Chat Plays"],
    Morality = Morality.Good)]

    internal class UseAvatarEmeraldPower : MLCC_Effect
    {
        /// <summary>
        /// A run is allowed only inside a level and outside the last story, battle mode, special
        /// and bonus stages, the warp game and the epilogue.
        /// </summary>
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Only this emeraldPower argument differs from the Bullet effect below.
                return UseEmeraldPowerBase.Apply(emeraldPower: 1);
            }
            catch (Exception e)
            {
                // Exceptions are logged under this effect's name and method, and the effect is
                // reported as Retry.
                Base.PrintError(e, "UseAvatarEmeraldPower", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(
    ID = "UseBulletEmeraldPower",
    Name = "Use Bullet Emerald Power",
    Description = "Activates Bullet Emerald Power",
    Price = 1,
    Categories = ["Chat Plays"],
    Morality = Morality.Good)]

    internal class UseBulletEmeraldPower : MLCC_Effect
    {
        public override bool CanBeRan() =>
            Base.InLevel &&
            !Base.InLastStory &&
            !Base.InBattleMode &&
            !Base.InSpecialStage &&
            !Base.InBonusStage &&
            !Base.InWarpGame &&
            !Base.InEpilogue;

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // This passes 2 where the Avatar effect passes 1, and the gate and error handling
                // are otherwise the same.
                return UseEmeraldPowerBase.Apply(emeraldPower: 2);
            }
            catch (Exception e)
            {
                Base.PrintError(e, "UseBulletEmeraldPower", "OnTriggerEffect");
                return EffectResult.Retry;
            }
        }
    }
}
