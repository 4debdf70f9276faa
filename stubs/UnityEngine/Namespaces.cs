// Stand-in for the game engine (UnityEngine): sub-namespaces the scripts import (a type each, so the `using` compiles). The engine is a host and is not rebuilt.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.UI
{
    // The uGUI widgets are written by the other engine stand-in files; this keeps the namespace for `using` alone.
    internal static class NamespacePlaceholder { }
}
namespace UnityEngine.Events { internal static class NamespacePlaceholder { } }
namespace UnityEngine.EventSystems { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Audio { internal static class NamespacePlaceholder { } }
