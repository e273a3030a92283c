// The stand-in engine's own host hook (not a Unity API): the example and the tests build scenes and
// prefabs in code, feed input and run frames through it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Builders run when a scene of that name loads; the objects they make belong to it.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static event Action OnReset;
        public static bool QuitRequested { get; internal set; }

        static StandIn() => Reset();

        public static void Reset()
        {
            Engine.Reset();
            SceneBuilders.Clear();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reload();
            QuitRequested = false;
            OnReset?.Invoke();
        }

        /// <summary>Points persistentDataPath and temporaryCachePath at another folder.</summary>
        public static void SetDataFolders(string persistent, string cache = null)
        {
            System.IO.Directory.CreateDirectory(persistent);
            Application.persistentDataPath = persistent;
            Application.temporaryCachePath = cache ?? persistent;
            PlayerPrefs.Reload();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Engine.Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Engine.Frame();
            }
            return condition();
        }

        public static void Press(params string[] buttons) { foreach (string b in buttons) Input.Press(b); }
        public static void SetAxis(string axis, float value) => Input.SetAxis(axis, value);

        /// <summary>Builds objects as a scene would hold them: Awake and OnEnable run once all exist.</summary>
        public static void Build(Action build) => Engine.Deferred(build);

        /// <summary>Makes an asset (prefab) object: it is no part of a scene and runs no lifecycle.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null, params Type[] components)
        {
            Engine.assetDepth++;
            try
            {
                var go = new GameObject(name, components);
                build?.Invoke(go);
                return go;
            }
            finally { Engine.assetDepth--; }
        }

        public static void RegisterResource(string path, Object obj) => Resources.registered[path] = obj;

        /// <summary>Sets a field or property, public or not, as the inspector would fill it.</summary>
        public static T Set<T>(T target, string member, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(member, flags);
                if (f != null) { f.SetValue(target, value); return target; }
                PropertyInfo p = t.GetProperty(member, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, value); return target; }
                if (p != null && t.GetField($"<{member}>k__BackingField", flags) is FieldInfo backing) { backing.SetValue(target, value); return target; }
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        public static object Get(object target, string member)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(member, flags);
                if (f != null) return f.GetValue(target);
                PropertyInfo p = t.GetProperty(member, flags);
                if (p != null) return p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }
    }
}
