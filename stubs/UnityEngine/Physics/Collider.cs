// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: volumes whose world bounds answer the physics queries and trigger messages.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // World axis-aligned box around the shape, turned and scaled with the transform.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale, h = HalfSize(new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(t.TransformPoint(LocalCenter), TurnedHalf(t.rotation, h) * 2f);
            }
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 HalfSize(Vector3 scale) { return Vector3.zero; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        // Half size of the axis-aligned box around a box of half size h turned by r.
        internal static Vector3 TurnedHalf(Quaternion r, Vector3 h) { return Abs(r * Vector3.right) * h.x + Abs(r * Vector3.up) * h.y + Abs(r * Vector3.forward) * h.z; }

        internal static Vector3 CapsuleHalf(float radius, float height, int direction, Vector3 scale)
        {
            float r = 0f;
            for (int i = 0; i < 3; i++) if (i != direction) r = Math.Max(r, radius * scale[i]);
            var h = new Vector3(r, r, r);
            h[direction] = Math.Max(height * scale[direction] * 0.5f, r);
            return h;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 HalfSize(Vector3 scale) { return Vector3.Scale(size, scale) * 0.5f; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 HalfSize(Vector3 scale) { return Vector3.one * (radius * Math.Max(scale.x, Math.Max(scale.y, scale.z))); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z
        public int direction { get; set; } = 1;

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 HalfSize(Vector3 scale) { return CapsuleHalf(radius, height, direction, scale); }
    }

    // No mesh data here: the shape is a unit cube, as Unity's default cube mesh.
    public class MeshCollider : Collider
    {
        internal override Vector3 HalfSize(Vector3 scale) { return scale * 0.5f; }
    }
}
