/*
 * Enumerates fourteen limb identifiers, from head to lower arm, with implicit values 0 to 13 in
 * declaration order; reordering the members changes those numbers.
 */
namespace Utility
{
    public enum LimbIdFromName
    {
        #region Fields

        Head,
        UpperBody,
        MiddleBody,
        LowerBody,
        UpperLegFront,
        LowerLegFront,
        FootFront,
        UpperLeg,
        LowerLeg,
        Foot,
        UpperArmFront,
        LowerArmFront,
        UpperArm,
        LowerArm

        #endregion
    }
}
