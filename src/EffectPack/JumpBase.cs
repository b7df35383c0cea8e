/*
 * Makes a player jump on request, after a chain of gates rejects any request made while the game,
 * the scene or the player is in a state where a jump would misbehave. The public Apply checks
 * global conditions first: restart cooldown, cutscene, level end, pause, results screen, and under
 * two seconds of elapsed time. It then resolves the target players and calls the private Apply for
 * each one, which checks that player's action, position, input and animation. Transient states
 * return Retry and lasting ones return Unavailable. A grounded player gets the upward boost one
 * frame later through a coroutine, while an airborne player gets it at once.
 */
using BepInEx.Unity.IL2CPP.Utils;
using Moon;
using OriColli;
using OriPlayer;
using OriUnit;
using Orion;
using EvveTix.CrowdControl;

namespace EffectPack;

internal static class JumpBase
{
    /// <summary>
    /// Gates run in order and the first failure returns. Each singleton is null-checked before it
    /// is read. The results screen returns Unavailable; every other gate here returns Retry.
    /// </summary>
    public static EffectResult Apply(int playerID = 0, bool all = false)
    {
        if (Base.CooldownRestart)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - On Restart cooldown"));
            return EffectResult.Retry;
        }

        if (Base.InLevelCutscene)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Level cutscene is active"));
            return EffectResult.Retry;
        }

        if (Base.IsLevelCompleted)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Signpost or Capsule hit"));
            return EffectResult.Retry;
        }

        var sysPauseManager = SysPauseManager.Instance;
        if (sysPauseManager == null)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - SysPauseManager is null!"));
            return EffectResult.Retry;
        }

        if (sysPauseManager.IsPause)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Game is paused"));
            return EffectResult.Retry;
        }

        var gameSceneController = GameSceneController.Instance;
        if (gameSceneController == null)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - GameSceneController is null!"));
            return EffectResult.Retry;
        }

        var gameSceneTimeController = GameSceneTimeController.Instance;
        if (gameSceneTimeController == null)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Could not retrieve game time state"));
            return EffectResult.Retry;
        }

        // The results screen counts as active if either the flag is set or the sequence equals
        // RESULT.
        if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneControllerBase.ESequence.RESULT)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Results screen is active"));
            return EffectResult.Unavailable;
        }

        // A request in the first two seconds of scene time is deferred; for example, an
        // ElapsedTime of 1.5 gives Retry.
        if (gameSceneTimeController.ElapsedTime < 2f)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Game time is below 2 seconds"));
            return EffectResult.Retry;
        }

        // In battle mode, playerID and all are ignored and the leader player is the only target.
        if (Base.InBattleMode)
        {
            return Apply(gameSceneController.LeaderPlayer);
        }

        // With all set, each non-null player is tried. The result is Success if at least one
        // player jumped, and Retry otherwise, even when every player returned Unavailable. For
        // example, Retry, Success, Unavailable gives Success.
        if (all)
        {
            var result = EffectResult.Retry;
            foreach (var player in gameSceneController.GetPlayerList())
            {
                if (player == null) continue;
                if (Apply(player) == EffectResult.Success)
                {
                    result = EffectResult.Success;
                }
            }

            return result;
        }

        // GetPlayerID maps the index (0 for Player 1) to a player; a null player becomes Retry in
        // the overload below.
        return Apply(gameSceneController.GetPlayerID(playerID));
    }

    /// <summary>
    /// Checks one player's state, and if every check passes, queues the Jump action and adds upward
    /// velocity. Inactive, goal-state and pixel-state players return Unavailable; all other
    /// failures return Retry.
    /// </summary>
    private static EffectResult Apply(PlayerBase targetPlayer)
    {
        if (targetPlayer == null)
        {
            return EffectResult.Retry;
        }

        var currentPlayerAction = targetPlayer.crntAction;
        var currentGroundColli = targetPlayer.CurrentGroundColli;
        // With no ground collider, for example while airborne, the attribute stays TYPE_Default,
        // so the tunnel check below cannot match.
        var currentGroundColliAttr = ColliPathMesh.EAttr.TYPE_Default;
        if (currentGroundColli != null)
        {
            currentGroundColliAttr = currentGroundColli.attr;
        }

        // Logs a state snapshot before any per-player check, so every attempt that gets this far
        // leaves a trace even if it fails afterwards.
        Base.Logger.LogMessage(Base.SetColor($"Jump: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {currentPlayerAction} - Ground Collision state: {currentGroundColliAttr} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}"));

        if (!targetPlayer.isActiveAndEnabled)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player not active"));
            return EffectResult.Unavailable;
        }

        if (currentPlayerAction is PlayerBase.EActionIndex.Hitodama or PlayerBase.EActionIndex.Gameover or PlayerBase.EActionIndex.GameoverReleaseWait)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is dead"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction == PlayerBase.EActionIndex.GoalLadder)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in goal state"));
            return EffectResult.Unavailable;
        }

        if (currentPlayerAction == PlayerBase.EActionIndex.LevelCutscene)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in level cutscene state"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction == PlayerBase.EActionIndex.WarpWait)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is exiting a Special/Bonus stage"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction is PlayerBase.EActionIndex.DiedWait or PlayerBase.EActionIndex.Died or PlayerBase.EActionIndex.Save)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in co-op death state"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction == PlayerBase.EActionIndex.Damage)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in damage state"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction is PlayerBase.EActionIndex.PipeInOutV or PlayerBase.EActionIndex.PipeInOutH)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in pipe"));
            return EffectResult.Retry;
        }
        
        if (currentPlayerAction == PlayerBase.EActionIndex.HookShotSlow)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in a unique gimmick state"));
            return EffectResult.Retry;
        }

        // Range tests rely on the enum's declared order. Every action value from EF1_ENTRY to
        // EF1_OUT inclusive is rejected, so reordering or inserting enum members changes what this
        // check covers.
        if (currentPlayerAction is >= PlayerBase.EActionIndex.EF1_ENTRY and <= PlayerBase.EActionIndex.EF1_OUT)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in PF1 energy field state"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction is >= PlayerBase.EActionIndex.EF_NoGravityEnter and <= PlayerBase.EActionIndex.EF_NoGravityStay)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is affected by zero gravity"));
            return EffectResult.Retry;
        }

        if (currentPlayerAction == PlayerBase.EActionIndex.EF_AirFlowStay)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in EF air flow state"));
            return EffectResult.Retry;
        }
        
        if (currentGroundColliAttr is ColliPathMesh.EAttr.TYPE_TunnelEntrance or ColliPathMesh.EAttr.TYPE_TunnelUnderWaterEntrance)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is in a tunnel"));
            return EffectResult.Retry;
        }

        // TryCast returns null when the player is not a PlayerMain2D, so only 2D players can be
        // made to jump.
        var player2D = targetPlayer.TryCast<PlayerMain2D>();
        if (player2D == null)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is not a valid type for this effect. Must be: 2D"));
            return EffectResult.Retry;
        }

        var inputPlayerController = player2D.InputPlyCtlr;
        if (inputPlayerController == null)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Could not retrieve input status"));
            return EffectResult.Retry;
        }

        if (!inputPlayerController.playerPad.InputEnable)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player input is disabled"));
            return EffectResult.Retry;
        }

        var playerPosZ = targetPlayer.transform.position.z;
        // This is an exact float comparison: only z values of 0, 3 or -3 pass, and a player at,
        // for example, 1.5 gets Retry.
        if (playerPosZ != 0 && playerPosZ != 3 && playerPosZ != -3)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is not in a safe Z axis state"));
            return EffectResult.Retry;
        }

        if (targetPlayer.VelocityZ != 0)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is moving in the Z axis"));
            return EffectResult.Retry;
        }

        var playerAnimState = player2D.crntAnimIndex;
        // Uses the same inclusive enum-range test, here over the glide animations from GLIDE to
        // GLIDE_LANDING_SW.
        if (playerAnimState is >= PlayerBase.EAnimIndex.GLIDE and <= PlayerBase.EAnimIndex.GLIDE_LANDING_SW)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player is currently gliding"));
            return EffectResult.Retry;
        }

        var inPixelState = false;
        // Chooses the pixel-state flag for player IDs 0 to 3. Any other ID leaves the flag false,
        // so the check passes.
        switch (targetPlayer.playerID)
        {
            case 0:
                inPixelState = Base.InCyberPixelP1;
                break;
            case 1:
                inPixelState = Base.InCyberPixelP2;
                break;
            case 2:
                inPixelState = Base.InCyberPixelP3;
                break;
            case 3:
                inPixelState = Base.InCyberPixelP4;
                break;
        }

        if (inPixelState)
        {
            Base.Logger.LogMessage(Base.SetColor("Jump: Failed - Player in special Pixel state"));
            return EffectResult.Unavailable;
        }

        // Set before velocity is added, so the grounded and airborne paths both rely on the same
        // queued Jump action.
        targetPlayer.nextAction = PlayerBase.EActionIndex.Jump;

        // Grounded players get their boost from the coroutine on a later frame, but Success is
        // returned now. The Success log line is written by the coroutine.
        if (player2D.IsOnGround)
        {
            player2D.StartCoroutine(OnGroundCoroutine(player2D));
            return EffectResult.Success;
        }

        {
            // Airborne players get a smaller, immediate boost: additionalVelocityY of 1 and
            // maxVelocityY of 100, both passed by ref as AddVelocityY requires.
            var maxVelocityY = 100.0f;
            var additionalVelocityY = 1f;
            player2D.AddVelocityY(ref additionalVelocityY, ref maxVelocityY);
        }

        Base.Logger.LogMessage(Base.SetColor("Jump: Success"));
        return EffectResult.Success;
    }

    /// <summary>
    /// Started with StartCoroutine on the player. yield return null resumes it on the next frame,
    /// after nextAction was set. It then passes 10 with maxVelocityY 100, ten times the airborne
    /// amount.
    /// </summary>
    private static System.Collections.IEnumerator OnGroundCoroutine(PlayerMain2D player)
    {
        yield return null;

        {
            var maxVelocityY = 100.0f;
            var additionalVelocityY = 10f;
            player.AddVelocityY(ref additionalVelocityY, ref maxVelocityY);
        }

        Base.Logger.LogMessage(Base.SetColor("Jump: Success"));
    }
}
