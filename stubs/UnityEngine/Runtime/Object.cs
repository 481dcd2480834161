// Stand-in for UnityEngine (Unity engine core): Object, the base of every engine object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's HideFlags also names each single flag that HideAndDontSave combines, but this stub
    /// names only None and HideAndDontSave.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int nextId;
        internal int instanceId = NewId();
        internal static int NewId() => ++nextId;
        internal string objectName;
        internal bool isDestroyed;

        public string name
        {
            get => this is Component c && c.go != null ? c.go.objectName : objectName;
            set
            {
                if (this is Component c && c.go != null) c.go.objectName = value;
                else objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && isDestroyed;

        public override int GetHashCode() => instanceId;

        private static bool IsNull(Object o) => o is null || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNull(a), bn = IsNull(b);
            return an && bn;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.destroyQueue.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.go : target as GameObject;
            if (IsNull(go)) return;
            // Unity warns and leaves alone an object that is not a root, but this stub moves the
            // root of its hierarchy into the DontDestroyOnLoad scene, and with it every object
            // under that root.
            go.tr.Root.go.sceneHandle = SceneManagement.SceneManager.dontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Find(typeof(T), includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in EngineLoop.objects.ToArray())
            {
                if (go.isDestroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            foreach (var a in EngineLoop.assets.ToArray())
            {
                if (!a.isDestroyed && type.IsInstanceOfType(a)) yield return a;
            }
        }
    }
}
