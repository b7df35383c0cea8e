/*
 * Applies a horizontal push to a player once the game state allows it. The public ShoveBase.Apply
 * checks global conditions such as restart cooldown, cutscene, level completion, pause, results
 * screen and elapsed time. It then picks the targets: the leader in battle mode, every player in
 * the list, or the one player the index selects. The private Apply checks each player's action,
 * ground, input, Z axis and animation state before it sets an X velocity. The five effect classes
 * pass index 0 to 3 or the all flag, and each turns any exception into Retry.
 */
using BepInEx_CrowdControl.Effects.Data;
using BepInEx_CrowdControl.Effects;
using EvveTix.CrowdControl;
using System;
using Orion;
using OriPlayer;
using UnityEngine;
using OriColli;
using Moon;

namespace EffectPack
{
    /// <summary>
    /// Shoves the player on the X axis
    /// </summary>
    static class ShoveBase
    {
        /// <summary>
        /// Runs the global checks in order and returns on the first failure without touching any
        /// player. Only the results-screen check returns Unavailable; every other failure returns
        /// Retry. The battle-mode redirect comes before the all flag, so in battle mode both
        /// playerID and all are ignored.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - On Restart cooldown", Base.LightBlue)); return EffectResult.Retry; }
            if (Base.InLevelCutscene) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Level cutscene is active", Base.LightBlue)); return EffectResult.Retry; }
            if (Base.IsLevelCompleted) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Signpost or Capsule hit", Base.LightBlue)); return EffectResult.Retry; }

            // The pause manager comes from MonoSingleton, and a null instance is rejected before
            // IsPause is read so the read cannot dereference null.
            var pauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (pauseManager == null) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - SysPauseManager is null!", Base.LightBlue)); return EffectResult.Retry; }
            if (pauseManager.IsPause) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Game is paused", Base.LightBlue)); return EffectResult.Retry; }

            var gameController = GameSceneController.Instance;
            // A null controller also returns Retry; every later step uses this instance for the
            // sequence, the leader and the player list.
            if (gameController == null) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - GameSceneController is null!", Base.LightBlue)); return EffectResult.Retry; }

            var gameTime = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (gameTime == null) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Could not retrieve game time state", Base.LightBlue)); return EffectResult.Retry; }

            // Either the result flag or the RESULT sequence is enough to reject, and this case
            // returns Unavailable rather than Retry.
            if (gameController.isResultSequence || gameController.Sequence == GameSceneControllerBase.ESequence.RESULT) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Results screen is active", Base.LightBlue)); return EffectResult.Unavailable; }

            // An elapsed time of 1.5 returns Retry, while exactly 2.0 passes because the test is
            // strictly less than.
            if (gameTime.ElapsedTime < 2.0f) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Game time is below 2 seconds", Base.LightBlue)); return EffectResult.Retry; }

            // Battle Mode only applies the effect to the Leader if BattleMode is active
            if (Base.InBattleMode) return Apply(gameController.LeaderPlayer);

            // The All Players variant of this effect applies it to every player.
            if (all) {
                // The result starts as Retry and becomes Success as soon as any one player is
                // pushed. Failures from the other players, Unavailable included, are dropped. For
                // example, three players where only one passes gives Success, and an empty list
                // gives Retry.
                var result = EffectResult.Retry;
                foreach (var player in gameController.GetPlayerList())
                {
                    // Null entries are skipped, and short-circuit evaluation means the private
                    // Apply is never called with them.
                    if (player != null && Apply(player) == EffectResult.Success)
                    {
                        result = EffectResult.Success;
                    }
                }
                return result;
            }
            // Whatever GetPlayerID returns for the index is passed on; a null result is caught by
            // the first check of the private Apply and yields Retry.
            return Apply(gameController.GetPlayerID(playerID));  
        }

        /// <summary>
        /// Runs the per-player checks; the player's velocity is changed only after every one of
        /// them passes. Failures return Unavailable for an inactive player or the GOAL action, and
        /// Retry for all other cases.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null) { return EffectResult.Retry; }

            var playerAction = targetPlayer.crntAction;
            ColliPathMesh playerGroundCollider = targetPlayer.CurrentGroundColli;
            // Holds the enum's zero value when there is no ground collider, so the log line and
            // the tunnel check below never dereference a null collider.
            ColliPathMesh.EAttr groundState = 0;
            if (playerGroundCollider != null)
            {
                groundState = playerGroundCollider.attr;
            }
            // Logged before any check, so every attempt records level, character, action, ground
            // attribute and position even when it is later rejected.
            Base.Logger.LogMessage(Base.SetColor($"Shove: Zone: {Base.ActiveLevel}" +
                                                $" - Character: {targetPlayer.playerType}" +
                                                $" - Player Action: {playerAction}" +
                                                $" - Ground Collision state: {groundState}" +
                                                $" - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            // Acceptable values for playerActive
            if (!targetPlayer.isActiveAndEnabled) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player not active", Base.LightBlue)); return EffectResult.Unavailable; }


            // Unacceptable values for playerAction
            if (playerAction == PlayerBase.EActionIndex.DEAD || playerAction == PlayerBase.EActionIndex.DEAD_ACCELERATION || playerAction == PlayerBase.EActionIndex.DTH)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is dead", Base.LightBlue)); return EffectResult.Retry; }
            // GOAL is one of the only two per-player rejections that return Unavailable; the other
            // is the inactive player.
            if (playerAction == PlayerBase.EActionIndex.GOAL)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in goal state", Base.LightBlue)); return EffectResult.Unavailable; }
            if (playerAction == PlayerBase.EActionIndex.LEFT_STAGE)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in spawn state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.LEVEL_CUTSCENE)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in level cutscene state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.EX_STAGE_EXIT || playerAction == PlayerBase.EActionIndex.EX_STAGE_GOAL)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.COOP_DEAD_ORI || playerAction == PlayerBase.EActionIndex.COOP_DEAD_SISTER || playerAction == PlayerBase.EActionIndex.COOP_DEAD_TOURISM)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in co-op death state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.GF_SWING)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is on swing", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.PIPE_WITH_GIMMICK || playerAction == PlayerBase.EActionIndex.GF_PIPE)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in pipe", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.GF_DECIDE)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in a unique gimmick state", Base.LightBlue)); return EffectResult.Retry; }
            // An inclusive range check, so it depends on the enum's numeric order between
            // GF_ENE_FLD and GF_ENE_ANY.
            if (playerAction >= PlayerBase.EActionIndex.GF_ENE_FLD && playerAction <= PlayerBase.EActionIndex.GF_ENE_ANY)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in PF1 energy field state", Base.LightBlue)); return EffectResult.Retry; }
            // Open-ended: every action whose numeric value is at or above
            // CS_MOUSE_START_TO_ROLLING is rejected.
            if (playerAction >= PlayerBase.EActionIndex.CS_MOUSE_START_TO_ROLLING)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in CS mouse state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.EF_AIR_CURRENT)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in EF air flow state", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerOnGround
            if (groundState == ColliPathMesh.EAttr.SLIDING_TUNNEL || groundState == ColliPathMesh.EAttr.SLIDING_TUNNEL_TRIALANGLE)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is in a tunnel", Base.LightBlue)); return EffectResult.Retry; }

            // Only players that cast to PlayerMain2D get the push; any other type returns Retry,
            // not Unavailable.
            var player = targetPlayer.TryCast<PlayerMain2D>();
            if (player == null) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue)); return EffectResult.Retry; }

            var inputStatus = player.InputPlyCtlr;
            if (inputStatus == null) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Could not retrieve input status", Base.LightBlue)); return EffectResult.Retry; }
            // playerPad is dereferenced with no null check of its own; only InputPlyCtlr is
            // checked above.
            if (!inputStatus.playerPad.InputEnable) { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player input is disabled", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerZpos, playerZvelo
            float playerZpos = player.transform.position.z;
            // Uses exact float equality, so Z must be precisely 0, 3 or -3; a value of 2.9 or 0.01
            // is rejected.
            if (playerZpos != 0.0f && playerZpos != 3.0f && playerZpos != -3.0f)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is not in a safe Z axis state", Base.LightBlue)); return EffectResult.Retry; }
            // Any nonzero Z velocity, however small, rejects the push.
            if (player.VelocityZ != 0.0f)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is moving in the Z axis", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerState
            var playerAnimation = player.crntAnimIndex;
            // An inclusive range over the animation enum, from PL0_MOD_GF_FLY_SOAR_L through
            // PC0_MOD_GF_FLY_SOAR_L_LV2.
            if (playerAnimation >= PlayerBase.EAnimIndex.PL0_MOD_GF_FLY_SOAR_L && playerAnimation <= PlayerBase.EAnimIndex.PC0_MOD_GF_FLY_SOAR_L_LV2)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is currently gliding", Base.LightBlue)); return EffectResult.Retry; }
            if (player.IsOnWall)
            { Base.Logger.LogMessage(Base.SetColor("Shove: Failed - Player is currently on a wall", Base.LightBlue)); return EffectResult.Retry; }

            // A grounded player skips the branch below and keeps this value, so a grounded shove
            // always pushes toward positive X whatever the facing.
            float targetVelocityX = 7.5f;
            if (!player.IsOnGround)
            {
                playerAnimation = player.crntAnimIndex;
                // Inside the jump-dash animation range the size stays 7.5 and only the sign
                // follows the current X velocity. At zero velocity the sign comes from the reverse
                // flag, and it stays +7.5 if that flag is false.
                if (playerAnimation >= PlayerBase.EAnimIndex.JUMP_DASH && playerAnimation <= PlayerBase.EAnimIndex.PC0_MOD_JUMP_DASH_F)
                {
                    if (player.VelocityX < 0)
                    {
                        targetVelocityX = -7.5f;
                    }
                    else if (player.VelocityX > 0)
                    {
                        targetVelocityX = 7.5f;
                    }
                    else if (GameScene_Helper.IsPlayerReverseAct)
                    {
                        targetVelocityX = -7.5f;
                    }
                }
                else //Normal jumping
                {
                    // For other airborne states the size rises to 10 and takes the sign of
                    // VelocityX. For example, VelocityX -2 gives -10. With VelocityX 0 and the
                    // reverse flag false, none of the branches runs and the target stays 7.5 from
                    // the default.
                    if (player.VelocityX < 0)
                    {
                        targetVelocityX = -10.0f;
                    }
                    else if (player.VelocityX > 0)
                    {
                        targetVelocityX = 10.0f;
                    }
                    else if (GameScene_Helper.IsPlayerReverseAct)
                    {
                        targetVelocityX = -10.0f;
                    }
                }
            }

            var fullSpeed = 100.0f;
            // AddVelocityX takes both arguments by ref, which is why the target and the 100 are
            // held in local variables.
            player.AddVelocityX(ref targetVelocityX, ref fullSpeed);

            Base.Logger.LogMessage(Base.SetColor("Shove: Success", Base.LightBlue));
            // This is reached only after every global and per-player check has passed.
            return EffectResult.Success;
        }
    }

    /// <summary>
    /// Shove Player 1
    /// </summary>
    [MLCC_EffectData(ID = "Shove", Name = "Shove - Player 1", Description = "Sends Player 1 forwards",
                 Categories = new string[] { "Player 1" }, Morality = Morality.Good, Price = 20)]
    class ShovePlayer1 : MLCC_Effect
    {
        // Unlike the other variants, Player 1 does not exclude battle mode, so it can run there,
        // where ShoveBase.Apply redirects the push to the leader.
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            // Any exception from the checks or the push is reported through PrintError with this
            // effect's ID and turned into Retry.
            try
            {
                return ShoveBase.Apply(0);
            }
            catch (Exception ex) { Base.PrintError(ex, "Shove", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }


    /// <summary>
    /// Shove Player 2
    /// </summary>
    [MLCC_EffectData(ID = "Shove2", Name = "Shove - Player 2", Description = "Sends Player 2 forwards",
                 Categories = new string[] { "Player 2" }, Morality = Morality.Good, Price = 20)]
    class ShovePlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Excluded in battle mode because the redirect would send the push to the leader and
            // not to Player 2.
            return Base.InLevel &&!Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 is passed to GetPlayerID.
                return ShoveBase.Apply(1);
            }
            catch (Exception ex) { Base.PrintError(ex, "Shove2", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }

    /// <summary>
    /// Shove Player 3
    /// </summary>
    [MLCC_EffectData(ID = "Shove3", Name = "Shove - Player 3", Description = "Sends Player 3 forwards",
                 Categories = new string[] { "Player 3" }, Morality = Morality.Good, Price = 20)]
    class ShovePlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 2 is passed to GetPlayerID.
                return ShoveBase.Apply(2);
            }
            catch (Exception ex) { Base.PrintError(ex, "Shove3", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }

    /// <summary>
    /// Shove Player 4
    /// </summary>
    [MLCC_EffectData(ID = "Shove4", Name = "Shove - Player 4", Description = "Sends Player 4 forwards",
                 Categories = new string[] { "Player 4" }, Morality = Morality.Good, Price = 20)]
    class ShovePlayer4 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 3 is passed to GetPlayerID.
                return ShoveBase.Apply(3);
            }
            catch (Exception ex) { Base.PrintError(ex, "Shove4", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }

    /// <summary>
    /// Shove All
    /// </summary>
    [MLCC_EffectData(ID = "ShoveAll", Name = "Shove - All", Description = "Sends all Players forwards",
                 Categories = new string[] { "All Players" }, Morality = Morality.Good, Price = 40)]
    class ShovePlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Battle mode is excluded here too, so the all flag is never overridden by the leader
            // redirect when this effect runs.
            return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // With all set, the index 0 is ignored, and the result is Success if at least one
                // player in the list was pushed.
                return ShoveBase.Apply(0, true);
            }
            catch (Exception ex) { Base.PrintError(ex, "ShoveAll", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }

}
