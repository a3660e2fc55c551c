/*
 * Defines the chase hooks with empty defaults, plus a pursuer that aims the NavMeshAgent at where
 * the target is predicted to be. OnFixedUpdate estimates the target's flat velocity, smooths it
 * and projects a future point. OnUpdate snaps that point to the NavMesh and heads there; when only
 * a partial path exists, it heads instead to where a straight NavMesh ray is blocked. Without
 * OnFixedUpdate calls, the goal stays where OnEnter left it.
 */
using UnityEngine;
using UnityEngine.AI;

public class ChasePattern : EnemyPattern
{
    public virtual void SetTarget(Transform target)
    { }

    public virtual void OnFixedUpdate()
    { }

    /// <summary>
    /// Patterns that do not track distance report 0.
    /// </summary>
    public virtual float GetDistanceFactor()
    {
        return 0;
    }
}

public class ChasePatternSeekPlayer : ChasePattern
{
    [SerializeField]
    private float predictionFactor = 25;
    [SerializeField]
    private float predictionVariation = 8;
    [SerializeField]
    private Vector2 smoothTimeVariation = new Vector2(0.5f,1);
    [SerializeField]
    private bool debug;

    private Transform target;
    private Vector3 targetLastPos;
    private Vector3 targetFuturePos;
    private NavMeshPath path;
    private float smoothTime;
    private Vector3 smoothVel;
    private Vector3 refVel;

    void Start()
    {
        target = GameObject.FindGameObjectWithTag("Player").transform;
        path = new NavMeshPath();
        // Each instance gets its own factor, spread by ±predictionVariation/2; with 25 and 8, it
        // falls between 21 and 29.
        predictionFactor += (Random.value - 0.5f) * predictionVariation;
        smoothTime = Utils.GetRandomInXYRange(smoothTimeVariation);
    }

    public override void SetTarget(Transform _target)
    {
        target = _target;
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        // Resetting both positions keeps a stale position from an earlier chase out of the first
        // velocity estimate.
        targetLastPos = target.position;
        targetFuturePos = target.position;
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        
    }

    public override void OnUpdate()
    {
        NavMeshHit nmHit;
        // The code goes on only if a NavMesh point lies within 2 units of the prediction;
        // otherwise the previous destination stands.
        if (NavMesh.SamplePosition(targetFuturePos, out nmHit, 2, NavMesh.AllAreas))
        {
            NavMeshHit hit;
            // NavMesh.Raycast returns true when the ray is blocked, so this branch needs a path
            // that was computed but is incomplete and a blocked straight line; the agent then goes
            // to the blocking point.
            if (NavMesh.CalculatePath(transform.position, nmHit.position, NavMesh.AllAreas, path) && path.status != NavMeshPathStatus.PathComplete 
            && NavMesh.Raycast(transform.position, nmHit.position, out hit, NavMesh.AllAreas))
            {
                agent.SetDestination(hit.position);
                Debug.DrawRay(hit.position, Vector3.up * 2, Color.red);
            }
            else
            {
                agent.SetDestination(nmHit.position);
                if (debug)
                {
                    Debug.DrawRay(nmHit.position, Vector3.up * 2, Color.red);
                }                
            }
        }        
    }

    public override void OnFixedUpdate()
    {
        Vector3 targetVel = (target.position - targetLastPos) / Time.deltaTime;
        targetVel.y = 0;

        smoothVel = Vector3.SmoothDamp(smoothVel, targetVel, ref refVel, smoothTime);
        // Example: a smoothed speed of 4, factor 25 and a timestep of 0.02 put the goal 4*25*0.02
        // = 2 units ahead of the target.
        targetFuturePos = target.position + smoothVel * (predictionFactor * Time.deltaTime);
        targetFuturePos.y = transform.position.y;
        targetLastPos = target.position;
    }

    private void OnDrawGizmos()
    {
        if (!debug) { return; }
        Color c = Color.red;
        c.a = 0.7f;
        Gizmos.color = c;
        Gizmos.DrawSphere(targetFuturePos, 0.25f);
    }
}
