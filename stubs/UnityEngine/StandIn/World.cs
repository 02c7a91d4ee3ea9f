// Stand-in for the Unity engine: the world of objects, their life cycle, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // ---- messages ----
        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[key] = m;
        }

        // Calls a message method (private too); returns false when the behaviour has none.
        internal static bool Call(Behaviour target, string name, object arg = null, bool hasArg = false)
        {
            var m = (hasArg ? Find(target.GetType(), name, 1) : null) ?? Find(target.GetType(), name, 0);
            if (m == null && !hasArg) m = Find(target.GetType(), name, 1);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        // ---- life cycle ----
        internal static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject> { go };
            foreach (var c in go.transform.children.ToArray()) list.AddRange(Tree(c.gameObject));
            return list;
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awakened)
            {
                b.awakened = true;
                pendingStart.Add(b);
                Call(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.awakened && b.enabled && !b.destroyed) Disable(b);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void Disable(Behaviour b)
        {
            Call(b, "OnDisable");
            if (b is MonoBehaviour mb) StopCoroutines(mb);
        }

        internal static void HierarchyChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (!now) { Deactivate(go); return; }
            foreach (var g in Tree(go))
                if (g.activeInHierarchy)
                    foreach (var c in g.components.ToArray()) if (g.activeInHierarchy) Activate(c);
        }

        internal static void EnabledChanged(Behaviour b, bool on)
        {
            if (on) Call(b, "OnEnable"); else Call(b, "OnDisable");
        }

        internal static void DestroyLater(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var tree = Tree(go);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.awakened && !b.destroyed) Call(b, "OnDestroy");
                go.transform.parentT?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) StopCoroutines(mb); }
                    Objects.Remove(g);
                    g.destroyed = true;
                }
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awakened)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) Disable(b);
                    Call(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner) co.stopped = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.stopped && !co.done)
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.stopped = true; break; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { co.stack.Push(inner); continue; }
                co.waitingOn = y;
                co.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : Time.time;
                co.frame = Time.frameCount;
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            if (co.frame >= Time.frameCount) return false;
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt - 1e-4f;
                case Coroutine other: return other.done || other.stopped;
                case CustomYieldInstruction c: return !c.keepWaiting;
                // Every other yielded value resumes on the next frame after Update. Unity does the
                // same for null, but resumes WaitForEndOfFrame later in the same frame and
                // WaitForFixedUpdate at the physics step.
                default: return true;
            }
        }

        // ---- frames ----
        internal static void Frame()
        {
            Time.frameCount++;
            // Time advances by a fixed Time.deltaTime each frame, not by real elapsed time as in
            // Unity, so waits and holds come out exact in frames.
            Time.time += Time.deltaTime;
            foreach (var b in pendingStart.ToArray())
            {
                if (b.destroyed) { pendingStart.Remove(b); continue; }
                if (!b.isActiveAndEnabled) continue;
                pendingStart.Remove(b);
                b.started = true;
                Call(b, "Start");
            }
            Physics.Step();
            var behaviours = Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var co in coroutines.ToArray()) if (!co.done && !co.stopped && Ready(co)) Step(co);
            coroutines.RemoveAll(c => c.done || c.stopped);
            foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            foreach (var c in Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToArray())
                if (c) try { c.StandInFrame(); } catch (Exception e) { Debug.LogException(e); }
            EndOfFrame();
            Input.EndFrame();
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (o) DestroyNow(o);
            }
        }

        internal static bool Busy()
        {
            if (pendingDestroy.Count > 0 || WWW.inFlight > 0) return true;
            float soon = Time.time + Time.deltaTime * 1.5f;
            if (pendingStart.Any(b => b && b.isActiveAndEnabled)) return true;
            foreach (var co in coroutines)
            {
                if (co.done || co.stopped) continue;
                if (co.waitingOn is WaitForSeconds) { if (co.resumeAt <= soon) return true; }
                else if (!(co.waitingOn is Coroutine)) return true;
            }
            return Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Any(c => c && c.StandInBusy());
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original)
        {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            var made = new List<(GameObject from, GameObject to)>();
            void Make(GameObject s, Transform p)
            {
                var c = new GameObject(root == null ? s.name + "(Clone)" : s.name, false) { tag = s.tag };
                root = root ?? c;
                map[s] = c;
                map[s.transform] = c.transform;
                made.Add((s, c));
                if (p != null) { c.transform.parentT = p; p.children.Add(c.transform); }
                foreach (var comp in s.components)
                {
                    if (comp is Transform || comp.destroyed) continue;
                    var n = (Component)Activator.CreateInstance(comp.GetType(), true);
                    n.go = c;
                    c.components.Add(n);
                    map[comp] = n;
                }
                foreach (var child in s.transform.children) Make(child.gameObject, c.transform);
            }
            Make(src, null);
            foreach (var kv in map.ToArray()) if (kv.Key is Component from) CopyFields(from, kv.Value, typeof(Object), map);
            foreach (var (from, to) in made) to.active = from.active;
            HierarchyChanged(root, false);
            return (Object)map[original];
        }

        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != stop; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            var type = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[v] = list;
                foreach (var e in (IList)v) list.Add(CopyValue(e, map));
                return list;
            }
            // Objects of classes from other assemblies, the game's own [Serializable] classes
            // among them, end up shared between original and copy. Unity's Instantiate gives the
            // copy its own instance.
            if (type.Assembly != typeof(Object).Assembly) return v;
            var obj = RuntimeHelpers.GetUninitializedObject(type);
            map[v] = obj;
            CopyFields(v, obj, null, map);
            return obj;
        }

        // ---- reset ----
        internal static void Reset()
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToArray()) if (go) DestroyNow(go);
            Objects.Clear();
            pendingStart.Clear(); coroutines.Clear(); pendingDestroy.Clear();
        }
    }
}
