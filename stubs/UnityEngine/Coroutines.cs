// Stand-in of Unity's coroutines and yield instructions for running the mod library without Unity.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Derives straight from YieldInstruction here, while Unity's WaitForSecondsRealtime is a
    /// CustomYieldInstruction, an IEnumerator whose keepWaiting the coroutine polls each frame.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>
    /// One running routine: a stack of enumerators (nested routines on top) and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool realtime;
        internal bool atEndOfFrame;
        internal bool atFixedUpdate;
        internal Coroutine awaited;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            Step();
        }

        internal bool Ready(Frames.Phase phase)
        {
            if (done)
                return false;
            if (awaited != null)
                return awaited.done;
            if (atEndOfFrame)
                return phase == Frames.Phase.EndOfFrame;
            if (atFixedUpdate)
                return phase == Frames.Phase.Fixed;
            if (phase != Frames.Phase.Update)
                return false;
            return Time.frameCount >= resumeFrame && (realtime ? Time.realtimeSinceStartup : Time.time) >= resumeAt;
        }

        /// <summary>
        /// Moves the routine on to its next yield and records what it waits for.
        /// </summary>
        internal void Step()
        {
            awaited = null;
            atEndOfFrame = atFixedUpdate = realtime = false;
            resumeAt = 0f;
            resumeFrame = Time.frameCount + 1;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                    stack.Clear();
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        resumeAt = Time.time + wait.seconds;
                        break;
                    case WaitForSecondsRealtime wait:
                        realtime = true;
                        resumeAt = Time.realtimeSinceStartup + wait.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        atEndOfFrame = true;
                        break;
                    case WaitForFixedUpdate _:
                        atFixedUpdate = true;
                        break;
                    case Coroutine other:
                        awaited = other;
                        break;
                    default:
                        break;
                }
                return;
            }
            done = true;
        }
    }
}
