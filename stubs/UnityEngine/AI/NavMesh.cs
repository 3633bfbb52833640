// Stand-in for Unity's NavMesh and NavMeshHit: the walkable surface is the top of the colliders tagged "Terrain"; sampling answers the point of it
// straight above or below the given point, within the distance.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            foreach (RaycastHit ground in Physics.RaycastAll(sourcePosition + Vector3.up * maxDistance, Vector3.down, 2f * maxDistance, -1, QueryTriggerInteraction.Ignore))
                if (ground.collider.CompareTag("Terrain") && (!hit.hit || Mathf.Abs(ground.point.y - sourcePosition.y) < Mathf.Abs(hit.position.y - sourcePosition.y)))
                    hit = new NavMeshHit { position = ground.point, hit = true };
            return hit.hit;
        }
    }
}
