/*
 * Four timed Crowd Control effects each hold one face button (A, B, X or Y) on Player 1 for one
 * second. Each OnStart checks the game state and the results screen, then hands the press to
 * ButtonPressBase.Apply. Apply writes the button into the pad and raises the shared
 * Base.ActiveButtonEffects count. Each OnStop lowers that count and clears player 0's pad only
 * once it reaches zero, so an earlier press that ends does not cancel a later one that is still
 * running.
 */
using System;
using arz.input;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Orion;
using OriPlayer;
using EvveTix.CrowdControl;

namespace EffectPack;

[MLCC_TimedEffectData(
    ID = "ButtonPressA", 
    Name = "Press A - Player 1",
    Description = "Simulates A button input on Player 1 - Based on Xbox controller and default control layout in-game",
    Duration = 1f, 
    Price = 1, 
    Categories = new[] {"Chat Plays"},
    Morality = Morality.Neutral
)]
internal class ButtonPressAPlayer1 : MLCC_TimedEffect
{
    // The effect is refused outside a level, during the epilogue and during a level cutscene;
    // OnStart repeats this check and answers Unavailable rather than Retry.
    public override bool ShouldRun() => Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
    public override EffectResult OnStart(CCEffectInstance effectInstance)
    {
        try
        {
            if (!ShouldRun()) return EffectResult.Unavailable;
            // As for B, X and Y, the results screen is Unavailable; a missing controller is left
            // to ButtonPressBase, which retries.
            var instance = GameSceneController.Instance;
            if (instance != null && (instance.isResultSequence || instance.Sequence == GameSceneController.ESequence.Result))
            {
                Base.Logger.LogMessage("ButtonPress: Failed - Results screen is active".SetColor(Base.LightBlue));
                return EffectResult.Unavailable;
            }
            // playerID defaults to 0 and all to false, so only the first player is pressed, except
            // in battle mode, where Apply targets the leader player instead.
            return ButtonPressBase.Apply(PlatformPad.Button.A);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "ButtonPressA", "OnStart");
            // Any exception, including one thrown inside Apply, is logged and becomes Retry so the
            // press can be attempted again.
            return EffectResult.Retry;
        }
    }
    public override bool OnStop(CCEffectInstance effectInstance, bool force)
    {
        // Pre-decrement: with two presses running, the first stop takes the count from 2 to 1 and
        // clears nothing, and the second takes it to 0 and releases the pad. Using <= 0 rather
        // than == 0 still clears the pad if the count has gone negative.
        if (--Base.ActiveButtonEffects <= 0)
        {
            // Only player 0's pad is reset; any failure along this chain, such as a null
            // controller, is swallowed, and the method returns true either way.
            try { GameSceneController.Instance.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.UpdateButton(PlatformPad.Button.NUL); }
            catch (Exception) { /* Ignored */ }
        }
        return true;
    }
}

[MLCC_TimedEffectData(
    ID = "ButtonPressB", 
    Name = "Press B - Player 1",
    Description = "Simulates B button input on Player 1 - Based on Xbox controller and default control layout in-game",
    Duration = 1f, 
    Price = 1, 
    Categories = new[] {"Chat Plays"},
    Morality = Morality.Neutral
)]
internal class ButtonPressBPlayer1 : MLCC_TimedEffect
{
    public override bool ShouldRun() => Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
    public override EffectResult OnStart(CCEffectInstance effectInstance)
    {
        try
        {
            if (!ShouldRun()) return EffectResult.Unavailable;
            var instance = GameSceneController.Instance;
            // Unlike A, a missing scene controller is caught here, before Apply, and answered with
            // Retry.
            if (instance == null) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - GameSceneController is null!".SetColor(Base.LightBlue));
                return EffectResult.Retry;
            }
            // Either the result flag or the Result sequence is enough to count as the results
            // screen, which gives Unavailable rather than Retry.
            if (instance.isResultSequence || instance.Sequence == GameSceneController.ESequence.Result) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - Results screen is active".SetColor(Base.LightBlue));
                return EffectResult.Unavailable;
            }
            // Same path as A; only the button value differs.
            return ButtonPressBase.Apply(PlatformPad.Button.B);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "ButtonPressB", "OnStart");
            return EffectResult.Retry;
        }
    }
    public override bool OnStop(CCEffectInstance effectInstance, bool force)
    {
        if (--Base.ActiveButtonEffects <= 0)
        {
            try { GameSceneController.Instance.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.UpdateButton(PlatformPad.Button.NUL); }
            catch (Exception) { /* Ignored */ }
        }
        return true;
    }
}


[MLCC_TimedEffectData(
    ID = "ButtonPressX", 
    Name = "Press X - Player 1",
    Description = "Simulates X button input on Player 1 - Based on Xbox controller and default control layout in-game",
    Duration = 1f, 
    Price = 1, 
    Categories = new[] {"Chat Plays"},
    Morality = Morality.Neutral
)]
internal class ButtonPressXPlayer1 : MLCC_TimedEffect
{
    public override bool ShouldRun() => Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
    public override EffectResult OnStart(CCEffectInstance effectInstance)
    {
        try
        {
            if (!ShouldRun()) return EffectResult.Unavailable;
            // Same guard order as B: game state, then the scene controller, then the results
            // screen, then the shared Apply.
            var instance = GameSceneController.Instance;
            if (instance == null) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - GameSceneController is null!".SetColor(Base.LightBlue));
                return EffectResult.Retry;
            }
            if (instance.isResultSequence || instance.Sequence == GameSceneController.ESequence.Result) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - Results screen is active".SetColor(Base.LightBlue));
                return EffectResult.Unavailable;
            }
            return ButtonPressBase.Apply(PlatformPad.Button.X);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "ButtonPressX", "OnStart");
            return EffectResult.Retry;
        }
    }
    // This release rule is repeated in each of the four classes, so a change to it must be made in
    // all of them.
    public override bool OnStop(CCEffectInstance effectInstance, bool force)
    {
        if (--Base.ActiveButtonEffects <= 0)
        {
            try { GameSceneController.Instance.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.UpdateButton(PlatformPad.Button.NUL); }
            catch (Exception) { /* Ignored */ }
        }
        return true;
    }
}


[MLCC_TimedEffectData(
    ID = "ButtonPressY", 
    Name = "Press Y - Player 1",
    Description = "Simulates Y button input on Player 1 - Based on Xbox controller and default control layout in-game",
    Duration = 1f, 
    Price = 1, 
    Categories = new[] {"Chat Plays"},
    Morality = Morality.Neutral
)]
internal class ButtonPressYPlayer1 : MLCC_TimedEffect
{
    public override bool ShouldRun() => Base.InLevel && !Base.InEpilogue && !Base.InLevelCutscene;
    public override EffectResult OnStart(CCEffectInstance effectInstance)
    {
        try
        {
            if (!ShouldRun()) return EffectResult.Unavailable;
            var instance = GameSceneController.Instance;
            if (instance == null) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - GameSceneController is null!".SetColor(Base.LightBlue));
                return EffectResult.Retry;
            }
            if (instance.isResultSequence || instance.Sequence == GameSceneController.ESequence.Result) 
            {
                Base.Logger.LogMessage("ButtonPress: Failed - Results screen is active".SetColor(Base.LightBlue));
                return EffectResult.Unavailable;
            }
            // Y follows X exactly; the button is the only difference.
            return ButtonPressBase.Apply(PlatformPad.Button.Y);
        }
        catch (Exception e)
        {
            Base.PrintError(e, "ButtonPressY", "OnStart");
            return EffectResult.Retry;
        }
    }
    public override bool OnStop(CCEffectInstance effectInstance, bool force)
    {
        if (--Base.ActiveButtonEffects <= 0)
        {
            try { GameSceneController.Instance.GetPlayerID(0).InputPlyCtlr.playerPad.nowPad.UpdateButton(PlatformPad.Button.NUL); }
            catch (Exception) { /* Ignored */ }
        }
        return true;
    }
}
