/*
 * Lets a limb react to nearby objects by name. Once a second it scans a five-unit circle, and for
 * each collider on another root whose root name is a key in ReactionsDic and whose entry has not
 * fired yet, it plays that entry's lines. The static UtilityMethods.CanSay acts as a global lock,
 * so only one reaction speaks at a time, and OnDestroy frees it if this speaker held it.
 * ReactionData holds the lines, the delay between them, an end callback and the fired flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


namespace Utility
{
    public class ReactionToSomething : MonoBehaviour
    {
        PhysicalBehaviour physicalBehaviour;
        LimbBehaviour lmb;
        bool saying = false;
        /// <summary>
        /// Keys are root GameObject names. An entry's Triggered flag is set when it plays and is
        /// never cleared here, so each reaction fires once.
        /// </summary>
        public Dictionary<string, ReactionData> ReactionsDic = new Dictionary<string, ReactionData>();
        /// <summary>
        /// Shared by every instance. When it is null, lines appear as notifications without sound.
        /// </summary>
        public static AudioClip lineclip;
        void Awake()
        {
            lmb = gameObject.GetComponent<LimbBehaviour>();
            physicalBehaviour = gameObject.GetComponent<PhysicalBehaviour>();
            StartCoroutine(Scan());
        }
        private IEnumerator Scan()
        {
            var wait = new WaitForSeconds(1);
            while (true)
            {
                yield return wait;
                // The radius is in world units. This object's own colliders are excluded by the
                // root comparison below.
                foreach (var collider in Physics2D.OverlapCircleAll(transform.position, 5))
                {
                    if (collider != null)
                        if (collider.transform.root != transform.root)
                            if (UtilityMethods.CanSay)
                                if (ReactionsDic.ContainsKey(collider.gameObject.transform.root.name) &&
                                    !ReactionsDic[collider.gameObject.transform.root.name].Triggered)
                                {
                                    // Dead speakers stay silent and dead people are ignored.
                                    // Targets without a PersonBehaviour always qualify.
                                    if (lmb != null)
                                        if (!lmb.IsConsideredAlive)
                                            continue;
                                    if (collider.transform.root.GetComponent<PersonBehaviour>() != null)
                                        if (!collider.transform.root.GetComponent<PersonBehaviour>().IsAlive())
                                            continue;
                                    // StartCoroutine runs SayLines up to its first yield at once,
                                    // so CanSay is already false for the remaining colliders in
                                    // this pass.
                                    StartCoroutine(SayLines(ReactionsDic[collider.gameObject.transform.root.name], collider.gameObject.transform.root.gameObject));
                                }
                }
            }
        }
        void OnDestroy()
        {
            // Frees the lock only when this instance was the one speaking.
            if (!UtilityMethods.CanSay && saying)
            {
                UtilityMethods.CanSay = true;
            }
        }
        private IEnumerator SayLines(ReactionData reactionData, GameObject obj)
        {
            UtilityMethods.CanSay = false;
            saying = true;
            reactionData.Triggered = true;
            foreach (string item in reactionData.Lines)
            {
                ModAPI.Notify(item);
                // The audio source is enabled before each line, which is then played at volume
                // 2.5.
                physicalBehaviour.MainAudioSource.enabled = true;
                if(lineclip != null)
                    physicalBehaviour.MainAudioSource.PlayOneShot(lineclip, 2.5f);
                // The wait follows every line, including the last, so three lines at delay 2 call
                // OnEnd after about 6 seconds.
                yield return new WaitForSeconds(reactionData.delay);
            }
            reactionData.OnEnd?.Invoke(obj);
            UtilityMethods.CanSay = true;
            saying = false;
        }
    }
    public class ReactionData
    {
        public List<string> Lines = new List<string>();
        public System.Action<GameObject> OnEnd;
        public float delay = 2;
        public bool Triggered = false;
    }
}
