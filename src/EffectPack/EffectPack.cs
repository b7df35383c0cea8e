/*
 * Defines two Crowd Control effects and the helper that one of them uses. UseWaterEmeraldPower
 * calls UseEmeraldPowerBase.Apply with power 3. Apply first checks game-wide state: blocked input,
 * restart cooldown, cutscene, a finished level, pause, emeralds turned off, the results screen and
 * elapsed time. It then picks one or more players, runs checks on each, selects the emerald and
 * holds Y for four frames through a coroutine. Win runs a similar set of checks, then saves story
 * data, forces the result sequence and opens the result UI. It also sets Base.SkipActEpilogue,
 * which two Harmony prefixes on GameSceneControllerBase read to drop the act epilogue and report
 * the act as not seamless.
 */
using BepInEx.Unity.IL2CPP.Utils;
using Il2CppSystem.Collections.Generic;
using Moon;
using Orion;
using OriColli;
using OriPlayer;
using OriUnit;
using static arz.input.PlatformPad;
using System.Collections;
using UnityEngine;
using EvveTix.CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using HarmonyLib;

namespace EffectPack
{
    // Definitions for classes
    [MLCC_EffectData(
            ID = "UseWaterEmeraldPower",
            Name = "Use Water Emerald Power",
            Description = "Activates Water Emerald Power",
            Price = 1,
            Categories = new string[] { "Chat Plays" },
            Morality = Morality.Good
        )]
    class UseWaterEmeraldPower : MLCC_Effect
    {
        // The effect is offered only inside a level that is not the last story, battle mode, a
        // special or bonus stage, the warp game or the epilogue.
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Power 3 maps to EEmerald.Water in the helper, and the default arguments target
                // player ID 0 only.
                return UseEmeraldPowerBase.Apply(3);
            }
            catch (System.Exception ex)
            {
                // Error message for debugging
                Base.PrintError(ex, nameof(UseWaterEmeraldPower), nameof(OnTriggerEffect));

                return EffectResult.Retry; // Tell Crowd Control to retry later if any error is thrown
            }
        }
    }

    [MLCC_EffectData(
            ID = "Win",
            Name = "Win",
            Description = "Shows the results screen - Player can still die in this state",
            Price = 500,
            Categories = new string[] { "Act" },
            Morality = Morality.Good
        )]
    [HarmonyPatch]
    class Win : MLCC_Effect
    {
        // These are the same level conditions as the water emerald effect, in a different order,
        // so both effects are offered in the same places.
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InLastStory && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Each guard logs its reason and returns early. Transient states such as cooldown,
                // cutscenes, pause and death return Retry so Crowd Control tries again later. Only
                // an active results screen and an inactive player return Unavailable.
                if (Base.CooldownRestart)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - On Restart cooldown", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (Base.InLevelCutscene)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Level cutscene is active", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (Base.IsLevelCompleted)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Signpost or Capsule hit", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // The pause manager is checked for null before IsPause is read, because a null
                // singleton would otherwise throw and fall into the catch below.
                SysPauseManager sysPauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
                if (sysPauseManager == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - SysPauseManager is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (sysPauseManager.IsPause)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Game is paused", Base.LightBlue));
                    return EffectResult.Retry;
                }

                GameSceneController gameSceneController = GameSceneController.Instance;
                if (gameSceneController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - GameSceneController is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // This effect sets both of these fields when it succeeds, so a second Win in the
                // same act stops here with Unavailable instead of being retried.
                if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Results screen is active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                PlayerBase playerBase = gameSceneController.LeaderPlayer;
                if (playerBase == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player is null!", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (playerBase.isActiveAndEnabled == false)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player not active", Base.LightBlue));
                    return EffectResult.Unavailable;
                }

                // These three actions are the death states. The effect returns Retry because a
                // later attempt can find the player alive again.
                switch (playerBase.crntAction)
                {
                    case PlayerBase.EActionIndex.OutKill:
                    case PlayerBase.EActionIndex.BrakeOutKill:
                    case PlayerBase.EActionIndex.TimeOutKill:
                        Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player is dead", Base.LightBlue));
                        return EffectResult.Retry;
                }

                if (playerBase.crntAction == PlayerBase.EActionIndex.LevelCutScene)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player is in level cutscene state", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // TryCast returns null when the IL2CPP object is not of that type. The effect
                // accepts a player only when at least one of the two casts succeeds, so it works
                // for 2D and shooting players.
                PlayerMain2D player2D = playerBase.TryCast<PlayerMain2D>();
                PlayerShooting playerShooting = playerBase.TryCast<PlayerShooting>();

                if (player2D == null && playerShooting == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player is not a valid type for this effect. Must be: 2D or Shooting", Base.LightBlue));
                    return EffectResult.Retry;
                }

                InputPlayerController inputPlayerController = playerBase.InputPlyCtlr;
                if (inputPlayerController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Could not retrieve input status", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // When the game has turned off the pad's input, the effect waits rather than
                // forcing results.
                if (inputPlayerController.playerPad.InputEnable == false)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player input is disabled", Base.LightBlue));
                    return EffectResult.Retry;
                }

                if (playerBase.IsOperatePlayer == false)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Player operation is disabled", Base.LightBlue));
                    return EffectResult.Retry;
                }

                GameSceneTimeController gameSceneTimeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
                if (gameSceneTimeController == null)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Could not retrieve game time state", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // The effect needs an ElapsedTime of at least 2 (the log calls these seconds). A
                // value of 1.9 returns Retry.
                if (gameSceneTimeController.ElapsedTime < 2)
                {
                    Base.Logger.LogMessage(Base.SetColor("Win: Failed - Game time is below 2 seconds", Base.LightBlue));
                    return EffectResult.Retry;
                }

                // attr stays 0 when the player has no current ground collider, so the diagnostic
                // log below still has a value to print.
                ColliPathMesh groundColli = playerBase.CurrentGroundColli;
                ColliPathMesh.EAttr attr = 0;
                if (groundColli != null)
                {
                    attr = groundColli.attr;
                }
                // This diagnostic snapshot of zone, character, action, ground attribute and
                // position is logged before any game state changes.
                Base.Logger.LogMessage(Base.SetColor($"Win: Zone: {Base.ActiveLevel} - Character: {playerBase.playerType} - Player Action: {playerBase.crntAction} - Ground Collision state: {attr} - Player Position: {playerBase.transform.position.x} {playerBase.transform.position.y} {playerBase.transform.position.z}", Base.LightBlue));

                // Story data is saved before the sequence changes. Both the flag and the Sequence
                // are set so that the results-screen checks in this effect and in
                // UseEmeraldPowerBase refuse to run after this.
                gameSceneController.SaveStoryData();
                gameSceneController.isResultSequence = true;
                gameSceneController.Sequence = GameSceneController.ESequence.Result;

                UIGameMain uiGameMain = MonoSingleton<UIGameMain, ConstantBool._true, ConstantBool._false>.Instance;
                uiGameMain.OpenMainResultUI();

                // The two prefixes below read this flag to drop the act epilogue and to treat the
                // act as not seamless.
                Base.SkipActEpilogue = true;

                Base.Logger.LogMessage(Base.SetColor("Win: Success", Base.LightBlue));
            }
            catch (System.Exception ex)
            {
                // Error message for debugging
                Base.PrintError(ex, nameof(Win), nameof(OnTriggerEffect));

                return EffectResult.Retry; // Tell Crowd Control to retry later if any error is thrown
            }

            return EffectResult.Success;
        }

        // A Harmony prefix that returns false skips the original method and hands back __result.
        // While SkipActEpilogue is set, GetActEventEpilogue therefore returns null. Otherwise it
        // returns true and the original method runs unchanged.
        [HarmonyPatch(typeof(GameSceneControllerBase), nameof(GameSceneControllerBase.GetActEventEpilogue))]
        [HarmonyPrefix]
        public static bool Hook_GetActEventEpilogue(ref GameSceneActEventEpilogue __result)
        {
            if (Base.SkipActEpilogue)
            {
                __result = null;
                return false;
            }

            return true;
        }

        // GetRealSeamlessResult is checked first so code that needs the game's own answer can get
        // past the override. Otherwise, if an epilogue skip or a character change is recorded, the
        // act is reported as not seamless.
        [HarmonyPatch(typeof(GameSceneControllerBase), nameof(GameSceneControllerBase.IsSeamlessAct))]
        [HarmonyPrefix]
        public static bool Hook_IsSeamlessAct(ref bool __result)
        {
            if (Base.GetRealSeamlessResult) return true;

            if (Base.SkipActEpilogue || Base.HasChangedCharacter)
            {
                __result = false;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Shared by the emerald power effects. The public Apply holds the game-wide checks and picks
    /// targets, and the private overload checks and drives a single player.
    /// </summary>
    internal static class UseEmeraldPowerBase
    {
        /// <summary>
        /// emeraldPower selects the emerald: 1 is Lightning, 2 is Attack, 3 is Water, and any other
        /// value is Shield. playerID picks a player unless all is true or battle mode is active.
        /// </summary>
        public static EffectResult Apply(int emeraldPower, int playerID = 0, bool all = false)
        {
            // This returns Unavailable rather than Retry, and the log tells the streamer to run
            // the Toggle Controls effect first.
            if (Base.IsInputBlocked == false)
            {
                Base.Logger.LogWarning(Base.SetColor("UseEmeraldPower: Failed - Player input is not blocked. Run 'Toggle Controls - STREAMER USE' effect", "38;2;255;255;0m"));
                return EffectResult.Unavailable;
            }

            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            SysPauseManager sysPauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (sysPauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (sysPauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            GameSceneController gameSceneController = GameSceneController.Instance;
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The game's own emerald lockout counts as transient, so the effect returns Retry.
            if (gameSceneController.isEmeraldForceDisable)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Emerald powers disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            GameSceneTimeController gameSceneTimeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (gameSceneTimeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // This matches the Win effect's check, so no emerald can be used once that effect has
            // forced the results screen.
            if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneController.ESequence.Result)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            if (gameSceneTimeController.ElapsedTime < 2)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // In battle mode the leader player is always the target, and the playerID and all
            // arguments are ignored.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneController.LeaderPlayer, emeraldPower);
            }

            // result starts as Retry and becomes Success if any one player succeeds. For example,
            // if A returns Success and B returns Unavailable, the result is Success. If every
            // player fails, even with Unavailable, the result is Retry.
            if (all)
            {
                EffectResult result = EffectResult.Retry;
                foreach (PlayerBase player in gameSceneController.GetPlayerList())
                {
                    if (player != null)
                    {
                        if (Apply(player, emeraldPower) == EffectResult.Success)
                        {
                            result = EffectResult.Success;
                        }
                    }
                }
                return result;
            }

            // If GetPlayerID yields null, the private overload turns that into Retry.
            return Apply(gameSceneController.GetPlayerID(playerID), emeraldPower);
        }

        /// <summary>
        /// Checks one player and, if every check passes, triggers the emerald. The log is written
        /// before the checks so that failed attempts still record the player's state.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer, int emeraldPower)
        {
            // Get player details first if a valid one is returned
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            PlayerBase.EActionIndex playerAction = targetPlayer.crntAction;
            ColliPathMesh groundColli = targetPlayer.CurrentGroundColli;
            ColliPathMesh.EAttr attr = 0;
            if (groundColli != null)
            {
                attr = groundColli.attr;
            }
            Base.Logger.LogMessage(Base.SetColor($"UseEmeraldPower: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {playerAction} - Ground Collision state: {attr} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            if (targetPlayer.isActiveAndEnabled == false)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // This list of actions blocks the emerald power. Goal returns Unavailable because the
            // player has reached the goal. Every other listed state returns Retry.
            switch (playerAction)
            {
                case PlayerBase.EActionIndex.OutKill:
                case PlayerBase.EActionIndex.BrakeOutKill:
                case PlayerBase.EActionIndex.TimeOutKill:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is dead", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.Goal:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in goal state", Base.LightBlue));
                    return EffectResult.Unavailable;
                case PlayerBase.EActionIndex.LevelCutScene:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in level cutscene state", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.GapSpecialStageOut:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.StockAttackDeactivate:
                case PlayerBase.EActionIndex.StockAttackInactivate:
                case PlayerBase.EActionIndex.StockAttackActivate:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in co-op death state", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.OutDamage:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in damage state", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.State2DSwing:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is on swing", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.State2DPathAttack1:
                case PlayerBase.EActionIndex.State2DPathAttack2:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in pipe", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.GimmickLight:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in a unique gimmick state", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.State2DReactionPF1Bell:
                case PlayerBase.EActionIndex.State2DReactionPF1BellTop:
                case PlayerBase.EActionIndex.State2DReactionPF1BellBottom:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in PF1 energy field state", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.DeactivateControllStock:
                case PlayerBase.EActionIndex.JustStopCtrlStock:
                case PlayerBase.EActionIndex.AstralHomingLostHit:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is affected by zero gravity", Base.LightBlue));
                    return EffectResult.Retry;
                case PlayerBase.EActionIndex.GimmickEFTrg:
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in EF air flow state", Base.LightBlue));
                    return EffectResult.Retry;
            }

            // Both tunnel attributes of the ground collider block the power, whether or not the
            // player is airborne in the tunnel.
            if (attr == ColliPathMesh.EAttr.Tunnel || attr == ColliPathMesh.EAttr.TunnelAir)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is in a tunnel", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Only 2D players qualify here, unlike Win, which also accepts shooting players.
            PlayerMain2D player2D = targetPlayer.TryCast<PlayerMain2D>();
            if (player2D == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
                return EffectResult.Retry;
            }

            InputPlayerController inputPlayerController = player2D.InputPlyCtlr;
            if (inputPlayerController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (inputPlayerController.playerPad.InputEnable == false)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The comparison is exact: z must be exactly 0, 3 or -3. A player at z 1.5 or 2.999
            // returns Retry.
            float playerZ = targetPlayer.transform.position.z;
            if (playerZ != 0.0f && playerZ != 3.0f && playerZ != -3.0f)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is not in a safe Z axis state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Z velocity must be exactly zero, so a player still moving between z values is
            // refused even if the position check passed.
            if (targetPlayer.VelocityZ != 0.0f)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Player is moving in the Z axis", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (player2D.IsEmeraldStateExecution())
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Emerald already active", Base.LightBlue));
                return EffectResult.Retry;
            }

            UIGameMain uiGameMain = MonoSingleton<UIGameMain, ConstantBool._true, ConstantBool._false>.Instance;
            if (uiGameMain == null)
            {
                Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - UIGameMain is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Shield is the fallback, so an emeraldPower of 0 or 4 selects Shield.
            PlayerBase.EEmerald selectedEmerald = PlayerBase.EEmerald.Shield;
            if (emeraldPower == 1) { selectedEmerald = PlayerBase.EEmerald.Lightning; }
            if (emeraldPower == 2) { selectedEmerald = PlayerBase.EEmerald.Attack; }
            if (emeraldPower == 3) { selectedEmerald = PlayerBase.EEmerald.Water; }

            // Only the list on the first select UI is scanned, whichever player is the target. An
            // emerald already in that list returns Unavailable, since retrying would not change
            // it.
            List<PlayerBase.EEmerald>.Enumerator bossDisabledEmeralds = uiGameMain.chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList.GetEnumerator();
            while (bossDisabledEmeralds.MoveNext())
            {
                if (bossDisabledEmeralds.Current == selectedEmerald)
                {
                    Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Failed - Emerald Power already used", Base.LightBlue));
                    return EffectResult.Unavailable;
                }
            }

            // The selection is applied to the 2D player and announced to the player before the
            // button press, so the simulated Y press acts on this emerald.
            player2D.SetSelectedEmeType(ref selectedEmerald);
            targetPlayer.NotifySelectedEmeraldManual(ref selectedEmerald);

            // Y is written into the current pad state to act as a press. The coroutine runs on
            // player2D, so Unity stops it if that player's component is destroyed or disabled.
            inputPlayerController.playerPad.nowPad.UpdateButton(Button.Y);
            player2D.StartCoroutine(EndButtonCoroutine(player2D));

            Base.Logger.LogMessage(Base.SetColor("UseEmeraldPower: Success", Base.LightBlue));
            return EffectResult.Success;
        }

        /// <summary>
        /// Each yield return null resumes on the next frame, so Y is held for four frames. Then
        /// UpdateButton(Button.NONE) overwrites the pad state, which releases it.
        /// </summary>
        private static IEnumerator EndButtonCoroutine(PlayerMain2D player)
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            player.inputPlyCtlr.playerPad.nowPad.UpdateButton(Button.NONE);
        }
    }
}
