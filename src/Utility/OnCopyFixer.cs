using UnityEngine;

namespace Utility
{
    public class OnCopyFixer : MonoBehaviour
    {
        /// <summary>
        /// Each disable destroys this instance, then makes sure the object still carries an
        /// OnCopyFixer.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                Destroy(this);
            }
            catch { }
            // Destroy is deferred, so this instance is still found: a new one is added.
            gameObject.AddComponent<OnCopyFixer>();
        }
    }
}
