/*
 * Makes this object lodge in physical objects it hits hard enough along one of its sharp axes, by
 * joining the two bodies with a slider joint. OnCollisionEnter2D takes the first valid contact and
 * hands it to HandleStabbing, which runs a chain of early-return checks. When every check passes,
 * HandleStabbing sends Stabbed and Lodged messages, and DoStab builds the joint and records the
 * penetration on both objects. Dislodged calls SetCollideWith with false, the reverse of the true
 * passed in DoStab. physicalBehaviour is assigned in Start and is used by every later step.
 */
using Utility;
using UnityEngine;
using ToolsAndWeapons;

namespace MELDETIX.Tools
{
    public class StabSimulator : MonoBehaviour, Messages.IDislodged, Messages.ILodged
    {
        /// <summary>
        /// Thresholds for the axis test in HandleStabbing. Entry 0 bounds the approach-direction
        /// dot and entry 1 bounds the contact-normal dot, so the array needs at least two entries.
        /// </summary>
        public float[] Deviations = new float[] { -0.92f, -0.3f };
        [SkipSerialisation]
        public PhysicalBehaviour physicalBehaviour;
        /// <summary>
        /// Allows stabbing even when Properties.Sharp is false.
        /// </summary>
        public bool UsingFakeSharp = false;
        /// <summary>
        /// When true, the first entry of SharpAxes is taken with no dot tests.
        /// </summary>
        public bool IgnoreDots = false;

        [SkipSerialisation]
        public bool Loging = false;

        public void Start()
        {
            physicalBehaviour = gameObject.GetComponent<PhysicalBehaviour>();
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            if (gameObject.isStatic)
            {
                return;
            }
            // GetContacts writes at most 8 contacts and returns how many it wrote, so any further
            // contacts are dropped.
            ContactPoint2D[] contacts = new ContactPoint2D[8];
            int contactCount = collision.GetContacts(contacts);
            var contact = Utils.GetFirstValidContact(contacts, contactCount);
            HandleStabbing(collision, contact);
        }
        private void HandleStabbing(Collision2D collision, ContactPoint2D contact)
        {
            // Skips the stab when the object is not sharp and not faking it, or when it already
            // holds MaximumStabVictims penetrations.
            if ((physicalBehaviour.Properties.Sharp == false && this.UsingFakeSharp == false)
                || physicalBehaviour.penetrations.Count >= physicalBehaviour.MaximumStabVictims)
            {
                return;
            }
            bool isVictimPhysicalObject = Global.main.PhysicalObjectsInWorldByTransform.TryGetValue(
                    collision.transform, out PhysicalBehaviour victim);
            if (!isVictimPhysicalObject)
            {
                return;
            }
            // A victim with softness at or below 0.01 counts as too hard, unless the stabber
            // ignores stab resistance.
            if (victim.Properties.Softness <= 0.01f && physicalBehaviour.Properties.IgnoreStabResistance == false)
            {
              return;
            }

            // When both sides ignore stab resistance, no stab happens.
            if (victim.Properties.IgnoreStabResistance && physicalBehaviour.Properties.IgnoreStabResistance == true)
            {
               return;
            }
            // MapRange receives the square root of the victim's softness, or 1 when resistance is
            // ignored. For example, a softness of 0.25 passes 0.5.
            float requiredForce = Utils.MapRange(0.01f, 1f, 20f, 1.25f, physicalBehaviour.Properties.IgnoreStabResistance ? 1f : Mathf.Sqrt(victim.Properties.Softness));
            // Relative speed is divided by the multiplier before the comparison, so a speed of 10
            // with a multiplier of 2 is tested as 5.
            if (collision.relativeVelocity.magnitude / physicalBehaviour.Properties.SharpForceThresholdMultiplier < requiredForce)
            {
                return;
            }
            // Calls the non-public IsPointNearLooseSharpEnd by name through the reflection helper.
            if (!Utility.UtilityMethods.InvokeMethodRef<bool>(physicalBehaviour, "IsPointNearLooseSharpEnd", contact.point))
            {
                return;
            }
            Vector2 velocityNormalized = collision.relativeVelocity.normalized;
        

            // Rejects hits where the contact normal and the approach direction have a dot product
            // below -0.98.
            if (Vector2.Dot(contact.normal, velocityNormalized) < -0.98f)
            {               
                return;
            }

            PhysicalBehaviour.Penetration penetration = new PhysicalBehaviour.Penetration
            {
                Stabber = physicalBehaviour,
            };
            bool success = false;

            SharpAxis axis = default(SharpAxis);
            
            foreach (var sharpAxis in physicalBehaviour.Properties.SharpAxes)
            {
                if (IgnoreDots)
                {
                    axis = sharpAxis;
                    penetration.Axis = axis;
                    success = true;
                    break;
                }
                // TransformVector turns the local axis into world space, scale included.
                // Vector2.Dot then drops the z component.
                Vector3 sharpAxisTransformed = transform.TransformVector(sharpAxis.Axis);
                float velocityDot = Vector2.Dot(velocityNormalized, sharpAxisTransformed);
                float normalDot = Vector2.Dot(contact.normal, sharpAxisTransformed);
				if (Loging) {
					Debug.Log("DOT0: " +  velocityDot.ToString());
					Debug.Log("DOT1: " +  normalDot.ToString());
				}
				
				// The first axis passing both thresholds wins, so the order of SharpAxes matters.
				if (velocityDot < Deviations[0] &&  normalDot < Deviations[1]){
					axis = sharpAxis;
					penetration.Axis = axis;
					success = true;
					break;
				}
            }
            if (!success)
            {
                return;
            }
            if (!penetration.Active)
            {
                penetration.Active = true;
                penetration.Duration = 0f;
                // Both bodies get the velocity stored in their previousVelocity field, the victim
                // only if it is Dynamic.
                Vector2 previousVelocity = Utility.UtilityMethods.GetField<PhysicalBehaviour, Vector2>(physicalBehaviour, "previousVelocity");
                physicalBehaviour.rigidbody.velocity = previousVelocity;
                if (victim.rigidbody.bodyType == RigidbodyType2D.Dynamic)
                {
                    victim.rigidbody.velocity = Utility.UtilityMethods.GetField<PhysicalBehaviour, Vector2>(victim, "previousVelocity");
                }
                Vector2 hitPoint = contact.point;
                // The hit point is snapped onto the victim's collider and later stored in the
                // victim's local space, so the anchor moves with the victim.
                hitPoint = collision.collider.ClosestPoint(hitPoint);
                Stabbing stabbing = new Stabbing(physicalBehaviour, victim, contact.normal, hitPoint);
                // Both messages go out before DoStab creates the joint.
                victim.SendMessage("Stabbed", stabbing, SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("Lodged", stabbing, SendMessageOptions.DontRequireReceiver);
                penetration.CurrentConnectedAnchor = victim.transform.InverseTransformPoint(hitPoint);
                DoStab(victim, axis, penetration);
            }

        }
        private void DoStab(PhysicalBehaviour other, SharpAxis incomingSharpAxis, PhysicalBehaviour.Penetration penetration)
        {
            penetration.Active = true;
            penetration.Victim = other;
            penetration.Victim.stabWoundCount++;
            penetration.Victim.beingStabbedBy.Add(physicalBehaviour);
            penetration.Victim.victimPenetrations.Add(penetration);
            // The joint sits on the stabber at its own origin and connects to the victim's
            // rigidbody at the stored anchor.
            SliderJoint2D sliderJoint2D = gameObject.AddComponent<SliderJoint2D>();
            sliderJoint2D.autoConfigureConnectedAnchor = false;
            sliderJoint2D.autoConfigureAngle = false;
            sliderJoint2D.anchor = Vector2.zero;
            sliderJoint2D.breakForce = 9999999f;
            sliderJoint2D.breakTorque = 9999999f;
            sliderJoint2D.connectedAnchor = penetration.CurrentConnectedAnchor;
            sliderJoint2D.connectedBody = other.rigidbody;
            sliderJoint2D.enableCollision = false;
            sliderJoint2D.useMotor = false;
            // The sign of the root's x scale flips the reference axis. The angle is signed, from
            // -180 to 180, so an axis below the reference keeps its direction.
            sliderJoint2D.angle = Vector2.SignedAngle(new Vector2(transform.root.localScale.x, 0f), incomingSharpAxis.Axis);
            // The limits bound how far the stabber can slide along the chosen axis.
            sliderJoint2D.useLimits = true;
            sliderJoint2D.limits = new JointTranslationLimits2D
            {
                min = incomingSharpAxis.LowerLimit,
                max = incomingSharpAxis.UpperLimit
            };
            penetration.Joint = sliderJoint2D;
            ToolsMethod.SetCollideWith(gameObject, other.transform.root.GetComponentsInChildren<Collider2D>(), true);
            // HandleStabbing compares this list's size against MaximumStabVictims.
            physicalBehaviour.penetrations.Add(penetration);
        }
        
        public void Dislodged(PhysicalBehaviour.Penetration penetration)
        {
            ToolsMethod.SetCollideWith(penetration.Stabber.gameObject, penetration.Victim.transform.root.GetComponentsInChildren<Collider2D>(), false);
        }

        /// <summary>
        /// Receives the Lodged message that HandleStabbing sends to this same object, and does
        /// nothing with it.
        /// </summary>
        public void Lodged(Stabbing stabbing)
        {
        }
    }
}
