/*
 * Carries out the enemy spawn effects: it checks the scene-wide game state, picks the target
 * player or players, checks each player's action and ground state, then clones a live enemy
 * already in the scene next to that player. The public Apply runs the global checks (restart
 * cooldown, level cutscene, level completion, pause, results screen, first 2 seconds of play) and
 * then calls the private per-player Apply. The per-player Apply chooses between shooting and 2D
 * spawning based on the player's runtime type. Both spawn paths end in CreateEnemy, which places
 * the clone ahead of the player's motion and starts a coroutine that deactivates it after 6
 * real-time seconds. Retry marks a state expected to clear soon; Unavailable marks a state that
 * will not, such as a results screen or having no enemy to clone.
 */
using BepInEx.Unity.IL2CPP.Utils;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Orion;
using OriColli;
using OriEne;
using OriPlayer;
using System;
using System.Collections;
using UnityEngine;
using EvveTix.CrowdControl;
using static OriPlayer.PlayerBase;

namespace EffectPack
{
    /// <summary>
    /// Holds no state of its own; every call reads Base and the game's singletons again.
    /// </summary>
    internal static class SpawnEnemyBase
    {
        /// <summary>
        /// playerID is a zero-based index used only when all is false and the game is not in battle
        /// mode. The checks run in order, and the first one that fails decides the result and
        /// writes its own log line.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The pause manager comes from the game's singleton accessor; a missing instance is
            // treated as temporary and answered with Retry.
            var sysPauseManager = Moon.MonoSingleton<SysPauseManager, Moon.ConstantBool._true, Moon.ConstantBool._false>.Instance;
            if (sysPauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (sysPauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The scene controller supplies the results-screen state, the player list and the
            // battle-mode leader used below.
            var gameSceneController = GameSceneController.Instance;
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            var gameSceneTimeController = Moon.MonoSingleton<GameSceneTimeController, Moon.ConstantBool._false, Moon.ConstantBool._false>.Instance;
            if (gameSceneTimeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneControllerBase.ESequence.WaitPlayerResult)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Results screen is active", Base.LightBlue));
                // A results screen gives Unavailable rather than Retry, unlike the other checks in
                // this method.
                return EffectResult.Unavailable;
            }
            else if (gameSceneTimeController.ElapsedTime < 2f)
            {
                // Spawns in the first 2 seconds of elapsed scene time are refused; for example, an
                // ElapsedTime of 1.5 gives Retry and 2.0 passes.
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InBattleMode)
            {
                // In battle mode the spawn always targets the current leader, whatever playerID
                // and all say.
                return Apply(gameSceneController.LeaderPlayer);
            }

            if (all)
            {
                // Starts as Retry, so an empty list or a list where every player fails gives
                // Retry; a single Success among the players makes the whole call Success, and
                // per-player Unavailable results are not passed on.
                EffectResult result = EffectResult.Retry;

                // Each non-null player is tried on its own, so a rejection for one player does not
                // stop the spawns for the others.
                foreach (var currentPlayer in gameSceneController.GetPlayerList())
                {
                    if (currentPlayer != null)
                    {
                        if (Apply(currentPlayer) == EffectResult.Success)
                        {
                            result = EffectResult.Success;
                        }
                    }
                }

                return result;
            }
            else
            {
                // GetPlayerID may give null for an index with no player; the per-player Apply
                // answers that case with Retry.
                return Apply(gameSceneController.GetPlayerID(playerID));
            }
        }

        /// <summary>
        /// Per-player gate: reads the current action and the ground collision, logs them, rejects
        /// action and ground states listed below, and then hands off to the spawn path for the
        /// player's type.
        /// </summary>
        private static EffectResult Apply(PlayerBase targetPlayer)
        {
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            EActionIndex crntAction = targetPlayer.crntAction;
            
            // The ground collision can be null; in that case attr stays at the enum default and no
            // ground attribute is read.
            ColliPathMesh currentGroundCollision = targetPlayer.CurrentGroundColli;
            ColliPathMesh.EAttr collisionAttr = default;
            if (currentGroundCollision != null)
            {
                collisionAttr = currentGroundCollision.attr;
            }

            // Written before any check, so every attempt, including rejected ones, leaves the
            // zone, character, action, ground attribute and position in the log.
            Base.Logger.LogMessage(Base.SetColor($"SpawnEnemy: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {crntAction} - Ground Collision state: {collisionAttr} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player not active", Base.LightBlue));
                // An inactive player object gives Unavailable, while the action-based rejections
                // below give Retry.
                return EffectResult.Unavailable;
            }
            else if (crntAction is EActionIndex.Dead or EActionIndex.OnDeadCommon or EActionIndex.OnDeadFall)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction == EActionIndex.GoalCallStart)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }
            else if (crntAction == EActionIndex.EventDemo)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in level cutscene state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction == EActionIndex.SpStageExit)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction is EActionIndex.DeathRoot or EActionIndex.OnDeadPointCancel or EActionIndex.OnDeadPointRestartRequest)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction is EActionIndex.PipeInStart or EActionIndex.PipeOutStart)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in pipe", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction == EActionIndex.GimmickHold)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in a unique gimmick state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if ((int)crntAction is >= 77 and <= 79)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in PF1 energy field state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (crntAction == EActionIndex.EFAirFlow_Gliding)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in EF air flow state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (collisionAttr == ColliPathMesh.EAttr.TUNNELL || collisionAttr == ColliPathMesh.EAttr.TUNNELR)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is in a tunnel", Base.LightBlue));
                return EffectResult.Retry;
            }

            // TryCast from the IL2CPP interop layer returns null when the object is not that type,
            // so a player that is neither 2D nor Shooting fails the next check.
            PlayerMain2D player2D = targetPlayer.TryCast<PlayerMain2D>();
            PlayerShooting playerShooting = targetPlayer.TryCast<PlayerShooting>();
            if (player2D == null && playerShooting == null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player is not a valid type for this effect. Must be: 2D or Shooting", Base.LightBlue));
                return EffectResult.Retry;
            }

            InputPlayerController inputPlayerController = targetPlayer.InputPlyCtlr;
            if (inputPlayerController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (!inputPlayerController.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            // When both casts succeed, the Shooting path wins because it is checked first.
            if (playerShooting != null)
            {
                Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Success - Player type is Shooting", Base.LightBlue));
                return PlayerShootingCreate(targetPlayer);
            }

            Base.Logger.LogMessage(Base.SetColor("SpawnEnemy: Success - Player type is 2D", Base.LightBlue));
            return Player2DCreate(targetPlayer);
        }

        /// <summary>
        /// Finds every EneShootingBase in the scene, inactive ones included, and makes up to 5
        /// random picks; the first live pick is cloned. Five picks that all land on dead enemies
        /// give Unavailable even if a live one exists: with 1 live enemy among 20, the chance of
        /// missing it is (19/20)^5, about 23%.
        /// </summary>
        public static EffectResult PlayerShootingCreate(PlayerBase player)
        {
            Il2CppArrayBase<EneShootingBase> enemySet = UnityEngine.Object.FindObjectsByType<OriEne.EneShootingBase>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            if (enemySet.Length == 0)
            {
                // Nothing of the shooting type exists to clone, so no number of retries would
                // help.
                return EffectResult.Unavailable;
            }

            for (int i = 0; i < 5; i++)
            {
                // The upper bound of Random.Shared.Next is exclusive, so index stays within 0 to
                // Length - 1; the same index can be picked more than once.
                int index = System.Random.Shared.Next(0, enemySet.Length);
                if (!enemySet[index].IsDead)
                {
                    CreateEnemy(player, enemySet[index]);
                    return EffectResult.Success;
                }
            }

            return EffectResult.Unavailable;
        }

        /// <summary>
        /// Tries a fixed list of 2D enemy types in order and clones the first live instance of the
        /// first type that has one. A type earlier in the list therefore always wins when several
        /// listed types are present in the act, and inactive objects are searched too.
        /// </summary>
        public static EffectResult Player2DCreate(PlayerBase player)
        {
            // This type and the next are raised by 0.25 units when cloned; the other types get no
            // extra vertical offset except EneEggRobo01.
            EnemyNormalBase[] enemies = UnityEngine.Object.FindObjectsByType<EneAmidakujiMech>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy, 0.25f);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneCaterpillarMecha>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy, 0.25f);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneScorpionMecha>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneBarrelThrower>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneCrawlton>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneEggRobo01>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    // EneEggRobo01 is lowered by 0.25 units instead of raised.
                    CreateEnemy(player, enemy, -0.25f);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneFlyThorn02>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneFlyThorn03>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneFlyThorn>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneJellyfishMecha>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneKangaclanga>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneMantisMecha>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EnePiranhaMecha02>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneBatBrain>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneGanigani>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            enemies = UnityEngine.Object.FindObjectsByType<EneWatermelonMecha>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (!enemy.IsDead())
                {
                    CreateEnemy(player, enemy);
                    return EffectResult.Success;
                }
            }

            // Reached only when no listed type has a live instance in the scene.
            return EffectResult.Unavailable;
        }

        /// <summary>
        /// Performs a copy of the enemy next to the player's current position
        /// </summary>
        public static void CreateEnemy(PlayerBase player, EnemyBase enemy, float yAdjust = 0f)
        {
            // Place the copy ahead of the player in the direction of movement
            EnemyBase enemySpawn = UnityEngine.Object.Instantiate(enemy);
            // The horizontal offset follows the sign of VelocityX, which puts the clone 0.6 units
            // ahead of a moving player; for example, a player at x = 10 moving left gets a clone
            // at x = 9.4.
            Vector3 position = player.transform.position;
            
            if (player.VelocityX < 0)
            {
                position.x += -0.6f;
            }
            else if (player.VelocityX == 0)
            {
                // When the player is not moving horizontally, the act's reverse flag decides the
                // side, and the offset drops to 0.1 units.
                if (GameScene_Helper.IsPlayerReverseAct)
                {
                    position.x += -0.1f;
                }
                else
                {
                    position.x += 0.1f;
                }
            }
            else
            {
                position.x += 0.6f;
            }

            // The vertical offset of 0.4 follows the sign of VelocityY, with no offset at exactly
            // zero. A falling EneEggRobo01 clone therefore ends 0.4 + 0.25 = 0.65 units below the
            // player.
            if (player.VelocityY < 0)
            {
                position.y += -0.4f;
            }
            else if (player.VelocityY > 0)
            {
                position.y += 0.4f;
            }

            if (yAdjust != 0f)
            {
                position.y += yAdjust;
            }

            enemySpawn.transform.position = position;
            // The source enemy may be inactive, because the searches include inactive objects, so
            // the clone is activated explicitly.
            enemySpawn.gameObject.SetActive(true);

            // The coroutine runs on the clone itself, and Unity stops it if the clone is destroyed
            // or deactivated first.
            enemySpawn.StartCoroutine(WaitCoroutine(enemySpawn));
        }

        /// <summary>
        /// Waits 6 seconds of unscaled time, so pauses and time scaling do not lengthen it, then
        /// one more frame, then deactivates the clone instead of destroying it.
        /// </summary>
        private static IEnumerator WaitCoroutine(UnityEngine.MonoBehaviour monoBehaviour)
        {
            yield return new WaitForSecondsRealtime(6f);
            yield return null;
            try
            {
                // Unity's overloaded equality treats a destroyed object as null, so a clone
                // destroyed during the wait ends the coroutine here.
                if (monoBehaviour == null)
                {
                    yield break;
                }
                // Any exception from this deactivation is caught by the empty catch, so the
                // coroutine still ends without raising it.
                monoBehaviour.gameObject.SetActive(false);
            }
            catch
            {}
        }
    }
}
