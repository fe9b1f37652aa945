// Stand-in of the host game's decals: a decal kind, the instruction to paint one, and the controller that keeps what it painted.
using System.Collections.Generic;
using UnityEngine;

public class DecalDescriptor
{
    public string Name;
}

public struct DecalInstruction
{
    public DecalDescriptor type;
    public Vector2 globalPosition;
    public Color colourMultiplier;
    public float size;

    public DecalInstruction(DecalDescriptor type, Vector2 globalPosition, Color colourMultiplier, float size)
    {
        this.type = type;
        this.globalPosition = globalPosition;
        this.colourMultiplier = colourMultiplier;
        this.size = size;
    }
}

public class DecalControllerBehaviour : MonoBehaviour
{
    public DecalDescriptor DecalDescriptor;
    public List<DecalInstruction> Decals = new List<DecalInstruction>();

    public void Decal(DecalInstruction instruction)
    {
        Decals.Add(instruction);
    }
}
