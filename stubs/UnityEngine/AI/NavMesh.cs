// Stand-in for Unity's NavMesh and NavMeshHit: every point counts as on the mesh, so sampling answers the point itself.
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
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }
}
