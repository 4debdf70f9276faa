// Stand-in for the game engine (UnityEngine): Application, Screen, PlayerPrefs. The engine is a host and is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        // No build settings here: a level gets its index when it is first loaded (the first loaded level is 0).
        static readonly List<string> levelNames = new List<string>();
        static Application() { ResetState(); }
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string loadedLevelName { get; private set; }
        public static int loadedLevel { get; private set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        public static void LoadLevel(string name) { EngineHost.RequestLoad(name, null); }
        public static void LoadLevel(int index) { LoadLevel(NameOf(index)); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            var op = new AsyncOperation();
            EngineHost.RequestLoad(name, op);
            return op;
        }
        public static void Quit() { EngineHost.QuitRequested = true; EngineHost.Quit(); }

        static string NameOf(int index) { return index < levelNames.Count ? levelNames[index] : "Level" + index; }
        internal static int SetLoadedLevel(string name)
        {
            int i = levelNames.IndexOf(name);
            if (i < 0) { levelNames.Add(name); i = levelNames.Count - 1; }
            loadedLevelName = name;
            loadedLevel = i;
            return i;
        }
        internal static void ResetState()
        {
            levelNames.Clear();
            loadedLevelName = "";
            loadedLevel = 0;
            targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            backgroundLoadingPriority = ThreadPriority.Normal;
            EngineHost.QuitRequested = false;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        static int m_width = 1280, m_height = 720;
        public static int width { get { return m_width; } }
        public static int height { get { return m_height; } }
        public static int sleepTimeout { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen) { m_width = width; m_height = height; }
    }

    /// <summary>Kept in PlayerPrefs.json under the persistent data path, written on every change.</summary>
    public static class PlayerPrefs
    {
        class Entry { public string type; public string value; }
        static Dictionary<string, Entry> prefs;

        static string FilePath { get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, Entry> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    string p = FilePath;
                    prefs = File.Exists(p) ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(p)) : null;
                    if (prefs == null) prefs = new Dictionary<string, Entry>();
                }
                return prefs;
            }
        }
        internal static void Forget() { prefs = null; }

        static void Put(string key, string type, string value)
        {
            Prefs[key] = new Entry { type = type, value = value };
            Save();
        }
        static string Get(string key, string type)
        {
            Entry e;
            return Prefs.TryGetValue(key, out e) && e.type == type ? e.value : null;
        }
        public static void SetInt(string key, int value) { Put(key, "int", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Put(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Put(key, "string", value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented)); }
    }
}
