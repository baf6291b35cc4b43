// Stand-in for Unity's UnityEngine.Object: names, life and death of engine objects, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine objects. Each object gets an id, and a destroyed object compares equal to
    /// null. Instantiate rebuilds a GameObject's hierarchy and records each original object against
    /// its copy, then copies the serialized fields through that map so that references inside the
    /// copy point at the copy.
    /// </summary>
    public class Object
    {
        static int nextId = 1;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int instanceId = nextId++;
        [NonSerialized] string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aa = IsAlive(a), ba = IsAlive(b);
            if (!aa || !ba) return !aa && !ba;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // For an object below the root, this marks the root of its hierarchy to be kept,
            // whereas Unity applies DontDestroyOnLoad only to root objects and, for a child, just
            // logs a warning.
            go.transform.root.gameObject.dontDestroy = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive)
        {
            foreach (var o in Engine.AllObjectsOfType(typeof(T), includeInactive)) return (T)(object)o;
            return default;
        }
        public static T[] FindObjectsOfType<T>() => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) => Engine.AllObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, position, rotation, parent, true);

        static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                else if (pair.Key is Transform t) { ((Transform)pair.Value).CopyLocal(t); CopyFields(t, pair.Value, map); }
            clone.name = srcGo.name + "(Clone)";
            Transform ct = clone.transform;
            if (parent != null) ct.SetParent(parent, worldPositionStays);
            if (position.HasValue) ct.position = position.Value;
            if (rotation.HasValue) ct.rotation = rotation.Value;
            clone.dontDestroy = false;
            Engine.Register(clone, activate: true);
            return original is Component oc ? (Object)map[oc] : clone;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform);
            go.selfActive = src.selfActive;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children.ToList())
            {
                var cg = CloneHierarchy(child.gameObject, map);
                cg.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] CopiedFields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var tt = t; tt != null && tt != typeof(Object) && tt != typeof(object); tt = tt.BaseType)
            {
                bool engine = tt.Assembly == typeof(Object).Assembly;
                foreach (var fi in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsNotSerialized || fi.IsInitOnly) continue;
                    if (engine || fi.IsPublic || fi.IsDefined(typeof(SerializeField), true)) list.Add(fi);
                }
            }
            return fieldCache[t] = list.ToArray();
        }

        /// <summary>As Unity's serializer does for a new component: null strings, lists, arrays and [Serializable]
        /// objects among the serialized fields become empty ones.</summary>
        internal static void InitSerialized(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var fi in CopiedFields(o.GetType()))
            {
                if (fi.DeclaringType.Assembly == typeof(Object).Assembly || fi.GetValue(o) != null) continue;
                Type t = fi.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray && t.GetArrayRank() == 1 && !Nested(t.GetElementType())) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && !Nested(t.GetGenericArguments()[0])) v = Activator.CreateInstance(t);
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                         && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(t);
                    InitSerialized(v, depth + 1);
                }
                if (v != null) fi.SetValue(o, v);
            }
        }

        static bool Nested(Type t) => t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var fi in CopiedFields(src.GetType()))
            {
                bool engine = fi.DeclaringType.Assembly == typeof(Object).Assembly;
                fi.SetValue(dst, CopyValue(fi.GetValue(src), map, engine));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool shallow)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            bool serializableClass = !t.IsValueType && !(v is IList) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null;
            if (shallow && !serializableClass) return v;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                if (arr.Rank == 1) for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, false), i);
                else Array.Copy(arr, na, arr.Length);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, false));
                return nl;
            }
            if (t.IsValueType) return v;
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(t);
                CopyFields(v, n, map);
                return n;
            }
            // A field value that Unity does not serialize, such as a delegate or an instance of a
            // class without [Serializable], is handed to the clone as the same reference here. In
            // Unity, the clone's field keeps whatever its own initializer set.
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.All)] public class SerializeField : Attribute { }
    /// <summary>
    /// The header text is dropped here, unlike Unity, whose HeaderAttribute keeps it in a public
    /// header field. The tooltip, range bounds and line counts on the following lines are dropped
    /// too, unlike Unity's tooltip, min, max, minLines and maxLines fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.All)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.All)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.All)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }
}
