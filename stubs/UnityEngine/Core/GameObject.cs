// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour with Unity's life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        string ownTag = "Untagged";

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool active)
        {
            this.name = name;
            this.active = active;
            World.Objects.Add(this);
            // Every GameObject gets a RectTransform here, even without UI. In Unity, only UI
            // objects get a RectTransform instead of a plain Transform.
            var tr = new RectTransform { go = this };
            components.Add(tr);
            transform = tr;
        }

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag, and null becomes "Untagged". Unity throws for a tag
        /// that is not defined in the project.
        /// </summary>
        public string tag { get { return ownTag; } set { ownTag = value ?? "Untagged"; } }
        public bool CompareTag(string t) { return ownTag == t; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            World.HierarchyChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (activeInHierarchy) World.Activate(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var go in World.Tree(this))
                if (includeInactive || go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool any = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
                if (c) any |= World.Call(c, methodName, value, value != null);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in World.Objects.Where(o => o.transform.parent == null && o.name == parts[0] && o.activeInHierarchy))
                    if (root.transform.Find(parts[1]) is Transform t && t.gameObject.activeInHierarchy) return t.gameObject;
                return null;
            }
            return World.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return World.Objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }

        // Hooks for the stand-in player (UI components override them).
        internal virtual string StandInDescribe() { return null; }   // the screen line's text after the name, null = none
        internal virtual bool StandInClick() { return false; }       // true when the component handled a click
        internal virtual bool StandInType(string text) { return false; } // true when it took typed text
        internal virtual bool StandInBusy() { return false; }        // true while it has something pending (keeps frames running)
        internal virtual void StandInFrame() { }                     // called once a frame (after LateUpdate) on active components
    }

    public class Behaviour : Component
    {
        bool on = true;
        [NonSerialized] internal bool awakened, started;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (awakened && go.activeInHierarchy) World.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled { get { return on && !destroyed && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because " + name + " is inactive"); return null; }
            return World.StartCoroutine(this, routine);
        }
        public void StopAllCoroutines() { World.StopCoroutines(this); }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int frame;
        internal bool stopped, done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
}
