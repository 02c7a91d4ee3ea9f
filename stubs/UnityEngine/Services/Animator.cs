// Stand-in for the Unity engine: an Animator that keeps its state and parameters, and sends the animation
// events it is told a state has (the stand-in-only SetStateEvents) once that state is entered.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<string, string[]> stateEvents = new Dictionary<string, string[]>();
        readonly List<KeyValuePair<int, string>> queued = new List<KeyValuePair<int, string>>();
        internal string state;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(stateName); }

        public void SetBool(string name, bool value) { Set(name, value, value ? "true" : "false"); }
        public void SetInteger(string name, int value) { Set(name, value, value.ToString(CultureInfo.InvariantCulture)); }

        // Stand-in only (the animation assets are missing): `state` is a Play name, or "param=value" entered when
        // SetBool/SetInteger sets that parameter to that value (bools as true/false).
        public void SetStateEvents(string state, params string[] events) { stateEvents[state] = events; }

        void Set(string name, object value, string text)
        {
            parameters[name] = value;
            Enter(name + "=" + text);
        }

        void Enter(string entered)
        {
            state = entered;
            if (isActiveAndEnabled && stateEvents.TryGetValue(entered, out var events))
                foreach (var e in events) queued.Add(new KeyValuePair<int, string>(Time.frameCount, e));
        }

        // A deactivated animator stops: its pending events are dropped.
        void OnDisable() { queued.Clear(); }

        internal override bool StandInBusy() { return queued.Count > 0 && isActiveAndEnabled; }

        // Sends the events of states entered before this frame.
        internal override void StandInFrame()
        {
            var due = queued.Where(e => e.Key < Time.frameCount).ToList();
            queued.RemoveAll(due.Contains);
            foreach (var e in due)
                if (isActiveAndEnabled) SendMessage(e.Value);
        }
    }
}
