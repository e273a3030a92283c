// Stand-in for UnityEngine's Animator and its controller types: a plain engine replacement written
// from src/'s callers. It stores parameters; no clips play, so no animation events fire.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly AnimatorControllerParameter[] parameterList;

        /// <summary>Stand-in hook: a controller with the given parameters (there are no controller assets here).</summary>
        public RuntimeAnimatorController(params AnimatorControllerParameter[] parameters) { parameterList = parameters ?? new AnimatorControllerParameter[0]; }
    }

    public class Animator : Behaviour
    {
        // A list of (hash, value) pairs rather than a dictionary, so an instantiated copy gets its own values.
        private List<KeyValuePair<int, float>> values = new List<KeyValuePair<int, float>>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters
            => runtimeAnimatorController ? runtimeAnimatorController.parameterList.ToArray() : new AnimatorControllerParameter[0];

        public static int StringToHash(string name) => NameIds.Of(name);

        private float Get(int id) { foreach (var kv in values) if (kv.Key == id) return kv.Value; return 0f; }

        private void Set(int id, float value)
        {
            values.RemoveAll(kv => kv.Key == id);
            values.Add(new KeyValuePair<int, float>(id, value));
        }

        public void SetBool(string name, bool value) => Set(StringToHash(name), value ? 1 : 0);
        public bool GetBool(string name) => Get(StringToHash(name)) != 0;
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public int GetInteger(string name) => (int)Get(StringToHash(name));
        public void SetTrigger(string name) => Set(StringToHash(name), 1);
        public void SetTrigger(int id) => Set(id, 1);

        /// <summary>Rebinding resets the parameters to their defaults.</summary>
        public void Rebind() => values.Clear();
    }
}
