// Stand-in for Unity's navigation (UnityEngine.AI): there is no baked navigation mesh, so every point is on it and
// every path is the straight line between its ends. NavMeshAgent walks that line toward its destination at its
// speed, once a frame.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The nearest point on the mesh: the point asked.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance and areaMask are ignored and the call always succeeds, whereas Unity
            // fails when no mesh point lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        // No mesh edge lies between the two points: no hit, and hit.position is the target.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition };
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        [System.NonSerialized] Vector3 m_Destination;
        [System.NonSerialized] bool m_HasPath;
        [System.NonSerialized] Vector3 m_Velocity;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;

        /// <summary>
        /// pathPending is always false and pathStatus always complete here, where Unity computes
        /// paths over frames and can report partial or invalid ones.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath => m_HasPath;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public Vector3 velocity => m_Velocity;

        public Vector3 destination
        {
            get => m_HasPath ? m_Destination : transform.position;
            set => SetDestination(value);
        }

        public float remainingDistance => m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        // Moves by the offset given, path or not.
        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            return true;
        }

        void Update()
        {
            float deltaTime = Time.deltaTime;
            if (!m_HasPath || isStopped || deltaTime <= 0f)
            {
                m_Velocity = Vector3.zero;
                return;
            }

            Vector3 toTarget = m_Destination - transform.position;
            float distance = toTarget.magnitude;
            if (distance <= stoppingDistance || distance < 1e-4f)
            {
                m_Velocity = Vector3.zero;
                return;
            }

            // Full speed is reached at once, with no acceleration as Unity's agent has; the step
            // halts stoppingDistance short of the destination, e.g. speed 3.5 at deltaTime 0.02
            // gives 0.07, cut to 0.05 when 0.05 remains and stoppingDistance is 0.
            float step = Mathf.Min(speed * deltaTime, distance - stoppingDistance);
            Vector3 move = toTarget / distance * step;
            m_Velocity = move / deltaTime;
            transform.position += move;

            if (updateRotation)
            {
                Vector3 flat = new Vector3(m_Velocity.x, 0f, m_Velocity.z);
                if (flat.sqrMagnitude > 1e-8f)
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * deltaTime);
            }
        }
    }
}
