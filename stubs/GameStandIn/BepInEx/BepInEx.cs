// Stand-in for BepInEx, the IL2CPP plug-in loader: a plug-in is a BasePlugin whose Load the
// loader calls, logging goes to the console, and a managed coroutine is started on a
// MonoBehaviour through the StartCoroutine extension.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public BepInEx.Logging.ManualLogSource Log { get; set; }

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogMessage(object data) => Write("Message", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// In this stub, log lines go straight to the console; BepInEx instead hands each entry to
        /// its registered log listeners, such as the console and the log file.
        /// </summary>
        private void Write(string level, object data)
        {
            lock (Console.Out)
                Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        }
    }
}

namespace BepInEx.Unity.IL2CPP.Utils
{
    public static class MonoBehaviourExtensions
    {
        public static Coroutine StartCoroutine(this MonoBehaviour self, System.Collections.IEnumerator coroutine) => self.StartCoroutine(new ManagedEnumerator(coroutine));

        private sealed class ManagedEnumerator : Il2CppSystem.Collections.IEnumerator
        {
            private readonly System.Collections.IEnumerator _enumerator;

            public ManagedEnumerator(System.Collections.IEnumerator enumerator) { _enumerator = enumerator; }

            public bool MoveNext() => _enumerator.MoveNext();

            public object Current => _enumerator.Current;
        }
    }
}
