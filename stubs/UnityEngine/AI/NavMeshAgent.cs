// Stand-in for Unity's NavMeshAgent: walks its transform straight toward the destination at its speed each frame, keeping it and its destination on the nav mesh below or above them.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        bool m_HasPath, m_Stopped;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool hasPath { get { return m_HasPath; } }
        public Vector3 destination { get { return m_HasPath ? m_Destination : transform.position; } set { SetDestination(value); } }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = NavMesh.SamplePosition(target, out NavMeshHit ground, height, NavMesh.AllAreas) ? ground.position : target;
            m_HasPath = true;
            return true;
        }

        public void Stop() { m_Stopped = true; }
        public void Resume() { m_Stopped = false; }

        // Called by the engine each frame, as Unity moves its agents.
        void Update()
        {
            if (!m_HasPath || m_Stopped) return;
            Vector3 to = m_Destination - transform.position;
            float distance = to.magnitude;
            if (distance <= 1e-4f) { m_HasPath = false; return; }
            if (distance <= stoppingDistance) return;
            float step = System.Math.Min(speed * Time.deltaTime, distance);
            transform.position += to / distance * step;
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit ground, height, NavMesh.AllAreas)) transform.position = ground.position;
            var flat = new Vector3(to.x, 0f, to.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
