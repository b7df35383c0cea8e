// Stand-in for the game's Moon framework: singletons of the game's managers and the scene
// manager whose callbacks the plug-in hooks.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Moon
{
    public static class ConstantBool
    {
        public sealed class _true { }

        public sealed class _false { }
    }

    /// <summary>
    /// The one live instance of T, or null once its scene took it away.
    /// </summary>
    public class MonoSingleton<T, TKeep, TCreate> : MonoBehaviour where T : MonoSingleton<T, TKeep, TCreate>
    {
        private static T _instance;

        public MonoSingleton()
        {
            _instance = (T)this;
        }

        public static T Instance => _instance ? _instance : null;
    }
}

namespace Moon.Scene
{
    public static class Scene_Manager
    {
        /// <summary>
        /// The scenes loaded now, a side stage after the level it was loaded over.
        /// </summary>
        public static readonly List<string> LoadedScenes = new List<string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SceneLoaded(UnityEngine.SceneManagement.Scene nextScene)
        {
            LoadedScenes.Add(nextScene.name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnLoadLoadScene(string sceneName)
        {
            LoadedScenes.Remove(sceneName);
        }
    }
}
