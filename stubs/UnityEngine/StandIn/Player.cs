// Stand-in for the Unity engine: the host's player (runs the start, the frame loop and typed commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityStandIn
{
    public sealed class StandInPlayer
    {
        const int MaxIdleFrames = 300;
        const float Pace = 1f; // game seconds run after each command before the idle check: a player's pace (motions in Update settle)
        public bool HasQuit { get; private set; }

        StandInPlayer() { }

        // A fresh world: destroys all objects, resets time, input and scene state, reloads PlayerPrefs,
        // runs the game's [RuntimeInitializeOnLoadMethod] methods, then frames until idle.
        public static StandInPlayer Boot(params Assembly[] game)
        {
            World.Reset();
            Time.time = 0; Time.frameCount = 0;
            Input.Reset(); Physics.Reset(); PlayerPrefs.Reload();
            var starts = game.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null)
                .OrderBy(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1).ToList();
            foreach (var (m, _) in starts)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            var player = new StandInPlayer();
            player.Settle();
            return player;
        }

        // Frames until nothing is pending (bounded, so an endless per-frame coroutine can't hang it).
        public void RunUntilIdle()
        {
            for (int frames = 0; frames < MaxIdleFrames && World.Busy(); )
            {
                if (WWW.inFlight > 0) WWW.WaitAny(10000); else frames++;
                World.Frame();
            }
        }

        public void Quit()
        {
            if (HasQuit) return;
            foreach (var b in World.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray())
                if (b) World.Call(b, "OnApplicationQuit");
            RunUntilIdle();
            HasQuit = true;
        }

        // Each GameObject active in hierarchy, depth-first in creation order; one line per described component.
        public string Screen
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var go in Shown())
                    foreach (var c in go.components.ToArray())
                        if (c && c.StandInDescribe() is string d) sb.Append(go.name).Append(' ').Append(d).Append('\n');
                return sb.ToString();
            }
        }

        static IEnumerable<GameObject> Shown()
        {
            return World.Objects.Where(g => g.transform.parent == null).ToArray().SelectMany(World.Tree).Where(g => g.activeInHierarchy);
        }

        // One typed command; throws InvalidOperationException (message "no element NAME", ...) when it can't be done.
        public string Run(string command)
        {
            var words = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return Screen;
            string Arg(int i) { if (words.Length <= i) throw new InvalidOperationException("missing argument: " + command); return words[i]; }
            float Num(int i) { return float.TryParse(Arg(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : throw new InvalidOperationException("not a number: " + words[i]); }
            switch (words[0].ToLowerInvariant())
            {
                case "click": Click(Arg(1)); break;
                case "type":
                    {
                        var rest = command.Trim().Substring(words[0].Length).TrimStart();
                        var name = Arg(1);
                        var text = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
                        var go = Element(name);
                        if (!go.components.ToArray().Any(c => c && Safe(() => c.StandInType(text))))
                            throw new InvalidOperationException("no field " + name);
                        break;
                    }
                case "key": Hold(Key(Arg(1)), 0); break;
                case "hold": Hold(Key(Arg(1)), Num(2)); break;
                case "drag": Drag(new Vector3(Num(1), Num(2)), new Vector3(Num(3), Num(4)), 10); break;
                case "wait": RunFor(Num(1)); RunUntilIdle(); return Screen; // no extra pace
                case "quit": Quit(); return Screen;
                default: throw new InvalidOperationException("unknown command " + words[0]);
            }
            Settle();
            return Screen;
        }

        void Settle()
        {
            RunFor(Pace);
            RunUntilIdle();
        }

        static void RunFor(float seconds)
        {
            var until = Time.time + seconds;
            while (Time.time < until - 1e-4f) { if (WWW.inFlight > 0) WWW.WaitAny(50); World.Frame(); }
        }

        static bool Safe(Func<bool> action)
        {
            try { return action(); }
            catch (Exception e) { Debug.LogException(e); return true; }
        }

        static KeyCode Key(string name)
        {
            return Enum.TryParse(name, true, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k) ? k : throw new InvalidOperationException("no key " + name);
        }

        static GameObject Element(string name)
        {
            return Shown().FirstOrDefault(g => g.name == name) ?? throw new InvalidOperationException("no element " + name);
        }

        void Click(string name)
        {
            var go = Element(name);
            var handlers = go.components.Where(c => c && c.GetType().GetMethod("StandInClick", BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(Component)).ToArray();
            if (handlers.Length > 0)
            {
                EventSystem.current.SetSelectedGameObject(go);
                foreach (var c in handlers) if (c && Safe(c.StandInClick)) break;
                return;
            }
            var collider = go.GetComponentInChildren<Collider>();
            var cam = Camera.main;
            if (collider == null || cam == null) throw new InvalidOperationException("can't click " + name);
            var p = cam.WorldToScreenPoint(collider.bounds.center);
            Drag(new Vector3(p.x, p.y), new Vector3(p.x, p.y), 0);
            Input.mouse = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2); // the pointer leaves the object
        }

        // Mouse (and, on a handheld, a touch) down at `from`, moved over `steps` frames, up at `to`.
        void Drag(Vector3 from, Vector3 to, int steps)
        {
            Vector3 last = from;
            for (int i = 0; i <= steps + 1; i++)
            {
                var pos = i > steps ? to : Vector3.Lerp(from, to, steps == 0 ? 1 : (float)i / steps);
                if (i == 0) pos = from;
                var phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : pos == last ? TouchPhase.Stationary : TouchPhase.Moved;
                Input.mouse = pos;
                if (i == 0) { Input.down[0] = true; Input.held[0] = true; }
                if (i > steps) { Input.up[0] = true; Input.held[0] = false; }
                if (StandInSettings.Handheld)
                    Input.touchList.Add(new Touch { position = pos, deltaPosition = pos - last, phase = phase });
                last = pos;
                World.Frame();
            }
        }

        // Key down for one frame, held for `seconds` of game time, then up.
        void Hold(KeyCode key, float seconds)
        {
            var until = Time.time + seconds;
            Input.keys.Add(key); Input.keysDown.Add(key);
            World.Frame();
            while (Time.time < until - 1e-4f) World.Frame();
            Input.keys.Remove(key); Input.keysUp.Add(key);
            World.Frame();
        }

        // Reads commands, one a line, and prints the screen after the start and after each command.
        public static void RunConsole(Assembly game, TextReader input, TextWriter output)
        {
            var player = Boot(game);
            output.WriteLine(player.Screen);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                try { output.WriteLine(player.Run(line)); }
                catch (InvalidOperationException e) { output.WriteLine("? " + e.Message); }
                output.Flush();
                if (player.HasQuit) return;
            }
            player.Quit();
        }
    }
}
