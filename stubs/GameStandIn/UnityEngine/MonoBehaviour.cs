// Stand-in for Unity's MonoBehaviour and coroutines: a coroutine advances once per frame and
// waits out a WaitForSecondsRealtime on the wall clock.
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(Il2CppSystem.Collections.IEnumerator routine)
        {
            // As in Unity, the coroutine runs to its first yield at once.
            var coroutine = new Coroutine(this, routine);
            if (routine.MoveNext())
                Coroutine.Running.Add(coroutine);
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        private readonly MonoBehaviour _owner;
        private readonly Il2CppSystem.Collections.IEnumerator _routine;

        internal Coroutine(MonoBehaviour owner, Il2CppSystem.Collections.IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        /// <summary>
        /// Advances every coroutine whose wait is over; one whose object is gone stops.
        /// </summary>
        internal static void StepAll()
        {
            foreach (var coroutine in Running.ToArray())
            {
                if (!coroutine._owner || (coroutine._routine.Current is WaitForSecondsRealtime wait && !wait.IsOver))
                {
                    if (!coroutine._owner)
                        Running.Remove(coroutine);
                    continue;
                }
                if (!coroutine._routine.MoveNext())
                    Running.Remove(coroutine);
            }
        }
    }

    public class CustomYieldInstruction
    {
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        internal bool IsOver => Time.realtimeSinceStartup >= _until;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        public static float deltaTime { get; internal set; } = 1f / 60f;
    }
}
