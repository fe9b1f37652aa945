/*
 * Checks the helper components one by one in the shared static world. Each test builds bare
 * objects, adds a component, sets its fields, advances time with Frames.Run and asserts on
 * transforms, renderers, materials, text and audio sources. Near compares positions within a
 * tolerance, and Points reads back every vertex of a wiggle line. Several tests run a few frames,
 * assert that something has not happened yet, then run more frames and assert that it has.
 * Destruction is checked with the Unity-style bool test on destroyed objects.
 */
using System.Linq;
using MELDETIX.Tools;
using TMPro;
using UnityEngine;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class HelperComponentTests : World
    {
        /// <summary>
        /// Passes when the two points are at most tolerance apart; the default of 0.01 absorbs
        /// float error from the transform arithmetic.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) => Assert.InRange(Vector3.Distance(expected, actual), 0f, tolerance);

        /// <summary>
        /// Copies every position of the wrapped LineRenderer, positionCount of them, into an array.
        /// </summary>
        private static Vector3[] Points(LineRendererWiggle line) => Enumerable.Range(0, line.lineRenderer.positionCount).Select(line.lineRenderer.GetPosition).ToArray();

        [Fact]
        public void VibrationCopiesFollowTheColourAndGoWithTheObject()
        {
            var go = new GameObject("Glow");
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            renderer.sortingOrder = 5;
            go.AddComponent<ObjectVibration>();
            // The first frame lets the vibration make its copies; the colour changes after that,
            // so the next frame shows whether the copies pick up later changes.
            Frames.Run(1);
            renderer.color = Color.red;
            Frames.Run(1);

            var copies = go.GetComponentsInChildren<SpriteRenderer>().Where(r => r != renderer).ToArray();
            // There must be four copies, each with the same sprite, a sorting order one below the
            // original's 5, the red colour at alpha 0.5 and a local x offset of at most 0.06, with
            // all four offsets different.
            Assert.Equal(4, copies.Length);
            Assert.All(copies, c => Assert.Equal((renderer.sprite, 4, new Color(1f, 0f, 0f, 0.5f), true), (c.sprite, c.sortingOrder, c.color, Mathf.Abs(c.transform.localPosition.x) <= 0.06f)));
            Assert.Equal(4, copies.Select(c => c.transform.localPosition.x).Distinct().Count());
            // The copies are children, so they must be gone one frame after their parent is
            // destroyed.
            Object.Destroy(go);
            Frames.Run(1);
            Assert.All(copies, c => Assert.False(c));
        }

        [Fact]
        public void WiggleLineShakesAndThePoolReusesAReleasedLine()
        {
            // Five points from 0 to (4,0,0) are spaced 1 apart, so point i rests at x = i.
            var line = LineRendererWiggle.CreateInstance(Vector3.zero, new Vector3(4f, 0f, 0f), 5, 0.5f, 1f);
            Frames.Run(1);
            Vector3[] before = Points(line);
            Frames.Run(1);
            Vector3[] points = Points(line);
            for (int i = 0; i < 5; i++)
                Near(new Vector3(i, 0f, 0f), points[i], 0.5f * Mathf.Sqrt(3f));
            // A second frame must give new offsets.
            Assert.NotEqual(before, points);

            var pooled = LineRendererWigglePool.CreateInstance(Vector3.zero, Vector3.one, 4, 0.1f, 1f);
            // Destroy returns the line to the pool by deactivating it rather than destroying it.
            LineRendererWigglePool.Destroy(pooled);
            Assert.False(pooled.gameObject.activeSelf);
            // The next request reuses the released line and lays its 3 points from (1,1,0) to
            // (1,3,0), 1 apart; with no frame run yet, they sit exactly on the segment.
            var again = LineRendererWigglePool.CreateInstance(new Vector3(1f, 1f, 0f), new Vector3(1f, 3f, 0f), 3, 0.1f, 1f);
            Assert.Same(pooled, again);
            Assert.Equal(new[] { new Vector3(1f, 1f, 0f), new Vector3(1f, 2f, 0f), new Vector3(1f, 3f, 0f) }, Points(again));
            // While the pooled line is in use, a further request gets a different instance.
            Assert.NotSame(again, LineRendererWigglePool.CreateInstance(Vector3.zero, Vector3.one, 3, 0.1f, 1f));
        }

        [Fact]
        public void ParticleMoverFollowsItsParentThenGoesAfterIt()
        {
            var parent = new GameObject("Gun").transform;
            parent.position = new Vector3(2f, 3f, 0f);
            parent.localScale = new Vector3(-2f, 0.5f, 1f);
            parent.eulerAngles = new Vector3(0f, 0f, 30f);
            var mover = new GameObject("Smoke").AddComponent<ParticleMover>();
            mover.Parent = parent;
            mover.rotationOffset = new Vector3(0f, 0f, 10f);
            // The expected scale is (1.5, 0.7, 1). The parent's y of 0.5 rises to the 0.7 minimum
            // and z of 1 lies inside the limits. The parent's x of -2 ends as +1.5, the maximum,
            // not -1.5.
            mover.ScaleLimits = new ParticleMover.VectorLimits { max = Vector3.one * 1.5f, min = new Vector3(-1.5f, 0.7f, 0.7f) };
            mover.ScaleModule = true;
            mover.DeleteAfterParentDestroy = 0.1f;
            Frames.Run(1);
            Assert.Equal(parent.position, mover.transform.position);
            Assert.Equal(new Vector3(1.5f, 0.7f, 1f), mover.transform.localScale);
            // The expected 40 is the parent's 30 degrees plus the 10-degree offset.
            Assert.Equal(40f, mover.transform.eulerAngles.z, 2);

            // With Zlocked set, the parent's turn to 90 degrees must leave the mover at 40.
            mover.Zlocked = true;
            parent.eulerAngles = new Vector3(0f, 0f, 90f);
            Frames.Run(1);
            Assert.Equal(40f, mover.transform.eulerAngles.z, 2);
            // A DeleteAfterParentDestroy of 0.1 keeps the mover alive three frames after the
            // parent goes and removes it within ten more.
            Object.Destroy(parent.gameObject);
            Frames.Run(3);
            Assert.True(mover);
            Frames.Run(10);
            Assert.False(mover);
        }

        [Fact]
        public void EyeRandomizerMovesItsFirstChild()
        {
            var face = new GameObject("Face");
            Transform eye = new GameObject("Eye").transform;
            eye.SetParent(face.transform);
            face.AddComponent<EyeRandomizer>();
            // Fifty frames move the first child away from zero, and a hundred more move it again.
            Frames.Run(50);
            Vector3 first = eye.localPosition;
            Assert.NotEqual(Vector3.zero, first);
            Frames.Run(100);
            Assert.NotEqual(first, eye.localPosition);
        }

        [Fact]
        public void SmoothMoveObjectTrailsTheMirroredOffset()
        {
            var host = new GameObject("Head");
            host.transform.localScale = new Vector3(-1f, 1f, 1f);
            host.transform.eulerAngles = new Vector3(0f, 0f, 30f);
            var hat = new GameObject("Hat");
            hat.transform.position = new Vector3(5f, 0f, 0f);
            var smooth = host.AddComponent<SmoothMoveObject>();
            smooth.obj = hat;
            // The expected end point (-1,0,0) is this offset with x flipped by the host's -1 x
            // scale. The host's 30-degree turn does not move the point, though UseRotation gives
            // the hat that 30-degree z angle.
            smooth.offset = new Vector3(1f, 0f, 0f);
            smooth.UseRotation = true;
            // Two hundred frames let the trailing hat close the distance from x = 5 to within
            // 0.01.
            Frames.Run(200);
            Near(new Vector3(-1f, 0f, 0f), hat.transform.position);
            Assert.Equal(30f, hat.transform.eulerAngles.z, 1);
            // Once its object is gone, SmoothMoveObject is expected to remove itself within two
            // frames.
            Object.Destroy(hat);
            Frames.Run(2);
            Assert.False(smooth);
        }

        [Fact]
        public void RendererEnablerAndOnCopyFixerOnReenable()
        {
            var go = new GameObject("Lamp");
            var renderer = go.AddComponent<SpriteRenderer>();
            go.AddComponent<RendererEnabler>();
            var fixer = go.AddComponent<OnCopyFixer>();
            // The renderer is switched off, then the object is toggled off and on; RendererEnabler
            // must turn the renderer back on during that reactivation, before any frame runs.
            renderer.enabled = false;
            go.SetActive(false);
            go.SetActive(true);
            Assert.True(renderer.enabled);
            // OnCopyFixer is expected to remove itself after one frame.
            Frames.Run(1);
            Assert.False(fixer);
        }

        [Fact]
        public void DeleteWithObjectAndDelayerCaller()
        {
            var owner = new GameObject("Owner");
            var listed = new GameObject("Listed");
            owner.AddComponent<DeleteWithObject>().ToDestroy.Add(listed);
            int calls = 0;
            // With a delay of 0.1 the callback has not run after 3 frames and has run exactly once
            // after 8.
            owner.AddComponent<DelayerCaller>().Init(() => calls++, 0.1f);
            Frames.Run(3);
            Assert.Equal(0, calls);
            Frames.Run(5);
            Assert.Equal(1, calls);

            // Destroying the owner must take the listed object with it within two frames, even
            // though that object is not a child.
            Object.Destroy(owner);
            Frames.Run(2);
            Assert.False(listed);
        }

        [Fact]
        public void BurnAffectedFeedsTheCrateMaterial()
        {
            var go = new GameObject("Plank");
            var renderer = go.AddComponent<SpriteRenderer>();
            var burn = go.AddComponent<BurnAffected>();
            burn.mult = 0.5f;
            // _Progress is expected to be BurnProgress times mult (0.8 × 0.5 = 0.4), after the
            // renderer's shader has become Sprites/Burnable.
            burn.BurnProgress = 0.8f;
            Frames.Run(1);
            Assert.Equal("Sprites/Burnable", renderer.material.shader.name);
            Assert.Equal(0.4f, renderer.material.GetFloat("_Progress"), 4);

            var phys = new GameObject("Body").AddComponent<PhysicalBehaviour>();
            phys.BurnProgress = 3f;
            // With its own progress at 0, the value 0.5 comes from the linked body; it equals mult
            // times 1, though that body holds 3.
            burn.LinkedPhys = phys;
            burn.BurnProgress = 0f;
            Frames.Run(1);
            Assert.Equal(0.5f, renderer.material.GetFloat("_Progress"), 4);
        }

        [Fact]
        public void SnowDisablerKeepsTheWeatherOff()
        {
            MapLoaderBehaviour loader = MapLoaderBehaviour.Open(new Map { Name = "Snow" });
            // The map's first child is taken as its weather object.
            GameObject weather = loader.transform.GetChild(0).gameObject;
            var go = new GameObject("Snow off");
            go.AddComponent<SnowDisabler>();
            // The tag and layer are set as soon as the component is added, before any frame.
            Assert.Equal(("NoClear", 8), (go.tag, go.layer));
            Frames.Run(1);
            Assert.False(weather.activeSelf);
            // Turning the weather back on must be undone by the next frame.
            weather.SetActive(true);
            Frames.Run(1);
            Assert.False(weather.activeSelf);
        }

        [Fact]
        public void TMPFactorySoundAndTypedFadingText()
        {
            // The source must take the given volume and spatial blend and be listed in
            // Global.main.AudioSources.
            AudioSource source = new GameObject("Speaker").CreateAudioSource(0.3f, 0f);
            Assert.Equal((0.3f, 0f), (source.volume, source.spatialBlend));
            Assert.Contains(source, Global.main.AudioSources);

            GameObject text = TMPFactory.CreateTMP(Quaternion.identity, new Vector3(1f, 2f, 0f), 0.2f, "Hi!", Color.red);
            var tmp = text.GetComponent<TextMeshPro>();
            // Just after creation only the first letter shows, in the Holographic Display font.
            Assert.Equal(("H", "Holographic Display font"), (tmp.text, tmp.font.name));
            // Ten frames type out all of "Hi!" in red, fifteen more start a fade that leaves alpha
            // between 0.5 and 0.99, and sixty more destroy the text object.
            Frames.Run(10);
            Assert.Equal(("Hi!", Color.red), (tmp.text, tmp.color));
            Frames.Run(15);
            Assert.InRange(tmp.color.a, 0.5f, 0.99f);
            Frames.Run(60);
            Assert.False(text);
        }
    }
}
