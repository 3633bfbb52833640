// Stand-in for Unity's CharacterController and CollisionFlags: an upright capsule collider that Move shifts by the given motion, with no dynamics.
using System;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isGrounded { get; private set; }

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 HalfSize(Vector3 scale) { return CapsuleHalf(radius, height, 1, scale); }

        // Moves the whole motion; grounded while it is not moving up.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            transform.position += motion;
            isGrounded = motion.y <= 0f;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }
}
