// Stand-in of Unity's 2D physics (Rigidbody2D, Collider2D, BoxCollider2D, Physics2D, Collision2D, ContactPoint2D, LayerMask) for running the mod library without Unity: values and box geometry, no solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    /// <summary>
    /// Layer names come from a fixed table: Unity's built-in layers plus the ones the mod library names.
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] names = MakeNames();

        private static string[] MakeNames()
        {
            string[] table = new string[32];
            table[0] = "Default";
            table[1] = "TransparentFX";
            table[2] = "Ignore Raycast";
            table[4] = "Water";
            table[5] = "UI";
            table[8] = "Bounds";
            table[12] = "Debris";
            return table;
        }

        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        /// <summary>
        /// Any name missing from the fixed table gives -1, as an unknown name does in Unity. Layers
        /// that a Unity project defines beyond this table are not found here.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;

        /// <summary>
        /// The body's pose is its transform's, as there is no solver to keep a pose of its own.
        /// </summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>
        /// Changes the velocity of a dynamic body at once: by force / mass for an impulse, and by
        /// force / mass over one fixed step for a force.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            // In Force mode, Unity applies the force during the next physics step, so a velocity
            // read back before that step is unchanged there; here it changes at the call.
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>
        /// Local size of the collider's box; a plain Collider2D is a point at its offset.
        /// </summary>
        internal virtual Vector2 BoxSize => Vector2.zero;

        /// <summary>
        /// The box's corners in world space, in order around it.
        /// </summary>
        internal Vector2[] WorldCorners()
        {
            Vector2 h = BoxSize * 0.5f;
            Transform t = transform;
            return new Vector2[]
            {
                t.TransformPoint(new Vector3(offset.x - h.x, offset.y - h.y, 0f)),
                t.TransformPoint(new Vector3(offset.x + h.x, offset.y - h.y, 0f)),
                t.TransformPoint(new Vector3(offset.x + h.x, offset.y + h.y, 0f)),
                t.TransformPoint(new Vector3(offset.x - h.x, offset.y + h.y, 0f))
            };
        }

        public Bounds bounds
        {
            get
            {
                Vector2[] c = WorldCorners();
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                foreach (Vector2 p in c)
                {
                    minX = Math.Min(minX, p.x);
                    minY = Math.Min(minY, p.y);
                    maxX = Math.Max(maxX, p.x);
                    maxY = Math.Max(maxY, p.y);
                }
                return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, transform.position.z), new Vector3(maxX - minX, maxY - minY, 0f));
            }
        }

        /// <summary>
        /// The point itself when it lies inside the collider, else the nearest point of its outline.
        /// </summary>
        public Vector2 ClosestPoint(Vector2 position)
        {
            Vector2[] c = WorldCorners();
            if (Physics2D.Inside(c, position))
            {
                return position;
            }
            Vector2 best = c[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                Vector2 p = Physics2D.ClosestOnSegment(c[i], c[(i + 1) % 4], position);
                float d = (p - position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                }
            }
            return best;
        }

        /// <summary>
        /// Fills results with the other enabled colliders that overlap this one and pass the
        /// filter; returns how many were placed.
        /// </summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            // Shapes come from the transforms as they are at the moment of the call. Unity queries
            // its physics world instead, which takes up transform changes only after a simulation
            // step or a sync, unless transforms are auto-synced.
            if (!isActiveAndEnabled)
            {
                return 0;
            }
            Vector2[] mine = WorldCorners();
            int count = 0;
            foreach (Collider2D other in FindObjectsOfType<Collider2D>())
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (ReferenceEquals(other, this) || !other.enabled)
                {
                    continue;
                }
                if (contactFilter.useLayerMask && (contactFilter.layerMask & (1 << other.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (Physics2D.Overlap(mine, other.WorldCorners()))
                {
                    results[count++] = other;
                }
            }
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 BoxSize => size;
    }

    public struct ContactPoint2D
    {
        public ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, float separation = 0f)
        {
            this.point = point;
            this.normal = normal;
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
            this.separation = separation;
            enabled = true;
        }

        public Vector2 point { get; }
        public Vector2 normal { get; }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Vector2 relativeVelocity { get; }
        public float separation { get; }
        public bool enabled { get; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
    }

    /// <summary>
    /// A hit as the receiving object sees it: collider is the incoming one, otherCollider its own.
    /// </summary>
    public class Collision2D
    {
        private readonly ContactPoint2D[] contactPoints;

        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
            contactPoints = contacts;
        }

        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Vector2 relativeVelocity { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Rigidbody2D otherRigidbody => otherCollider.attachedRigidbody;
        public Transform transform => collider.transform;
        public GameObject gameObject => collider.gameObject;
        public int contactCount => contactPoints.Length;
        public ContactPoint2D[] contacts => (ContactPoint2D[])contactPoints.Clone();


        public int GetContacts(ContactPoint2D[] contacts)
        {
            int count = Math.Min(contacts.Length, contactPoints.Length);
            Array.Copy(contactPoints, contacts, count);
            return count;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        private static (int, int) Pair(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        /// <summary>
        /// The pair is only recorded here, and GetIgnoreCollision reads it back. Neither overlap
        /// query in this file skips ignored pairs, whereas in Unity ignoring stops collisions and
        /// triggers between the two colliders.
        /// </summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Pair(collider1, collider2));
            }
            else
            {
                ignored.Remove(Pair(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignored.Contains(Pair(collider1, collider2));

        /// <summary>
        /// The enabled colliders on the mask whose shapes reach into the circle.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            // As in OverlapCollider, shapes are read from the current transforms rather than from
            // a physics world synced at simulation steps, as Unity does.
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0 && (collider.ClosestPoint(point) - point).sqrMagnitude <= radius * radius)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Forgets every ignored pair; part of the world's reset.
        /// </summary>
        internal static void Reset()
        {
            ignored.Clear();
        }

        internal static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float length = ab.sqrMagnitude;
            float t = length > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / length) : 0f;
            return a + ab * t;
        }

        internal static bool Inside(Vector2[] corners, Vector2 p)
        {
            bool positive = false, negative = false;
            for (int i = 0; i < corners.Length; i++)
            {
                Vector2 a = corners[i], b = corners[(i + 1) % corners.Length];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                positive |= cross > 0f;
                negative |= cross < 0f;
            }
            return !(positive && negative);
        }

        /// <summary>
        /// Separating axis test of two convex outlines (edge normals and the world axes);
        /// touching counts as overlapping.
        /// </summary>
        internal static bool Overlap(Vector2[] a, Vector2[] b)
        {
            List<Vector2> axes = new List<Vector2> { Vector2.right, Vector2.up };
            foreach (Vector2[] outline in new[] { a, b })
            {
                for (int i = 0; i < outline.Length; i++)
                {
                    Vector2 e = outline[(i + 1) % outline.Length] - outline[i];
                    axes.Add(new Vector2(-e.y, e.x));
                }
            }
            foreach (Vector2 axis in axes)
            {
                Project(a, axis, out float minA, out float maxA);
                Project(b, axis, out float minB, out float maxB);
                if (maxA < minB || maxB < minA)
                {
                    return false;
                }
            }
            return true;
        }

        private static void Project(Vector2[] points, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 p in points)
            {
                float d = Vector2.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }
    }
}
