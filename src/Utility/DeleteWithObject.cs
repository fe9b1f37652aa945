/*
 * When this object is destroyed, every GameObject still listed in ToDestroy is destroyed with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    public class DeleteWithObject : MonoBehaviour
    {
        public List<GameObject> ToDestroy = new List<GameObject>();
        public void Refresh()
        {
            // Unity's bool conversion drops both null entries and objects that are already
            // destroyed.
            ToDestroy.RemoveAll(x => !x);
        }
        void OnDestroy()
        {
            Refresh();
            foreach (var go in ToDestroy)
            {
                Destroy(go);
            }
        }
    }
}
