// Stand-in for the Unity engine: UnityEvent and UnityAction, runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // Runtime listeners are not copied by Instantiate: a copy starts with none.
        [NonSerialized] List<Delegate> listeners;

        List<Delegate> Listeners { get { return listeners ?? (listeners = new List<Delegate>()); } }
        protected void Add(Delegate call) { Listeners.Add(call); }
        public void RemoveAllListeners() { Listeners.Clear(); }
        // A copy, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Calls() { return Listeners.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}
