// Stand-in for the Unity engine: Time, read from the frame loop.
namespace UnityEngine
{
    /// <summary>
    /// Time of the frame loop: each frame lasts FrameLoop.FrameDuration seconds, scaled by timeScale for the game time.
    /// </summary>
    public static class Time
    {
        public static float time => FrameLoop.GameTime;
        public static float deltaTime => FrameLoop.DeltaTime;
        public static float unscaledDeltaTime => FrameLoop.UnscaledDeltaTime;
        public static int frameCount => FrameLoop.FrameCount;

        /// <summary>
        /// Unscaled time of the frame loop, so waits on it are repeatable.
        /// </summary>
        public static float realtimeSinceStartup => FrameLoop.UnscaledTime;

        public static float timeScale
        {
            get => FrameLoop.TimeScale;
            set => FrameLoop.TimeScale = value < 0f ? 0f : value;
        }

        /// <summary>
        /// Step of the fixed updates (0.02 s); FixedUpdate runs once per frame here.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}
