/*
 * Tests keyreqdenied's cached answers through its non-public helpers, and LevelSystem's level-ups
 * under a fixed threshold strategy. Each key-check test fills PlayerPrefs with either a fresh
 * cache entry or none, then expects the call to complete at once. The level tests add experience
 * both through a gainer and directly through AddExperience.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using MELDETIX.Tools;
using UnityEngine;
using Xunit;

namespace MELDETIX.Tests
{
    /// <summary>
    /// The key check is taken only along paths that end before a request.
    /// </summary>
    public class KeyCheckAndLevelTests : World
    {
        private const string Key = "BN25";
        private readonly keyreqdenied check;
        private readonly string existsKey, timestampKey;

        public KeyCheckAndLevelTests()
        {
            // The holder starts inactive, so Unity does not run the component's Awake or Start,
            // and only the calls the tests make reach it.
            GameObject holder = new GameObject("Key check");
            holder.SetActive(false);
            check = holder.AddComponent<keyreqdenied>();
            (existsKey, timestampKey) = ((string, string))Private("GetCacheKeys").Invoke(check, new object[] { Key });
        }

        /// <summary>
        /// Looks up a non-public instance method by name. GetMethod returns null when there is no
        /// such method, and Invoke would then throw.
        /// </summary>
        private static MethodInfo Private(string name) => typeof(keyreqdenied).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);

        // A fresh cached answer; the class's own cache read must take it, so no request can follow.
        private void Cache(bool exists)
        {
            PlayerPrefs.SetString(Key, "stored value");
            PlayerPrefs.SetInt(existsKey, exists ? 1 : 0);
            // The timestamp is the current UTC time in ticks, so the entry is as fresh as it can
            // be.
            PlayerPrefs.SetString(timestampKey, DateTime.UtcNow.Ticks.ToString());
            object[] args = { existsKey, timestampKey, null };
            // The third slot takes the out argument. The assert makes sure the entry counts as a
            // hit before any test relies on it.
            Assert.True((bool)Private("TryGetCachedResult").Invoke(check, args));
        }

        /// <summary>
        /// A task that has already finished successfully when it is returned is taken to have ended
        /// before any request.
        /// </summary>
        private static void AssertDoneWithoutRequest(Task task) => Assert.True(task.IsCompletedSuccessfully);

        [Fact]
        public void CachedExistsClearsTheStoredKeyAndItsCacheEntries()
        {
            Cache(true);
            AssertDoneWithoutRequest(check.CheckAllKeys());
            Assert.False(PlayerPrefs.HasKey(Key));
            Assert.False(PlayerPrefs.HasKey(existsKey));
            Assert.False(PlayerPrefs.HasKey(timestampKey));
        }

        [Fact]
        public void CachedNotExistsKeepsTheStoredKeyAndItsCacheEntries()
        {
            Cache(false);
            AssertDoneWithoutRequest(check.CheckAllKeys());
            Assert.Equal("stored value", PlayerPrefs.GetString(Key));
            Assert.True(PlayerPrefs.HasKey(existsKey) && PlayerPrefs.HasKey(timestampKey));
        }

        [Fact]
        public void MissingOrTooShortStoredValueIsFalseWithNothingCached()
        {
            // Runs first with nothing stored for the key, then with a one-character value.
            foreach (string stored in new[] { null, "x" })
            {
                if (stored != null)
                {
                    PlayerPrefs.SetString(Key, stored);
                }
                Task<bool> result = check.CheckStringExistsAsync(Key);
                AssertDoneWithoutRequest(result);
                Assert.False(result.Result);
            }
            // Neither case writes a cache entry.
            Assert.False(PlayerPrefs.HasKey(existsKey));
        }

        private sealed class TenTimesNextLevel : ILevelingStrategy
        {
            /// <summary>
            /// The threshold from level n to n+1 is 10(n+1): 10 for level 1, then 20, then 30.
            /// </summary>
            public int GetExperienceToNextLevel(int currentLevel) => 10 * (currentLevel + 1);
        }

        private sealed class Gainer : IExperienceGainer
        {
            public LevelSystem System;
            public int PerUpdate;

            /// <summary>
            /// OnUpdate needs System, and only Initialize sets it.
            /// </summary>
            public void Initialize(LevelSystem levelSystem) => System = levelSystem;

            public void OnUpdate() => System.AddExperience(PerUpdate);
        }

        [Fact]
        public void ExperienceReportedByAGainerRaisesTheLevelAtTheStrategysThreshold()
        {
            LevelSystem levels = new LevelSystem(new TenTimesNextLevel());
            Gainer gainer = new Gainer { PerUpdate = 4 };
            levels.AddGainer(gainer);
            // Two updates add 4 each, giving 8, which is under the 10 needed for level 1.
            levels.Update();
            levels.Update();
            Assert.Equal((0, 8), (levels.Level, levels.Experience));
            // The third update brings the total to 12: 10 is spent on level 1 and 2 remain.
            levels.Update();
            Assert.Equal((1, 2), (levels.Level, levels.Experience));
        }

        [Fact]
        public void ExperiencePastSeveralThresholdsRaisesSeveralLevelsAtOnce()
        {
            LevelSystem levels = new LevelSystem(new TenTimesNextLevel());
            // 65 minus 10, 20 and 30 for levels 1 to 3 leaves 5, which is below the 40 needed for
            // level 4.
            levels.AddExperience(65);
            Assert.Equal((3, 5), (levels.Level, levels.Experience));
        }
    }
}
