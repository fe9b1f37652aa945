// Stand-in of Unity's player loop: the one call with which the host's part runs frames, and the world's reset.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Frames
    {
        internal enum Phase
        {
            Fixed,
            Update,
            EndOfFrame
        }

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();

        /// <summary>
        /// Unscaled length of one frame, in seconds.
        /// </summary>
        public static float FrameLength = 0.02f;

        /// <summary>
        /// Runs frames: starts, fixed updates, updates, coroutines, late updates, end of frame,
        /// then the destroys that are due.
        /// </summary>
        public static void Run(int count = 1)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        private static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameLength;
            Time.unscaledTime += FrameLength;
            Time.deltaTime = FrameLength * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Updated())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.CallMessage("Start");
                }
            }
            // Runs exactly one FixedUpdate per frame, and none while timeScale is 0. Unity instead
            // runs as many fixed steps as the accumulated fixedDeltaTime fits into the frame's
            // time, which can be zero, one or several.
            if (Time.timeScale > 0f)
            {
                Call("FixedUpdate");
                ResumeCoroutines(Phase.Fixed);
            }
            Call("Update");
            ResumeCoroutines(Phase.Update);
            Call("LateUpdate");
            ResumeCoroutines(Phase.EndOfFrame);
            foreach (var pending in pendingDestroys.Where(p => p.at <= Time.time).ToArray())
            {
                pendingDestroys.Remove(pending);
                Object.DestroyImmediate(pending.target);
            }
        }

        private static IEnumerable<MonoBehaviour> Updated()
        {
            return MonoBehaviour.live.ToArray().Where(b => b && b.isActiveAndEnabled);
        }

        private static void Call(string message)
        {
            foreach (MonoBehaviour behaviour in Updated())
            {
                if (behaviour.started && behaviour && behaviour.isActiveAndEnabled)
                    behaviour.CallMessage(message);
            }
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Ready(phase))
                    coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            if (!coroutine.done)
                coroutines.Add(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.owner == (object)owner).ToArray())
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!pendingDestroys.Any(p => ReferenceEquals(p.target, target)))
                pendingDestroys.Add((target, Time.time + delay));
        }

        /// <summary>
        /// Destroys every object at once and starts time again from zero, for a fresh world.
        /// </summary>
        public static void ResetWorld()
        {
            foreach (GameObject gameObject in GameObject.all.Where(g => g.transform.parent == null).ToArray())
                Object.DestroyImmediate(gameObject);
            coroutines.Clear();
            pendingDestroys.Clear();
            Physics2D.Reset();
            PlayerPrefs.DeleteAll();
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
        }
    }
}
