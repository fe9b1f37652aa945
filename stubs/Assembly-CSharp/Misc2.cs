// Stand-in of smaller host game types: the map and its loader, light sprites, debris and opt-out markers, and PickRandom.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Map
{
    public string Name;
}

public class MapLoaderBehaviour : MonoBehaviour
{
    public Map Map;

    // Opens a map: a loader object whose first child holds the map's weather.
    public static MapLoaderBehaviour Open(Map map)
    {
        GameObject loader = new GameObject("Map loader");
        new GameObject("Weather").transform.SetParent(loader.transform);
        MapLoaderBehaviour behaviour = loader.AddComponent<MapLoaderBehaviour>();
        behaviour.Map = map;
        return behaviour;
    }
}

public class LightSprite : MonoBehaviour
{
    public Color Color = Color.white;
}

public class DebrisComponent : MonoBehaviour
{
}

// Marks objects the host game leaves out of its own handling (selection, saving).
public class Optout : MonoBehaviour
{
}

public static class RandomPickExtensions
{
    public static T PickRandom<T>(this IEnumerable<T> source)
    {
        IList<T> list = source as IList<T> ?? source.ToList();
        return list[Random.Range(0, list.Count)];
    }
}
