/*
 * Awake tags the object "NoClear" and moves it to the "Bounds" layer. Every LateUpdate finds the
 * MapLoaderBehaviour and switches its first child off whenever that child is active.
 */
using UnityEngine;

namespace Utility
{
    public class SnowDisabler : MonoBehaviour
    {
        public void Awake()
        {
            gameObject.tag = "NoClear";
            gameObject.layer = LayerMask.NameToLayer("Bounds");
        }
        void LateUpdate()
        {
            // The search repeats each frame, so a child switched back on elsewhere is hidden again
            // by the end of the frame.
            var weather = FindObjectOfType<MapLoaderBehaviour>().gameObject.transform.GetChild(0).gameObject;
            if (weather != null)
            {
                if (weather.activeInHierarchy)
                {
                    weather.SetActive(false);
                }
            }
        }
    }
}
