/*
 * Makes obj trail this transform, running in LateUpdate after other updates have moved it.
 * Position is eased with SmoothDamp and, when UseRotation is set, the z angle is eased too. The
 * component removes itself once obj is gone.
 */
using UnityEngine;

namespace Utility
{
    public class SmoothMoveObject : MonoBehaviour
    {
        public GameObject obj;
        private Vector3 _vel = Vector3.zero;
        public float smooth = 0.35f;
        public float RotateSmooth = 0.25f;
        private float _rotvel;
        public Vector3 offset;
        public bool UseRotation;
        public float RotateOffset;
        public float RotateSpeed = 3;
        public bool ShouldUseRotateOffset = false;
        public bool AltPosMode = false;
        public float AltPosMult = 0.3f;
        public float alrHeihtmult = 0.3f;

        void LateUpdate()
        {
            if (obj == null)
            {
                Destroy(this);
                return;
            }
            if (!AltPosMode)
            {
                // The offset is scaled by the root's x scale, so a root flipped to -1 mirrors it;
                // (0.2, 0, 0) then lands 0.2 to the left.
                obj.transform.position = Vector3.SmoothDamp(obj.transform.position, (transform.position + offset * transform.root.localScale.x), ref _vel, smooth);
            }
            else
            {
                // Alt mode raises the target along local up by alrHeihtmult and adds the offset
                // unscaled, so the target does not mirror with the root.
                obj.transform.position = Vector3.SmoothDamp(obj.transform.position, (transform.position + transform.up * alrHeihtmult + offset), ref _vel, smooth);
            }
            if (!UseRotation) return;
            var parentrot = transform.eulerAngles.z;
            if (ShouldUseRotateOffset)
            {
                // The angle offset flips with the root too: 30 becomes -30 at scale -1.
                parentrot += RotateOffset * transform.root.localScale.x;
            }
            // SmoothDampAngle takes the short way around, easing 350 to 10 through 0 and not
            // through 180.
            var angle = Mathf.SmoothDampAngle(obj.transform.eulerAngles.z, parentrot, ref _rotvel, RotateSmooth);
            obj.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }
}
