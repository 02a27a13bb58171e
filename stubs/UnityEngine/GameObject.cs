// Stand-in for UnityEngine.GameObject, plain: a list of components (the first is its RectTransform),
// active flags that run Awake/OnEnable/OnDisable, tags and layers, Find over live scene objects, SendMessage
// by reflection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object starts with a RectTransform, whereas Unity gives a plain GameObject a
            // Transform. The transform property relies on it being components[0].
            AddComponentRaw(typeof(RectTransform));
            PlayerLoop.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { for (var t = transform; t != null; t = t.parent) if (!t.gameObject.activeSelf) return false; return true; }
        }

        /// <summary>Active in the scene and not a prefab asset under PlayerLoop.AssetRoot: gets lifecycle calls.</summary>
        internal bool Live
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelf || ReferenceEquals(t, PlayerLoop.assetRoot)) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = Live;
            activeSelf = value;
            if (Live != was) PlayerLoop.LiveChanged(this, !was);
        }

        // ---- components ----

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (type.Assembly != typeof(Object).Assembly) Object.InitSerialized(c);
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null) PlayerLoop.behaviours.Add(mb);
            return c;
        }

        /// <summary>Adds the [RequireComponent] types first; Awake/OnEnable run at once when live.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = AddComponentRaw(componentType);
            var mb = c as MonoBehaviour;
            if (mb != null) PlayerLoop.Wake(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        /// <summary>Depth first over this object and its active children.</summary>
        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list)
        {
            if (!go.activeSelf) return;
            foreach (var c in go.components) if (c is T && !c.destroyed) list.Add((T)(object)c);
            foreach (var child in go.transform.children) Collect(child.gameObject, list);
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>Calls the method (any visibility, 0 or 1 parameter) on every MonoBehaviour here; as in
        /// Unity, nothing is sent to an inactive object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy || destroyed) return;
            bool received = false;
            foreach (var c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && PlayerLoop.Call(mb, methodName, value, true)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- search ----

        /// <summary>The first live object with that name; "a/b" matches b whose parent is a ("/a/b": a is a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var go in PlayerLoop.objects)
            {
                if (go.name != parts[parts.Length - 1] || !go.Live) continue;
                var t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0 && parts[i] != ""; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) break;
                }
                if (i >= 0 && parts[i] != "") continue;
                if (rooted && t.parent != null) continue;
                return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in PlayerLoop.objects) if (go.tag == tag && go.Live) list.Add(go);
            return list.ToArray();
        }
    }
}
