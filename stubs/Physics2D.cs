// Stand-in for the Unity engine's 2D physics (not the engine itself): boxes without rotation,
// bodies that move by their velocity and fall, rest on solid boxes and step over low ones, and the
// trigger and collision messages that overlaps send.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public RigidbodyConstraints2D constraints;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal virtual Vector2 Size { get { return Vector2.zero; } }
        internal Vector2 Min { get { return (Vector2)transform.position + offset + Size * -0.5f; } }
        internal Vector2 Max { get { return (Vector2)transform.position + offset + Size * 0.5f; } }

        // The body that carries this collider: on its own object or the nearest parent.
        internal Rigidbody2D Body
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody2D>()) return t.GetComponent<Rigidbody2D>();
                return null;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override Vector2 Size { get { return size; } }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Transform transform { get { return collider.transform; } }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Players" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const float StepHeight = 0.3f;
        static HashSet<long> ignored = new HashSet<long>();
        static HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            long key = Math.Min(layer1, layer2) * 64L + Math.Max(layer1, layer2);
            if (ignore) ignored.Add(key);
            else ignored.Remove(key);
        }

        static bool Ignored(Collider2D a, Collider2D b)
        {
            int l1 = a.gameObject.layer, l2 = b.gameObject.layer;
            return ignored.Contains(Math.Min(l1, l2) * 64L + Math.Max(l1, l2));
        }

        static bool Overlap(Collider2D a, Collider2D b, float margin)
        {
            Vector2 a0 = a.Min, a1 = a.Max, b0 = b.Min, b1 = b.Max;
            return a0.x < b1.x + margin && b0.x < a1.x + margin && a0.y < b1.y + margin && b0.y < a1.y + margin;
        }

        static List<Collider2D> Colliders()
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
        }

        /// <summary>The first solid collider outside the mask's layers that the ray crosses.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // Returns the first matching collider in the order the collider list gives, not the
            // nearest one along the ray as Unity does. The hit carries only the collider, with no
            // point, normal or distance. Trigger colliders are skipped, while Unity's raycasts hit
            // them by default.
            Vector2 end = origin + direction * distance;
            foreach (var c in Colliders().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Vector2 min = c.Min, max = c.Max;
                float t0 = 0, t1 = 1;
                if (Clip(origin.x, end.x, min.x, max.x, ref t0, ref t1) && Clip(origin.y, end.y, min.y, max.y, ref t0, ref t1))
                    return new RaycastHit2D { collider = c };
            }
            return new RaycastHit2D();
        }

        static bool Clip(float from, float to, float min, float max, ref float t0, ref float t1)
        {
            float d = to - from;
            if (Math.Abs(d) < 1e-6f) return from >= min && from <= max;
            float a = (min - from) / d, b = (max - from) / d;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return t0 <= t1;
        }

        internal static void Step(float dt)
        {
            var colliders = Colliders();
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                // Only the y part of gravity is applied here, whereas Unity applies the whole
                // gravity vector; there is no drag, mass or rotation either.
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionY) == 0) body.velocity.y += gravity.y * body.gravityScale * dt;
                var own = colliders.Where(c => !c.isTrigger && c.Body == body).ToList();
                // Other bodies' colliders act as fixed walls: a moving body is pushed back out of
                // them but never moves them, unlike Unity's dynamic bodies, which push each other.
                var others = colliders.Where(c => !c.isTrigger && c.Body != body && !own.Any(o => Ignored(o, c))).ToList();
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionX) == 0) Move(body, own, others, body.velocity.x * dt, 0);
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionY) == 0) Move(body, own, others, 0, body.velocity.y * dt);
            }
            Touch(colliders);
        }

        // Moves the body along one axis and pushes it back out of any solid box it enters; a box
        // whose top is within StepHeight of the body's feet is stepped onto instead.
        static void Move(Rigidbody2D body, List<Collider2D> own, List<Collider2D> others, float dx, float dy)
        {
            if (dx == 0 && dy == 0) return;
            var t = body.transform;
            t.position += new Vector3(dx, dy, 0);
            foreach (var o in own)
                foreach (var c in others.Where(c => Overlap(o, c, -1e-4f)))
                {
                    if (dy < 0) { t.position += new Vector3(0, c.Max.y - o.Min.y, 0); body.velocity.y = 0; }
                    else if (dy > 0) { t.position += new Vector3(0, c.Min.y - o.Max.y, 0); body.velocity.y = 0; }
                    else if (c.Max.y - o.Min.y <= StepHeight) t.position += new Vector3(0, c.Max.y - o.Min.y, 0);
                    else t.position += new Vector3(dx > 0 ? c.Min.x - o.Max.x : c.Max.x - o.Min.x, 0, 0);
                }
        }

        // Sends OnTriggerEnter2D on entering, OnTriggerStay2D while inside and OnCollisionEnter2D on
        // a new solid contact, to the scripts on each collider's own object.
        static void Touch(List<Collider2D> colliders)
        {
            // Unlike Unity, no OnTriggerExit2D, OnCollisionStay2D or OnCollisionExit2D messages
            // are sent; a pair that separates is only dropped from the contact set.
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ba = a.Body, bb = b.Body;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((ba == null && bb == null) || ba == bb || Ignored(a, b) || !Overlap(a, b, trigger ? 0 : 0.01f)) continue;
                    var pair = Tuple.Create(a, b);
                    now.Add(pair);
                    bool entered = !contacts.Contains(pair);
                    if (trigger)
                    {
                        Send(a, entered ? "OnTriggerEnter2D" : "OnTriggerStay2D", b);
                        Send(b, entered ? "OnTriggerEnter2D" : "OnTriggerStay2D", a);
                    }
                    else if (entered)
                    {
                        Send(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                        Send(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                    }
                }
            contacts = now;
        }

        static void Send(Collider2D to, string message, object arg)
        {
            if (!to || !to.gameObject.activeInHierarchy) return;
            foreach (var mb in to.gameObject.components.OfType<MonoBehaviour>().ToList()) mb.Send(message, arg);
        }
    }
}
