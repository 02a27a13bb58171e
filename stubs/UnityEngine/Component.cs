// Stand-in for Unity's Component, Behaviour and MonoBehaviour, plain: a component knows its GameObject;
// MonoBehaviour's coroutines and Invoke calls are run by the PlayerLoop stand-in.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        /// <summary>Off: no Update/FixedUpdate/LateUpdate (coroutines go on); OnEnable/OnDisable as in Unity.</summary>
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                var mb = this as MonoBehaviour;
                if (mb == null) return;
                if (value) PlayerLoop.Wake(mb); else PlayerLoop.Sleep(mb, false);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started, startQueued, deferred;
        internal System.Reflection.MethodInfo[] loop;

        /// <summary>Runs the routine at once up to its first yield; null (and an error) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        /// <summary>The named routine, given the value as its one parameter when there is one.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = PlayerLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return PlayerLoop.StartCoroutine(this, (IEnumerator)PlayerLoop.Invoke(this, m, value == null ? null : new[] { value }), methodName);
        }

        /// <summary>Stops the coroutines of this behaviour started by that name.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (var c in PlayerLoop.coroutines) if (ReferenceEquals(c.owner, this) && c.method == methodName) c.dead = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in PlayerLoop.coroutines) if (ReferenceEquals(c.owner, this)) c.dead = true;
        }

        /// <summary>Calls the method (any visibility) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.invokes.Add(new PlayerLoop.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { CancelInvoke(null); }

        public void CancelInvoke(string methodName)
        {
            foreach (var i in PlayerLoop.invokes)
                if (ReferenceEquals(i.owner, this) && (methodName == null || i.method == methodName)) i.dead = true;
        }

        public bool IsInvoking(string methodName)
        {
            foreach (var i in PlayerLoop.invokes)
                if (ReferenceEquals(i.owner, this) && !i.dead && i.method == methodName) return true;
            return false;
        }
    }
}
