/*
 * Surrounds a sprite with translucent copies that shake sideways to suggest vibration. Start
 * creates amount child objects, each copying the sprite, sorting and colour of this object's
 * SpriteRenderer, with alpha scaled. Update slides the copies along local x on sine waves and
 * refreshes their colour, and OnDestroy removes them. The object must carry a SpriteRenderer
 * before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELDETIX.Tools
{
    public class ObjectVibration : MonoBehaviour
    {
        public float speed = 170;
        public float vibrdist = 0.06f;
        public float alpha = 0.5f;
        public int amount = 4;
        List<GameObject> vibr = new List<GameObject>();
        /// <summary>
        /// sr ends up pointing at the last copy made, while renderer is this object's own
        /// SpriteRenderer, which Update reads for colour.
        /// </summary>
        SpriteRenderer sr, renderer;

        public bool CopyColor = true;

        void Start()
        {
            for (int i = 0; i < amount; i++)
            {
                GameObject g = new GameObject("VibrObj");
                g.AddComponent<Optout>();
                g.transform.SetParent(this.transform);
                g.transform.localScale = Vector3.one;
                g.transform.localPosition = Vector3.zero;
                g.transform.localRotation = Quaternion.identity;
                sr = g.AddComponent<SpriteRenderer>();
                renderer = this.GetComponent<SpriteRenderer>();
                sr.sprite = renderer.sprite;
                // One step lower in sort order, so the copies draw behind the original.
                sr.sortingOrder = renderer.sortingOrder - 1;
                sr.sortingLayerName = renderer.sortingLayerName;
                if (CopyColor)
                {
                    sr.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, renderer.color.a * alpha);
                }
                else
                {
                    sr.color = new Color(1f, 1f, 1f, alpha);
                }

                vibr.Add(g);
            }

        }

        private void OnDestroy()
        {
            foreach(GameObject obj in vibr)
            {
                Destroy(obj);
            }
        }

        public void Update()
        {
            // Every copy follows the object's colour.
            if (CopyColor)
            { foreach (GameObject g in vibr) g.GetComponent<SpriteRenderer>().color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, renderer.color.a * alpha); }

            for (int i = 0; i < vibr.Count; i++)
            {
                if (i % 2 == 0)
                {

                    // Even copies share one frequency with a phase of i × 10, and offsets stay
                    // within ±vibrdist.
                    vibr[i].gameObject.transform.localPosition = new Vector3(Mathf.Sin(Time.time * speed + i * 10) * vibrdist, 0);
                }
                else
                {

                    // Odd copies each get their own frequency, speed + i × 10, with the sign
                    // flipped: copy 1 at the default speed swings at 180 radians per second.
                    vibr[i].gameObject.transform.localPosition = new Vector3(Mathf.Sin(Time.time * (speed + (i * 10)) * -1f) * vibrdist, 0);
                }

            }
        }
    }
}
