// Stand-in for the Unity engine: a perspective camera, box colliders, rays and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        internal override string StandInDescribe()
        {
            var p = transform.position;
            return enabled ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "[camera {0:F1} {1:F1} {2:F1}]", p.x, p.y, p.z) : null;
        }
        public static Camera main
        {
            get
            {
                foreach (var go in World.Objects)
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        // Camera space direction (z forward) through a screen point.
        Vector3 Direction(Vector3 screen)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3((screen.x / Screen.width * 2 - 1) * tan * aspect, (screen.y / Screen.height * 2 - 1) * tan, 1);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var d = transform.rotation * Direction(position);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            if (Math.Abs(local.z) < 1e-6f) local.z = 1e-6f;
            return new Vector3((local.x / (local.z * tan * aspect) + 1) / 2 * Screen.width, (local.y / (local.z * tan) + 1) / 2 * Screen.height, local.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Intersects(Bounds b)
        {
            return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        internal virtual float? Hit(Ray ray) { return null; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                // World axis-aligned box around the (possibly rotated) box.
                var t = transform; var c = t.TransformPoint(center);
                var e = Vector3.Scale(size / 2, t.lossyScale);
                var r = t.rotation; Vector3 ext = Vector3.zero;
                foreach (var axis in new[] { new Vector3(e.x, 0, 0), new Vector3(0, e.y, 0), new Vector3(0, 0, e.z) })
                {
                    var a = r * axis;
                    ext += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(c, ext * 2);
            }
        }
        internal override float? Hit(Ray ray)
        {
            // Slab test in the box's own space.
            var t = transform; var inv = Quaternion.Inverse(t.rotation); var s = t.lossyScale;
            var o = inv * (ray.origin - t.TransformPoint(center)); var d = inv * ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Abs(size[i] * s[i]) / 2;
                if (Math.Abs(d[i]) < 1e-9f) { if (Math.Abs(o[i]) > half) return null; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2)); far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0) return null; // a ray starting inside the box doesn't hit it
            return near;
        }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders()
        {
            return World.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
        }

        /// <summary>
        /// layerMask is ignored here, so every enabled collider on an active object is tested.
        /// Unity skips colliders whose layer is not in the mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance; bool any = false;
            foreach (var c in Colliders())
                if (c.Hit(ray) is float d && d <= best)
                {
                    best = d; any = true;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            return any;
        }

        // Once a frame: OnTriggerEnter/OnTriggerExit when colliders start or stop overlapping
        // (lenient: when one side is a trigger or has a rigidbody).
        internal static void Step()
        {
            var all = Colliders().ToArray();
            var bounds = all.Select(c => c.bounds).ToArray();
            var active = all.Select(c => c.isTrigger || c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            // Overlap is judged on the world axis-aligned boxes of the bounds, so rotated boxes
            // can count as touching before their shapes meet. Unity tests the real shapes. Two
            // solid colliders with a rigidbody also get trigger messages here, where Unity would
            // send collision messages.
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if ((active[i] || active[j]) && all[i].gameObject != all[j].gameObject && bounds[i].Intersects(bounds[j])) now.Add((all[i], all[j]));
            // Only enter and exit are sent. Unity also sends OnTriggerStay on every physics step
            // while a pair keeps touching.
            foreach (var p in now.Where(p => !touching.Contains(p)).ToArray()) Send(p, "OnTriggerEnter");
            foreach (var p in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToArray()) Send(p, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider a, Collider b) p, string message)
        {
            if (p.a && p.a.gameObject.activeInHierarchy) p.a.SendMessage(message, p.b, SendMessageOptions.DontRequireReceiver);
            if (p.b && p.b.gameObject.activeInHierarchy) p.b.SendMessage(message, p.a, SendMessageOptions.DontRequireReceiver);
        }

        internal static void Reset() { touching.Clear(); }
    }
}
