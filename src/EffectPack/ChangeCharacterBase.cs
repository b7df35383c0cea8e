/*
 * Swaps the single local player's character in a running 2D stage for another of five characters.
 * The swap keeps the player's position, motion, shield and power-up timers. Apply runs a long
 * chain of refusal checks first and reports why it refused through EffectResult. ForceApply skips
 * most of those checks and returns only true or false. Both paths then do the same steps: write
 * the new character ID and prefab name into the scene controller, spawn or reuse a player at a
 * shared checkpoint placed at the old player's position, and hand the leader role and camera to
 * the new player. A coroutine restores the saved state a few frames later. Spawned players are
 * cached per character ID in _players, and the checkpoint object is created once and kept across
 * scene loads.
 */
using System;
using System.Collections;
using BepInEx.Unity.IL2CPP.Utils;
using Moon;
using Orion;
using OriCam;
using OriColli;
using OriGmk;
using OriPlayer;
using OriUnit;
using UnityEngine;
using EvveTix.CrowdControl;

namespace EffectPack
{
    /// <summary>
    /// Holds only static state, so the player cache and the checkpoint are shared by every call to
    /// Apply and ForceApply for the whole session.
    /// </summary>
    internal static class ChangeCharacterBase
    {
        /// <summary>
        /// Colour argument passed to Base.SetColor for the informational log lines, which include
        /// every refusal reason and the success message.
        /// </summary>
        private const string Blue = "38;2;173;216;230m";
        /// <summary>
        /// Colour argument passed to Base.SetColor for the warning logged when spawning or swapping
        /// in the new player throws.
        /// </summary>
        private const string Yellow = "38;2;255;255;0m";

        /// <summary>
        /// Cache of spawned player objects, indexed by character ID 0 to 4, so its length of 5
        /// matches the switch cases. Both methods reach the default case and return before indexing
        /// for any other ID, so the index is always in range. An entry is filled the first time
        /// that character is spawned and is reused on later swaps.
        /// </summary>
        internal static PlayerBase?[] _players = new PlayerBase?[5];
        /// <summary>
        /// GameObject that hosts _checkPoint. It is created once, marked DontDestroyOnLoad, and
        /// never recreated while _checkPoint is non-null.
        /// </summary>
        private static GameObject? _gameObj;
        /// <summary>
        /// Spawn point for the new player, moved to the old player's position before every swap. It
        /// is also the position passed to the flying saucer rider lookup after the swap.
        /// </summary>
        private static GmkCheckPoint? _checkPoint;

        /// <summary>
        /// Validated character swap that returns an EffectResult. Retry marks conditions expected
        /// to clear soon, such as pauses, deaths, cutscenes, pipes or invincibility frames.
        /// Unavailable marks conditions that will not clear in the current situation, such as
        /// co-op, the results screen, a non-2D player or an unknown ID. Every check runs before any
        /// game state is written, so a refused call leaves the player untouched.
        /// </summary>
        public static EffectResult Apply(int characterID)
        {
            // CC payload refusal checks
            if (Base.PreventCharacterChange)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - This effect is currently restricted for safety reasons", Blue));
                // Unavailable, unlike the Retry answers below, signals that waiting will not help.
                // Base.PreventCharacterChange, Base.InCyberPixelP1 and Base.IsSonicRushModDetected
                // all lead to this result.
                return EffectResult.Unavailable;
            }
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - On Restart cooldown", Blue));
                return EffectResult.Retry;
            }
            if (Base.InCyberPixelP1)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player in special Pixel state", Blue));
                return EffectResult.Unavailable;
            }
            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Level cutscene is active", Blue));
                return EffectResult.Retry;
            }
            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Signpost or Capsule hit", Blue));
                return EffectResult.Retry;
            }
            if (Base.IsSonicRushModDetected)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Cannot be used with the Sonic Rush Conversion Mod", Blue));
                return EffectResult.Unavailable;
            }

            // Game status checks
            var pause = MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>.Instance;
            // The pause manager singleton can be null while no game scene is loaded. That is
            // treated as a transient state and answered with Retry.
            if (pause == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - SysPauseManager is null!", Blue));
                return EffectResult.Retry;
            }
            if (pause.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Game is paused", Blue));
                return EffectResult.Retry;
            }
            var gsController = Orion.GameSceneController.Instance;
            if (gsController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - GameSceneController is null!", Blue));
                return EffectResult.Retry;
            }
            // Refuses any player count other than one, including zero. ForceApply only refuses
            // counts above one.
            if (gsController.GetPlayerNum() != 1) // Bail if co-op is active
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Cannot be used in co-op", Blue));
                return EffectResult.Unavailable;
            }
            // Either flag alone is enough to refuse, because the result sequence can be flagged on
            // the controller or shown through its Sequence state.
            if (gsController.isResultSequence || gsController.Sequence == GameSceneControllerBase.ESequence.Result) // Bail if results are displaying
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Results screen is active", Blue));
                return EffectResult.Unavailable;
            }

            // Player Status Checks
            PlayerBase? player = gsController.LeaderPlayer;
            if (player == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is null!", Blue));
                return EffectResult.Retry;
            }
            if (!player.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player not active", Blue));
                return EffectResult.Unavailable;
            }
            
            // The current action is read once here, and every action check below compares against
            // this snapshot.
            PlayerBase.EActionIndex playerAction = player.crntAction;
            if (playerAction == PlayerBase.EActionIndex.Death || playerAction == PlayerBase.EActionIndex.DeathFire || playerAction == PlayerBase.EActionIndex.DeathSpwan)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is dead", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.Goal) // Bail if active player passed the goal; crashes can happen
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in goal state", Blue));
                return EffectResult.Unavailable;
            }
            if (playerAction == PlayerBase.EActionIndex.LevelStart) // Bail if the level start cutscene is playing
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in level cutscene state", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.OriginalBonusEnd) // Bail if active player is exiting a special stage; crashes can happen
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is exiting a Special/Bonus stage", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.DeathComDown || playerAction == PlayerBase.EActionIndex.DeathComFall || playerAction == PlayerBase.EActionIndex.DeathComFallWater) // Bail if someone died in coop; no reason to check in single but it's nice to have for co-op
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in co-op death state", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.Damage) // Can't repeat character change
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in damage state", Blue));
                return EffectResult.Retry;
            }
            // The range test depends on the declaration order of EActionIndex: every action
            // declared between NoGravSquatA and NoGravSquatC inclusive is refused.
            if (playerAction >= PlayerBase.EActionIndex.NoGravSquatA && playerAction <= PlayerBase.EActionIndex.NoGravSquatC) // Give them some more control again
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is affected by zero gravity", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.RideMiniMadStart) // Just letting them enjoy the ride
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is on swing", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.PipeInF || playerAction == PlayerBase.EActionIndex.PipeInB) // Wait till they get out of the pipe
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in pipe", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.slideStart) // I like water slides
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is on water slide", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.GmkWStonePassage) // some interaction with gimmick
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in a unique gimmick state", Blue));
                return EffectResult.Retry;
            }
            // Also an inclusive range over EActionIndex, so any action declared between
            // EfElectricDamage and EfElectricAreaOut counts as being in the energy field.
            if (playerAction >= PlayerBase.EActionIndex.EfElectricDamage && playerAction <= PlayerBase.EActionIndex.EfElectricAreaOut) // Wait till they're out of the field
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in PF1 energy field state", Blue));
                return EffectResult.Retry;
            }
            if (playerAction == PlayerBase.EActionIndex.EfAirFlowSng) // Wait till they're out of the air flow
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in EF air flow state", Blue));
                return EffectResult.Retry;
            }
            
            // Opt to use 2D player type specifically, since 3D levels can crash most of the time, you can still attempt to remove the catch-all
            PlayerMain2D? activePlayer = player.TryCast<PlayerMain2D>();
            // TryCast yields null when the leader is not a PlayerMain2D, so any player type other
            // than 2D stops here with Retry.
            if (activePlayer == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is not a valid type for this effect. Must be: 2D", Blue));
                return EffectResult.Retry;
            }
            
            // More character status checks
            InputPlayerController? inputController = activePlayer.InputPlyCtlr;
            if (inputController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Could not retrieve input status", Blue));
                return EffectResult.Retry;
            }
            // Input being disabled usually means an event or transition has control of the player,
            // so the swap waits and answers with Retry.
            if (!inputController.playerPad.InputEnable) // Check to see if player can input
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player input is disabled", Blue));
                return EffectResult.Retry;
            }
            // invincibleSec is the damage-recovery timer. It is separate from invincibleItemSec,
            // the power-up timer that is carried over to the new player later.
            if (activePlayer.invincibleSec > 0)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player has damage i-frames remaining", Blue));
                return EffectResult.Retry;
            }
            
            // Player position & velocity checks
            float playerPos_X = activePlayer.transform.position.x;
            float playerPos_Y = activePlayer.transform.position.y;
            float playerPos_Z = activePlayer.transform.position.z;
            // Exact float comparison: only Z values of exactly 0, 3 or -3 pass. A player at z =
            // 1.5, for example while moving between layers, is refused.
            if (playerPos_Z != 0 && playerPos_Z != 3 && playerPos_Z != -3)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is not in a safe Z axis state", Blue));
                return EffectResult.Retry;
            }
            // Any nonzero Z velocity, however small, means a layer change is in progress, so the
            // swap waits.
            if (activePlayer.VelocityZ != 0)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is moving in the Z axis", Blue));
                return EffectResult.Retry;
            }
            
            // Time checks
            GameSceneTimeController? timeController = MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>.Instance;
            // ElapsedTime is compared against 2, so the first two seconds of a stage always
            // produce Retry. For example, 1.9 is refused and 2.0 passes.
            if (timeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Could not retrieve game time state", Blue));
                return EffectResult.Retry;
            }
            if (timeController.ElapsedTime < 2)
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Game time is below 2 seconds", Blue));
                return EffectResult.Retry;
            }

            // Ground collision checks
            ColliPathMesh? groundColli = activePlayer.CurrentGroundColli;
            // Without a ground collider, for example while airborne, the attribute stays at the
            // enum's zero value. In that case the tunnel check below cannot match.
            ColliPathMesh.EAttr groundAttr = (ColliPathMesh.EAttr)0;
            if (groundColli != null) { groundAttr = groundColli.attr; }
            // Logged before the level-specific checks so that the position, action and ground
            // attribute are recorded even when one of those checks refuses.
            Base.Logger.LogMessage(Base.SetColor($"ChangeCharacter: Zone: {Base.ActiveLevel} - Character: {activePlayer.playerType} - Player Action: {activePlayer.crntAction} - Ground Collision state: {groundAttr} - Player Position: {playerPos_X} {activePlayer.transform.position.y} {playerPos_Z}", Blue));

            // Zone specific logic checks, some of these are duplicates of the earlier checks
            if (Base.ActiveLevel == GameLevel.LagoonCityAmy && playerPos_X > 26) // Bail if the player already passed a certain point in Amy's Moebius level
            {
                // Refused permanently for the rest of that section: any x past 26 in that level
                // returns Unavailable, for example x = 27.
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Cannot change character past Amy Piggyback section", Blue));
                return EffectResult.Unavailable;
            }
            // Both the solid and the semitransparent tunnel attributes are refused. The attribute
            // comes from the ground collider under the player at this moment.
            if (groundAttr == ColliPathMesh.EAttr.Collide_Tunnel || groundAttr == ColliPathMesh.EAttr.Collide_Tunnel_Semitransparent) // If we're in a tunnel, no tunnel changes
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is in a tunnel", Blue));
                return EffectResult.Retry;
            }
            // Any non-null RideCoaster reference counts as riding, whatever the coaster's state.
            if (activePlayer.RideCoaster != null) // Remove ability to use this command while on a PC2 ride coaster
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is on a PC2 ride coaster", Blue));
                return EffectResult.Unavailable;
            }
            // Uses the X and Y read from the transform above. See IsPlayerAtBossBorders for the
            // exact ranges.
            if (IsPlayerAtBossBorders(playerPos_X, playerPos_Y)) // Bail if player is at certain section of boss
            {
                Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is near a Boss looping border", Blue));
                return EffectResult.Retry;
            }

            // All checks done, attempt character change
            switch (characterID)
            {
                // Each case refuses a swap to the character already in use. Otherwise it writes
                // the same numeric ID into PassingData for slot 0 and the matching prefab name
                // into activeGamePlayerNameList[0]. Slot 0 is the only one written, which matches
                // the single-player check above.
                case 0: // Sonic
                    if (activePlayer.playerType == PlayerBase.EPlayerType.Sonic)
                    {
                        Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is already Sonic", Blue));
                        return EffectResult.Retry;
                    }
                    // CharaID must be written before Player_ResidentCache.PlayerLoad_Passing below
                    // reads PassingData.
                    gsController.PassingData.UserControlDatas[0].CharaID = 0;
                    gsController.activeGamePlayerNameList[0] = "Ply_Son_M00.prefab";
                    break;
                
                case 1: // Tails
                    if (activePlayer.playerType == PlayerBase.EPlayerType.Taily)
                    {
                        Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is already Tails", Blue));
                        return EffectResult.Retry;
                    }
                    gsController.PassingData.UserControlDatas[0].CharaID = 1;
                    gsController.activeGamePlayerNameList[0] = "Ply_Tai_M00.prefab";
                    break;
                
                case 2: // Knuckles
                    if (activePlayer.playerType == PlayerBase.EPlayerType.Knuckles)
                    {
                        Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is already Knuckles", Blue));
                        return EffectResult.Retry;
                    }
                    gsController.PassingData.UserControlDatas[0].CharaID = 2;
                    gsController.activeGamePlayerNameList[0] = "Ply_Knu_M00.prefab";
                    break;
                
                case 3: // Amy
                    if (activePlayer.playerType == PlayerBase.EPlayerType.Amy)
                    {
                        Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is already Amy", Blue));
                        return EffectResult.Retry;
                    }
                    gsController.PassingData.UserControlDatas[0].CharaID = 3;
                    gsController.activeGamePlayerNameList[0] = "Ply_Amy_M00.prefab";
                    break;
                
                case 4: // Trip
                    if (activePlayer.playerType == PlayerBase.EPlayerType.Tikal)
                    {
                        Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Failed - Player is already Trip", Blue));
                        return EffectResult.Retry;
                    }
                    gsController.PassingData.UserControlDatas[0].CharaID = 4;
                    gsController.activeGamePlayerNameList[0] = "Ply_Bri_M00.prefab";
                    break;

                // IDs outside 0 to 4 return here, before the _players array is indexed.
                default:
                    return EffectResult.Unavailable;
            }

            // Reset any lingering effects/sounds (Might not need all of these)
            if (Base.IsSuperP1)
            {
                // ChangeSuper takes its flag by reference, so a local variable has to be passed
                // even though its value is not used afterwards.
                bool dummy = false;
                activePlayer.ChangeSuper(ref dummy);
            }
            // These resets and sound stops are applied to the old player object, which is
            // deactivated after the swap.
            activePlayer.ResetSelectedEmeraldAll(); // Ensure we don't have super emeralds
            activePlayer.emeraldActiveSec = 0;
            activePlayer.StopSe(PlayerBase.ESe.AuraShieldStart_200); // Stop Shield sounds
            activePlayer.StopSe(PlayerBase.ESe.ShieldStart_502);
            activePlayer.StopSe(PlayerBase.ESe.ShieldExp_503);
            activePlayer.StopSe(PlayerBase.ESe.WaterHitStart_43); // Stop Water shield sounds
            activePlayer.StopSe(PlayerBase.ESe.WaterHitLoop_39);
            activePlayer.StopSe(PlayerBase.ESe.DangerWater_303);
            activePlayer.StopSe(PlayerBase.ESe.SuperMove_401);
            activePlayer.StopSe(PlayerBase.ESe.spaceGetEmeraldSuper_29);
            // Runs after the switch so the resident cache is fed PassingData that already holds
            // the new CharaID. PlayerLoad_Start then begins that load before the new player is
            // spawned.
            Player_ResidentCache.PlayerLoad_Passing(gsController.PassingData);
            Player_ResidentCache.PlayerLoad_Start();
            
            // Get player states
            float velocityX = activePlayer.VelocityX;
            // State is captured from the old player before the swap, because that object is
            // removed and deactivated below. These values are what WaitCoroutine and the barrier
            // step later restore.
            float velocityY = activePlayer.VelocityY;
            bool isBarrier = activePlayer.IsBarrierState;
            float invincibilityTime = activePlayer.invincibleItemSec;
            float speedShoesTime = activePlayer.speedUpSec;
            bool isOnFlyingSaucer = activePlayer.IsRideOnFlyingSaucer;
            // This is the X read during validation, so the Golden Capital check uses the same
            // position the logs and border check saw.
            float playerXPos = playerPos_X;
            UnitObjBase.EDirectionType playerDirectionType = activePlayer.DireType;

            // Golden Capital/Trip Golden Capital hard coded logic check
            if (Base.ActiveLevel == GameLevel.GoldenCapital2 || Base.ActiveLevel == GameLevel.GoldenCapital3_Trip)
            {
                // In these two levels, the inclusive X bands from -38 to -10 and from 47 to 160
                // are treated as saucer sections even if IsRideOnFlyingSaucer is false. For
                // example, x = 100 forces the flag on, and x = 0 leaves it as read.
                if ((playerXPos >= -38 && playerXPos <= -10) || (playerXPos >= 47 && playerXPos <= 160))
                {
                    isOnFlyingSaucer = true;
                }
            }

            // Dumb code to reverse player velocity if they're facing the other way and we're on a slope
            if (activePlayer.direType == UnitObjBase.EDirectionType.Right && groundColli != null)
            {
                // Only when facing right and standing on a ground collider: a negative X velocity
                // becomes positive, so -5 becomes 5. Facing left, or in the air, the captured
                // velocity is kept as is.
                if (velocityX < 0)
                {
                    velocityX *= -1;
                }
            }

            // Create a checkpoint to spawn the new player at
            if (_checkPoint == null)
            {
                // Runs only on the first swap of the session. DontDestroyOnLoad keeps the object
                // alive across scene changes, so later swaps only reposition it.
                _gameObj = new GameObject();
                _checkPoint = _gameObj.AddComponent<GmkCheckPoint>();
                GameObject.DontDestroyOnLoad(_gameObj);
                GameObject.DontDestroyOnLoad(_checkPoint);
                // Identification is set once, when the checkpoint is created.
                _checkPoint.Identification = 555;
            }
            // Spawning from this checkpoint puts the new player exactly where the old one stood.
            _checkPoint.transform.position = activePlayer.transform.position;

            // Prepare new player for spawn
            PlayerBase newActivePlayer;
            try
            {
                // The first swap to a character spawns a fresh player and caches it. Later swaps
                // to the same character take the reuse branch below.
                if (_players[characterID] == null)
                {
                    // The new player is spawned before the old one is removed. Index 0 of
                    // activePlayerList is then read as the new player, so this step depends on the
                    // list order after RemovePlayer.
                    gsController.SpawnPlayer(0, _checkPoint, gsController.playerContainer.transform, false, false);
                    gsController.RemovePlayer(activePlayer);
                    // Each pixel data file named by the new player is loaded through the scene
                    // controller before the player is cached.
                    newActivePlayer = gsController.activePlayerList[0];
                    foreach (string pixcelName in newActivePlayer.pixcelFileName) // Load neccesary pixcel data
                    {
                        gsController.LoadPlayerPixcelDataMain(newActivePlayer, pixcelName);
                    }
                    // The cache entry is written only after spawning and loading succeed. If any
                    // of that throws, the entry stays null and the next attempt spawns again.
                    _players[characterID] = newActivePlayer;
                }
                else // Reusing player object is broken currently, everything visually works (ok not everything, some sounds are left over) but the game thinks the player is always in the water
                {
                    // The cached object is re-added to the controller and reset by hand. Its
                    // velocity is zeroed, its next action is set to Jump, and it is moved to the
                    // old player's position.
                    newActivePlayer = _players[characterID];
                    gsController.RemovePlayer(activePlayer);
                    gsController.AddPlayer(newActivePlayer);
                    newActivePlayer.VelocityX = 0;
                    newActivePlayer.VelocityY = 0;
                    newActivePlayer.VelocityZ = 0;
                    newActivePlayer.nextAction = PlayerBase.EActionIndex.Jump;
                    bool isActive = false;
                    newActivePlayer.IsEventPlayer = false;
                    newActivePlayer.transform.position = activePlayer.transform.position;
                    // The barrier, speed-up and invincibility calls all pass the same false flag.
                    // WaitCoroutine and the barrier step after the swap then apply the captured
                    // values.
                    newActivePlayer.ApplyBarrier(ref isActive);
                    newActivePlayer.ApplySpeedUp(ref isActive, 30);
                    newActivePlayer.ApplyInbincible(ref isActive, false);
                    newActivePlayer.gameObject.SetActive(true);
                }
                // The old player is only deactivated, not destroyed. If it was a cached entry, it
                // can be reactivated by a later swap back to its character.
                activePlayer.gameObject.SetActive(false);
            }
            catch
            {
                // On any exception in the spawn or swap, PreventRestart is left true and the
                // method reports Unavailable. It is cleared only when a later swap reaches the end
                // successfully.
                Base.PreventRestart = true;
                // Maps the ID back to a display name for the warning. The default arm yields an
                // empty name, but the earlier switch means only IDs 0 to 4 get here.
                string characterName = characterID switch { 0 => "Sonic", 1 => "Tails", 2 => "Knuckles", 3 => "Amy", 4 => "Trip", _ => "" };
                Base.Logger.LogWarning(Base.SetColor($"ChangeCharacter: Failed to spawn character {characterName}", Yellow));
                return EffectResult.Unavailable;
            }

            // Runs after the swap so the controller's leader reference points at the new object.
            // The camera call on the next line relies on that.
            gsController.FixLeaderDesignatePlayer(newActivePlayer); // Sets the "active player"

            // All character change processes done, now set up the new player
            MonoSingleton<CinemachineCamera2DManager, ConstantBool._false, ConstantBool._false>.Instance.FollowStart(); // Fix camera

            if (isOnFlyingSaucer) // Make sure player can enter certain doors after character change
            {
                // Looks up a saucer at the checkpoint position, which is the old player's
                // position, and seats the new player on it directly. When no saucer is returned,
                // the step is skipped.
                GmkFlyingSaucer? saucerRide = MonoSingleton<GmkFlyingSaucerBastion, ConstantBool._false, ConstantBool._false>.Instance.DirectRider(_checkPoint.transform.position, null, newActivePlayer);
                if (saucerRide != null)
                {
                    saucerRide.FirstRiderGround();
                }
            }
            // The shield is reapplied here, right after the swap, while velocity, direction and
            // power-up timers wait for the coroutine.
            if (isBarrier)
            {
                newActivePlayer.ApplyBarrier(ref isBarrier);
            }
            
            // Variables used elsewhere
            Base.HasChangedCharacter = true; // State variable
            // Base.HasChangedCharacter, Base.HasChangedCharacterInZone and Base.PreventRestart are
            // set only on this success path. A refused or failed swap leaves them as they were.
            Base.HasChangedCharacterInZone = true;
            Base.PreventRestart = false;
            Base.Logger.LogMessage(Base.SetColor("ChangeCharacter: Success", Blue));

            // The coroutine runs on the new player's MonoBehaviour, so it keeps running after the
            // old player is deactivated. It carries the captured velocity, timers and direction.
            newActivePlayer.StartCoroutine(WaitCoroutine(newActivePlayer.TryCast<PlayerMain2D>(), velocityX, velocityY, invincibilityTime, speedShoesTime, playerDirectionType)); // Enforce velocity, powerups & direction type
            return EffectResult.Success;
        }

        /// <summary>
        /// Unchecked version of the swap, returning true on success and false on refusal or error.
        /// Of Apply's checks it keeps only the rush-mod flag, a null controller, more than one
        /// player, a null leader, a non-2D player and swapping to the same character. The whole
        /// body sits inside a try block, so an unexpected exception is logged and reported as false
        /// instead of escaping.
        /// </summary>
        public static bool ForceApply(int characterID)
        {
            try
            {
                if (Base.IsSonicRushModDetected)
                {
                    return false;
                }

                var gsController = Orion.GameSceneController.Instance;
                if (gsController == null)
                {
                    return false;
                }
                // Only counts above one are refused, so a count of zero continues, unlike in
                // Apply.
                if (gsController.GetPlayerNum() > 1) // Bail if co-op is active
                {
                    return false;
                }

                PlayerBase? player = gsController.LeaderPlayer;
                if (player == null)
                {
                    return false;
                }

                // The 2D player is required here too, since the spawn, cache and coroutine steps
                // all work on PlayerMain2D.
                PlayerMain2D? activePlayer = player.TryCast<PlayerMain2D>();
                if (activePlayer == null) // Opt to use 2D player type specifically, since 3D levels can crash most of the time, you can still attempt to remove the catch-all
                {
                    return false;
                }

                // Same ID-to-prefab mapping as in Apply: slot 0 of PassingData and
                // activeGamePlayerNameList, and no swap to the current character.
                switch (characterID)
                {
                    case 0: // Sonic
                        if (activePlayer.playerType == PlayerBase.EPlayerType.Sonic)
                        {
                            return false;
                        }
                        gsController.PassingData.UserControlDatas[0].CharaID = 0;
                        gsController.activeGamePlayerNameList[0] = "Ply_Son_M00.prefab";
                        break;

                    case 1: // Tails
                        if (activePlayer.playerType == PlayerBase.EPlayerType.Taily)
                        {
                            return false;
                        }
                        gsController.PassingData.UserControlDatas[0].CharaID = 1;
                        gsController.activeGamePlayerNameList[0] = "Ply_Tai_M00.prefab";
                        break;

                    case 2: // Knuckles
                        if (activePlayer.playerType == PlayerBase.EPlayerType.Knuckles)
                        {
                            return false;
                        }
                        gsController.PassingData.UserControlDatas[0].CharaID = 2;
                        gsController.activeGamePlayerNameList[0] = "Ply_Knu_M00.prefab";
                        break;

                    case 3: // Amy
                        if (activePlayer.playerType == PlayerBase.EPlayerType.Amy)
                        {
                            return false;
                        }
                        gsController.PassingData.UserControlDatas[0].CharaID = 3;
                        gsController.activeGamePlayerNameList[0] = "Ply_Amy_M00.prefab";
                        break;

                    case 4: // Trip
                        if (activePlayer.playerType == PlayerBase.EPlayerType.Tikal)
                        {
                            return false;
                        }
                        gsController.PassingData.UserControlDatas[0].CharaID = 4;
                        gsController.activeGamePlayerNameList[0] = "Ply_Bri_M00.prefab";
                        break;

                    default:
                        return false;
                }

                // Reset any lingering effects/sounds (Might not need all of these)
                activePlayer.ResetSelectedEmeraldAll();
                // Unlike Apply, ForceApply has no step that calls ChangeSuper on the old player
                // before the reset.
                activePlayer.emeraldActiveSec = 0;
                activePlayer.StopSe(PlayerBase.ESe.AuraShieldStart_200);
                activePlayer.StopSe(PlayerBase.ESe.ShieldStart_502);
                activePlayer.StopSe(PlayerBase.ESe.ShieldExp_503);
                activePlayer.StopSe(PlayerBase.ESe.WaterHitStart_43);
                activePlayer.StopSe(PlayerBase.ESe.WaterHitLoop_39);
                activePlayer.StopSe(PlayerBase.ESe.DangerWater_303);
                activePlayer.StopSe(PlayerBase.ESe.SuperMove_401);
                activePlayer.StopSe(PlayerBase.ESe.spaceGetEmeraldSuper_29);
                // As in Apply, the cache load runs after the switch has written the new CharaID.
                Player_ResidentCache.PlayerLoad_Passing(gsController.PassingData);
                Player_ResidentCache.PlayerLoad_Start();

                // Get player states
                float velocityX = activePlayer.VelocityX;
                float velocityY = activePlayer.VelocityY;
                bool isBarrier = activePlayer.IsBarrierState;
                float invincibilityTime = activePlayer.invincibleItemSec;
                float speedShoesTime = activePlayer.speedUpSec;
                bool isOnFlyingSaucer = activePlayer.IsRideOnFlyingSaucer;
                // The position is read here because ForceApply does no validation step that reads
                // it earlier.
                float playerXPos = activePlayer.transform.position.x;
                UnitObjBase.EDirectionType playerDirectionType = activePlayer.DireType;

                // Golden Capital/Trip Golden Capital hard coded logic check
                if (Base.ActiveLevel == GameLevel.GoldenCapital2 || Base.ActiveLevel == GameLevel.GoldenCapital3_Trip)
                {
                    // Same saucer bands as in Apply: X from -38 to -10 or from 47 to 160, bounds
                    // inclusive.
                    if ((playerXPos >= -38 && playerXPos <= -10) || (playerXPos >= 47 && playerXPos <= 160))
                    {
                        isOnFlyingSaucer = true;
                    }
                }
                
                // Create a checkpoint to spawn the new player at
                if (_checkPoint == null)
                {
                    // Shares the checkpoint and its GameObject with Apply, so whichever method
                    // runs first creates it.
                    _gameObj = new GameObject();
                    _checkPoint = _gameObj.AddComponent<GmkCheckPoint>();
                    GameObject.DontDestroyOnLoad(_gameObj);
                    GameObject.DontDestroyOnLoad(_checkPoint);
                    _checkPoint.Identification = 555;
                }
                _checkPoint.transform.position = activePlayer.transform.position;

                // Prepare new player for spawn
                PlayerBase newActivePlayer;
                try
                {
                    // Shares the _players cache with Apply, so a character spawned by either
                    // method is reused by the other.
                    if (_players[characterID] == null)
                    {
                        gsController.SpawnPlayer(0, _checkPoint, gsController.playerContainer.transform, false, false);
                        gsController.RemovePlayer(activePlayer);
                        newActivePlayer = gsController.activePlayerList[0];
                        foreach (string pixcelName in newActivePlayer.pixcelFileName) // Load neccesary pixcel data
                        {
                            gsController.LoadPlayerPixcelDataMain(newActivePlayer, pixcelName);
                        }
                        _players[characterID] = newActivePlayer;
                    }
                    else // Reusing player object is broken currently, everything visually works (ok not everything, some sounds are left over) but the game thinks the player is always in the water
                    {
                        newActivePlayer = _players[characterID];
                        gsController.RemovePlayer(activePlayer);
                        gsController.AddPlayer(newActivePlayer);
                        newActivePlayer.VelocityX = 0;
                        newActivePlayer.VelocityY = 0;
                        newActivePlayer.VelocityZ = 0;
                        newActivePlayer.nextAction = PlayerBase.EActionIndex.Jump;
                        bool isActive = false;
                        newActivePlayer.IsEventPlayer = false;
                        newActivePlayer.transform.position = activePlayer.transform.position;
                        newActivePlayer.ApplyBarrier(ref isActive);
                        newActivePlayer.ApplySpeedUp(ref isActive, 30);
                        newActivePlayer.ApplyInbincible(ref isActive, false);
                        newActivePlayer.gameObject.SetActive(true);
                    }
                    activePlayer.gameObject.SetActive(false);
                }
                catch
                {
                    // A failed spawn leaves PreventRestart true here as well. The warning is
                    // logged in this inner catch, so the outer catch is not reached for this
                    // failure.
                    Base.PreventRestart = true;
                    string characterName = characterID switch { 0 => "Sonic", 1 => "Tails", 2 => "Knuckles", 3 => "Amy", 4 => "Trip", _ => "" };
                    Base.Logger.LogWarning(Base.SetColor($"ChangeCharacter: Failed to spawn character {characterName}", Yellow));
                    return false;
                }

                gsController.FixLeaderDesignatePlayer(newActivePlayer); // Sets the "active player"

                // All character change processes done, now set up the new player
                MonoSingleton<CinemachineCamera2DManager, ConstantBool._false, ConstantBool._false>.Instance.FollowStart(); // Fix camera

                if (isOnFlyingSaucer) // Make sure player can enter certain doors after character change
                {
                    GmkFlyingSaucer? saucerRide = MonoSingleton<GmkFlyingSaucerBastion, ConstantBool._false, ConstantBool._false>.Instance.DirectRider(_checkPoint.transform.position, null, newActivePlayer);
                    if (saucerRide != null)
                    {
                        saucerRide.FirstRiderGround();
                    }
                }
                if (isBarrier)
                {
                    newActivePlayer.ApplyBarrier(ref isBarrier);
                }

                // Variables used elsewhere
                Base.HasChangedCharacter = true; // State variable
                Base.HasChangedCharacterInZone = true;
                Base.PreventRestart = false;

                // ForceApply has no step that flips a negative X velocity when facing right, so
                // the captured velocity is passed on unchanged.
                newActivePlayer.StartCoroutine(WaitCoroutine(newActivePlayer.TryCast<PlayerMain2D>(), velocityX, velocityY, invincibilityTime, speedShoesTime, playerDirectionType)); // Enforce velocity, powerups & direction type
            }
            catch (Exception ex)
            {
                // Catches any failure outside the spawn block, for example in the checks, the
                // cache load, the camera or the saucer lookup, and reports false.
                Base.PrintError(ex, "ChangeCharacterBase", "ForceApply");
                return false;
            }
            // Reached only when the body completes without an early return or exception.
            return true;
        }
        
        // Fun little loop to loop around immediately and throw you out of the level
        private static bool IsPlayerAtBossBorders(float xPosition, float yPosition)
        {
            // Golden Capital
            if (Base.ActiveLevel == GameLevel.GoldenCapital2 || Base.ActiveLevel == GameLevel.GoldenCapital3_Trip)
            {
                // Border ranges exclude the lower bound and include the upper one. Here, x = 123
                // is not a match, while 123.5 and 131 are.
                if (xPosition > 123 && xPosition <= 131) return true;
            }

            // Mad Space
            if (Base.ActiveLevel == GameLevel.MadSpaceP3 || Base.ActiveLevel == GameLevel.MadSpaceB3_Trip)
            {
                // Two separate ranges are checked in these levels, and a match in either returns
                // true.
                if (xPosition > 284 && xPosition <= 293) return true;
                if (xPosition > 315 && xPosition <= 324) return true;
            }

            // Mad Space Showdown
            if (Base.ActiveLevel == GameLevel.MadSpaceShowdown || Base.ActiveLevel == GameLevel.MadSpaceShowdown_Trip)
            {
                // Same exclusive-lower, inclusive-upper pattern, covering 313 up to and including
                // 321.
                if (xPosition > 313 && xPosition <= 321) return true;
            }

            // Egg Fortress 2
            if (Base.ActiveLevel == GameLevel.EggFortress2)
            {
                // In this level the X ranges count only below Y = -40. A player at x = 188, y =
                // -30 is not at a border, while the same X at y = -45 is.
                if (yPosition < -40)
                {
                    if (xPosition > 187 && xPosition <= 190) return true;
                    if (xPosition > 145 && xPosition <= 150) return true;
                    if (xPosition > 123 && xPosition <= 126) return true;
                }
            }

            // Trip Egg Fortress 2
            if (Base.ActiveLevel == GameLevel.EggFortress2_Trip)
            {
                if (yPosition < -40)
                {
                    // Same Y limit as the other Egg Fortress level, but with different X ranges.
                    if (xPosition > 199 && xPosition <= 202) return true;
                    if (xPosition > 155 && xPosition <= 158) return true;
                }
            }

            // Every level not listed above, and any position outside the ranges, is treated as
            // safe.
            return false;
        }

        /// <summary>
        /// Restores the captured state onto the new player after the swap has settled. It is
        /// started from the new player's own coroutine runner, so it stops if that object is
        /// destroyed.
        /// </summary>
        private static IEnumerator WaitCoroutine(PlayerMain2D player, float velocityX, float velocityY, float invincibilityTime, float speedShoesTime, UnitObjBase.EDirectionType directionType)
        {
            // Each yield of null in a Unity coroutine waits one frame, so the restore steps run
            // four frames after the swap.
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            // For some reason if we don't smack the player with a hammer the water effect never goes away after character change.
            switch (player.playerID)
            {
                // Sets or clears the bit4 action state bit to match the stored in-water flag for
                // player IDs 0 to 3. Any other ID skips the bit write.
                case 0:
                    if (Base.InWaterP1) { player.SetActDbState(true, DB_PlayerStats.ETypeBit.bit4); } else { player.SetActDbState(false, DB_PlayerStats.ETypeBit.bit4); }
                    break;
                case 1:
                    if (Base.InWaterP2) { player.SetActDbState(true, DB_PlayerStats.ETypeBit.bit4); } else { player.SetActDbState(false, DB_PlayerStats.ETypeBit.bit4); }
                    break;
                case 2:
                    if (Base.InWaterP3) { player.SetActDbState(true, DB_PlayerStats.ETypeBit.bit4); } else { player.SetActDbState(false, DB_PlayerStats.ETypeBit.bit4); }
                    break;
                case 3:
                    if (Base.InWaterP4) { player.SetActDbState(true, DB_PlayerStats.ETypeBit.bit4); } else { player.SetActDbState(false, DB_PlayerStats.ETypeBit.bit4); }
                    break;
            }
            // Direction is restored before velocity, so the velocity is added with the player
            // already facing the captured way.
            player.DireType = directionType; // Fix direction

            // Fix velocity
            float breakTime = 100;
            if (velocityX != 0)
            {
                // Velocity is added, not assigned, through by-reference arguments, with the same
                // break time of 100 for both axes. Axes whose captured velocity is exactly zero
                // are skipped.
                player.AddVelocityX(ref velocityX, ref breakTime);
            }
            if (velocityY != 0)
            {
                player.AddVelocityY(ref velocityY, ref breakTime);
            }

            // Fix powerups
            if (invincibilityTime > 0)
            {
                // The invincibility power-up is switched on first, and its timer is then
                // overwritten with the captured remaining time. For example, a player with 12.5 s
                // left keeps 12.5 s, not a fresh full duration.
                bool isActive = true;
                player.ApplyInbincible(ref isActive, false);
                player.invincibleItemSec = invincibilityTime;
            }
            if (speedShoesTime > 0)
            {
                bool isActive = true;
                // Same pattern for speed shoes: the power-up is applied with the argument 30, then
                // speedUpSec is set back to the captured remaining time.
                player.ApplySpeedUp(ref isActive, 30);
                player.speedUpSec = speedShoesTime;
            }
        }
    }
}
