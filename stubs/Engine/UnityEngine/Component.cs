// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the life cycle (Awake, OnEnable, Start, OnDisable, OnDestroy), coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner?.transform; } }
        public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.tag == t; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return owner.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return owner.GetComponentsInParent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null) { owner.BroadcastMessage(methodName, value); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            owner?.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && mb.awoken)
                {
                    if (value) mb.CallEnable();
                    else mb.CallDisable();
                }
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && owner != null && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enableCalled;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<EngineLoop.Invocation> invokes = new List<EngineLoop.Invocation>();

        public bool useGUILayout { get; set; }

        public static void print(object message) { Debug.Log(message); }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.CallMessage(this, "Awake");
                if (destroyed || owner == null || !owner.activeInHierarchy) return;
            }
            if (enabledValue) CallEnable();
        }

        internal void Deactivate()
        {
            if (enableCalled) CallDisable();
            StopAllCoroutines();
        }

        internal void CallEnable()
        {
            if (enableCalled) return;
            enableCalled = true;
            EngineLoop.CallMessage(this, "OnEnable");
        }

        internal void CallDisable()
        {
            if (!enableCalled) return;
            enableCalled = false;
            EngineLoop.CallMessage(this, "OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (enableCalled) CallDisable();
            StopAllCoroutines();
            CancelInvoke();
            if (awoken) EngineLoop.CallMessage(this, "OnDestroy");
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return EngineLoop.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return result is IEnumerator e ? EngineLoop.StartCoroutine(this, e, methodName) : null;
        }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.root == routine) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        /// <summary>
        /// A name with no matching method is skipped without a message when it falls due, where
        /// Unity logs an error that the method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time) { invokes.Add(new EngineLoop.Invocation(this, methodName, Time.time + time, -1f)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { invokes.Add(new EngineLoop.Invocation(this, methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.methodName == methodName); }
        public bool IsInvoking() { return invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.methodName == methodName); }
    }
}
