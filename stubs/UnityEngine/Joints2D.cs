// Stand-in of Unity's 2D joints (Joint2D, AnchoredJoint2D, HingeJoint2D, FrictionJoint2D, SliderJoint2D) for running the mod library without Unity: they hold their values, nothing is solved.
namespace UnityEngine
{
    public struct JointAngleLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct JointTranslationLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    public class AnchoredJoint2D : Joint2D
    {
        private Vector2 connectedAnchorField;
        private bool autoConfigure = true;

        public Vector2 anchor { get; set; }

        /// <summary>
        /// While auto-configured it is the anchor's world point, in the connected body's space
        /// (in world space without a connected body).
        /// </summary>
        public Vector2 connectedAnchor
        {
            get => autoConfigure ? AutoConnectedAnchor() : connectedAnchorField;
            set => connectedAnchorField = value;
        }

        /// <summary>
        /// Switching it off keeps the connected anchor last computed.
        /// </summary>
        public bool autoConfigureConnectedAnchor
        {
            get => autoConfigure;
            set
            {
                if (autoConfigure && !value)
                {
                    connectedAnchorField = AutoConnectedAnchor();
                }
                autoConfigure = value;
            }
        }

        private Vector2 AutoConnectedAnchor()
        {
            Vector3 world = transform.TransformPoint(anchor);
            return connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(world) : (Vector2)world;
        }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
        public bool useLimits { get; set; }
        public JointAngleLimits2D limits { get; set; }
    }

    public class FrictionJoint2D : AnchoredJoint2D
    {
        public float maxForce { get; set; }
        public float maxTorque { get; set; }
    }

    public class SliderJoint2D : AnchoredJoint2D
    {
        public float angle { get; set; }
        public bool autoConfigureAngle { get; set; } = true;
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
        public bool useLimits { get; set; }
        public JointTranslationLimits2D limits { get; set; }
    }
}
