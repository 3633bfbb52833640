// Stand-in for Unity's CharacterController and CollisionFlags: an upright capsule collider that Move shifts by the given motion and lifts onto a step no higher than stepOffset, with no dynamics.
using System;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 HalfSize(Vector3 scale) { return CapsuleHalf(radius, height, 1, scale); }

        // Moves the whole motion, then climbs onto the ground it ran the feet into, if that is no higher than stepOffset above
        // them (a step, a slope); grounded while it is not moving up.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            transform.position += motion;
            Vector3 feet = transform.position + center + Vector3.down * (height * 0.5f);
            float climb = 0f;
            foreach (RaycastHit hit in Physics.RaycastAll(feet + Vector3.up * stepOffset, Vector3.down, stepOffset, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                if (!hit.collider.transform.IsChildOf(transform)) climb = Mathf.Max(climb, hit.point.y - feet.y);
            transform.position += Vector3.up * climb;
            isGrounded = motion.y <= 0f;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }
}
