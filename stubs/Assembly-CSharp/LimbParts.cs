// Stand-in of the host game's limb parts: circulation and liquids, the node graph, and the skin's damage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Liquid
{
    public Color Color;
}

public class BloodType : Liquid
{
    public BloodType()
    {
        Color = new Color(0.6f, 0f, 0f, 1f);
    }
}

public class CirculationBehaviour : MonoBehaviour
{
    public CirculationBehaviour[] PushesTo = new CirculationBehaviour[0];
    public CirculationBehaviour Source;
    public bool IsPump;
    public bool WasInitiallyPumping;
    public bool IsDisconnected;
    public bool IsBleeding;
    public float BloodFlow = 1f;
    public int GunshotWoundCount;
    public int StabWoundCount;

    private readonly Dictionary<Liquid, float> liquids = new Dictionary<Liquid, float>();

    public void HealBleeding()
    {
        IsBleeding = false;
    }

    public float GetAmount(Liquid liquid)
    {
        return liquids.TryGetValue(liquid, out float amount) ? amount : 0f;
    }

    public void AddLiquid(Liquid liquid, float amount)
    {
        liquids[liquid] = GetAmount(liquid) + amount;
    }

    // The colours of the liquids held, weighted by amount; the given colour when none is held.
    public Color GetComputedColor(Color baseColor)
    {
        float total = liquids.Values.Sum();
        if (total <= 0f)
        {
            return baseColor;
        }
        Color mixed = new Color(0f, 0f, 0f, 0f);
        foreach (KeyValuePair<Liquid, float> entry in liquids)
        {
            Color part = entry.Key.Color * (entry.Value / total);
            mixed = new Color(mixed.r + part.r, mixed.g + part.g, mixed.b + part.b, mixed.a + part.a);
        }
        return mixed;
    }
}

public class ConnectedNodeBehaviour : MonoBehaviour
{
    public ConnectedNodeBehaviour[] Connections = new ConnectedNodeBehaviour[0];
    public bool IsRoot;
    // Links from the root node of the group, set by RootPropagation.
    public int Value;

    public bool IsConnectedTo(ConnectedNodeBehaviour other)
    {
        return Array.IndexOf(Connections, other) >= 0;
    }

    // Finds the root of this node's group and numbers every node it reaches by its distance.
    public void RootPropagation()
    {
        ConnectedNodeBehaviour root = Reach(this).Keys.FirstOrDefault(n => n.IsRoot);
        if (root == null)
        {
            return;
        }
        foreach (KeyValuePair<ConnectedNodeBehaviour, int> entry in Reach(root))
        {
            entry.Key.Value = entry.Value;
        }
    }

    private static Dictionary<ConnectedNodeBehaviour, int> Reach(ConnectedNodeBehaviour start)
    {
        Dictionary<ConnectedNodeBehaviour, int> depth = new Dictionary<ConnectedNodeBehaviour, int> { { start, 0 } };
        Queue<ConnectedNodeBehaviour> queue = new Queue<ConnectedNodeBehaviour>();
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
            ConnectedNodeBehaviour node = queue.Dequeue();
            foreach (ConnectedNodeBehaviour next in node.Connections)
            {
                if (next != null && !depth.ContainsKey(next))
                {
                    depth[next] = depth[node] + 1;
                    queue.Enqueue(next);
                }
            }
        }
        return depth;
    }
}

public static class DamagePoint
{
    public static readonly Vector4 None = new Vector4(0f, 0f, 0f, 0f);
}

public class SkinMaterialHandler : MonoBehaviour
{
    public SpriteRenderer renderer;
    public SkinMaterialHandler[] adjacentLimbs = new SkinMaterialHandler[0];
    public Vector4[] damagePoints = new Vector4[16];
    public float[] damagePointTimeStamps = new float[16];
    public int currentDamagePointCount;
    public float RottenProgress;
    public float AcidProgress;

    // A wound at a local point, of the given strength; the oldest is overwritten once all are used.
    public void AddDamagePoint(Vector2 localPoint, float strength)
    {
        int slot = currentDamagePointCount % damagePoints.Length;
        damagePoints[slot] = new Vector4(localPoint.x, localPoint.y, strength, 1f);
        damagePointTimeStamps[slot] = Time.time;
        currentDamagePointCount++;
        Sync();
    }

    public void ClearAllDamage()
    {
        for (int i = 0; i < damagePoints.Length; i++)
        {
            damagePoints[i] = DamagePoint.None;
            damagePointTimeStamps[i] = 0f;
        }
        currentDamagePointCount = 0;
        RottenProgress = 0f;
        AcidProgress = 0f;
        Sync();
    }

    // Hands the damage state to the skin's material.
    public void Sync()
    {
        Material material = renderer.material;
        material.SetFloat("_RottenProgress", RottenProgress);
        material.SetFloat("_AcidProgress", AcidProgress);
        material.SetFloat("_DamagePointCount", Mathf.Min(currentDamagePointCount, damagePoints.Length));
        for (int i = 0; i < damagePoints.Length; i++)
        {
            material.SetVector("_DamagePoint" + i, damagePoints[i]);
        }
    }
}
