/*
 * Keeps an enemy at range from its target. Each OnUpdate turns the target distance into a 0–1
 * factor that sets the NavMeshAgent speed and, outside a dead band, picks a destination: out to a
 * swaying ring at maxDistance when too close, or in to maxDistance + gapDistance when too far.
 * OnEnter saves and replaces the owner's patrolMinSight, hands rotation control away from the
 * agent and can start an attack coroutine. OnExit undoes all three using the values OnEnter saved,
 * so the two calls must pair. Start must run before OnEnter because it fetches the Animator and
 * the EnemyMachine.
 */
using System.Collections;
using UnityEngine;

public class ChaseArcherFleeAttack : ChasePattern
{
    [Header("•Flee Behaviour")]
    [SerializeField]
    private bool runBackwards = true;
    /// <summary>
    /// The factor is 0 at minDistance and 1 at maxDistance; the two must differ, because OnUpdate
    /// divides by their difference.
    /// </summary>
    public float maxDistance = 4;
    public float minDistance = 2;
    public float gapDistance = 2;
    [SerializeField]
    private float sineSpeed = 1;

    [Header("•Flee Speed")]
    [SerializeField]
    private float maxSpeed = 3;
    [SerializeField]
    private float minSpeed = 0.5f;

    [Header("•Attack during Chase State")]
    [SerializeField]
    private bool attackOnChase = false;
    [SerializeField]
    private Vector2 firstAttackDelay = new Vector2(1,1.5f);
    [SerializeField]
    private Vector2 attackInterval = new Vector2(4,6);

    [Header("•Debug")]
    public bool debug;
    [SerializeField]
    private bool fixedPosition;

    private Transform target;
    private Vector3 dest;
    private float distFactor;
    private Animator anim;
    private EnemyMachine owner;
    private float defaultSight;
    private float rdm;
    private Coroutine co;
    /// <summary>
    /// True once the unfolded factor reaches 1, that is, when the target is at least maxDistance
    /// away; it picks the animation, the destination rule and the gizmo colour.
    /// </summary>
    private bool isForward = true;

    void Start()
    {
        anim = GetComponent<Animator>();
        owner = GetComponent<EnemyMachine>();        
    }

    public override void SetTarget(Transform _target)
    {
        target = _target;
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        if (runBackwards)
        {
            agent.updateRotation = false;
        }

        // The owner's patrolMinSight is -1 for the whole chase; OnExit writes the saved value
        // back.
        defaultSight = owner.patrolMinSight;
        owner.patrolMinSight = -1;
        // Random phase in radians for the sideways sway, drawn anew on each entry.
        rdm = UnityEngine.Random.value * Mathf.PI * 2;
        // Stops a cycle left from an earlier entry so two cannot run at once.
        if (co != null)
        {
            StopCoroutine(co);
        }        
        if (attackOnChase)
        {            
            co = StartCoroutine(AttackCycle());
        }
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        if (runBackwards)
        {
            agent.updateRotation = true;
        }

        owner.patrolMinSight = defaultSight;

        if (co != null)
        {
            StopCoroutine(co);
        }        
    }

    public override void OnUpdate()
    {
        if (fixedPosition || target == null)
        { 
            return; 
        }

        Vector3 dir = transform.position - target.position;
        dir.y = 0;
        dir.Normalize();

        distFactor = (Vector3.Distance(transform.position, target.position) - minDistance) / (maxDistance - minDistance);
        isForward = distFactor >= 1;

        if (runBackwards)
        {
            anim.SetFloat("backward", isForward? 0 : 1);
            // Always faces the target, since -dir points toward it; with agent.updateRotation off
            // the agent does not override this, so the enemy backs away while fleeing.
            transform.rotation = Quaternion.LookRotation(-dir, Vector3.up);
        }
        // The factor is folded at gapLimit and clamped: speed is maxSpeed up close, minSpeed in
        // the band around maxDistance, and rises again far away. Example with min 2, max 4, gap 2:
        // gapLimit = 1 + 2/2*0.5 = 1.5; at 3 units the factor is 0.5 and speed Lerp(3, 0.5, 0.5) =
        // 1.75; at 5 units it is 1.5, clamped to 1; at 7 units it is 2.5, folded to 0.5; at 8
        // units it is 0, full speed.
        float gapLimit = 1 + gapDistance / (maxDistance - minDistance) * 0.5f;
        distFactor = Mathf.Clamp01(distFactor < gapLimit ? distFactor : gapLimit * 2f - distFactor);
        agent.speed = Mathf.Lerp(maxSpeed, minSpeed, distFactor);

        // Sways up to 2 units to either side, one cycle every 1/sineSpeed seconds, shrinking to
        // nothing as the factor nears 1.
        float sine = Mathf.Sin((rdm + Time.time) * sineSpeed * Mathf.PI * 2) * 2f;
        sine *= 1 - distFactor;
        // While the folded factor is 1, no destination is set and the agent keeps its last one;
        // with the example values this covers 4 to 6 units.
        if (distFactor < 1)
        {
            //Distancia intermedia
            dest = isForward ?
            target.position + dir * (maxDistance + gapDistance) :
            target.position + transform.right * sine + dir * (maxDistance);
            dest.y = transform.position.y;
            agent.SetDestination(dest);
        }
    }

    /// <summary>
    /// Returns 1 when fixedPosition is set, otherwise the folded factor from the last OnUpdate,
    /// which is 0 before the first one.
    /// </summary>
    public override float GetDistanceFactor()
    {
        return fixedPosition ? 1 : distFactor;
    }

    /// <summary>
    /// Waits a delay drawn from firstAttackDelay, then fires the attack trigger again and again at
    /// intervals drawn from attackInterval. It never ends by itself; OnExit or the next OnEnter
    /// stops it.
    /// </summary>
    IEnumerator AttackCycle()
    {
        yield return new WaitForSeconds(Utils.GetRandomInXYRange(firstAttackDelay));
        while (true)
        {
            TriggerAttack();
            yield return new WaitForSeconds(Utils.GetRandomInXYRange(attackInterval));
        }        
    }

    void TriggerAttack()
    {
        anim.SetTrigger("attack");
    }

    private void OnDrawGizmos()
    {
        if (!debug) { return; }
        Color c = isForward ? Color.green : Color.red;
        c.a = 0.7f;
        Gizmos.color = c;        
        Gizmos.DrawSphere(dest, 0.25f);
    }
}
