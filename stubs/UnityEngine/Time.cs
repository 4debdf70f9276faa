// Stand-in for the game engine (UnityEngine): Time and Debug. The engine is a host and is not rebuilt.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float m_deltaTime, m_unscaledDeltaTime, m_smooth = 1f / 60f;
        static float m_timeScale = 1f;
        internal static bool inFixedStep;
        internal static float levelLoadTime;

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : m_deltaTime; } }
        public static float unscaledDeltaTime { get { return m_unscaledDeltaTime; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return m_timeScale; }
            set { if (value < 0f) throw new ArgumentException("Time.timeScale is out of range."); m_timeScale = value; }
        }

        static Time() { ResetClock(); }
        internal static void ResetClock()
        {
            m_deltaTime = m_unscaledDeltaTime = 0f; m_smooth = 1f / 60f; m_timeScale = 1f;
            time = unscaledTime = fixedTime = levelLoadTime = 0f;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f;
            frameCount = 0;
            inFixedStep = false;
        }
        /// <summary>
        /// The clock moves only by the dt passed here, not by real elapsed frame time as in Unity.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            m_unscaledDeltaTime = dt;
            unscaledTime += dt;
            m_deltaTime = Math.Min(dt, maximumDeltaTime) * m_timeScale;
            time += m_deltaTime;
            m_smooth += (m_deltaTime - m_smooth) * 0.2f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true, unlike Unity, where it is false in non-development player builds; the
        /// context arguments below are ignored.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

        static void Write(string prefix, object message)
        {
            string s = prefix + (message == null ? "Null" : message.ToString());
            if (prefix.Length == 0) Console.Out.WriteLine(s);
            else Console.Error.WriteLine(s);
        }
    }
}
