// Stands in for Unity's Time, Screen and Debug. Frames last a fixed 1/60 s, so every run sees the
// same times.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;

        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        internal static void Advance()
        {
            deltaTime = FrameSeconds * timeScale;
            unscaledDeltaTime = FrameSeconds;
            time += deltaTime;
            unscaledTime += FrameSeconds;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
        }
    }

    public static class Screen
    {
        private static Rect? safe;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>The full screen unless the host sets a notch-shaped one.</summary>
        public static Rect safeArea
        {
            get => safe ?? new Rect(0f, 0f, width, height);
            internal set => safe = value;
        }

        /// <summary>
        /// fullscreen is ignored in this stub, unlike Unity, which uses it to switch the window's
        /// full-screen mode; the new size is used at once.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            safe = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}
