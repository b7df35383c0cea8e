// Stand-in for the game's Orion namespace: the act's scene controller, its managers and UI, held
// as plain state that the effects and the plug-in's hooks read and change.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameStandIn;
using Moon;
using OriData;
using OriGmk;
using OriPlayer;
using UnityEngine;

/// <summary>
/// The acts by level; the game keeps this enum outside its namespaces.
/// </summary>
public enum GameLevel
{
    None,
    BridgeIsland1, BridgeIsland1_Trip, BridgeIsland2, BridgeIsland2_Trip,
    SpeedJungle1, SpeedJungle1_Trip, SpeedJungleSonic, SpeedJungle2, SpeedJungle2_Trip, SpeedJungle3_Trip,
    SkyTemple, SkyTemple_Trip,
    PinballCarnival1, PinballCarnival1_Trip, PinballCarnival2, PinballCarnival2_Trip,
    LagoonCity1, LagoonCity1_Trip, LagoonCityAmy, LagoonCity2, LagoonCity2_Trip, LagoonCity3_Trip,
    SandSanctuary, SandSanctuary_Trip,
    PressFactory1, PressFactory1_Trip, PressFactory2, PressFactory2_Trip,
    GoldenCapital1, GoldenCapital1_Trip, GoldenCapitalKnuckles, GoldenCapital2, GoldenCapital2_Trip, GoldenCapital3_Trip,
    CyberStation, CyberStation_Trip,
    FrozenBase1, FrozenBase1_Trip, FrozenBaseTails, FrozenBase2, FrozenBase2_Trip, FrozenBase3_Trip,
    EggFortress1, EggFortress1_Trip, EggFortress2, EggFortress2_Trip,
    MadSpaceP3, MadSpaceB3_Trip, MadSpaceShowdown, MadSpaceShowdown_Trip,
    LastStory,
}

namespace Orion
{
    public class GameSceneControllerBase : MonoBehaviour
    {
        /// <summary>
        /// The act's phase; the names of the results screen are one phase.
        /// </summary>
        public enum ESequence
        {
            Play = 0,
            Result = 1, ResultSequence = 1, eLS_MissionResult = 1, WaitPlayerResult = 1, RESULT = 1, LEVEL_END = 1,
        }

        public ESequence Sequence;
        public bool isResultSequence;
        public string sceneName;
        public GameSceneActEventEpilogue actEventEpilogue;

        /// <summary>
        /// The act's closing event, played before the results.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameSceneActEventEpilogue GetActEventEpilogue() => actEventEpilogue;

        /// <summary>
        /// A first act runs on into the next act without a results screen between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSeamlessAct() => sceneName.Contains("_Act1");

        /// <summary>
        /// Starts the current act over with the characters the passing data names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReStart(DB_TransitionsEachTimeDefine.EAnimType animType = DB_TransitionsEachTimeDefine.EAnimType.Fade)
        {
            var controller = GameSceneController.Instance;
            GameLoop.LoadScene(controller.sceneName, charaIDs: controller.PassingData.UserControlDatas.Select(data => data.CharaID).ToArray());
        }
    }

    public class GameSceneController : GameSceneControllerBase
    {
        public static GameSceneController Instance { get; private set; }

        public GameSceneController()
        {
            Instance = this;
        }

        public class UserControlData
        {
            public int CharaID;
        }

        public class PassingDataSet
        {
            public UserControlData[] UserControlDatas;
        }

        public PassingDataSet PassingData = new PassingDataSet();
        public List<string> activeGamePlayerNameList = new List<string>();
        public List<PlayerBase> activePlayerList = new List<PlayerBase>();
        public GameObject playerContainer = new GameObject("Players");
        public bool isEmeraldForceDisable;
        public int emeraldNum = 7;
        public bool storyDataSaved;

        private PlayerBase _leader;

        public PlayerBase LeaderPlayer => _leader ? _leader : (activePlayerList.Count > 0 ? activePlayerList[0] : null);

        public int GetPlayerNum() => activePlayerList.Count;

        public PlayerBase GetPlayerID(int playerID) => activePlayerList.Find(player => player.playerID == playerID);

        public Il2CppSystem.Collections.Generic.List<PlayerBase> GetPlayerList() => new Il2CppSystem.Collections.Generic.List<PlayerBase>(activePlayerList);

        public int GetEmeraldNum() => emeraldNum;

        public void FixLeaderDesignatePlayer(PlayerBase player) => _leader = player;

        public void SaveStoryData() => storyDataSaved = true;

        public void AddPlayer(PlayerBase player) => activePlayerList.Add(player);

        public void RemovePlayer(PlayerBase player) => activePlayerList.Remove(player);

        /// <summary>
        /// Makes player index's character (PassingData) at the checkpoint and adds it to the act.
        /// </summary>
        public void SpawnPlayer(int index, GmkCheckPoint checkPoint, Transform parent, bool isRetry, bool isEvent)
        {
            var player = PlayerMain2D.Create(index, (PlayerBase.EPlayerType)PassingData.UserControlDatas[index].CharaID, checkPoint.transform.position);
            player.IsEventPlayer = isEvent;
            AddPlayer(player);
        }

        public void LoadPlayerPixcelDataMain(PlayerBase player, string fileName) => player.loadedPixcelData.Add(fileName);

        /// <summary>
        /// The leader crossed the goal: its next action is going into the goal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SystemLimit_Goal()
        {
            LeaderPlayer.nextAction = PlayerBase.EActionIndex.GoGoal;
        }
    }

    public class GameSceneActEventEpilogue : MonoBehaviour
    {
        public bool isStarted;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EventStart() => isStarted = true;
    }

    public class SysPauseManager : MonoSingleton<SysPauseManager, ConstantBool._true, ConstantBool._false>
    {
        public bool IsPause { get; private set; }

        /// <summary>
        /// Pausing also pauses each player's invincibility.
        /// </summary>
        public void SetPause(bool pause)
        {
            IsPause = pause;
            foreach (var player in GameSceneController.Instance ? GameSceneController.Instance.activePlayerList : new List<PlayerBase>())
                player.PauseInbincible(pause);
        }
    }

    public class GameSceneTimeController : MonoSingleton<GameSceneTimeController, ConstantBool._false, ConstantBool._false>
    {
        public float ElapsedTime;
    }

    public class SysGameManager : MonoSingleton<SysGameManager, ConstantBool._true, ConstantBool._true>
    {
        /// <summary>
        /// The mode the game is played in; the names of the gold mode are one mode.
        /// </summary>
        public enum GameMode
        {
            Story = 0,
            GoldOnly = 1, eGameMode_Sandbox = 1,
        }

        public GameMode gameMode;

        public GameMode GetGameMode() => gameMode;
    }

    public class SysInputManager : MonoSingleton<SysInputManager, ConstantBool._true, ConstantBool._true>
    {
        /// <summary>
        /// The input step of a frame: the pad is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() => arz.input.PlatformPad.Poll();
    }

    public static class GameScene_Helper
    {
        /// <summary>
        /// True in an act that runs from right to left.
        /// </summary>
        public static bool IsPlayerReverseAct { get; set; }
    }

    public class UIChaosEmeraldSelect
    {
        /// <summary>
        /// The emeralds whose powers are spent in this act.
        /// </summary>
        public Il2CppSystem.Collections.Generic.List<PlayerBase.EEmerald> bossDisableEmerarldList = new Il2CppSystem.Collections.Generic.List<PlayerBase.EEmerald>();
    }

    public class UIChaosEmeraldSelectRoot
    {
        public UIChaosEmeraldSelect chaosEmeraldSelectUIs = new UIChaosEmeraldSelect();
    }

    public class UIGameMain : MonoSingleton<UIGameMain, ConstantBool._true, ConstantBool._false>
    {
        public UIChaosEmeraldSelectRoot[] chaosEmeraldSelectUIs = { new UIChaosEmeraldSelectRoot() };
        public UIGameMainResult mainResultUI;

        /// <summary>
        /// Shows the results screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenMainResultUI()
        {
            mainResultUI.gameObject.SetActive(true);
            mainResultUI.isNextActSet = false;
        }

        /// <summary>
        /// Marks an emerald's power spent (false) or usable again (true).
        /// </summary>
        public void SetBossBattleChaosEmeraldActiveUI(PlayerBase.EEmerald emerald, bool isActive)
        {
            var spent = chaosEmeraldSelectUIs[0].chaosEmeraldSelectUIs.bossDisableEmerarldList;
            spent.Remove(emerald);
            if (!isActive)
                spent.Add(emerald);
        }

        public void ResetBossBattleChaosEmeraldActiveUI(PlayerBase.EEmerald emerald) => SetBossBattleChaosEmeraldActiveUI(emerald, true);
    }

    public class UIGameMainResult : MonoBehaviour
    {
        public string nextActName;
        public bool isNextActSet;

        /// <summary>
        /// On the frame after it opens, the results screen sets the act that follows; the
        /// stand-in's acts name none of their own.
        /// </summary>
        public void Update()
        {
            if (!gameObject.activeSelf || isNextActSet)
                return;
            isNextActSet = true;
            SetNextActScene(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetNextActScene(string nextActName) => this.nextActName = nextActName;
    }
}

namespace Orion.ARZ_ADX
{
    public enum ECueLoop
    {
        sys_env_speed_loop,
    }

    public class SoundManager : MonoSingleton<SoundManager, ConstantBool._true, ConstantBool._true>
    {
        public readonly List<ECueLoop> playingLoops = new List<ECueLoop>();

        public void StopLoop(ECueLoop cue) => playingLoops.Remove(cue);
    }
}
