// Stand-in of smaller host game parts: the global state, preferences, grips, gore strings, serialisation marks and plain components.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Global
{
    public static Global main = new Global();

    public bool Paused;
    public bool ShowLimbStatus;
    public Dictionary<Transform, PhysicalBehaviour> PhysicalObjectsInWorldByTransform = new Dictionary<Transform, PhysicalBehaviour>();
    // The sound sources that the host's global sound handling looks after.
    public List<AudioSource> AudioSources = new List<AudioSource>();

    public void AddAudioSource(AudioSource source)
    {
        AudioSources.Add(source);
    }
}

public class UserPreferences
{
    public bool ShowOutlines = true;
    public bool Decals = true;
}

public static class UserPreferenceManager
{
    public static UserPreferences Current = new UserPreferences();
}

// A hand: it grips one object at a time and tells it so ("OnGripped", "OnDrop").
public class GripBehaviour : MonoBehaviour
{
    public PhysicalBehaviour CurrentlyHolding;

    public void Grip(PhysicalBehaviour target)
    {
        DropObject();
        CurrentlyHolding = target;
        target.SendMessage("OnGripped", this, SendMessageOptions.DontRequireReceiver);
    }

    public void DropObject()
    {
        if (!CurrentlyHolding)
        {
            return;
        }
        PhysicalBehaviour held = CurrentlyHolding;
        CurrentlyHolding = null;
        held.SendMessage("OnDrop", this, SendMessageOptions.DontRequireReceiver);
    }
}

// A string of gore from this object to another body, held by a joint.
public class GoreStringBehaviour : MonoBehaviour
{
    public Rigidbody2D Other;
    public Joint2D Joint;

    public void DestroyJoint()
    {
        if (Joint)
        {
            Destroy(Joint);
        }
        Joint = null;
    }
}

public class DisintegrationCounterBehaviour : MonoBehaviour
{
    public int DisintegrationCount;
}

// Only its presence is used.
public class FreezeBehaviour : MonoBehaviour
{
}

// Only its presence is used.
public class Hover : MonoBehaviour
{
}

public class ShatteredObjectGenerator : MonoBehaviour
{
    public Rigidbody2D ConnectTo;
}

public class SerialiseInstructions : MonoBehaviour
{
    public Transform[] RelevantTransforms = new Transform[0];
}

// Hands the sound sources under it to the host's global sound handling, which follows the time scale.
public class AudioSourceTimeScaleBehaviour : MonoBehaviour
{
    private void Start()
    {
        foreach (AudioSource source in GetComponentsInChildren<AudioSource>())
        {
            if (!Global.main.AudioSources.Contains(source))
            {
                Global.main.AddAudioSource(source);
            }
        }
    }
}

public class SerialisableIdentity : MonoBehaviour
{
    public Guid UniqueIdentity = Guid.NewGuid();
}

public interface IOnBeforeSerialise
{
    void OnBeforeSerialise();
}

public interface IOnAfterDeserialise
{
    void OnAfterDeserialise(List<GameObject> gameObjects);
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SkipSerialisationAttribute : Attribute
{
}

// Saved state of an object; only the type is named.
public class ObjectState
{
}
