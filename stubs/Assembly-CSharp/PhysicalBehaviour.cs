// Stand-in of the host game's physical objects: PhysicalBehaviour with its stabs, properties and sharp axes.
using System.Collections.Generic;
using System.Linq;
using ToolsAndWeapons;
using UnityEngine;

public class PhysicalBehaviour : MonoBehaviour
{
    public PhysicalProperties Properties = new PhysicalProperties();
    public Rigidbody2D rigidbody;
    public SpriteRenderer spriteRenderer;
    public GameObject selectionOutlineObject;
    public AudioSource MainAudioSource;
    public ContextMenuOptions ContextMenuOptions = new ContextMenuOptions();
    public List<Penetration> penetrations = new List<Penetration>();
    public List<Penetration> victimPenetrations = new List<Penetration>();
    public List<PhysicalBehaviour> beingStabbedBy = new List<PhysicalBehaviour>();
    public int stabWoundCount;
    public int MaximumStabVictims = 4;
    public bool isDisintegrated;
    public float BurnProgress;
    public bool DisplayBloodDecals;

    private Vector2 previousVelocity;
    private Collision2D[] onCollisionStayBuffer = new Collision2D[8];
    private int collisionCount;
    private Vector2[] colliderGridPoints = new Vector2[0];

    public class Penetration
    {
        public bool Active;
        public float Duration;
        public PhysicalBehaviour Stabber;
        public PhysicalBehaviour Victim;
        public SharpAxis Axis;
        public Vector2 CurrentConnectedAnchor;
        public SliderJoint2D Joint;
    }

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (!TryGetComponent(out MainAudioSource))
        {
            MainAudioSource = gameObject.AddComponent<AudioSource>();
        }
        Global.main.PhysicalObjectsInWorldByTransform[transform] = this;
    }

    private void OnDestroy()
    {
        if (Global.main.PhysicalObjectsInWorldByTransform.TryGetValue(transform, out PhysicalBehaviour registered) && registered == this)
        {
            Global.main.PhysicalObjectsInWorldByTransform.Remove(transform);
        }
    }

    private void FixedUpdate()
    {
        previousVelocity = rigidbody.velocity;
    }

    // Keeps the latest collisions that the world reported, the oldest overwritten first.
    private void OnCollisionEnter2D(Collision2D collision)
    {
        onCollisionStayBuffer[collisionCount++ % onCollisionStayBuffer.Length] = collision;
    }

    // Points of a three by three grid over each box collider, in local space.
    public void BakeColliderGridPoints()
    {
        List<Vector2> points = new List<Vector2>();
        foreach (BoxCollider2D box in GetComponents<BoxCollider2D>())
        {
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    points.Add(box.offset + new Vector2(box.size.x * x * 0.5f, box.size.y * y * 0.5f));
                }
            }
        }
        colliderGridPoints = points.ToArray();
    }

    // True when the point lies in the last quarter of the collider along one of the sharp axes.
    private bool IsPointNearLooseSharpEnd(Vector2 point)
    {
        if (colliderGridPoints.Length == 0)
        {
            BakeColliderGridPoints();
        }
        if (colliderGridPoints.Length == 0)
        {
            return false;
        }
        Vector2 local = transform.InverseTransformPoint(point);
        foreach (SharpAxis axis in Properties.SharpAxes)
        {
            float tip = colliderGridPoints.Max(p => Vector2.Dot(p, axis.Axis));
            float back = colliderGridPoints.Min(p => Vector2.Dot(p, axis.Axis));
            if (Vector2.Dot(local, axis.Axis) >= tip - (tip - back) * 0.25f)
            {
                return true;
            }
        }
        return false;
    }

    // Lets go of a stab this object made: its joint goes and the stabber's IDislodged receivers hear of it.
    private void DestroyStabJoint(Penetration penetration)
    {
        if (penetration.Joint)
        {
            Destroy(penetration.Joint);
        }
        penetration.Joint = null;
        penetration.Active = false;
        foreach (Messages.IDislodged receiver in GetComponents<Messages.IDislodged>())
        {
            receiver.Dislodged(penetration);
        }
    }

    // The stabber's colliders and this body's collide again.
    private void UndoPenetrationNoCollision(Penetration penetration)
    {
        foreach (Collider2D own in GetComponentsInChildren<Collider2D>(true))
        {
            foreach (Collider2D other in penetration.Stabber.GetComponentsInChildren<Collider2D>(true))
            {
                Physics2D.IgnoreCollision(own, other, false);
            }
        }
    }

    // The host's disintegration: the object is counted, cut off from its person if it is a limb,
    // and goes inactive.
    public void Disintegrate()
    {
        isDisintegrated = true;
        DisintegrationCounterBehaviour counter = transform.root.GetComponent<DisintegrationCounterBehaviour>();
        if (counter)
        {
            counter.DisintegrationCount++;
        }
        if (TryGetComponent(out LimbBehaviour limb))
        {
            limb.Detach();
        }
        gameObject.SetActive(false);
    }

    // Mass from the area of the box colliders at their world scale.
    public void RecalculateMassBasedOnSize()
    {
        Vector3 scale = transform.lossyScale;
        float area = GetComponents<BoxCollider2D>().Sum(b => Mathf.Abs(b.size.x * scale.x * b.size.y * scale.y));
        rigidbody.mass = Mathf.Max(0.01f, area);
    }

    public void RefreshOutline()
    {
        if (selectionOutlineObject != null)
        {
            selectionOutlineObject.GetComponent<SpriteRenderer>().sprite = spriteRenderer.sprite;
        }
    }
}

public class PhysicalProperties
{
    public float Softness;
    public bool Sharp;
    public SharpAxis[] SharpAxes = new SharpAxis[0];
    public float SharpForceThresholdMultiplier = 1f;
    public bool IgnoreStabResistance;
}

namespace ToolsAndWeapons
{
    // A blade's edge direction in local space, and how far a stab along it may slide.
    public struct SharpAxis
    {
        public Vector2 Axis;
        public float LowerLimit;
        public float UpperLimit;

        public SharpAxis(Vector2 axis, float lowerLimit, float upperLimit)
        {
            Axis = axis;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }
    }
}

namespace Messages
{
    public interface IDislodged
    {
        void Dislodged(PhysicalBehaviour.Penetration penetration);
    }

    public interface ILodged
    {
        void Lodged(Stabbing stabbing);
    }
}

public class Stabbing
{
    public PhysicalBehaviour Stabber;
    public PhysicalBehaviour Victim;
    public Vector2 Direction;
    public Vector2 Point;

    public Stabbing(PhysicalBehaviour stabber, PhysicalBehaviour victim, Vector2 direction, Vector2 point)
    {
        Stabber = stabber;
        Victim = victim;
        Direction = direction;
        Point = point;
    }
}

public struct Shot
{
    public Vector2 normal;
    public Vector2 point;
    public float damage;
    public bool isMelee;
    public GameObject source;

    public Shot(Vector2 normal, Vector2 point, float damage, bool isMelee, GameObject source)
    {
        this.normal = normal;
        this.point = point;
        this.damage = damage;
        this.isMelee = isMelee;
        this.source = source;
    }
}

// Counts how often each collider pair was asked to ignore one another; they collide again when
// every ask is undone.
public static class IgnoreCollisionStackController
{
    private static readonly Dictionary<(Collider2D, Collider2D), int> stacks = new Dictionary<(Collider2D, Collider2D), int>();

    public static void IgnoreCollisionSubstituteMethod(Collider2D a, Collider2D b, bool ignore)
    {
        var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        stacks.TryGetValue(key, out int count);
        count = Mathf.Max(0, count + (ignore ? 1 : -1));
        if (count == 0)
        {
            stacks.Remove(key);
        }
        else
        {
            stacks[key] = count;
        }
        Physics2D.IgnoreCollision(a, b, count > 0);
    }

    internal static void Clear()
    {
        stacks.Clear();
    }
}

public static class Utils
{
    public static ContactPoint2D GetFirstValidContact(ContactPoint2D[] contacts, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (contacts[i].enabled)
            {
                return contacts[i];
            }
        }
        return default(ContactPoint2D);
    }

    // Maps value from the range a1..a2 onto b1..b2.
    public static float MapRange(float a1, float a2, float b1, float b2, float value)
    {
        return b1 + (value - a1) * (b2 - b1) / (a2 - a1);
    }

    public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
    {
        return gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
    }
}
