// Stand-in for the game's own scene loading and frame loop, shared by the host start and the
// tests: a scene load builds what the plug-in reads and tells Scene_Manager, and one frame runs
// input, the players, the coroutines and the act's clock.
using System.Linq;
using Moon.Scene;
using OriCam;
using OriColli;
using OriEne;
using OriGmk;
using OriPlayer;
using Orion;
using Orion.ARZ_ADX;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStandIn
{
    public static class GameLoop
    {
        private static readonly string[] SideStages = { "SpecialStage_", "BonusStage_", "MiniGame", "EmeraldTutorial_" };
        private static readonly string[] Levels = { "Zone", "MiniAct_Zone", "BattleRoyal_" };

        /// <summary>
        /// Loads a scene. A level gets its controller with the players, its managers, ground, a
        /// round bumper and an enemy; a side stage is loaded over the level, and unloaded when
        /// another scene replaces them; anything else is a menu. The players' characters are Sonic, Tails, Knuckles, Amy unless named.
        /// </summary>
        public static void LoadScene(string name, int players = 1, int[] charaIDs = null)
        {
            Boot();
            bool sideStage = SideStages.Any(name.StartsWith);
            if (!sideStage)
            {
                foreach (var loaded in Scene_Manager.LoadedScenes.Where(loaded => SideStages.Any(loaded.StartsWith)).ToList())
                    UnloadSideStage(loaded);
                UnityEngine.Object.UnloadScene();
                Scene_Manager.LoadedScenes.Clear();
                if (Levels.Any(name.StartsWith))
                    BuildLevel(name, charaIDs ?? Enumerable.Range(0, players).Select(i => i % 5).ToArray());
            }
            Scene_Manager.SceneLoaded(new Scene(name));
        }

        /// <summary>
        /// Leaves a side stage for the level under it.
        /// </summary>
        public static void UnloadSideStage(string name) => Scene_Manager.UnLoadLoadScene(name);

        /// <summary>
        /// One frame of dt seconds.
        /// </summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Boot();
            Time.deltaTime = dt;
            SysInputManager.Instance.Update();
            var controller = GameSceneController.Instance;
            bool paused = SysPauseManager.Instance && SysPauseManager.Instance.IsPause;
            if (controller && !paused)
            {
                foreach (var player in controller.activePlayerList.ToList())
                {
                    if (player.isActiveAndEnabled)
                        player.Update();
                }
            }
            if (UIGameMain.Instance)
                UIGameMain.Instance.mainResultUI.Update();
            Coroutine.StepAll();
            if (GameSceneTimeController.Instance && !paused)
                GameSceneTimeController.Instance.ElapsedTime += dt;
        }

        /// <summary>
        /// The managers that live as long as the game.
        /// </summary>
        private static void Boot()
        {
            if (SysInputManager.Instance)
                return;
            foreach (var manager in new Component[]
            {
                new GameObject("SysInputManager").AddComponent<SysInputManager>(),
                new GameObject("SysGameManager").AddComponent<SysGameManager>(),
                new GameObject("SoundManager").AddComponent<SoundManager>(),
            })
                UnityEngine.Object.DontDestroyOnLoad(manager);
        }

        private static void BuildLevel(string name, int[] charaIDs)
        {
            var level = new GameObject(name);
            level.AddComponent<SysPauseManager>();
            level.AddComponent<GameSceneTimeController>();
            level.AddComponent<CinemachineCamera2DManager>();
            level.AddComponent<GmkFlyingSaucerBastion>();
            level.AddComponent<ColliPathMesh>();
            var ui = level.AddComponent<UIGameMain>();
            ui.mainResultUI = new GameObject("MainResultUI").AddComponent<UIGameMainResult>();
            ui.mainResultUI.gameObject.SetActive(false);

            var controller = level.AddComponent<GameSceneController>();
            controller.sceneName = name;
            controller.actEventEpilogue = new GameObject("ActEventEpilogue").AddComponent<GameSceneActEventEpilogue>();
            controller.PassingData.UserControlDatas = charaIDs.Select(id => new GameSceneController.UserControlData { CharaID = id }).ToArray();
            for (int i = 0; i < charaIDs.Length; i++)
            {
                var player = PlayerMain2D.Create(i, (PlayerBase.EPlayerType)charaIDs[i], new Vector3(-i, 0, 0));
                controller.activeGamePlayerNameList.Add(player.name + ".prefab");
                controller.AddPlayer(player);
            }
            new GameObject("BumperRound").AddComponent<GmkBumperRound>().transform.position = new Vector3(8, 0, 0);
            new GameObject("Enemy").AddComponent<EneCrawlton>().transform.position = new Vector3(12, 0, 0);
        }
    }
}
