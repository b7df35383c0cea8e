/*
 * Spawns a temporary copy of a round bumper gimmick next to one or all players for the Spawn
 * Bumper Crowd Control effects. The five effect classes call SpawnBumperBase.Apply with a
 * zero-based player index or with the all flag. That method runs the global checks, builds and
 * caches a deactivated template bumper in Base.Bumper, and then hands each target player to a
 * private overload. The overload rejects unsuitable players, clones the template just ahead of the
 * player's movement and starts a coroutine that hides the clone after six real-time seconds.
 * Transient conditions return Retry, while states such as the results screen, an inactive player,
 * the goal state or the pixel state return Unavailable.
 */
using System.Collections;

using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;

using Il2CppInterop.Runtime.InteropTypes.Arrays;

using BepInEx.Unity.IL2CPP.Utils;

using OriGmk;

using Orion;

using UnityEngine;

using EvveTix.CrowdControl;

namespace EffectPack
{
  /// <summary>
  /// Stateless helper; the only data kept between calls is the template bumper stored in
  /// Base.Bumper.
  /// </summary>
  internal static class SpawnBumperBase
  {
    public static EffectResult Apply(int playerID = 0, bool all = false)
    {
      // Cheap flag checks come first; each failure logs its reason and returns Retry.
      if (Base.CooldownRestart)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - On Restart cooldown", Base.LightBlue));
        return EffectResult.Retry;
      }

      if (Base.InLevelCutscene)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Level cutscene is active", Base.LightBlue));
        return EffectResult.Retry;
      }

      if (Base.IsLevelCompleted)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Signpost or Capsule hit", Base.LightBlue));
        return EffectResult.Retry;
      }

      // Pause is read from the SysPauseManager singleton, which may be missing, so it is
      // null-checked before IsPause is read.
      SysPauseManager sysPauseManager = Moon.MonoSingleton<SysPauseManager, Moon.ConstantBool._true, Moon.ConstantBool._false>.Instance;
      if (sysPauseManager == null)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - SysPauseManager is null!", Base.LightBlue));
        return EffectResult.Retry;
      }
      if (sysPauseManager.IsPause)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Game is paused", Base.LightBlue));
        return EffectResult.Retry;
      }

      GameSceneController gameSceneController = GameSceneController.Instance;
      if (gameSceneController == null)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - GameSceneController is null!", Base.LightBlue));
        return EffectResult.Retry;
      }

      GameSceneTimeController gameSceneTimeController = Moon.MonoSingleton<GameSceneTimeController, Moon.ConstantBool._false, Moon.ConstantBool._false>.Instance;
      if (gameSceneTimeController == null)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Could not retrieve game time state", Base.LightBlue));
        return EffectResult.Retry;
      }

      // Unlike the other global checks, an active result sequence or the LEVEL_END sequence
      // returns Unavailable rather than Retry.
      if (gameSceneController.isResultSequence || gameSceneController.Sequence == GameSceneControllerBase.ESequence.LEVEL_END)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Results screen is active", Base.LightBlue));
        return EffectResult.Unavailable;
      }

      if (gameSceneTimeController.ElapsedTime < 2f)
      { // Not doing anything until 2 seconds into the act, otherwise a game crash could occur
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Game time is below 2 seconds", Base.LightBlue));
        return EffectResult.Retry;
      }

      // The template is built once and reused by later calls. Only active bumpers are searched, so
      // an act with none in play returns Retry until a template exists.
      if (Base.Bumper == null)
      { // Grab copy of an active Bumper and use it
        Il2CppArrayBase<GmkBumperRound> bumpers = UnityEngine.Object.FindObjectsByType<GmkBumperRound>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        if (bumpers == null || bumpers.Length <= 0)
        {
          Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Could not retrieve Bumper object", Base.LightBlue));
          return EffectResult.Retry;
        }

        foreach (GmkBumperRound gmkBumperFound in bumpers)
        {
          // FindObjectsByType also returns subclasses of GmkBumperRound. Comparing the exact
          // IL2CPP type name keeps only plain round bumpers as the template source.
          if (gmkBumperFound.GetIl2CppType().Name != "GmkBumperRound")
          {
            continue;
          }

          // The clone is deactivated so the template never acts in the scene. DontDestroyOnLoad
          // keeps it across scene loads, which the log line says makes bumpers spawned in later
          // acts invisible.
          Base.Bumper = UnityEngine.Object.Instantiate(gmkBumperFound);
          Base.Bumper.gameObject.SetActive(false);

          UnityEngine.Object.DontDestroyOnLoad(Base.Bumper);

          Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Got Bumper object. Bumpers spawned outside this Act will be invisible!", Base.LightBlue));
          break;
        }

        // Reached when every bumper found was a subclass and none matched the exact type name.
        if (Base.Bumper == null)
        {
          Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Could not retrieve Bumper object", Base.LightBlue));
          return EffectResult.Retry;
        }
      }

      // In battle mode, playerID and all are ignored and only the current leader player is
      // targeted.
      if (Base.InBattleMode)
      {
        return Apply(gameSceneController.LeaderPlayer);
      }
      else
      {
        if (all)
        {
          // The result starts as Retry and becomes Success if any one player gets a bumper.
          // Per-player Unavailable results are not passed on: if every player returns Unavailable,
          // the overall result is still Retry.
          EffectResult result = EffectResult.Retry;

          foreach (OriPlayer.PlayerBase player in gameSceneController.GetPlayerList())
          {
            if (player == null)
              continue;

            if (Apply(player) == EffectResult.Success) // At least 1 player got Bumper spawned
              result = EffectResult.Success;
          }

          return result;
        }
        else
        {
          // The zero-based index is turned into a player object; a null player makes the overload
          // return Retry.
          return Apply(gameSceneController.GetPlayerID(playerID));
        }
      }
    }

    /// <summary>
    /// Per-player checks and spawning. Only the final step changes the scene, so every early return
    /// leaves nothing behind.
    /// </summary>
    private static EffectResult Apply(OriPlayer.PlayerBase targetPlayer)
    {
      if (targetPlayer == null)
      {
        return EffectResult.Retry;
      }

      // The action and ground collision are read up front for the diagnostic log line, and the
      // action also drives the state checks below.
      OriPlayer.PlayerBase.EActionIndex playerAction = targetPlayer.crntAction;
      OriColli.ColliPathMesh colliPathMesh = targetPlayer.CurrentGroundColli;
      // Stays 0 when the player has no current ground collider, for example while airborne.
      OriColli.ColliPathMesh.EAttr colliState = 0;
      if (colliPathMesh != null)
      {
        colliState = colliPathMesh.attr;
      }

      Base.Logger.LogMessage(Base.SetColor($"SpawnBumper: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {playerAction} - Ground Collision state: {colliState} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));
      
      // An inactive or disabled player returns Unavailable instead of Retry.
      if (!targetPlayer.isActiveAndEnabled)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player not active", Base.LightBlue));
        return EffectResult.Unavailable;
      }

      // The action checks split two ways: the goal state returns Unavailable, while death, co-op
      // death, cutscene, pipe and gimmick states return Retry because the player can leave them.
      if ((playerAction == OriPlayer.PlayerBase.EActionIndex.DIE) ||
          (playerAction == OriPlayer.PlayerBase.EActionIndex.DIE_SPIKE) ||
          (playerAction == OriPlayer.PlayerBase.EActionIndex.DIE_WATER))
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is dead", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.GOAL)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in goal state", Base.LightBlue));
        return EffectResult.Unavailable;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.LVL_MODECUTIN)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in level cutscene state", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.CORPSELESS_WORLDMOVE_WARP_IN ||
          playerAction == OriPlayer.PlayerBase.EActionIndex.CORPSELESS_WORLDMOVE ||
          playerAction == OriPlayer.PlayerBase.EActionIndex.DIE_SELF)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in co-op death state", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.IN_PIPE || playerAction == OriPlayer.PlayerBase.EActionIndex.IN_PIPE_END)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in pipe", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.WARP_ST_FLYING)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in a unique gimmick state", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.PF1_ENERGY_FIELD_EVENT_START ||
          playerAction == OriPlayer.PlayerBase.EActionIndex.PF1_ENERGY_FIELD_EVENT_LOOP ||
          playerAction == OriPlayer.PlayerBase.EActionIndex.PF1_ENERGY_FIELD_EVENT_END)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in PF1 energy field state", Base.LightBlue));
        return EffectResult.Retry;
      }
      else if (playerAction == OriPlayer.PlayerBase.EActionIndex.GI_AIR_FLOW)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is in EF air flow state", Base.LightBlue));
        return EffectResult.Retry;
      }

      // TryCast yields null when the player is not a PlayerMain2D. The 2D type is needed for
      // InputPlyCtlr and for the VelocityX and VelocityY values used in placement.
      OriPlayer.PlayerMain2D player2D = targetPlayer.TryCast<OriPlayer.PlayerMain2D>();
      if (player2D == null)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
        return EffectResult.Retry;
      }

      OriPlayer.InputPlayerController inputPlayerController = player2D.InputPlyCtlr;
      if (inputPlayerController == null)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Could not retrieve input status", Base.LightBlue));
        return EffectResult.Retry;
      }

      // No bumper is spawned while the player's pad input is disabled.
      if (!inputPlayerController.playerPad.InputEnable)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player input is disabled", Base.LightBlue));
        return EffectResult.Retry;
      }

      // playerID 0 to 3 selects the matching per-player pixel flag; any other ID leaves isPixel
      // false and passes the check.
      bool isPixel = false;
      switch (targetPlayer.playerID)
      {
        case 0:
          isPixel = Base.InCyberPixelP1;
          break;
        case 1:
          isPixel = Base.InCyberPixelP2;
          break;
        case 2:
          isPixel = Base.InCyberPixelP3;
          break;
        case 3:
          isPixel = Base.InCyberPixelP4;
          break;
      }

      if (isPixel)
      {
        Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Failed - Player in special Pixel state", Base.LightBlue));
        return EffectResult.Unavailable;
      }

      // Instantiate keeps the template's inactive state, so the clone stays hidden until it has
      // been positioned and activated below.
      GmkBumperRound gmkBumperRoundSpawned = UnityEngine.Object.Instantiate(Base.Bumper);

      // Worked example for a player at x 10, y 5: moving left with no vertical speed gives 9.6, 5;
      // standing still in a reversed act gives 9.8, 5; moving right while rising gives 10.4, 5.4.
      Vector3 spawnLocation = player2D.transform.position;

      // Velocity of 0 and act is reversed = True, bumper spawns left
      // Velocity of 0 and act is reversed = False, bumper spawns right
      // Velocity negative, bumper spawns left
      // Velocity positive, bumper spawns right

      if (player2D.VelocityX < 0f)
      {
        spawnLocation.x += -0.4f;
      }
      else if (player2D.VelocityX == 0f)
      {
        if (Orion.GameScene_Helper.IsPlayerReverseAct)
        {
          spawnLocation.x += -0.2f;
        }
        else
        {
          spawnLocation.x += 0.2f;
        }
      }
      else
      {
        spawnLocation.x += 0.4f;
      }

      // Vertical offset applies only while moving vertically; with VelocityY at exactly 0 the
      // bumper stays at the player's height.
      if (player2D.VelocityY < 0f)
      {
        spawnLocation.y += -0.4f;
      }
      else if (player2D.VelocityY > 0f)
      {
        spawnLocation.y += 0.4f;
      }

      gmkBumperRoundSpawned.transform.position = spawnLocation;
      gmkBumperRoundSpawned.gameObject.SetActive(true);

      // The coroutine runs on the spawned bumper itself, so it stops if that object is destroyed
      // first.
      gmkBumperRoundSpawned.StartCoroutine(WaitCoroutine(gmkBumperRoundSpawned));

      Base.Logger.LogMessage(Base.SetColor("SpawnBumper: Success", Base.LightBlue));

      return EffectResult.Success;
    }

    /// <summary>
    /// Waits six unscaled seconds, so pausing or slowing game time does not lengthen the wait, then
    /// one more frame. After that it deactivates the bumper rather than destroying it.
    /// </summary>
    private static IEnumerator WaitCoroutine(MonoBehaviour monoBehaviour)
    {
      yield return new WaitForSecondsRealtime(6f);

      yield return null;

      try
      {
        // Unity's overloaded equality treats a destroyed object as null, so a bumper removed in
        // the meantime is skipped.
        if (monoBehaviour == null)
        {
          yield break;
        }

        // Any exception raised while deactivating is caught and ignored, so the coroutine always
        // ends quietly.
        monoBehaviour.gameObject.SetActive(false);
      }
      catch
      {

      }
    }
  }

  [MLCC_EffectData(
		ID = "SpawnBumper",
		Name = "Spawn Bumper - Player 1",
		Description = "Spawns Bumper in front of Player 1 - Bumper will be invisible",
		Price = 10,
		Categories = new[] {
      "Player 1",
    },
    Morality = Morality.Evil)]
  class SpawnBumperPlayer1 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      // Spawn Bumper availability also excludes the warp game, which the Slap effects do not
      // check.
      return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        // Player 1 is index 0.
        return SpawnBumperBase.Apply(0);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SpawnBumper", "OnTriggerEffect");
        // Exceptions escaping Apply are logged under this effect's ID and reported as Retry.
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "SpawnBumper2",
		Name = "Spawn Bumper - Player 2",
		Description = "Spawns Bumper in front of Player 2 - Bumper will be invisible",
		Price = 10,
		Categories = new[] {
      "Player 2",
    },
    Morality = Morality.Evil)]
  class SpawnBumperPlayer2 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        return SpawnBumperBase.Apply(1);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SpawnBumper2", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "SpawnBumper3",
		Name = "Spawn Bumper - Player 3",
		Description = "Spawns Bumper in front of Player 3 - Bumper will be invisible",
		Price = 10,
		Categories = new[] {
      "Player 3",
    },
    Morality = Morality.Evil)]
  class SpawnBumperPlayer3 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        return SpawnBumperBase.Apply(2);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SpawnBumper3", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "SpawnBumper4",
		Name = "Spawn Bumper - Player 4",
		Description = "Spawns Bumper in front of Player 4 - Bumper will be invisible",
		Price = 10,
		Categories = new[] {
      "Player 4",
    },
    Morality = Morality.Evil)]
  class SpawnBumperPlayer4 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        return SpawnBumperBase.Apply(3);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SpawnBumper4", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "SpawnBumperAll",
		Name = "Spawn Bumper - All",
		Description = "Spawns Bumper in front of all Players - Bumper will be invisible",
		Price = 10,
		Categories = new[] {
      "All Players",
    },
    Morality = Morality.Evil)]
  class SpawnBumperPlayerAll : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage && !Base.InWarpGame && !Base.InEpilogue;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        // Targets every player through the all flag, so the combined result follows the
        // any-success rule in Apply.
        return SpawnBumperBase.Apply(0, true);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SpawnBumperAll", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }
}
