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
    public enum NetworkID : ulong { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
