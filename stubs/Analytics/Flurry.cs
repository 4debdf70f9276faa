// Stand-in for the analytics service plug-in (namespace Analytics): it sends nothing, it records each event in a list and prints it.
// The plug-in's enums are the project's own copy (src/Analytics/Analytics.cs, built into the game), so they are taken here as System.Enum.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
    public interface IAnalytics
    {
        void SetLogLevel(Enum level);
        void StartSession(string iOSApiKey, string androidApiKey);
        void LogEvent(string eventName);
        void LogEvent(string eventName, Dictionary<string, string> parameters);
        void BeginLogEvent(string eventName, Dictionary<string, string> parameters);
        void EndLogEvent(string eventName, Dictionary<string, string> parameters);
    }

    /// <summary>One component of type T, made on first use and kept across scene loads.</summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var host = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(host);
                    instance = host.AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class Flurry : MonoSingleton<Flurry>, IAnalytics
    {
        public class Event
        {
            public string Kind;     // "Log", "Begin" or "End"
            public string Name;
            public Dictionary<string, string> Parameters;
        }

        /// <summary>Every event received, in order (one list for the process: the game keeps its service
        /// object for good, so an engine reset does not part its events from the ones the host reads).</summary>
        public static readonly List<Event> Events = new List<Event>();

        public void SetLogLevel(Enum level) { }

        public void StartSession(string iOSApiKey, string androidApiKey)
        {
            Debug.Log("Analytics: session started");
        }

        void Record(string kind, string name, Dictionary<string, string> parameters)
        {
            Events.Add(new Event { Kind = kind, Name = name, Parameters = parameters });
            var text = new System.Text.StringBuilder("Analytics: " + kind + " " + name);
            if (parameters != null)
                foreach (var p in parameters) text.Append(" ").Append(p.Key).Append("=").Append(p.Value);
            Debug.Log(text.ToString());
        }

        public void LogEvent(string eventName) { Record("Log", eventName, null); }
        public void LogEvent(string eventName, Dictionary<string, string> parameters) { Record("Log", eventName, parameters); }
        public void BeginLogEvent(string eventName, Dictionary<string, string> parameters) { Record("Begin", eventName, parameters); }
        public void EndLogEvent(string eventName, Dictionary<string, string> parameters) { Record("End", eventName, parameters); }
    }
}
