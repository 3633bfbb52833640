// Stand-in for Unity's Rigidbody: the body's settings and velocity kept as plain state, no dynamics.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public bool freezeRotation { get; set; }
    }
}
