// Stand-in for Unity's physics: colliders are axis-aligned boxes, a CharacterController moves
// axis by axis against them, rigidbodies fall under gravity, triggers and collisions are told to
// scripts, and rays are cast against the boxes. Plain: no rotation, friction or bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(radius * 2f, height, radius * 2f));

        /// <summary>Moves axis by axis, stopping at solid boxes outside its own hierarchy.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            transform.position += Physics.Sweep(this, motion, out var flags, new List<Collider>());
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            Physics.Triggers(this);
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 position => transform.position;
    }

    /// <summary>
    /// Carries no contact data, unlike Unity's Collision.
    /// </summary>
    public class Collision
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own.
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "Drillable" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics
    {
        private const float Skin = 1e-4f;
        private static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        private static IEnumerable<Collider> Colliders() =>
            Engine.Live().SelectMany(g => g.components).OfType<Collider>().Where(c => c && c.enabled);

        private static bool Overlaps(Bounds a, Bounds b)
        {
            for (var i = 0; i < 3; i++)
            {
                if (a.min[i] >= b.max[i] - Skin || a.max[i] <= b.min[i] + Skin) return false;
            }
            return true;
        }

        /// <summary>
        /// The part of motion the mover's box can make, axis by axis, up to the faces of solid
        /// boxes outside its own hierarchy that it does not already overlap.
        /// </summary>
        internal static Vector3 Sweep(Collider mover, Vector3 motion, out CollisionFlags flags, List<Collider> hits)
        {
            flags = CollisionFlags.None;
            var box = mover.bounds;
            var solids = Colliders().Where(c => !c.isTrigger && c.transform.root != mover.transform.root).ToArray();
            var made = Vector3.zero;
            for (var axis = 0; axis < 3; axis++)
            {
                var step = Vector3.zero;
                step[axis] = motion[axis];
                foreach (var solid in solids)
                {
                    var other = solid.bounds;
                    if (step[axis] == 0 || !Overlaps(new Bounds(box.center + step, box.size), other) || Overlaps(box, other)) continue;
                    step[axis] = step[axis] > 0 ? other.min[axis] - box.max[axis] : other.max[axis] - box.min[axis];
                    flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                    hits.Add(solid);
                }
                box.center += step;
                made += step;
            }
            return made;
        }

        /// <summary>Tells both sides when the mover's box starts overlapping a trigger box.</summary>
        internal static void Triggers(Collider mover)
        {
            foreach (var trigger in Colliders().Where(c => c.isTrigger && c.transform.root != mover.transform.root).ToArray())
            {
                if (!Overlaps(mover.bounds, trigger.bounds))
                {
                    Touching.Remove((mover, trigger));
                }
                else if (Touching.Add((mover, trigger)))
                {
                    // Only entry is told here; leaving a trigger sends nothing, whereas Unity also
                    // sends OnTriggerExit.
                    trigger.gameObject.SendMessage("OnTriggerEnter", mover);
                    mover.gameObject.SendMessage("OnTriggerEnter", trigger);
                }
            }
        }

        /// <summary>One fixed step for every body that is not kinematic.</summary>
        internal static void Simulate()
        {
            foreach (var body in Engine.Live().SelectMany(g => g.components).OfType<Rigidbody>().Where(b => b && !b.isKinematic).ToArray())
            {
                body.velocity += gravity * Time.fixedDeltaTime;
                var box = body.GetComponent<Collider>();
                var hits = new List<Collider>();
                body.transform.position += Sweep(box, body.velocity * Time.fixedDeltaTime, out var flags, hits);
                // Any contact zeroes the whole velocity, whereas Unity keeps the part along the
                // surface.
                if (flags != CollisionFlags.None) body.velocity = Vector3.zero;
                Touching.RemoveWhere(t => t.Item1 == box && !t.Item2.isTrigger && !hits.Contains(t.Item2));
                foreach (var hit in hits.Where(h => Touching.Add((box, h))))
                {
                    box.gameObject.SendMessage("OnCollisionEnter", new Collision());
                    hit.gameObject.SendMessage("OnCollisionEnter", new Collision());
                }
                Triggers(box);
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.magnitude == 0) return false;
            foreach (var collider in Colliders().Where(c => (1 << c.gameObject.layer & layerMask) != 0))
            {
                var b = collider.bounds;
                float near = 0f, far = maxDistance;
                for (var i = 0; i < 3 && near <= far; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-6f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) far = -1f;
                        continue;
                    }
                    var t1 = (b.min[i] - origin[i]) / dir[i];
                    var t2 = (b.max[i] - origin[i]) / dir[i];
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                // An origin inside a box hits it at distance 0 here; Unity's Raycast does not
                // detect colliders that the origin starts inside.
                if (near <= far && (!hitInfo.collider || near < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = collider, distance = near };
                }
            }
            return hitInfo.collider;
        }
    }
}
