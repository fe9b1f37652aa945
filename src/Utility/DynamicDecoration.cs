/*
 * A limb decoration whose object is shown or hidden on every physics step. Init supplies the limb
 * and the object. FixedUpdate then reads the limb's state and removes the component once the
 * object is gone. ChangeColor tints the sprite and the light when they are set.
 */
using UnityEngine;

namespace Utility
{
    public class DynamicDecoration : AbstractDecor
    {
        private LimbBehaviour limb;
        [SkipSerialisation]
        public GameObject _obj;
        public bool IsinAltMod = false;
        public float BurnHold = 0.5f;
        public float AcidHold = 0.4f;
        public bool IsActive = true;
        public bool shouldBeDirty = true;
        public LightSprite Lsprite;
        public SpriteRenderer sprrend;
        public void Init(LimbBehaviour Fromlimb, GameObject obj, bool isinAltMod = false)
        {
            limb = Fromlimb;
            _obj = obj;
            IsinAltMod = isinAltMod;
        }

        public void ChangeColor(Color color)
        {
            if(sprrend != null)
            {
                sprrend.color = color;
            }
            if(Lsprite != null)
            {
                // The light always gets alpha 1, so a color with alpha 0.3 still lights at full
                // opacity.
                Lsprite.Color = new Color(color.r, color.g, color.b, 1);
            }
        }

        private void FixedUpdate()
        {
            if(_obj != null)
            {
                // Inactive hides the object. Alt mode hides it once acid reaches AcidHold or burn
                // reaches BurnHold, so burn 0.6 against 0.5 hides it. Otherwise it is visible only
                // while the limb counts as alive.
                if (!IsActive)
                    _obj.SetActive(false);
                else if (IsinAltMod)
                    _obj.SetActive(!((limb.SkinMaterialHandler.AcidProgress >= AcidHold || limb.PhysicalBehaviour.BurnProgress >= BurnHold)));
                else
                    _obj.SetActive(limb.IsConsideredAlive);
            }
            else
            {
                Destroy(this);
            }
        }
    }
}
