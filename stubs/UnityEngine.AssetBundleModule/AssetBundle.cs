// Stand-in of Unity's AssetBundle for running the mod library without Unity, over a plain bundle file of its own.
//
// Bundle file: UTF-8 JSON with a list of named assets, each made on its first load:
// { "assets": [
//   { "name": "icon", "type": "Texture2D", "width": 2, "height": 1, "pixels": "ff0000ff00ff00ff" },
//   { "name": "icon", "type": "Sprite", "texture": "icon", "rect": [0, 0, 2, 1], "pivot": [0.5, 0.5], "pixelsPerUnit": 100 },
//   { "name": "beep", "type": "AudioClip", "samples": 44100, "channels": 1, "frequency": 44100 } ] }
// Texture pixels are hex RGBA bytes, rows from the bottom up; a sprite names a Texture2D of the same
// bundle and may leave out rect (whole texture), pivot (0.5, 0.5) and pixelsPerUnit (100).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly HashSet<string> loadedPaths = new HashSet<string>();
        private readonly string path;
        private readonly JsonElement[] entries;
        private readonly Dictionary<int, Object> made = new Dictionary<int, Object>();
        private bool unloaded;

        private AssetBundle(string path, JsonElement[] entries)
        {
            this.path = path;
            this.entries = entries;
            name = Path.GetFileName(path);
        }

        /// <summary>
        /// Null, with an error logged, when the file is missing or already loaded as a bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (loadedPaths.Contains(fullPath))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(fullPath));
            JsonElement[] entries = document.RootElement.GetProperty("assets").EnumerateArray().Select(e => e.Clone()).ToArray();
            loadedPaths.Add(fullPath);
            return new AssetBundle(fullPath, entries);
        }

        /// <summary>
        /// The asset of that name whose type is the given one (or derives from it); the same
        /// object on every load. Null when there is none.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            if (unloaded)
            {
                Debug.LogError("This AssetBundle has been unloaded: " + this.name);
                return null;
            }
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i].GetProperty("name").GetString() == name && type.IsAssignableFrom(TypeOf(entries[i])))
                {
                    return Make(i);
                }
            }
            return null;
        }

        /// <summary>
        /// Releases the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in made.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            made.Clear();
            unloaded = true;
            loadedPaths.Remove(path);
        }

        private static Type TypeOf(JsonElement entry)
        {
            switch (entry.GetProperty("type").GetString())
            {
                case "Texture2D":
                    return typeof(Texture2D);
                case "Sprite":
                    return typeof(Sprite);
                case "AudioClip":
                    return typeof(AudioClip);
                default:
                    throw new InvalidDataException("Unknown asset type in bundle: " + entry.GetProperty("type").GetString());
            }
        }

        private Object Make(int index)
        {
            if (made.TryGetValue(index, out Object existing) && existing)
            {
                return existing;
            }
            JsonElement e = entries[index];
            string assetName = e.GetProperty("name").GetString();
            Object asset;
            Type type = TypeOf(e);
            if (type == typeof(Texture2D))
            {
                int width = e.GetProperty("width").GetInt32(), height = e.GetProperty("height").GetInt32();
                byte[] bytes = Convert.FromHexString(e.GetProperty("pixels").GetString());
                Color32[] pixels = new Color32[width * height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
                }
                Texture2D texture = new Texture2D(width, height);
                texture.SetPixels32(pixels);
                texture.Apply();
                asset = texture;
            }
            else if (type == typeof(Sprite))
            {
                Texture2D texture = (Texture2D)LoadAsset(e.GetProperty("texture").GetString(), typeof(Texture2D));
                Rect rect = e.TryGetProperty("rect", out JsonElement r) ? new Rect(Num(r, 0), Num(r, 1), Num(r, 2), Num(r, 3)) : new Rect(0f, 0f, texture.width, texture.height);
                Vector2 pivot = e.TryGetProperty("pivot", out JsonElement p) ? new Vector2(Num(p, 0), Num(p, 1)) : new Vector2(0.5f, 0.5f);
                float pixelsPerUnit = e.TryGetProperty("pixelsPerUnit", out JsonElement ppu) ? ppu.GetSingle() : 100f;
                asset = Sprite.Create(texture, rect, pivot, pixelsPerUnit);
            }
            else
            {
                asset = AudioClip.Create(assetName, e.GetProperty("samples").GetInt32(), e.GetProperty("channels").GetInt32(), e.GetProperty("frequency").GetInt32(), false);
            }
            asset.name = assetName;
            made[index] = asset;
            return asset;
        }

        private static float Num(JsonElement array, int index) => array[index].GetSingle();
    }
}
