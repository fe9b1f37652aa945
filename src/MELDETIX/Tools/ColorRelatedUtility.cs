/*
 * Finds up to three of the most frequent opaque pixel colors in a sprite's own region of its
 * texture and caches the answer per Sprite in a static dictionary. GetThreeMostUsedColors checks
 * the cache first. On a miss it has SpriteToTexture copy the sprite's texture rect into a new
 * RGBA32 texture, reads that copy's pixels and then destroys it. It counts each exact Color32
 * whose alpha is nonzero and keeps the three highest counts. Entries are never removed here.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELDETIX.Tools
{
    public static class ColorRelatedUtility
    {
        // 缓存字典，记录已经计算过的对象及其结果
        private static Dictionary<Sprite, Color[]> colorCache = new Dictionary<Sprite, Color[]>();

        public static Color[] GetThreeMostUsedColors(Sprite sprite)
        {
            // 如果缓存中已经有该对象的结果，直接返回
            if (!ReferenceEquals(sprite, null) && colorCache.TryGetValue(sprite, out Color[] cachedColors))
            {
                return cachedColors;
            }

            // 将 Sprite 转换为 Texture2D
            Texture2D texture = SpriteToTexture(sprite);
            if (texture == null)
            {
                // A null sprite, or one with no texture, returns an empty array before the cache
                // is written, so every later call for it repeats the attempt.
                return new Color[0];
            }

            // 获取纹理的所有像素
            Color32[] pixels = texture.GetPixels32();
            // The cropped copy is only read, so it is freed at once.
            UnityEngine.Object.Destroy(texture);

            // 使用字典来记录每种颜色的出现次数
            Dictionary<Color32, int> colorCount = new Dictionary<Color32, int>();

            // 遍历所有像素
            foreach (Color32 pixel in pixels)
            {
                // 只处理非透明像素
                if (pixel.a == 0)
                    continue;

                // 更新颜色计数
                if (!colorCount.ContainsKey(pixel))
                {
                    // Colors must match in all four bytes to share a count, so two shades one step
                    // apart are counted separately.
                    colorCount[pixel] = 0;
                }
                colorCount[pixel]++;
            }

            // 找出出现次数最多的前三种颜色
            var sortedColors = colorCount.OrderByDescending(kvp => kvp.Value).Take(3);

            // 将结果转换为 Color 数组
            List<Color> mostUsedColors = new List<Color>();
            foreach (var kvp in sortedColors)
            {
                // Color32 converts implicitly to Color, scaling each 0–255 channel to 0–1, so 255
                // becomes 1.0.
                mostUsedColors.Add(kvp.Key);
            }

            // 将结果存储到缓存字典中
            Color[] result = mostUsedColors.ToArray();
            colorCache[sprite] = result;

            return result;
        }

        /// <summary>
        /// The new texture is sized from sprite.rect while the pixels are read from
        /// sprite.textureRect. Unity's GetPixels needs the source texture to be readable. The
        /// caller owns the returned texture and destroys it after reading.
        /// </summary>
        private static Texture2D SpriteToTexture(Sprite sprite)
        {
            // 检查 Sprite 是否为空或其纹理是否为空
            if (sprite == null)
            {
                return null;
            }

            Texture2D originalTexture = sprite.texture;
            if (originalTexture == null)
            {
                return null;
            }

            // 创建一个新的 Texture2D 对象，大小与 Sprite 的矩形区域相同
            Texture2D croppedTexture = new Texture2D(
                (int)sprite.rect.width,
                (int)sprite.rect.height,
                TextureFormat.RGBA32,
                false
            );

            // 从原始纹理中提取 Sprite 的像素数据
            Color[] pixels = originalTexture.GetPixels(
                (int)sprite.textureRect.x,
                (int)sprite.textureRect.y,
                (int)sprite.textureRect.width,
                (int)sprite.textureRect.height
            );

            // 将像素数据设置到新的 Texture2D 中
            croppedTexture.SetPixels(pixels);
            // Apply pushes the copied pixels into the texture before the caller reads them back
            // with GetPixels32.
            croppedTexture.Apply();

            return croppedTexture;
        }
    }
}
