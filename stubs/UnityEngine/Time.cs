// Stand-in for Unity's core module (UnityEngine): Time. A frame is 1/60 s of unscaled time.
namespace UnityEngine
{
    public static class Time
    {
        const float Frame = 1f / 60f;
        static float _timeScale = 1f;
        internal static bool InFixed;

        public static float timeScale { get => _timeScale; set => _timeScale = value; }
        public static float deltaTime => InFixed ? fixedDeltaTime : Frame * _timeScale;
        public static float unscaledDeltaTime => Frame;
        public static float fixedDeltaTime => Frame;
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time += Frame * _timeScale;
            realtimeSinceStartup += Frame;
        }
    }
}
