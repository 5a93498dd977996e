/*
 * Times code with one shared static Stopwatch and reports results to the Unity console. Start
 * always replaces the current stopwatch with a new running one. Stop, DebugStop,
 * DebugStopAndRestart and ProfileAction read elapsed milliseconds from it and chain restarts, so
 * timed sections cannot overlap. Log prints seconds since the last Start and starts the clock on
 * first use.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace SYDENOR
{
    public static class StopwatchUtils
    {
        public static Stopwatch Stopwatch { get; private set; }

        public static void Start()
        {
            if (Stopwatch != null)
            {
                Stopwatch.Stop();
            }
            // A new instance rather than a reset, so a reference read earlier from the Stopwatch
            // property keeps its stopped value.
            Stopwatch = new Stopwatch();
            Stopwatch.Start();
        }

        public static long Stop()
        {
            if (Stopwatch != null)
            {
                Stopwatch.Stop();
                return Stopwatch.ElapsedMilliseconds;
            }
            // Returns 0 when Start was never called.
            return 0;
        }

        public static long DebugStop(string prefix = null)
        {
            var stopwatch = Stop();
            string text = stopwatch.ToString();
            // Logs the milliseconds alone, or as "prefix: 42" when a prefix is given.
            Debug.Log(prefix == null ? text : $"{prefix}: { text}");

            return stopwatch;
        }

        public static long DebugStopAndRestart(string prefix = null)
        {
            var elapsed = DebugStop(prefix);
            Start();
            return elapsed;
        }

        public static void ProfileAction(System.Action action, string prefix = null)
        {
            Start();
            action?.Invoke();
            DebugStop(prefix);
        }

        public static void Log(string value)
        {
            if (Stopwatch == null)
            {
                Start();
            }

            long time = Stopwatch.ElapsedMilliseconds;
            // Milliseconds divided by 1000 give seconds, so 1500 logs as 1.5.
            UnityEngine.Debug.Log($"[LOGTIME] {time / 1000f}: {value}");
        }
    }
}
