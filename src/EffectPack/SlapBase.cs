/*
 * Launches a player upward, using the same two-stage gate as the horizontal shove. The public
 * Apply checks global state and picks the targets: the leader in battle mode, every player in the
 * list, or one player by index. The private Apply checks the player's state, starts a jump if the
 * player is grounded, cancels any downward velocity and adds an upward velocity. Two effect
 * classes, for Player 1 and Player 2, call it with index 0 or 1, and each turns any exception into
 * Retry.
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
    /// Slaps the player on the Y axis
    /// </summary>
    static class SlapBase
    {
        /// <summary>
        /// Runs the global checks in the same order and with the same results as the shove: only
        /// the results screen gives Unavailable and every other failure gives Retry. The
        /// battle-mode redirect again comes before the all flag.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - On Restart cooldown", Base.LightBlue)); return EffectResult.Retry; }
            if (Base.InLevelCutscene) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Level cutscene is active", Base.LightBlue)); return EffectResult.Retry; }
            if (Base.IsLevelCompleted) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Signpost or Capsule hit", Base.LightBlue)); return EffectResult.Retry; }

            var pauseManager = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (pauseManager == null) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - SysPauseManager is null!", Base.LightBlue)); return EffectResult.Retry; }
            if (pauseManager.IsPause) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Game is paused", Base.LightBlue)); return EffectResult.Retry; }

            var gameController = GameSceneController.Instance;
            if (gameController == null) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - GameSceneController is null!", Base.LightBlue)); return EffectResult.Retry; }
            
            var gameTime = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if(gameTime == null) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Could not retrieve game time state", Base.LightBlue)); return EffectResult.Retry; }

            if (gameController.isResultSequence || gameController.Sequence == GameSceneControllerBase.ESequence.RESULT) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Results screen is active", Base.LightBlue)); return EffectResult.Unavailable; }

            // The test is strictly less than 2.0, so exactly 2.0 seconds of elapsed time passes.
            if(gameTime.ElapsedTime < 2.0f) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Game time is below 2 seconds", Base.LightBlue)); return EffectResult.Retry; }

            // Battle Mode only applies the effect to the Leader if BattleMode is active
            if (Base.InBattleMode) return Apply(gameController.LeaderPlayer);

            // The All Players variant of this effect applies it to every player.
            if (all)
            {
                // The result is Success if any one player is launched, and Retry when the list is
                // empty or every player fails.
                var result = EffectResult.Retry;
                foreach (var player in gameController.GetPlayerList())
                {
                    if (player != null && Apply(player) == EffectResult.Success)
                    {
                        result = EffectResult.Success;
                    }
                }
                return result;
            }
            // A null from GetPlayerID is caught by the first check of the private Apply and yields
            // Retry.
            return Apply(gameController.GetPlayerID(playerID));  
        }

        /// <summary>
        /// Uses the same rejection chain as the horizontal shove, then works in three steps: a jump
        /// if grounded, cancelling any downward velocity, then the upward push.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null) { return EffectResult.Retry; }

            var playerAction = targetPlayer.crntAction;
            ColliPathMesh playerGroundCollider = targetPlayer.CurrentGroundColli;
            // Holds the enum's zero value when there is no ground collider, so the log line and
            // the tunnel check never touch a null collider.
            ColliPathMesh.EAttr groundState = 0;
            if(playerGroundCollider != null)
            {
                groundState = playerGroundCollider.attr;
            }
            Base.Logger.LogMessage(Base.SetColor($"Slap: Zone: {Base.ActiveLevel}" +
                                                $" - Character: {targetPlayer.playerType}" +
                                                $" - Player Action: {playerAction}" +
                                                $" - Ground Collision state: {groundState}" +
                                                $" - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            // Acceptable values for playerActive
            if (!targetPlayer.isActiveAndEnabled) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player not active", Base.LightBlue)); return EffectResult.Unavailable; }


            // Unacceptable values for playerAction
            if (playerAction == PlayerBase.EActionIndex.DEAD || playerAction == PlayerBase.EActionIndex.DEAD_ACCELERATION || playerAction == PlayerBase.EActionIndex.DTH)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is dead", Base.LightBlue)); return EffectResult.Retry; }
            // GOAL returns Unavailable; the other action rejections return Retry.
            if (playerAction == PlayerBase.EActionIndex.GOAL)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in goal state", Base.LightBlue)); return EffectResult.Unavailable; }
            if (playerAction == PlayerBase.EActionIndex.LEFT_STAGE)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in spawn state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.LEVEL_CUTSCENE)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in level cutscene state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.EX_STAGE_EXIT || playerAction == PlayerBase.EActionIndex.EX_STAGE_GOAL)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.COOP_DEAD_ORI || playerAction == PlayerBase.EActionIndex.COOP_DEAD_SISTER || playerAction == PlayerBase.EActionIndex.COOP_DEAD_TOURISM)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in co-op death state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.GF_SWING)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is on swing", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.PIPE_WITH_GIMMICK || playerAction == PlayerBase.EActionIndex.GF_PIPE)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in pipe", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.GF_DECIDE)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in a unique gimmick state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction >= PlayerBase.EActionIndex.GF_ENE_FLD && playerAction <= PlayerBase.EActionIndex.GF_ENE_ANY)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in PF1 energy field state", Base.LightBlue)); return EffectResult.Retry; }
            // Every action value at or above CS_MOUSE_START_TO_ROLLING is rejected, not only that
            // one value.
            if (playerAction >= PlayerBase.EActionIndex.CS_MOUSE_START_TO_ROLLING)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in CS mouse state", Base.LightBlue)); return EffectResult.Retry; }
            if (playerAction == PlayerBase.EActionIndex.EF_AIR_CURRENT)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in EF air flow state", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerOnGround
            if (groundState == ColliPathMesh.EAttr.SLIDING_TUNNEL || groundState == ColliPathMesh.EAttr.SLIDING_TUNNEL_TRIALANGLE)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is in a tunnel", Base.LightBlue)); return EffectResult.Retry; }

            // A player that does not cast to PlayerMain2D returns Retry.
            var player = targetPlayer.TryCast<PlayerMain2D>();
            if (player == null) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue)); return EffectResult.Retry; }

            var inputStatus = player.InputPlyCtlr;
            if (inputStatus == null) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Could not retrieve input status", Base.LightBlue)); return EffectResult.Retry; }
            if (!inputStatus.playerPad.InputEnable) { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player input is disabled", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerZpos, playerZvelo
            float playerZpos = player.transform.position.z;
            // Exact float equality: only Z values of exactly 0, 3 or -3 pass.
            if (playerZpos != 0.0f && playerZpos != 3.0f && playerZpos != -3.0f)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is not in a safe Z axis state", Base.LightBlue)); return EffectResult.Retry; }
            if (player.VelocityZ != 0.0f)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is moving in the Z axis", Base.LightBlue)); return EffectResult.Retry; }

            // Unacceptable values for playerState
            var playerAnimation = player.crntAnimIndex;
            if (playerAnimation >= PlayerBase.EAnimIndex.PL0_MOD_GF_FLY_SOAR_L && playerAnimation <= PlayerBase.EAnimIndex.PC0_MOD_GF_FLY_SOAR_L_LV2)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is currently gliding", Base.LightBlue)); return EffectResult.Retry; }
            if (player.IsOnWall)
            { Base.Logger.LogMessage(Base.SetColor("Slap: Failed - Player is currently on a wall", Base.LightBlue)); return EffectResult.Retry; }

            // DoJump runs only for a grounded player; an airborne player goes straight to the
            // velocity changes.
            if (player.IsOnGround)
            {
                // The current X velocity goes in as the vector's X with 1 as Y, and DoJump takes
                // it by ref, so it must be a local.
                Vector3 jumpDirAndJumpScaleForMovingGround = new Vector3(player.VelocityX, 1, 0);
                player.DoJump(ref jumpDirAndJumpScaleForMovingGround);
            }

            float fullSpeed = 100.0f;

            // Read after DoJump, so it reflects any change the jump made to the Y velocity.
            float checkPlayerVelocityY = player.VelocityY;
            if (checkPlayerVelocityY < 0)
            {
                // A negative Y velocity is added back as its absolute value. For example, -4 leads
                // to adding 4 before the main push, while zero or positive values skip this step.
                checkPlayerVelocityY = Math.Abs(checkPlayerVelocityY);
                player.AddVelocityY(ref checkPlayerVelocityY, ref fullSpeed);
            }
            float targetVelocityY = 10.0f;
            playerAnimation = player.crntAnimIndex;
            // The animation is read again after the jump. If it is now in the JUMP through
            // PC0_MOD_JUMP_F range, the push drops to 6, so a grounded player who just jumped gets
            // 6 rather than 10.
            if (playerAnimation >= PlayerBase.EAnimIndex.JUMP && playerAnimation <= PlayerBase.EAnimIndex.PC0_MOD_JUMP_F)
            {
                targetVelocityY = 6.0f;
            }
            // fullSpeed is passed as 100 in both AddVelocityY calls.
            player.AddVelocityY(ref targetVelocityY, ref fullSpeed);

            Base.Logger.LogMessage(Base.SetColor("Slap: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }

    /// <summary>
    /// Slap Player 1
    /// </summary>
    [MLCC_EffectData(ID = "Slap", Name = "Slap - Player 1", Description = "Sends Player 1 to the air",
                 Categories = new string[] { "Player 1" }, Morality = Morality.Good, Price = 20)]
    class SlapPlayer1 : MLCC_Effect
    {
        // Player 1 can run in battle mode, where SlapBase.Apply redirects the launch to the
        // leader.
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InEpilogue && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            // Any exception is reported through PrintError under this effect's ID and becomes
            // Retry.
            try
            {
                return SlapBase.Apply(0);
            }
            catch (Exception ex) { Base.PrintError(ex, "Slap", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }

    /// <summary>
    /// Slap Player 2
    /// </summary>
    [MLCC_EffectData(ID = "Slap2", Name = "Slap - Player 2", Description = "Sends Player 2 to the air",
                 Categories = new string[] { "Player 2" }, Morality = Morality.Good, Price = 20)]
    class SlapPlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Excluded in battle mode, where the redirect would hit the leader rather than Player
            // 2.
            return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 is passed to GetPlayerID, and a null player gives Retry.
                return SlapBase.Apply(1);
            }
            catch (Exception ex) { Base.PrintError(ex, "Slap2", "OnTriggerEffect"); return EffectResult.Retry; }
        }
    }
}
