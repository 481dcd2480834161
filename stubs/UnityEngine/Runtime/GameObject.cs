// Stand-in for UnityEngine (Unity engine core): GameObject, a named holder of components in the transform tree.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfField = true;
        internal int sceneHandle;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            objectName = name;
            sceneHandle = SceneManager.activeHandle;
            EngineLoop.objects.Add(this);
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Unity throws when you set a tag that is not defined in the tag manager, but this stub
        /// accepts any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (tr.parentT == null || tr.parentT.go.activeInHierarchy);
        public Scene scene => new Scene(tr.Root.go.sceneHandle);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) EngineLoop.PropagateActive(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(tr)) return tr;
                return tr.ReplaceWith((Transform)Activator.CreateInstance(componentType, true));
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            EngineLoop.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => (T)(object)InParent(typeof(T)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => InParent(typeof(T)).Cast<T>().ToArray();

        /// <summary>The object itself always, then its children that are active below it (all with includeInactive).</summary>
        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (var c in components.ToArray())
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var child in tr.children.ToArray())
            {
                if (!includeInactive && !child.go.activeSelfField) continue;
                foreach (var c in child.go.InChildren(type, includeInactive)) yield return c;
            }
        }

        internal IEnumerable<Component> InParent(Type type)
        {
            for (var t = tr; t != null; t = t.parentT)
            {
                if (!t.go.activeInHierarchy) continue;
                foreach (var c in t.go.components.ToArray())
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        public void SendMessage(string methodName, object value = null) => EngineLoop.SendMessage(this, methodName, value);

        /// <summary>
        /// Unity throws for a tag that is not defined, but this stub returns null when no active,
        /// undestroyed object carries that exact string.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.objects.FirstOrDefault(go => !go.isDestroyed && go.activeInHierarchy && go.tag == tag);
    }
}
