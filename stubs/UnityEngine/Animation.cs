// Stand-in for the game engine (UnityEngine): animation components as plain state (parameters and the current state name; no clips are played). The engine is a host and is not rebuilt.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + stateName); } }

        public bool IsName(string name)
        {
            return name == stateName || name == "Base Layer." + stateName;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        string _state = "";

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // FNV-1a over the UTF-16 units: a stable id per name.
        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = 2166136261u;
                foreach (var c in name) { h ^= c; h *= 16777619u; }
                return (int)h;
            }
        }

        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetTrigger(string name) { _parameters[name] = true; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { _state = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = _state };
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animation : Behaviour
    {
        // No clips exist here; playing is accepted and ends at once.
        public bool Play() { return true; }
    }
}
