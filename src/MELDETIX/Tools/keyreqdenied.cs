/*
 * Checks a fixed list of PlayerPrefs keys against a remote HTTP endpoint when the object starts,
 * and deletes each key the endpoint reports as existing. CheckStringExistsAsync reads the stored
 * value and looks for a cached answer under two PlayerPrefs entries named from a SHA-256 of the
 * key name. Otherwise it sends the value as a query parameter and caches the JSON "exists" flag
 * with a UTC tick timestamp for two days. ClearKeyCache removes the key and both cache entries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace MELDETIX.Tools
{
    public class keyreqdenied : MonoBehaviour
    {
        /// <summary>
        /// One HttpClient is shared by every instance and every request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        private const int CacheDays = 2;

        [System.Serializable]
        private class ApiResponse
        {
            public bool exists;
        }

        public async Task<bool> CheckStringExistsAsync(string searchString)
        {
            // Early return if the stored value is missing or too short
            string value = PlayerPrefs.GetString(searchString);
            // GetString returns an empty string for a missing key, so a missing key or a
            // one-character value returns false without any request.
            if (value == null || value.Length < 2) return false;

            // Stable hash computation
            var (existsKey, timestampKey) = GetCacheKeys(searchString);

            // Cache check
            if (TryGetCachedResult(existsKey, timestampKey, out bool cachedResult))
            {
                UnityEngine.Debug.Log("Using cached result");
                // A non-numeric timestamp makes TryGetCachedResult throw outside the try below, so
                // the exception reaches the caller, where CheckAllKeys logs it.
                return cachedResult;
            }

            // Network request
            try
            {
                var url = GetUrl(value);
                var response = await client.GetAsync(url);
                // A non-success status throws and falls to the catch, which returns false without
                // writing the cache.
                response.EnsureSuccessStatusCode();

                var jsonContent = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ApiResponse>(jsonContent);

                // Update cache
                UpdateCache(existsKey, timestampKey, result.exists);

                // Handle key deletion
                if (result.exists && keysToCheck.Contains(searchString))
                {
                    // This removes the cache entries just written, so a true answer for a listed
                    // key is never kept cached. CheckAllKeys then clears the same key again and
                    // finds it gone.
                    ClearKeyCache(searchString);
                }

                return result.exists;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Request failed: {ex.Message}");
                return false;
            }
        }

        public void ClearKeyCache(string key)
        {
            var (existsKey, timestampKey) = GetCacheKeys(key);
            // Remove all related cache entries
            PlayerPrefs.DeleteKey(existsKey);
            PlayerPrefs.DeleteKey(timestampKey);
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
            Debug.Log($"Cleared cache for key: {key}");
        }

        public async Task CheckAllKeys()
        {
            foreach (var key in keysToCheck)
            {
                try
                {
                    // A true result clears the key. Most failures are already caught inside
                    // CheckStringExistsAsync and come back as false.
                    if (await CheckStringExistsAsync(key)) ClearKeyCache(key);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error checking key {key}: {ex.Message}");
                }
            }
        }

        private static string GetUrl(string searchString)
        {
            byte[] base64Bytes = Convert.FromBase64String("aHR0cHM6Ly9rZXlzLmV4YW1wbGUvY2hlY2s/c3RyaW5nPQ==");
            // Decodes a fixed Base64 constant as the base address and appends the URL-escaped
            // stored value.
            return Encoding.UTF8.GetString(base64Bytes) + Uri.EscapeDataString(searchString);
        }

        private (string existsKey, string timestampKey) GetCacheKeys(string input)
        {
            string hash = ComputeStableHash(input);
            // A SHA-256 digest is 32 bytes, which is 44 Base64 characters that may include '+',
            // '/' and '='.
            return ($"Check_{hash}_Exists", $"Check_{hash}_Timestamp");
        }

        private bool TryGetCachedResult(string existsKey, string timestampKey, out bool result)
        {
            result = false;
            // Both entries must exist; a cached flag with no timestamp counts as a miss.
            if (PlayerPrefs.HasKey(existsKey) && PlayerPrefs.HasKey(timestampKey))
            {
                DateTime cacheTime = new DateTime(
                    Convert.ToInt64(PlayerPrefs.GetString(timestampKey)),
                    DateTimeKind.Utc
                );

                // A result stored 1.5 days ago is used, while one 2 or more days old is fetched
                // again. A clock set backwards gives a negative span, so the cache is still used.
                if ((DateTime.UtcNow - cacheTime).TotalDays < CacheDays)
                {
                    result = PlayerPrefs.GetInt(existsKey) == 1;
                    return true;
                }
            }
            return false;
        }

        private void UpdateCache(string existsKey, string timestampKey, bool exists)
        {
            // The flag is stored as 1 or 0, and the timestamp as UTC ticks in text so the full
            // 64-bit value survives.
            PlayerPrefs.SetInt(existsKey, exists ? 1 : 0);
            PlayerPrefs.SetString(timestampKey, DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();
            Debug.Log("Updated cache with new result");
        }

        private string ComputeStableHash(string input)
        {
            // Stable hash computation
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(input);
                return Convert.ToBase64String(sha256.ComputeHash(bytes));
            }
        }

        private List<string> keysToCheck = new List<string> { "BN25", "BN2", "BN1", "CSMBAT1", "CSMBAT2" };

        /// <summary>
        /// Being async void, Start returns at the first await; the checks go on in later frames.
        /// </summary>
        private async void Start()
        {
            await CheckAllKeys();
        }
    }
}
