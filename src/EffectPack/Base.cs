/*
 * Keeps a set of static game-state flags up to date by hooking game methods through Harmony
 * prefixes and postfixes, so other code can read where the player is and what state each player is
 * in. Scene-load and scene-unload hooks set which kind of stage is active and clear the per-player
 * flags. Player hooks update the water, super and pixel-morph flags for each playerID from 0 to 3.
 * Result-screen hooks force a character, lock character changes and can rewrite the next act name.
 * A restart starts a five-second cooldown that a System.Threading.Timer clears on a thread-pool
 * thread.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using HarmonyLib;
using OriBonusGame;
using OriData;
using OriEvent;
using OriGmk;
using OriPlayer;
using Moon;
using Moon.Scene;
using Orion;
using Orion.ARZ_ADX;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using EvveTix.CrowdControl;


namespace EffectPack;

[HarmonyPatch]
internal static class Base
{
	/// <summary>
	/// One-shot timer that clears CooldownRestart. It is replaced on every restart, so only the
	/// newest restart's five seconds count.
	/// </summary>
	private static Timer _restartTimer { get; set; }
	public static ManualLogSource Logger { get; set; }
	/// <summary>
	/// Set from the scene name only on LastStory and generic Zone loads. Bonus, special, warp,
	/// fruit and menu scenes leave it unchanged, so it still names the last level played.
	/// </summary>
	public static GameLevel ActiveLevel { get; set; }
	public static bool IsNoColorSet { get; set; }
	public static bool SkipActEpilogue { get; set; }
	/// <summary>
	/// Set true only for the duration of the IsSeamlessAct call in Hook_SetNextActScene.
	/// </summary>
	public static bool GetRealSeamlessResult { get; set; }
	public static bool PreventCharacterChange { get; set; }
	public static bool CooldownRestart { get; set; }
	public static bool PreventRestart { get; set; }
	public static bool HasChangedCharacter { get; set; }
	public static bool HasChangedCharacterInZone { get; set; }
	public static bool InLevel { get; set; }
	public static bool InLevelCutscene { get; set; }
	public static bool InEpilogue { get; set; }
	/// <summary>
	/// Per-player flags use suffixes P1 to P4, which match playerID 0 to 3 in the player hooks.
	/// </summary>
	public static bool InCyberPixelP1 { get; set; }
	public static bool InCyberPixelRocketP1 { get; set; }
	public static bool InCyberPixelP2 { get; set; }
	public static bool InCyberPixelRocketP2 { get; set; }
	public static bool InCyberPixelP3 { get; set; }
	public static bool InCyberPixelRocketP3 { get; set; }
	public static bool InCyberPixelP4 { get; set; }
	public static bool InCyberPixelRocketP4 { get; set; }
	public static bool InWaterP1 { get; set; }
	public static bool InWaterP2 { get; set; }
	public static bool InWaterP3 { get; set; }
	public static bool InWaterP4 { get; set; }
	public static bool InBattleMode { get; set; }
	public static bool InLastStory { get; set; }
	public static bool IsLevelCompleted { get; set; }
	public static bool IsSuperP1 { get; set; }
	public static bool IsSuperP2 { get; set; }
	public static bool IsSuperP3 { get; set; }
	public static bool IsSuperP4 { get; set; }
	public static bool InFruitAct { get; set; }
	public static bool InSpecialStage { get; set; }
	public static bool InBonusStage { get; set; }
	public static bool InWarpGame { get; set; }
	public static bool IsInputBlocked { get; set; }
	public static int ActiveMovementEffects { get; set; }
	public static int ActiveButtonEffects { get; set; }
	/// <summary>
	/// Inactive clone of the first plain GmkBumperRound found in a Zone04_Act1 scene. It is kept
	/// across scene loads.
	/// </summary>
	public static GmkBumperRound Bumper { get; set; }
	public static bool IsSonicRushModDetected { get; set; }
	public static CCEffectBase[] Effects { get; set; }

	

	/// <summary>
	/// Clears only the epilogue flags. It is called on Zone loads, non-level scenes, restarts, and
	/// when a single player reaches the goal.
	/// </summary>
	private static void ResetEffects()
	{
		SkipActEpilogue = false;
		InEpilogue = false;
	}

	/// <summary>
	/// Exact scene-name match; any other name gives GameLevel.None. The act numbers are not mapped
	/// in order: "Zone02_Act2" gives SpeedJungleSonic, while "Zone02_Act3" gives SpeedJungle2.
	/// </summary>
	private static GameLevel GetGameLevel(string sceneName) =>
		sceneName switch
		{
			"Zone01_Act1" => GameLevel.BridgeIsland1,
			"Zone01_Act1_Trip" => GameLevel.BridgeIsland1_Trip,
			"Zone01_Act2" => GameLevel.BridgeIsland2,
			"Zone01_Act2_Trip" => GameLevel.BridgeIsland2_Trip,
			"Zone02_Act1" => GameLevel.SpeedJungle1,
			"Zone02_Act1_Trip" => GameLevel.SpeedJungle1_Trip,
			"Zone02_Act2" => GameLevel.SpeedJungleSonic,
			"Zone02_Act2_Trip" => GameLevel.SpeedJungle2_Trip,
			"Zone02_Act3_Trip" => GameLevel.SpeedJungle3_Trip,
			"Zone02_Act3" => GameLevel.SpeedJungle2,
			"Zone03_Act1" => GameLevel.SkyTemple,
			"Zone03_Act1_Trip" => GameLevel.SkyTemple_Trip,
			"Zone04_Act1" => GameLevel.PinballCarnival1,
			"Zone04_Act1_Trip" => GameLevel.PinballCarnival1_Trip,
			"Zone04_Act2" => GameLevel.PinballCarnival2,
			"Zone04_Act2_Trip" => GameLevel.PinballCarnival2_Trip,
			"Zone05_Act1" => GameLevel.LagoonCity1,
			"Zone05_Act1_Trip" => GameLevel.LagoonCity1_Trip,
			"Zone05_Act2" => GameLevel.LagoonCityAmy,
			"Zone05_Act2_Trip" => GameLevel.LagoonCity2_Trip,
			"Zone05_Act3_Trip" => GameLevel.LagoonCity3_Trip,
			"Zone05_Act3" => GameLevel.LagoonCity2,
			"Zone06_Act1" => GameLevel.SandSanctuary,
			"Zone06_Act1_Trip" => GameLevel.SandSanctuary_Trip,
			"Zone07_Act1" => GameLevel.PressFactory1,
			"Zone07_Act1_Trip" => GameLevel.PressFactory1_Trip,
			"Zone07_Act2" => GameLevel.PressFactory2,
			"Zone07_Act2_Trip" => GameLevel.PressFactory2_Trip,
			"Zone08_Act1" => GameLevel.GoldenCapital1,
			"Zone08_Act1_Trip" => GameLevel.GoldenCapital1_Trip,
			"Zone08_Act2" => GameLevel.GoldenCapitalKnuckles,
			"Zone08_Act2_Trip" => GameLevel.GoldenCapital2_Trip,
			"Zone08_Act3_Trip" => GameLevel.GoldenCapital3_Trip,
			"Zone08_Act3" => GameLevel.GoldenCapital2,
			"Zone09_Act1" => GameLevel.CyberStation,
			"Zone09_Act1_Trip" => GameLevel.CyberStation_Trip,
			"Zone10_Act1" => GameLevel.FrozenBase1,
			"Zone10_Act1_Trip" => GameLevel.FrozenBase1_Trip,
			"Zone10_Act2" => GameLevel.FrozenBaseTails,
			"Zone10_Act2_Trip" => GameLevel.FrozenBase2_Trip,
			"Zone10_Act3_Trip" => GameLevel.FrozenBase3_Trip,
			"Zone10_Act3" => GameLevel.FrozenBase2,
			"Zone11_Act1" => GameLevel.EggFortress1,
			"Zone11_Act1_Trip" => GameLevel.EggFortress1_Trip,
			"Zone11_Act2" => GameLevel.EggFortress2,
			"Zone11_Act2_Trip" => GameLevel.EggFortress2_Trip,
			_ => GameLevel.None
		};

	/// <summary>
	/// Timer callback, run on a thread-pool thread. The state argument is unused.
	/// </summary>
	private static void ResetCooldownRestart(object state)
	{
		CooldownRestart = false;
	}

	/// <summary>
	/// Parameters of an ANSI SGR sequence that sets a 24-bit foreground colour (38;2;R;G;B),
	/// without the leading ESC[.
	/// </summary>
	public const string LightBlue = "38;2;173;216;230m";

	/// <summary>
	/// Wraps the text in ESC[ plus the colour parameters and ends it with the ESC[0m reset. For
	/// example, "hi".SetColor() yields "\x1b[38;2;173;216;230mhi\x1b[0m". When IsNoColorSet is
	/// true, the text is returned unchanged.
	/// </summary>
	public static string SetColor(this string input, string colorStr = LightBlue) => !IsNoColorSet ? $"\x1b[{colorStr}{input}\x1b[0m" : input;

	/// <summary>
	/// CallerMemberName fills method with the caller's name. Only ex.Message is logged, not the
	/// stack trace, in the red colour 204;0;0.
	/// </summary>
	public static void PrintError(Exception ex, string effectName, [CallerMemberName] string method = "") => Logger.LogError($"{effectName}: Effect at ({method}) encountered a error: {ex.Message}".SetColor("38;2;204;0;0m"));

	/// <summary>
	/// Runs before the game's SceneLoaded. It first captures a bumper template, then classifies the
	/// scene by name. The else-if order matters: "Zone12_Act1" must be tested before the generic
	/// "Zone" prefix.
	/// </summary>
	[HarmonyPatch(typeof(Scene_Manager), "SceneLoaded")]
	[HarmonyPrefix]
	public static void Hook_SceneLoaded(Scene nextScene)
	{
		switch (nextScene.name)
		{
			case "Zone04_Act1" or "Zone04_Act1_Trip":
			{
				// FindObjectsInactive.Exclude returns only active bumpers, with no sorting, so
				// "first" means whatever order Unity returns.
				var bumpers = UnityEngine.Object.FindObjectsByType<GmkBumperRound>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

				foreach (var bumper in bumpers)
				{
					// The finder also returns derived types. Comparing the runtime Il2Cpp type
					// name keeps only exact GmkBumperRound instances.
					if (bumper.GetIl2CppType().Name != "GmkBumperRound")
						continue;

					if (Bumper != null)
						UnityEngine.Object.Destroy(Bumper.gameObject);
					// The clone is deactivated so it stays hidden, and DontDestroyOnLoad keeps it
					// alive when the next scene replaces this one.
					Bumper = UnityEngine.Object.Instantiate(bumper);
					Bumper.gameObject.SetActive(false);
					UnityEngine.Object.DontDestroyOnLoad(Bumper);
					Logger.LogMessage("SpawnBumper: Got Bumper object. Bumpers spawned outside this Act will be invisible!".SetColor(LightBlue));
					// Only the first match is kept; a bumper captured in an earlier visit is
					// destroyed and replaced with a new one.
					break;
				}

				break;
			}
		}

		var name = nextScene.name;

		// The fruit act counts as in-level and clears every other stage, cutscene, super, water
		// and pixel flag.
		if (name.StartsWith("MiniAct_Zone"))
		{
			InFruitAct = true;
			InLevel = true;
			InLevelCutscene = false;
			InBattleMode = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InWaterP1 = false;
			InWaterP2 = false;
			InWaterP3 = false;
			InWaterP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InSpecialStage = false;
			InBonusStage = false;
			InWarpGame = false;
		}
		else if (name.StartsWith("SpecialStage_"))
		{
			InSpecialStage = true;
			InLevel = true;
			InLevelCutscene = false;
			InBattleMode = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InFruitAct = false;
			InBonusStage = false;
			InWarpGame = false;
		}
		else if (name.StartsWith("BonusStage_"))
		{
			InBonusStage = true;
			InLevel = true;
			InLevelCutscene = false;
			InBattleMode = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InFruitAct = false;
			InSpecialStage = false;
			InWarpGame = false;
		}
		else if (name.StartsWith("MiniGame"))
		{
			InWarpGame = true;
			InLevel = true;
			InLevelCutscene = false;
			InBattleMode = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InFruitAct = false;
			InSpecialStage = false;
			InBonusStage = false;
		}
		else if (name.StartsWith("BattleRoyal_"))
		{
			InBattleMode = true;
			InLevel = true;
			InLevelCutscene = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InWaterP1 = false;
			InWaterP2 = false;
			InWaterP3 = false;
			InWaterP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InFruitAct = false;
			InSpecialStage = false;
			InBonusStage = false;
			InWarpGame = false;
		}
		else if (name == "Zone12_Act1")
		{
			InLevel = true;
			InLastStory = true;
			ActiveLevel = GameLevel.LastStory;
			InLevelCutscene = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InWaterP1 = false;
			InWaterP2 = false;
			InWaterP3 = false;
			InWaterP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InBattleMode = false;
			InFruitAct = false;
			InSpecialStage = false;
			InBonusStage = false;
			InWarpGame = false;
			InEpilogue = false;
			HasChangedCharacterInZone = false;
			PreventRestart = false;
			MonoSingleton<SoundManager, ConstantBool._true, ConstantBool._true>.Instance.StopLoop(ECueLoop.sys_env_speed_loop); // To counter a bug from the Crowd Control Mod itself
		}
		else if (name.StartsWith("Zone"))
		{
			InLevel = true;
			InFruitAct = false;
			ActiveLevel = GetGameLevel(name);
			InLevelCutscene = false;
			IsLevelCompleted = false;
			InWaterP1 = false;
			InWaterP2 = false;
			InWaterP3 = false;
			InWaterP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			HasChangedCharacterInZone = false;
			PreventCharacterChange = false;
			PreventRestart = false;
			ResetEffects();
			MonoSingleton<SoundManager, ConstantBool._true, ConstantBool._true>.Instance.StopLoop(ECueLoop.sys_env_speed_loop); // To counter a bug from the Crowd Control Mod itself

			// These five trip levels start with character changes locked. Hook_StartGuide unlocks
			// them for the same five levels.
			switch (ActiveLevel)
			{
				case GameLevel.BridgeIsland1_Trip:
				case GameLevel.LagoonCity2_Trip:
				case GameLevel.PressFactory2_Trip:
				case GameLevel.GoldenCapital3_Trip:
				case GameLevel.FrozenBase1_Trip:
					PreventCharacterChange = true;
					break;
			}
		}
		else if (name == "RushAdventure")
		{
			// Only sets the detection flag. The flag is never cleared here, and all other flags
			// keep whatever the previous scene left.
			IsSonicRushModDetected = true;
		}
		else
		{
			// Menus and any other scene clear every location flag. ActiveLevel,
			// HasChangedCharacter and PreventCharacterChange keep their values.
			InLevel = false;
			InLevelCutscene = false;
			InBattleMode = false;
			InLastStory = false;
			IsLevelCompleted = false;
			IsSuperP1 = false;
			IsSuperP2 = false;
			IsSuperP3 = false;
			IsSuperP4 = false;
			InWaterP1 = false;
			InWaterP2 = false;
			InWaterP3 = false;
			InWaterP4 = false;
			InCyberPixelP1 = false;
			InCyberPixelP2 = false;
			InCyberPixelP3 = false;
			InCyberPixelP4 = false;
			InCyberPixelRocketP1 = false;
			InCyberPixelRocketP2 = false;
			InCyberPixelRocketP3 = false;
			InCyberPixelRocketP4 = false;
			InFruitAct = false;
			InSpecialStage = false;
			InBonusStage = false;
			InWarpGame = false;
			ResetEffects();
		}
	}

	/// <summary>
	/// Unloading a sub-stage returns play to the level that contains it, so InLevel is set back to
	/// true and only that sub-stage flag is cleared. EmeraldTutorial scenes clear InSpecialStage as
	/// well.
	/// </summary>
	[HarmonyPatch(typeof(Scene_Manager), "UnLoadLoadScene")]
	[HarmonyPrefix]
	public static void Hook_UnLoadLoadScene(string sceneName)
	{
		if (sceneName.StartsWith("SpecialStage_"))
		{
			InSpecialStage = false;
			InLevel = true;
		}
		else if (sceneName.StartsWith("EmeraldTutorial_"))
		{
			InSpecialStage = false;
			InLevel = true;
		}
		else if (sceneName.StartsWith("BonusStage_"))
		{
			InBonusStage = false;
			InLevel = true;
		}
		else if (sceneName.StartsWith("MiniGame"))
		{
			InWarpGame = false;
			InLevel = true;
		}
	}

	/// <summary>
	/// Returning false from a Harmony prefix skips the original method, so TransitionBonusStage
	/// never runs.
	/// </summary>
	[HarmonyPatch(typeof(GmkCheckPointWay), "TransitionBonusStage")]
	[HarmonyPrefix]
	public static bool Hook_TransitionBonusStage()
	{
		return false;
	}

	/// <summary>
	/// InLevelCutscene is true between PushEnvironment and PopEnvironment.
	/// </summary>
	[HarmonyPatch(typeof(EventTimelineSkipper), "PushEnvironment")]
	[HarmonyPrefix]
	public static void Hook_PushEnvironment()
	{
		InLevelCutscene = true;
	}

	[HarmonyPatch(typeof(EventTimelineSkipper), "PopEnvironment")]
	[HarmonyPrefix]
	public static void Hook_PopEnvironment()
	{
		InLevelCutscene = false;
	}

	/// <summary>
	/// For LastStory and FrozenBase3_Trip, the level counts as complete only once the leader's x
	/// position is at least 297. At x = 250, the second case returns without setting the flag. The
	/// guarded case must come first, or the unguarded one would catch both.
	/// </summary>
	[HarmonyPatch(typeof(GameSceneController), "SystemLimit_Goal")]
	[HarmonyPrefix]
	public static void Hook_SystemLimit_Goal(GameSceneController __instance)
	{
		switch (ActiveLevel)
		{
			case GameLevel.LastStory or GameLevel.FrozenBase3_Trip when __instance.LeaderPlayer.transform.position.x >= 297f:
				IsLevelCompleted = true;
				break;
			case GameLevel.LastStory or GameLevel.FrozenBase3_Trip:
				return;
			default:
				IsLevelCompleted = true;
				break;
		}
	}

	/// <summary>
	/// Targets the ReStart overload that takes an EAnimType. The prefix clears per-player flags and
	/// opens a restart cooldown.
	/// </summary>
	[HarmonyPatch(typeof(GameSceneControllerBase), "ReStart", typeof(DB_TransitionsEachTimeDefine.EAnimType))]
	[HarmonyPrefix]
	public static void Hook_ReStart()
	{
		ResetEffects();
		InLevelCutscene = false;
		IsLevelCompleted = false;
		IsSuperP1 = false;
		IsSuperP2 = false;
		IsSuperP3 = false;
		IsSuperP4 = false;
		InWaterP1 = false;
		InWaterP2 = false;
		InWaterP3 = false;
		InWaterP4 = false;
		InCyberPixelP1 = false;
		InCyberPixelP2 = false;
		InCyberPixelP3 = false;
		InCyberPixelP4 = false;
		InCyberPixelRocketP1 = false;
		InCyberPixelRocketP2 = false;
		InCyberPixelRocketP3 = false;
		InCyberPixelRocketP4 = false;

		CooldownRestart = true;
		// Reset cooldown after 5sec
		_restartTimer?.Dispose();
		// Due time 5000 ms with period Timeout.Infinite fires once. Disposing the old timer stops
		// an earlier restart from ending a newer cooldown early: restarts at t=0 s and t=3 s clear
		// the flag at t=8 s, not t=5 s.
		_restartTimer = new Timer(ResetCooldownRestart, null, 5000, Timeout.Infinite);
	}

	/// <summary>
	/// Runs after the action update and acts only when the player has just switched to GoGoal.
	/// Players that cast to PlayerBase3D or PlayerBonusGame are skipped.
	/// </summary>
	[HarmonyPatch(typeof(PlayerBase), "UpDateActionChange")]
	[HarmonyPostfix]
	public static void Hook_UpDateActionChange(PlayerBase __instance)
	{
		if (__instance.crntAction != PlayerBase.EActionIndex.GoGoal) return;
		if (__instance.TryCast<PlayerBase3D>()) return;
		if (__instance.TryCast<PlayerBonusGame>()) return;

		switch (__instance.playerID)
		{
			case 0:
				InWaterP1 = false;
				IsSuperP1 = false;
				InCyberPixelP1 = false;
				InCyberPixelRocketP1 = false;

				var gsC = GameSceneController.Instance;
				// Epilogue flags are reset only in single-player games, when player 0 reaches the
				// goal.
				if (gsC is not null && gsC.GetPlayerNum() == 1)
				{
					ResetEffects();
				}
				break;
			case 1:
				InWaterP2 = false;
				IsSuperP2 = false;
				InCyberPixelP2 = false;
				InCyberPixelRocketP2 = false;
				break;
			case 2:
				InWaterP3 = false;
				IsSuperP3 = false;
				InCyberPixelP3 = false;
				InCyberPixelRocketP3 = false;
				break;
			case 3:
				InWaterP4 = false;
				IsSuperP4 = false;
				InCyberPixelP4 = false;
				InCyberPixelRocketP4 = false;
				break;
		}
	}

	/// <summary>
	/// Mirrors the enable argument into that player's super flag. A playerID outside 0 to 3 is
	/// ignored.
	/// </summary>
	[HarmonyPatch(typeof(PlayerBase), "ChangeSuper")]
	[HarmonyPrefix]
	public static void Hook_ChangeSuper(PlayerBase __instance, bool enable)
	{
		switch (__instance.playerID)
		{
			case 0:
				IsSuperP1 = enable;
				break;
			case 1:
				IsSuperP2 = enable;
				break;
			case 2:
				IsSuperP3 = enable;
				break;
			case 3:
				IsSuperP4 = enable;
				break;
		}
	}

	/// <summary>
	/// The bit argument is a flag set. Only the OnWater bit is tested, so a call carrying other
	/// bits together with OnWater still updates the water flag.
	/// </summary>
	[HarmonyPatch(typeof(PlayerBase), "SetActDbState")]
	[HarmonyPrefix]
	public static void Hook_SetActDbState(PlayerBase __instance, bool enable, DB_PlayerStats.ETypeBit bit)
	{
		switch (__instance.playerID)
		{
			case 0:
				if ((bit & DB_PlayerStats.ETypeBit.OnWater) == DB_PlayerStats.ETypeBit.OnWater)
					InWaterP1 = enable;

				break;
			case 1:
				if ((bit & DB_PlayerStats.ETypeBit.OnWater) == DB_PlayerStats.ETypeBit.OnWater)
					InWaterP2 = enable;

				break;
			case 2:
				if ((bit & DB_PlayerStats.ETypeBit.OnWater) == DB_PlayerStats.ETypeBit.OnWater)
					InWaterP3 = enable;

				break;
			case 3:
				if ((bit & DB_PlayerStats.ETypeBit.OnWater) == DB_PlayerStats.ETypeBit.OnWater)
					InWaterP4 = enable;

				break;
		}
	}

	/// <summary>
	/// Acts only while changes are locked, and unlocks them just for the five trip levels that
	/// Hook_SceneLoaded locked on entry.
	/// </summary>
	[HarmonyPatch(typeof(GmkCheckPointWay), "StartGuide")]
	[HarmonyPrefix]
	public static void Hook_StartGuide()
	{
		if (!PreventCharacterChange)
			return;

		switch (ActiveLevel)
		{
			case GameLevel.BridgeIsland1_Trip:
			case GameLevel.LagoonCity2_Trip:
			case GameLevel.PressFactory2_Trip:
			case GameLevel.GoldenCapital3_Trip:
			case GameLevel.FrozenBase1_Trip:
				PreventCharacterChange = false;
				break;
		}
	}

	/// <summary>
	/// InEpilogue stays true until ResetEffects or a Zone12_Act1 load clears it.
	/// </summary>
	[HarmonyPatch(typeof(GameSceneActEventEpilogue), "EventStart")]
	[HarmonyPrefix]
	public static void Hook_EventStart()
	{
		InEpilogue = true;
	}
	
	/// <summary>
	/// Calls ChangeCharacterBase.ForceApply(3) before the pickup runs, then locks further character
	/// changes.
	/// </summary>
	[HarmonyPatch(typeof(EventZ05A2_Brie), nameof(EventZ05A2_Brie.Pickup))]
	[HarmonyPrefix]
	public static void Hook_Pickup()
	{
		ChangeCharacterBase.ForceApply(3);
		PreventCharacterChange = true;
	}

	/// <summary>
	/// The same prefix is attached to both player classes. Rabbit2D or ModeMain leaves pixel mode,
	/// RabbitVehicle sets both the pixel and rocket flags, and any other morph type sets the pixel
	/// flag only.
	/// </summary>
	[HarmonyPatch(typeof(PlayerMain2D), "ChangePixelPlayer")]
	[HarmonyPatch(typeof(PlayerRabbit2D), "ChangePixelPlayer")]
	[HarmonyPrefix]
	public static void Hook_ChangePixelPlayer(PlayerBase __instance, GmkMorphZone.EMorphType type)
	{
		switch (__instance.playerID)
		{
			case 0:
				if (type is GmkMorphZone.EMorphType.Rabbit2D or GmkMorphZone.EMorphType.ModeMain)
				{
					InCyberPixelP1 = false;
					InCyberPixelRocketP1 = false;
				}
				else if (type == GmkMorphZone.EMorphType.RabbitVehicle)
				{
					InCyberPixelP1 = true;
					InCyberPixelRocketP1 = true;
				}
				else
				{
					InCyberPixelP1 = true;
					InCyberPixelRocketP1 = false;
				}

				break;
			case 1:
				if (type is GmkMorphZone.EMorphType.Rabbit2D or GmkMorphZone.EMorphType.ModeMain)
				{
					InCyberPixelP2 = false;
					InCyberPixelRocketP2 = false;
				}
				else if (type == GmkMorphZone.EMorphType.RabbitVehicle)
				{
					InCyberPixelP2 = true;
					InCyberPixelRocketP2 = true;
				}
				else
				{
					InCyberPixelP2 = true;
					InCyberPixelRocketP2 = false;
				}

				break;
			case 2:
				if (type is GmkMorphZone.EMorphType.Rabbit2D or GmkMorphZone.EMorphType.ModeMain)
				{
					InCyberPixelP3 = false;
					InCyberPixelRocketP3 = false;
				}
				else if (type == GmkMorphZone.EMorphType.RabbitVehicle)
				{
					InCyberPixelP3 = true;
					InCyberPixelRocketP3 = true;
				}
				else
				{
					InCyberPixelP3 = true;
					InCyberPixelRocketP3 = false;
				}

				break;
			case 3:
				if (type is GmkMorphZone.EMorphType.Rabbit2D or GmkMorphZone.EMorphType.ModeMain)
				{
					InCyberPixelP4 = false;
					InCyberPixelRocketP4 = false;
				}
				else if (type == GmkMorphZone.EMorphType.RabbitVehicle)
				{
					InCyberPixelP4 = true;
					InCyberPixelRocketP4 = true;
				}
				else
				{
					InCyberPixelP4 = true;
					InCyberPixelRocketP4 = false;
				}

				break;
		}
	}

	/// <summary>
	/// Runs after the result UI opens. In Story mode, each listed level pair has a fixed index
	/// passed to ForceApply, but only when HasChangedCharacter is true; the lock is set either way.
	/// GoldOnly mode always forces index 4. Other modes change nothing, and HasChangedCharacter is
	/// not cleared here.
	/// </summary>
	[HarmonyPatch(typeof(UIGameMain), "OpenMainResultUI")]
	[HarmonyPostfix]
	public static void Hook_OpenMainResultUI()
	{
		var sysG = MonoSingleton<SysGameManager, ConstantBool._true, ConstantBool._true>.Instance;
		if (sysG is null)
			return;

		var gameMode = sysG.GetGameMode();

		if (gameMode == SysGameManager.GameMode.Story)
		{
			switch (ActiveLevel)
			{
				case GameLevel.SpeedJungle1:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(0);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.SpeedJungleSonic:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(0);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.LagoonCity1:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(3);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.LagoonCityAmy:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(3);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.GoldenCapital1:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(2);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.GoldenCapitalKnuckles:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(2);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.CyberStation:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(1);
					}

					PreventCharacterChange = true;
					break;
				case GameLevel.FrozenBaseTails:
					if (HasChangedCharacter)
					{
						ChangeCharacterBase.ForceApply(1);
					}

					PreventCharacterChange = true;
					break;
			}
		}
		else if (gameMode == SysGameManager.GameMode.GoldOnly)
		{
			ChangeCharacterBase.ForceApply(4);
			PreventCharacterChange = true;
		}
	}

	/// <summary>
	/// The ref parameter lets the prefix change the act name the original method receives.
	/// </summary>
	[HarmonyPatch(typeof(UIGameMainResult), "SetNextActScene")]
	[HarmonyPrefix]
	public static void Hook_SetNextActScene(ref string nextActName)
	{
		// A null name with the seamless check passing is filled with the second act of the same
		// zone, but only after a skipped epilogue or a character change.
		if (nextActName is null)
		{
			if (SkipActEpilogue || HasChangedCharacter)
			{
				// The flag is raised just around IsSeamlessAct and lowered right after it.
				GetRealSeamlessResult = true;
				var getSeamlessResult = GameSceneController.Instance.IsSeamlessAct();
				GetRealSeamlessResult = false;

				if (getSeamlessResult)
				{
					switch (ActiveLevel)
					{
						case GameLevel.BridgeIsland1:
							nextActName = "Zone01_Act2";
							break;
						case GameLevel.BridgeIsland1_Trip:
							nextActName = "Zone01_Act2_Trip";
							break;
						case GameLevel.PinballCarnival1:
							nextActName = "Zone04_Act2";
							break;
						case GameLevel.PinballCarnival1_Trip:
							nextActName = "Zone04_Act2_Trip";
							break;
						case GameLevel.EggFortress1:
							nextActName = "Zone11_Act2";
							break;
						case GameLevel.EggFortress1_Trip:
							nextActName = "Zone11_Act2_Trip";
							break;
					}
				}
			}
		}

		// While input is blocked, a fruit mini-act that would follow one of the listed levels is
		// replaced with that zone's second act.
		if (IsInputBlocked)
		{
			if (nextActName is not null && nextActName.StartsWith("MiniAct_Zone"))
			{
				switch (ActiveLevel)
				{
					case GameLevel.BridgeIsland1:
						nextActName = "Zone01_Act2";
						break;
					case GameLevel.BridgeIsland1_Trip:
						nextActName = "Zone01_Act2_Trip";
						break;
					case GameLevel.PinballCarnival1:
						nextActName = "Zone04_Act2";
						break;
					case GameLevel.PinballCarnival1_Trip:
						nextActName = "Zone04_Act2_Trip";
						break;
					case GameLevel.PressFactory1:
						nextActName = "Zone07_Act2";
						break;
					case GameLevel.PressFactory1_Trip:
						nextActName = "Zone07_Act2_Trip";
						break;
				}
			}
		}
	}

	/// <summary>
	/// Returning false skips the original Poll. Pads are not polled only when input is blocked and
	/// a level is active; in menus they always poll.
	/// </summary>
	[HarmonyPatch(typeof(arz.input.PlatformPad), "Poll")]
	[HarmonyPrefix]
	public static bool Hook_Controller_Poll()
	{
		return !IsInputBlocked || !InLevel;
	}

	/// <summary>
	/// One postfix serves both ApplyInbincible and PauseInbincible, and it forces the body damage
	/// object active after either one. A playerID of -1 or a null object is skipped.
	/// </summary>
	[HarmonyPatch(typeof(PlayerBase), "ApplyInbincible")]
	[HarmonyPatch(typeof(PlayerBase), "PauseInbincible")]
	[HarmonyPostfix]
	public static void Hook_ApplyInbincible_Post(PlayerBase __instance)
	{
		if (__instance.playerID == -1)
			return;
		if (__instance.CrntBodyDamageObj is null)
			return;

		__instance.CrntBodyDamageObj.SetActive(true);
	}
}
