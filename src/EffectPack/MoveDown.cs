/*
 * Defines four timed Chat Plays effects (down, left, right, up) that differ only in the direction
 * code they pass to MoveDirectionBase.Apply: down 4, left 2, right 1 and up 3. OnStart checks
 * ShouldRun and then moves Player 1 through the default playerID of 0. Exceptions are logged
 * through Base.PrintError and give Retry. OnStop decrements the shared Base.ActiveMovementEffects
 * counter and zeroes Player 1's left stick only once the counter reaches zero or below. This keeps
 * the stick held while any overlapping movement effect is still running.
 */
using System;

using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Orion;
using OriPlayer;
using UnityEngine;

namespace EffectPack
{
    [MLCC_TimedEffectData(ID = "MoveDown", Name = "Move Down - Player 1", Description = "Simulates left-stick down input on Player 1", Duration = 3, Price = 1, Categories = new[] { "Chat Plays" }, Morality = Morality.Good)]
    internal class MoveDownPlayer1 : MLCC_TimedEffect
    {
        // Allowed only inside a level and outside the epilogue and level cutscenes.
        public override bool ShouldRun()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
        }

        public override EffectResult OnStart(CCEffectInstance effectInstance)
        {
            try
            {
                // ShouldRun is checked again here so that a state change after scheduling gives
                // Unavailable instead of moving the player.
                if (ShouldRun())
                {
                    // Direction code 4 maps to Vector2.down in MoveDirectionBase.
                    return MoveDirectionBase.Apply(4);
                }
                return EffectResult.Unavailable;
            }
            catch (Exception ex)
            {
                Base.PrintError(ex, "MoveDown", "OnStart");
                return EffectResult.Retry;
            }
        }

        // With two overlapping movement effects the counter is 2. The first stop leaves 1 and
        // keeps the stick, and the second stop reaches 0 and clears it.
        public override bool OnStop(CCEffectInstance effectInstance, bool force)
        {
            Base.ActiveMovementEffects--;
            if (Base.ActiveMovementEffects <= 0)
            {
                try
                {
                    var controller = GameSceneController.Instance;
                    // Resets only player index 0's stick, matching the default target of OnStart.
                    controller.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.analogL = Vector2.zero;
                }
                catch (Exception)
                {
                }
            }
            // Returns true whether or not the reset ran or threw.
            return true;
        }
    }

    [MLCC_TimedEffectData(ID = "MoveLeft", Name = "Move Left - Player 1", Description = "Simulates left-stick left input on Player 1", Duration = 3, Price = 1, Categories = new[] { "Chat Plays" }, Morality = Morality.Good)]
    internal class MoveLeftPlayer1 : MLCC_TimedEffect
    {
        // Same gate as the other movement effects in this file.
        public override bool ShouldRun()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
        }

        public override EffectResult OnStart(CCEffectInstance effectInstance)
        {
            try
            {
                if (ShouldRun())
                {
                    // Direction code 2 maps to Vector2.left.
                    return MoveDirectionBase.Apply(2);
                }
                return EffectResult.Unavailable;
            }
            catch (Exception ex)
            {
                Base.PrintError(ex, "MoveLeft", "OnStart");
                return EffectResult.Retry;
            }
        }

        public override bool OnStop(CCEffectInstance effectInstance, bool force)
        {
            // Shares the counter with the other three effects, so stopping any one of them counts
            // toward the reset.
            Base.ActiveMovementEffects--;
            if (Base.ActiveMovementEffects <= 0)
            {
                try
                {
                    var controller = GameSceneController.Instance;
                    // Any exception, such as a missing controller or player, is swallowed by the
                    // empty catch.
                    controller.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.analogL = Vector2.zero;
                }
                catch (Exception)
                {
                }
            }
            return true;
        }
    }

    [MLCC_TimedEffectData(ID = "MoveRight", Name = "Move Right - Player 1", Description = "Simulates left-stick right input on Player 1", Duration = 3, Price = 1, Categories = new[] { "Chat Plays" }, Morality = Morality.Good)]
    internal class MoveRightPlayer1 : MLCC_TimedEffect
    {
        public override bool ShouldRun()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
        }

        public override EffectResult OnStart(CCEffectInstance effectInstance)
        {
            try
            {
                if (ShouldRun())
                {
                    // Direction code 1 maps to Vector2.right.
                    return MoveDirectionBase.Apply(1);
                }
                return EffectResult.Unavailable;
            }
            catch (Exception ex)
            {
                Base.PrintError(ex, "MoveRight", "OnStart");
                return EffectResult.Retry;
            }
        }

        public override bool OnStop(CCEffectInstance effectInstance, bool force)
        {
            // Same counter-based reset as the other movement effects.
            Base.ActiveMovementEffects--;
            if (Base.ActiveMovementEffects <= 0)
            {
                try
                {
                    var controller = GameSceneController.Instance;
                    controller.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.analogL = Vector2.zero;
                }
                catch (Exception)
                {
                }
            }
            return true;
        }
    }

    [MLCC_TimedEffectData(ID = "MoveUp", Name = "Move Up - Player 1", Description = "Simulates left-stick up input on Player 1", Duration = 3, Price = 1, Categories = new[] { "Chat Plays" }, Morality = Morality.Good)]
    internal class MoveUpPlayer1 : MLCC_TimedEffect
    {
        public override bool ShouldRun()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
        }

        public override EffectResult OnStart(CCEffectInstance effectInstance)
        {
            try
            {
                if (ShouldRun())
                {
                    // Direction code 3 maps to Vector2.up.
                    return MoveDirectionBase.Apply(3);
                }
                return EffectResult.Unavailable;
            }
            catch (Exception ex)
            {
                Base.PrintError(ex, "MoveUp", "OnStart");
                return EffectResult.Retry;
            }
        }

        public override bool OnStop(CCEffectInstance effectInstance, bool force)
        {
            // Same counter-based reset as the other movement effects.
            Base.ActiveMovementEffects--;
            if (Base.ActiveMovementEffects <= 0)
            {
                try
                {
                    var controller = GameSceneController.Instance;
                    controller.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.analogL = Vector2.zero;
                }
                catch (Exception)
                {
                }
            }
            return true;
        }
    }
}
