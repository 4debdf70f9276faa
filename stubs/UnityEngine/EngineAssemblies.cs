// Stand-in for the game engine (UnityEngine): the engine's assembly names (UnityEngine, UnityEngine.UI) resolve to the
// stand-in's assembly, so type names the game writes out ("UnityEngine.Camera, UnityEngine") find their stand-in types.
// The engine is a host and is not rebuilt.
using System;
using System.Reflection;

namespace UnityEngine
{
    static class EngineAssemblies
    {
        static bool s_registered;

        internal static void Register()
        {
            if (s_registered) return;
            s_registered = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var name = new AssemblyName(e.Name).Name;
                return name == "UnityEngine" || name == "UnityEngine.UI" ? typeof(Object).Assembly : null;
            };
        }
    }
}
