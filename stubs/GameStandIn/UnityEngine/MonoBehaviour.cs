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

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        private static int _frame;

        private readonly MonoBehaviour _owner;
        private readonly Il2CppSystem.Collections.IEnumerator _routine;
        private readonly int _startFrame;

        internal Coroutine(MonoBehaviour owner, Il2CppSystem.Collections.IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _startFrame = _frame;
        }

        /// <summary>
        /// Advances every coroutine whose wait is over, from the frame after it started; one
        /// whose object is gone stops.
        /// </summary>
        internal static void StepAll()
        {
            int frame = _frame++;
            foreach (var coroutine in Running.ToArray())
            {
                if (coroutine._startFrame == frame)
                    continue;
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

    public class WaitForSecondsRealtime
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
