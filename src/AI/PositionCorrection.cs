using System.Collections.Generic;
using GameItems;
using UnityEngine;
using UnityEngine.AI;

namespace AI
{
    /// <summary>
    /// Keeps an animal's model (RotationChild) on the ground under its agent: each frame the model
    /// is set on the nearest ground collider (one tagged with a VisibleTags tag) and tilted to its
    /// normal, facing the way the root faces. TransferredChildOffset is how far the model has been
    /// moved from its place under the root.
    /// VisibleTags and IgnoredObjects also tell SmartAI what is not an obstacle in its way.
    /// </summary>
    public class PositionCorrection : MonoBehaviour
    {
        public List<string> VisibleTags = new List<string> { "Terrain" };
        public List<DamageType> IgnoredObjects = new List<DamageType>();
        public Transform RotationChild;
        /// Ground is looked for this far above and below the root, times Scale.
        public float RayHeight = 2f;
        public float AlignSpeed = 5f;

        private Vector3 _childLocalPosition;

        public NavMeshAgent NavMeshAg { get; private set; }
        public float Scale { get; set; } = 1f;
        public Vector3 TransferredChildOffset { get; private set; }

        private void Awake()
        {
            NavMeshAg = GetComponent<NavMeshAgent>();
            if (RotationChild != null)
            {
                _childLocalPosition = RotationChild.localPosition;
            }
        }

        private void LateUpdate()
        {
            if (RotationChild == null)
            {
                return;
            }
            Vector3 basePosition = transform.TransformPoint(_childLocalPosition);
            Vector3 position = basePosition;
            Vector3 normal = Vector3.up;
            float height = RayHeight * Scale;
            float nearest = float.MaxValue;
            foreach (RaycastHit hit in Physics.RaycastAll(basePosition + Vector3.up * height, Vector3.down, height * 2f, -1, QueryTriggerInteraction.Ignore))
            {
                float distance = basePosition.y + height - hit.point.y;
                if (VisibleTags.Contains(hit.collider.tag) && distance < nearest)
                {
                    nearest = distance;
                    position = hit.point;
                    normal = hit.normal;
                }
            }
            RotationChild.position = position;

            // Forward laid onto the ground plane.
            Vector3 forward = transform.forward - normal * Vector3.Dot(transform.forward, normal);
            Quaternion target = Quaternion.LookRotation(forward, normal);
            RotationChild.rotation = Quaternion.Slerp(RotationChild.rotation, target, AlignSpeed * Time.deltaTime);

            TransferredChildOffset = position - basePosition;
        }
    }
}
