/*
 * Checks the relative transform paths that ComputePathSE builds, called either as an extension or
 * as a static method. Also checks that a cached path changes only once MarkTransformModified is
 * called.
 */
using MELDETIX.LimbRegrowth.Utils;
using UnityEngine;
using Xunit;

namespace MELDETIX.Tests
{
    public class RegrowToolsTests
    {
        private static Transform Child(Transform parent, string name)
        {
            var transform = new GameObject(name).transform;
            transform.SetParent(parent);
            return transform;
        }

        [Fact]
        public void PathFromTheRootLeavesOutTheRootsName()
        {
            Transform root = new GameObject("Person").transform;
            Transform head = Child(Child(root, "Body"), "Head");

            // The path starts below the root: the names from Body down to Head, joined by slashes.
            Assert.Equal("Body/Head", root.ComputePathSE(head));
        }

        [Fact]
        public void EndOutsideTheStartGivesItsOwnName()
        {
            Transform root = new GameObject("Person").transform;
            Transform arm = Child(root, "Arm");
            Transform leg = Child(Child(root, "Hip"), "Leg");
            Transform other = new GameObject("Other").transform;

            // When the end is not under the start, the result is just the end's name, whether the
            // start is a sibling branch or in another hierarchy.
            Assert.Equal("Leg", RegrowTools.ComputePathSE(arm, leg));
            Assert.Equal("Arm", RegrowTools.ComputePathSE(other, arm));
        }

        [Fact]
        public void CachedPathStaysUntilTheTransformIsMarkedModified()
        {
            Transform root = new GameObject("Person").transform;
            Transform body = Child(root, "Body");
            Transform head = Child(body, "Head");
            Assert.Equal("Body/Head", root.ComputePathSE(head));

            body.name = "Chest";
            // Renaming alone leaves the cached path in place.
            Assert.Equal("Body/Head", root.ComputePathSE(head));

            RegrowTools.MarkTransformModified(body);
            // Marking the parent refreshes both its own path and the path of the child under it.
            Assert.Equal("Chest/Head", root.ComputePathSE(head));
            Assert.Equal("Chest", root.ComputePathSE(body));
        }
    }
}
