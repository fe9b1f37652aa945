/*
 * Makes the first child wander like an eye. Every two seconds or so it picks a new local target up
 * to 0.1 from the origin and eases toward it with SmoothDamp over about 0.25 seconds.
 */
using UnityEngine;
using Utility;



namespace Utility
{
    public class EyeRandomizer : MonoBehaviour
    {
       public Transform eye;
        Vector3 rand;
        private Vector3 _vel = Vector3.zero;
        private float timer = 0;
        void Start()
        {
            eye = gameObject.transform.GetChild(0);
            // A unit direction scaled by a random 0–0.1 length. The Vector2 becomes a Vector3 with
            // z at 0.
            rand = Random.insideUnitCircle.normalized * Random.Range(0f, 0.1f);
        }
        void Update()
        {
            timer += Time.deltaTime;
            if (timer > 2)
            {
                timer = 0;
                rand = Random.insideUnitCircle.normalized * Random.Range(0f, 0.1f);
            }
            eye.transform.localPosition = Vector3.SmoothDamp(eye.transform.localPosition, rand, ref _vel, 0.25f);
        }
    }
}
