/*
 * Kills one player or every player for a timed or instant effect. The public Apply checks shared
 * game state first: restart cooldown, level completion, pause, scene controller and results
 * screen. It then picks targets, which are the leader in battle mode, each listed player when all
 * is set, or one player by index. It hands each target to the private Apply, which checks the
 * player's own action state and kills it. Non-2D players have their current action set straight to
 * the shared dead action. 2D players get a method on the 2D player type invoked by reflection,
 * once the scene timer passes two seconds.
 */
namespace EffectPack
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::BepInEx_CrowdControl.Effects;
    using global::BepInEx_CrowdControl.Effects.Data;
    using global::Il2CppInterop.Runtime;
    using global::Il2CppInterop.Runtime.InteropTypes.Arrays;
    using global::Orion;
    using global::OriPlayer;
    using global::UnityEngine;
    using global::EvveTix.CrowdControl;

    /// <summary>
    /// Holds no fields of its own; every input comes from the parameters, the shared Base flags or
    /// game singletons.
    /// </summary>
    internal static class KillPlayerBase
    {
        /// <summary>
        /// Checks run in a fixed order and the first failing one returns, so the log names one
        /// reason per attempt. In battle mode playerID and all are ignored and only
        /// controller.LeaderPlayer is targeted.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            // Disable On Restart
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if signpost or capsule touched
            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if game is paused
            var pauseManager = SysPauseManager.Instance;
            // The pause check reads IsPause from this instance, so a missing manager is treated as
            // retryable rather than as not paused.
            if (pauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }
            if (pauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var controller = GameSceneController.Instance;
            if (controller == null)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if an act has been completed
            if (controller.isResultSequence || controller.Sequence == GameSceneControllerBase.ESequence.eLS_MissionResult)
            {
                // With SkipActEpilogue set, an active results screen does not block the kill and
                // execution falls through to target selection.
                if (!Base.SkipActEpilogue)
                {
                    Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Results screen is active", Base.LightBlue));
                    // Unavailable, not Retry, separates the results screen from the transient
                    // states above.
                    return EffectResult.Unavailable;
                }
            }

            // Get player instance to kill
            if (Base.InBattleMode) return Apply(controller.LeaderPlayer);

            if (all)
            {
                // Starts at Retry and becomes Success once any player is killed. With two players
                // where the first is already dead (Retry) and the second is killed, the result is
                // Success.
                var result = EffectResult.Retry;

                var players = controller.GetPlayerList().GetEnumerator();
                while (players.MoveNext())
                {
                    var player = players.Current;
                    // Null list entries are skipped without affecting the result.
                    if (player != null && Apply(player) == EffectResult.Success)
                        result = EffectResult.Success;
                }

                // InEpilogue is cleared only on the all-players path, after the loop has run
                // whether or not anyone died.
                if (Base.InEpilogue)
                {
                    Base.InEpilogue = false;
                }

                return result;
            }

            // GetPlayerID may yield null for an unused index, which the private Apply turns into
            // Retry.
            return Apply(controller.GetPlayerID(playerID));
        }

        /// <summary>
        /// Validates one player's state and kills it, returning Success, Retry or Unavailable.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null) return EffectResult.Retry;

            // The action is read once and then used both for logging and for every state
            // comparison below.
            var action = targetPlayer.crntAction;

            // Logged before any check so that failed attempts also record zone, character, action
            // and position.
            Base.Logger.LogMessage(Base.SetColor($"KillPlayer: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {action} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            // Off if player inactive
            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Player not active", Base.LightBlue));
                // An inactive player gives Unavailable, while the action-based refusals below give
                // Retry.
                return EffectResult.Unavailable;
            }

            // Off if already dead
            if (action == PlayerBase.EActionIndex.eAct_Anim_Shared_Dead || action == PlayerBase.EActionIndex.eAct_Anim_Shared_NetDead || action == PlayerBase.EActionIndex.eAct_Shooting_Dead)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off if spawning
            if (action == PlayerBase.EActionIndex.eAct_Spawn)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Player is in spawn state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off level cutscene state
            if (action == PlayerBase.EActionIndex.eAct_Pl2D_ToLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Player is in level cutscene state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Off coop offscreen state
            if (action == PlayerBase.EActionIndex.eAct_Pl_Coop_DeadOffscr || action == PlayerBase.EActionIndex.eAct_Pl_Coop_DeadOffscrEnd || action == PlayerBase.EActionIndex.eAct_Pl_Coop_DeadOffscrStart)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }


            // TryCast returns null when the player's runtime type is not PlayerMain2D, which
            // selects the fallback branch.
            var player2D = targetPlayer.TryCast<PlayerMain2D>();

            // If not a 2D character
            if (player2D == null)
            {
                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Success - Player not a 2D type. Using fallback action method", Base.LightBlue));
                // Only the action index is overwritten; no other death handling is called on this
                // branch.
                targetPlayer.crntAction = PlayerBase.EActionIndex.eAct_Anim_Shared_Dead;         
            }
            // If a 2D character
            else
            {                    
                var timeController = GameSceneTimeController.Instance;
                // A missing time controller returns Retry without logging.
                if (timeController == null) return EffectResult.Retry;

                // Off if game time is too low (prevents softlock)
                if (timeController.ElapsedTime < 2f)
                {
                    // The elapsed-time gate applies only to 2D players. For example, an
                    // ElapsedTime of 1.5 gives Retry and 2.0 proceeds.
                    Base.Logger.LogMessage(Base.SetColor("KillPlayer: Failed - Game time is below 2 seconds", Base.LightBlue));
                    return EffectResult.Retry;
                }

                Base.Logger.LogMessage(Base.SetColor("KillPlayer: Success - Player is 2D type. Using crush kill method", Base.LightBlue));

                // The parameter count decides how the stored method is invoked, so the same code
                // works whether or not it takes arguments.
                int parameterCount = KillPlayer.SetSandwichedDeadMethod.GetParameters().Length;
                if (parameterCount != 0)
                {
                    // Passing Type.Missing for each parameter asks reflection to use each
                    // parameter's default value.
                    KillPlayer.SetSandwichedDeadMethod.Invoke(player2D, Enumerable.Repeat(Type.Missing, parameterCount).ToArray());
                }
                else
                {
                    // With no parameters, a null argument array is passed.
                    KillPlayer.SetSandwichedDeadMethod.Invoke(player2D, null);
                }
                
            }

            // Reached by both the fallback and the 2D branch.
            return EffectResult.Success;
        }
    }
}
