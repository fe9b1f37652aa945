/*
 * Checks that ReflectionCache finds non-public fields and methods of a private sample class, and
 * that a lookup with no match gives null.
 */
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class ReflectionCacheTests
    {
        private class Sample
        {
            private int hidden = 7;
            private static string shared = "s";

            private int Twice(int value) => value * 2;
            private string Twice(string value) => value + value;
            private object Echo(object value) => value;
        }

        [Fact]
        public void FindsNonPublicFieldsAndNullForMissingOnes()
        {
            Assert.Equal(7, ReflectionCache.GetFieldInfo(typeof(Sample), "hidden").GetValue(new Sample()));
            Assert.Equal("s", ReflectionCache.GetFieldInfo(typeof(Sample), "shared").GetValue(null));
            Assert.Null(ReflectionCache.GetFieldInfo(typeof(Sample), "missing"));
            // Asked twice, so that a repeated miss also comes back null.
            Assert.Null(ReflectionCache.GetFieldInfo(typeof(Sample), "missing"));
        }

        [Fact]
        public void TellsOverloadsApartByExactSignature()
        {
            var sample = new Sample();
            var byInt = ReflectionCache.GetMethodInfo(typeof(Sample), "Twice", new[] { typeof(int) });
            var byString = ReflectionCache.GetMethodInfo(typeof(Sample), "Twice", new[] { typeof(string) });

            Assert.Equal(6, byInt.Invoke(sample, new object[] { 3 }));
            Assert.Equal("abab", byString.Invoke(sample, new object[] { "ab" }));
            // The repeated lookup returns the very same MethodInfo object.
            Assert.Same(byInt, ReflectionCache.GetMethodInfo(typeof(Sample), "Twice", new[] { typeof(int) }));
            // Echo takes object, so a string signature does not match it: matching is on exact
            // parameter types.
            Assert.Null(ReflectionCache.GetMethodInfo(typeof(Sample), "Echo", new[] { typeof(string) }));
            // With no parameter types given, the lookup gives null even though Twice exists.
            Assert.Null(ReflectionCache.GetMethodInfo(typeof(Sample), "Twice", null));
        }
    }
}
