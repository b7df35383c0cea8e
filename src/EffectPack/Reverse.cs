/*
 * Pushes one player, or every player, the other way along the X axis. Five effect classes call
 * ReverseBase.Apply with a player index from 0 to 3 or with all set, and each wraps the call so
 * any exception is logged and becomes Retry. The public Apply checks scene-wide state (cooldown,
 * cutscene, pause, results screen, elapsed time) once, then picks the target players and hands
 * each to the private Apply overload. That overload rejects a long list of player actions,
 * animations, positions and collision states. It then chooses an X velocity from whether the
 * player is grounded and which way it is moving, and adds it with a fixed Y velocity of 100.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using Moon;
using Orion;
using OriColli;
using OriPlayer;
using EvveTix.CrowdControl;
using static OriPlayer.PlayerBase;

namespace EffectPack
{
    /// <summary>
    /// Holds the shared reverse logic; every effect class below delegates to it, and it keeps no
    /// state between calls.
    /// </summary>
    internal static class ReverseBase
    {
        /// <summary>
        /// Sends the player backwards
        /// </summary>
        /// <param name="all">If True, it will Apply reverse to ALL available players</param>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            // Scene-wide guards run once per call, before any player is chosen. In all mode, a
            // paused game or an active cutscene therefore fails the whole effect instead of each
            // player separately.
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            SysPauseManager sysPauseManagerInstance = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            if (sysPauseManagerInstance == null)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (sysPauseManagerInstance.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            GameSceneController gameSceneControllerInstance = GameSceneController.Instance;
            if (gameSceneControllerInstance == null)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The time controller is fetched from its singleton like the pause manager. A null
            // instance gives Retry because the elapsed-time check below needs it.
            GameSceneTimeController gameSceneTimeControllerInstance = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            if (gameSceneTimeControllerInstance == null)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (gameSceneControllerInstance.isResultSequence || gameSceneControllerInstance.Sequence == GameSceneControllerBase.ESequence.ResultSequence)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // The comparison is on a float, so an elapsed time of 1.99 gives Retry and 2.0 passes.
            if (gameSceneTimeControllerInstance.ElapsedTime < 2f)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // In battle mode playerID and all are ignored, and the leader player is always
            // targeted. Passing a PlayerBase selects the private overload, not this one. Of the
            // effect classes, only ReversePlayer1 leaves battle mode allowed in CanBeRan, so it is
            // the one that takes this path.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneControllerInstance.LeaderPlayer);
            }

            if (all)
            {
                // The combined result starts as Retry and becomes Success once any single player
                // succeeds. Other players' failures, including Unavailable, do not change it. An
                // empty list, or one holding only null entries, leaves Retry.
                EffectResult result = EffectResult.Retry;

                //Apply to all players
                Il2CppSystem.Collections.Generic.List<PlayerBase> playerList = gameSceneControllerInstance.GetPlayerList();
                foreach (PlayerBase player in playerList)
                {
                    if (player == null)
                        continue;

                    if (Apply(player) == EffectResult.Success)
                    {
                        result = EffectResult.Success;
                    }
                }

                return result;
            }

            // GetPlayerID turns the index into a player. A null result is caught by the first
            // check of the overload below and gives Retry.
            return Apply(gameSceneControllerInstance.GetPlayerID(playerID));
        }

        /// <summary>
        /// Checks one player's state and adds a reverse velocity if every check passes. Each
        /// rejection logs a reason and returns Retry, except an inactive player and the goal state,
        /// which return Unavailable. The checks run in order and the first match wins.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            EActionIndex playerCurrentAction = targetPlayer.crntAction;

            // The code allows CurrentGroundColli to be null. Every later use goes through ?., so a
            // null mesh never throws and does not count as a tunnel.
            ColliPathMesh colliPathMesh = targetPlayer.CurrentGroundColli;

            // This diagnostic line is written before any check, so every attempt records level,
            // character, action, ground attribute (none when there is no mesh) and position,
            // including attempts that are rejected.
            Base.Logger.LogMessage(Base.SetColor($"Reverse: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {playerCurrentAction} - Ground Collision state: {colliPathMesh?.attr ?? ColliPathMesh.EAttr.none} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }
            else if (
                    playerCurrentAction == EActionIndex.MarioDead ||
                    playerCurrentAction == EActionIndex.TweenRiderDead ||
                    playerCurrentAction == EActionIndex.BuddyDead
                    )
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.GOAL)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }
            else if (playerCurrentAction == EActionIndex.SPAWN)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in spawn state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.GIMMICK_WAIT)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in level cutscene state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.WAIT)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.TweenRiderCpldepart || playerCurrentAction == EActionIndex.TweenRiderCplDead || playerCurrentAction == EActionIndex.TweenRiderCplRespawn)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.SCR_SLID)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is on swing", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.PIPEENTRY || playerCurrentAction == EActionIndex.PIPE_EXIT)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in pipe", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.FORCED_ANM)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in a unique gimmick state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction >= EActionIndex.PEND_VERTICAL && playerCurrentAction <= EActionIndex.PEND_R)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in PF1 energy field state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction >= EActionIndex.FLOAT)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in CS mouse state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerCurrentAction == EActionIndex.EFFLO)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in EF air flow state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (colliPathMesh?.attr == ColliPathMesh.EAttr.tunnelTagIn || colliPathMesh?.attr == ColliPathMesh.EAttr.tunnelTagInOut)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is in a tunnel", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Only PlayerMain2D exposes the input controller, the wall and ground flags and
            // AddVelocityX used below, so any other player type gives Retry.
            PlayerMain2D player2DInstance = targetPlayer.TryCast<PlayerMain2D>();
            if (player2DInstance == null)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
                return EffectResult.Retry;
            }

            InputPlayerController inputPlayerControllerInstance = player2DInstance.InputPlyCtlr;
            if (inputPlayerControllerInstance == null)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (!inputPlayerControllerInstance.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Only Z positions 0, 3 and -3 are accepted.
            float positionZ = targetPlayer.transform.position.z;
            // The comparison is exact, so a position such as 2.999 is rejected.
            if (positionZ != 0f && positionZ != 3f && positionZ != -3f)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is not in a safe Z axis state", Base.LightBlue));
                return EffectResult.Retry;
            }
            
            // Any movement along Z, however small, gives Retry.
            if (targetPlayer.VelocityZ != 0f)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is moving in the Z axis", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The SNG01B to SNG03E animation range (logged as gliding) and wall contact both block
            // the effect. Like the action checks, this range depends on the order of EAnimIndex.
            if (player2DInstance.crntAnimIndex >= PlayerBase.EAnimIndex.SNG01B && player2DInstance.crntAnimIndex <= PlayerBase.EAnimIndex.SNG03E)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is currently gliding", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (player2DInstance.IsOnWall)
            {
                Base.Logger.LogMessage(Base.SetColor("Reverse: Failed - Player is currently on a wall", Base.LightBlue));
                return EffectResult.Retry;
            }

            // This default X velocity is kept when no branch below matches. That happens on the
            // ground with VelocityX exactly 0, or in the air with VelocityX 0 and
            // IsPlayerReverseAct false.
            float velocityX = -7.5f;
            // In the air the push always opposes the current X direction, except when VelocityX is
            // 0 and IsPlayerReverseAct is true, which gives 7.5.
            if (!player2DInstance.IsOnGround)
            {
                // Within the SSG01B to SSG03A animation range, only the sign of VelocityX matters
                // and the size is always 10: VelocityX -1 gives 10, and VelocityX 4 gives -10.
                if (player2DInstance.crntAnimIndex >= PlayerBase.EAnimIndex.SSG01B && player2DInstance.crntAnimIndex <= PlayerBase.EAnimIndex.SSG03A)
                {
                    if (player2DInstance.VelocityX < 0)
                    {
                        velocityX = 10f;
                    }
                    else if (player2DInstance.VelocityX > 0)
                    {
                        velocityX = -10f;
                    }
                    else if(Orion.GameScene_Helper.IsPlayerReverseAct)
                    {
                        //7.5 Velocity is sent if Shadow is being controlled backwards from the start.
                        velocityX = 7.5f;
                    }
                }
                else if (player2DInstance.VelocityX < -2f)
                {
                    // Outside that animation range the size grows from 15 to 22.5 once speed
                    // passes 2. VelocityX -3 gives 22.5, -1 gives 15, 3 gives -22.5 and 1 gives
                    // -15. Exactly -2 or 2 falls into the 15 branches.
                    velocityX = 22.5f;
                }
                else if (player2DInstance.VelocityX < 0f)
                {
                    velocityX = 15f;
                }
                else if (player2DInstance.VelocityX > 2)
                {
                    velocityX = -22.5f;
                }
                else if (player2DInstance.VelocityX > 0)
                {
                    velocityX = -15f;
                }
                else if (Orion.GameScene_Helper.IsPlayerReverseAct)
                {
                    velocityX = 7.5f;
                }
            }
            else if (player2DInstance.VelocityX > 2f || player2DInstance.VelocityX < -2f)
            {
                // On the ground the sign of VelocityX is not consulted. Any speed beyond 2 either
                // way gives -22.5, and any other nonzero speed gives -15, so a grounded VelocityX
                // of 5 and of -5 both get -22.5.
                velocityX = -22.5f;
            }
            else if (player2DInstance.VelocityX != 0f)
            {
                velocityX = -15f;
            }

            // The Y velocity is the same 100 in every case.
            float velocityY = 100f;

            // Both values go by ref as AddVelocityX requires. Once the call returns, the success
            // log and Success follow with no further check.
            player2DInstance.AddVelocityX(ref velocityX, ref velocityY);
            Base.Logger.LogMessage(Base.SetColor("Reverse: Success", Base.LightBlue));

            return EffectResult.Success;
        }
    }

    [MLCC_EffectData
    (
        ID = "Reverse",
        Name = "Reverse - Player 1",
        Description = "Sends Player 1 backwards",
        Morality = Morality.Evil,
        Price = 20,
        Categories = new[]
        {
            "Player 1"
        }
    )]
    class ReversePlayer1 : MLCC_Effect
    {
        // Unlike the other reverse effects in this file, battle mode is not excluded here, so in
        // battle mode this effect reaches the leader-player path in ReverseBase.Apply.
        public override bool CanBeRan()
        {
            if (!Base.InLevel || Base.InEpilogue || Base.InSpecialStage || Base.InBonusStage)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // The default arguments select player index 0 and a single target.
                return ReverseBase.Apply();
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, "Reverse", nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData
    (
        ID = "Reverse2",
        Name = "Reverse - Player 2",
        Description = "Sends Player 2 backwards",
        Morality = Morality.Evil,
        Price = 20,
        Categories = new[]
        {
            "Player 2"
        }
    )]
    class ReversePlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // Battle mode is excluded here because ReverseBase.Apply would ignore index 1 there
            // and target the leader instead.
            if (!Base.InLevel || Base.InEpilogue || Base.InBattleMode || Base.InSpecialStage || Base.InBonusStage)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 1 is resolved through GetPlayerID inside ReverseBase.Apply, and a missing
                // player gives Retry.
                return ReverseBase.Apply(1);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, "Reverse2", nameof(OnTriggerEffect));

                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData
    (
        ID = "Reverse3",
        Name = "Reverse - Player 3",
        Description = "Sends Player 3 backwards",
        Morality = Morality.Evil,
        Price = 20,
        Categories = new[]
        {
            "Player 3"
        }
    )]
    class ReversePlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            if (!Base.InLevel || Base.InEpilogue || Base.InBattleMode || Base.InSpecialStage || Base.InBonusStage)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 2 follows the same path as the other single-player reverses.
                return ReverseBase.Apply(2);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, "Reverse3", nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData
    (
        ID = "Reverse4",
        Name = "Reverse - Player 4",
        Description = "Sends Player 4 backwards",
        Morality = Morality.Evil,
        Price = 20,
        Categories = new[]
        {
            "Player 4"
        }
    )]
    class ReversePlayer4 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            if (!Base.InLevel || Base.InEpilogue || Base.InBattleMode || Base.InSpecialStage || Base.InBonusStage)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Index 3 follows the same path as the other single-player reverses.
                return ReverseBase.Apply(3);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, "Reverse4", nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// The price is double that of a single-player reverse, and one trigger can move several
    /// players.
    /// </summary>
    [MLCC_EffectData
    (
        ID = "ReverseAll",
        Name = "Reverse - All",
        Description = "Sends all Players backwards",
        Morality = Morality.Evil,
        Price = 40,
        Categories = new[]
        {
            "All Players"
        }
    )]
    class ReversePlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            if (!Base.InLevel || Base.InEpilogue || Base.InBattleMode || Base.InSpecialStage || Base.InBonusStage)
                return false;

            return true;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Setting all = true makes Apply walk GetPlayerList, so the index 0 passed here is
                // unused on that path. Success means at least one player was reversed.
                return ReverseBase.Apply(0, true);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, "ReverseAll", nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }
}
