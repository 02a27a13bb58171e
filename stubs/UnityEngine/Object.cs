// Stand-in for UnityEngine.Object, plain: a name, "null" once destroyed, Instantiate as a deep copy of a
// GameObject tree (components' serialized fields copied, references inside the copy remapped), Destroy at
// the end of the frame, FindObjectsOfType over live scene objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { var c = this as Component; return c != null && c.gameObject != null ? c.gameObject.name : objectName; }
            set { var c = this as Component; if (c != null && c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static implicit operator bool(Object exists) { return Alive(exists); }

        public static bool operator ==(Object x, Object y)
        {
            bool xa = Alive(x), ya = Alive(y);
            return xa && ya ? ReferenceEquals(x, y) : xa == ya;
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public override bool Equals(object other) { var o = other as Object; return other == null ? !Alive(this) : o != null && this == o; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Copy(original, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Copy(original, t => { t.position = position; t.rotation = rotation; });
        }

        /// <summary>Destroyed at the end of the frame (a GameObject with its children).</summary>
        public static void Destroy(Object obj) { if (Alive(obj)) PlayerLoop.pendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }
        /// <summary>Nothing to do: scene loads here are additive and the engine unloads nothing.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Live objects of the type in the scene (active, not assets); the array has that element type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            bool objects = type == typeof(GameObject) || type == typeof(Object);
            foreach (var go in PlayerLoop.objects)
            {
                if (!go.Live) continue;
                if (objects) found.Add(go);
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            var result = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < result.Length; i++) result[i] = found[i];
            return result;
        }

        // ---- Instantiate ----

        static readonly object Skip = new object();
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static Object Copy(Object original, Action<Transform> place)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var comp = original as Component;
            var go = comp != null ? comp.gameObject : original as GameObject;
            if (go == null)
            {
                // This is a shallow copy: arrays, lists and class instances held in fields stay
                // shared with the original, whereas Unity's Instantiate copies such serialized
                // data into the clone.
                var o = (Object)original.MemberwiseClone();
                o.destroyed = false;
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(go, null, map);
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
            copy.name = go.name + "(Clone)";
            copy.transform.localPosition = go.transform.position;
            copy.transform.localRotation = go.transform.rotation;
            if (place != null) place(copy.transform);
            PlayerLoop.WakeTree(copy);
            return comp != null ? (Object)map[comp] : copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelf = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            RectTransform st = (RectTransform)src.transform, t = (RectTransform)go.transform;
            map[st] = t;
            if (parent != null) t.Attach(parent);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            t.sizeDelta = st.sizeDelta;
            for (int i = 1; i < src.components.Count; i++)
            {
                var c = src.components[i];
                if (!Alive(c)) continue;
                var nc = go.AddComponentRaw(c.GetType());
                var b = c as Behaviour;
                if (b != null) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                map[c] = nc;
            }
            foreach (var child in st.children.ToArray()) CopyTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>A stand-in's own class copies every field; a game class the public and [SerializeField]
        /// ones (Unity's serialized fields). [NonSerialized] ones are never copied.</summary>
        static List<FieldInfo> FieldsOf(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (own || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly)))
                        list.Add(f);
            }
            fieldCache[type] = list;
            return list;
        }

        /// <summary>As Unity's serializer does: a game script's serialized lists, arrays and [Serializable]
        /// classes are never null.</summary>
        internal static void InitSerialized(object c)
        {
            foreach (var f in FieldsOf(c.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(c) != null || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) continue;
                if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !(t.Namespace ?? "").StartsWith("System"))
                    f.SetValue(c, Activator.CreateInstance(t));
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            bool own = src.GetType().Assembly == typeof(Object).Assembly;
            foreach (var f in FieldsOf(src.GetType()))
            {
                var v = CopyValue(f.GetValue(src), own || f.DeclaringType.Assembly == typeof(Object).Assembly, map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        /// <summary>Objects inside the copy are remapped, arrays and lists get new containers; in game
        /// classes, [Serializable] classes are copied by value and other classes are not serialized (Skip).</summary>
        static object CopyValue(object v, bool own, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            var t = v.GetType();
            // Structs come back unchanged, so a list or class instance inside a [Serializable]
            // struct stays shared between original and copy; Unity serializes such a struct's
            // fields and gives the clone its own.
            if (t.IsValueType || v is string) return v;
            var array = v as Array;
            if (array != null && array.Rank == 1)
            {
                var na = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    var e = CopyValue(array.GetValue(i), own, map, depth);
                    if (e != Skip) na.SetValue(e, i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                {
                    var ne = CopyValue(e, own, map, depth);
                    if (ne != Skip) nl.Add(ne);
                }
                return nl;
            }
            if (own) return v;
            if (v is Delegate || v is IEnumerable || depth > 7 || (t.Namespace ?? "").StartsWith("System")
                || !(t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly)) return Skip;
            // The copy takes the value's runtime type, so a subclass instance in a field of a base
            // [Serializable] type stays a subclass; Unity, without [SerializeReference], stores it
            // as the field's declared type.
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
