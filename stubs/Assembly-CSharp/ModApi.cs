// Stand-in of the host game's mod API (ModAPI) and its spawnable catalogue, for running the mod library without the game.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class ModAPI
{
    public static readonly List<string> Notifications = new List<string>();
    public static readonly List<(string DisplayName, string InternalName, KeyCode Key)> Inputs = new List<(string, string, KeyCode)>();

    /// <summary>
    /// Only records and logs the message; the game's own Notify also shows it on screen.
    /// </summary>
    public static void Notify(object message)
    {
        Notifications.Add(message?.ToString());
        Debug.Log(message);
    }

    public static void RegisterInput(string displayName, string internalName, KeyCode defaultKey)
    {
        Inputs.Add((displayName, internalName, defaultKey));
    }

    /// <summary>
    /// This stub knows just two spawnables, Crate and Holographic Display, and gives null for any
    /// other name, where the game's catalogue holds all its items.
    /// </summary>
    public static SpawnableAsset FindSpawnable(string name)
    {
        return Catalogue.Find(name);
    }

    // Clears what the host's part reads back: notes, inputs, drawings and the open dialog.
    public static void Reset()
    {
        Notifications.Clear();
        Inputs.Clear();
        Draw.Circles.Clear();
        DialogBoxManager.Current = null;
    }

    public static class Draw
    {
        public static readonly List<(Vector3 Centre, float Radius)> Circles = new List<(Vector3, float)>();

        /// <summary>
        /// Only records the circle; nothing is drawn, unlike the game's ModAPI.Draw.
        /// </summary>
        public static void Circle(Vector3 centre, float radius)
        {
            Circles.Add((centre, radius));
        }
    }
}

public class SpawnableAsset
{
    public string Name;
    public GameObject Prefab;
}

// The host game's catalogue of spawnables; prefabs are inactive objects, made again if a world reset destroyed them.
public static class Catalogue
{
    private static readonly Dictionary<string, SpawnableAsset> assets = new Dictionary<string, SpawnableAsset>();

    public static SpawnableAsset Find(string name)
    {
        if (assets.TryGetValue(name, out SpawnableAsset asset) && asset.Prefab != null)
        {
            return asset;
        }
        GameObject prefab = Build(name);
        if (prefab == null)
        {
            return null;
        }
        asset = new SpawnableAsset { Name = name, Prefab = prefab };
        assets[name] = asset;
        return asset;
    }

    private static GameObject Build(string name)
    {
        GameObject prefab;
        switch (name)
        {
            case "Crate":
                // The crate's sprite shader takes the burn progress that the host feeds it.
                Shader shader = Shader.Find("Sprites/Burnable");
                if (shader.GetPropertyCount() == 0)
                {
                    shader.AddProperty("_MainTex", UnityEngine.Rendering.ShaderPropertyType.Texture);
                    shader.AddProperty("_Color", UnityEngine.Rendering.ShaderPropertyType.Color, Color.white);
                    shader.AddProperty("_Progress", UnityEngine.Rendering.ShaderPropertyType.Float, 0f);
                }
                prefab = new GameObject(name);
                prefab.AddComponent<SpriteRenderer>().sharedMaterial = new Material(shader) { name = "Crate" };
                break;
            case "Holographic Display":
                prefab = new GameObject(name);
                prefab.AddComponent<SpriteRenderer>();
                GameObject text = new GameObject("Text");
                text.transform.SetParent(prefab.transform);
                text.AddComponent<TextMeshPro>().font = new TMP_FontAsset { name = "Holographic Display font" };
                break;
            default:
                return null;
        }
        prefab.SetActive(false);
        Object.DontDestroyOnLoad(prefab);
        return prefab;
    }
}
