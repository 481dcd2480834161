// Stand-in for UnityEngine (Unity engine core): the copy behind Object.Instantiate, following Unity's serialization rules.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject tree for Instantiate, then copies saved fields, mapping references into
    /// the copied tree onto their clones and keeping outside references, and holds back Awake and
    /// OnEnable until every copy is filled. Unlike Unity's serializer, a [Serializable] object in a
    /// field is copied as its runtime type, so a derived instance stays derived. Beyond a fixed
    /// nesting depth, the object is shared by both copies instead of being copied.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.isDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).go;
                EngineLoop.BeginDefer();
                try
                {
                    var root = CopyTree(src, map);
                    root.objectName = src.objectName + "(Clone)";
                    foreach (var pair in map)
                    {
                        if (pair.Key is Component)
                        {
                            CopyFields(pair.Key, pair.Value, map, 0);
                            FillDefaults(pair.Value, 0);
                        }
                    }
                    var t = root.tr;
                    if (position.HasValue)
                    {
                        if (parent != null) t.SetParent(parent, false);
                        t.position = position.Value;
                        t.rotation = rotation.Value;
                    }
                    else if (parent != null && worldSpace)
                    {
                        t.position = src.tr.position;
                        t.rotation = src.tr.rotation;
                        t.localScale = src.tr.lossyScale;
                        t.SetParent(parent, true);
                    }
                    else if (parent != null) t.SetParent(parent, false);
                    else
                    {
                        t.position = src.tr.position;
                        t.rotation = src.tr.rotation;
                    }
                }
                finally
                {
                    EngineLoop.EndDefer();
                }
                return map[original];
            }
            var copy = (Object)New(original.GetType());
            if (copy.instanceId == 0) copy.instanceId = Object.NewId();
            map[original] = copy;
            CopyFields(original, copy, map, 0);
            copy.objectName = original.objectName + "(Clone)";
            if (copy is ScriptableObject)
            {
                EngineLoop.assets.Add(copy);
                EngineLoop.CallMessage(copy, "Awake");
                EngineLoop.CallMessage(copy, "OnEnable");
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.objectName) { tag = src.tag, layer = src.layer };
            g.activeSelfField = src.activeSelfField;
            map[src] = g;
            foreach (var c in src.components)
            {
                if (c.isDestroyed) continue;
                Component n;
                if (c is Transform st)
                {
                    var t = st is RectTransform ? g.tr.ReplaceWith(new RectTransform()) : g.tr;
                    t.localPos = st.localPos;
                    t.localRot = st.localRot;
                    t.localScl = st.localScl;
                    t.eulerHint = st.eulerHint;
                    n = t;
                }
                else
                {
                    n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.go = g;
                    if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabledField;
                    g.components.Add(n);
                    EngineLoop.Added(n);
                }
                map[c] = n;
            }
            foreach (var child in src.tr.children)
            {
                var cg = CopyTree(child.go, map);
                cg.tr.parentT = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        private static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);

        internal static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 || t.Assembly == Engine && t.IsValueType;
        }

        /// <summary>Gives null saved lists, arrays and [Serializable] objects an empty value, as Unity's serializer does.</summary>
        internal static void FillDefaults(object obj, int depth)
        {
            for (var t = obj.GetType(); t != null && !IsBase(t) && t.Assembly != Engine; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var ft = f.FieldType;
                    if (!Serialized(f) || f.GetValue(obj) != null || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)) continue;
                    if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType || !ft.IsValueType && depth < 7)
                    {
                        var v = New(ft);
                        if (!ft.IsGenericType) FillDefaults(v, depth + 1);
                        f.SetValue(obj, v);
                    }
                }
            }
        }

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && !IsBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == Engine;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (engine ? (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType) : !Serialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case string _: return v;
                case Delegate _: return null;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return v;
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (v is IDictionary dict && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) nd[e.Key] = CopyValue(e.Value, map, depth);
                return nd;
            }
            if (t.Assembly == Engine ? t.IsValueType : (t.Attributes & TypeAttributes.Serializable) == 0 || t.Assembly == typeof(object).Assembly) return v;
            var n = New(t);
            CopyFields(v, n, map, depth);
            return n;
        }
    }
}
