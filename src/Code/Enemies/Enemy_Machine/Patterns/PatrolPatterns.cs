/*
 * Holds four patrol behaviours and a waypoint component. The path follower reads waypoints from a
 * parent's children and starts at the nearest one. It moves by NavMesh pathfinding or by steering
 * itself, and on arrival applies the point's wait, direction switch and event before picking the
 * next index. The beat-roll variant always steers itself and pauses after each turnaround. The
 * fixed-position pattern walks home and turns to its start rotation; the wanderer keeps picking
 * reachable NavMesh points in sectors around its heading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using UnityEngine.Events;

#region Follow Section
public class PatrolPatternFollowPath : PatrolPattern
{
    public enum Dir { forward, back }
    [SerializeField]
    private bool useNavMeshAgent = true;
    [SerializeField]
    private Transform pathGroup;
    [SerializeField]
    private float moveSpeed = 0.8f;
    [SerializeField]
    private float animSpeed = 0.3f;
    [SerializeField]
    private float turningSpeed = 1.6f;
    [SerializeField]
    private float minDistance = 1f;
    [SerializeField]
    private Dir direction;
    [SerializeField]
    private bool loopingPath = true;
    [SerializeField]
    private float startDelay = 0;

    private Animator anim;
    List<Transform> path = new List<Transform>();
    private int index;
    /// <summary>
    /// Game time until which the enemy waits; movement resumes once Time.time passes it.
    /// </summary>
    private float lastWait;

    public void Start()
    {
        anim = GetComponent<Animator>();
        foreach (Transform child in pathGroup)
        {
            path.Add(child);
        }
        // The walk starts at the nearest waypoint rather than the first.
        GetClosestPoint();
        lastWait = Time.time + startDelay;
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        // When steering itself, the agent is stopped so its own path following does not compete
        // with agent.Move.
        agent.isStopped = !useNavMeshAgent;      
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        agent.isStopped = false;
        // Setting the current position as the destination cancels the patrol destination before
        // the next state.
        agent.SetDestination(transform.position);
    }

    public override void OnUpdate()
    {
        if (useNavMeshAgent)
        {
            NavMeshMove();
            return;
        }
        RawMove();
    }
    void NavMeshMove()
    {
        // Cuando está parado no deja el destino
        agent.isStopped = lastWait > Time.time;
        // The current destination stays while a path is still being computed or more than
        // minDistance remains.
        if (agent.pathPending || (agent.hasPath && agent.remainingDistance > minDistance))
        { 
            return; 
        }

        // The reached point's behaviour runs before the index advances, so any direction switch it
        // makes decides the next waypoint: going forward at index 2, a switching point sends the
        // walk back to index 1.
        GetPointBehaviour();
        CheckNextIndex();
        agent.SetDestination(path[index].position);
    }
    void RawMove()
    {        
        if (lastWait > Time.time) { return; }
        anim.SetFloat("speed", animSpeed);
        Vector3 dir = path[index].position - transform.position;
        dir.y = 0;
        agent.Move(transform.forward * moveSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dir), turningSpeed * Time.deltaTime);

        if (Vector3.Distance(transform.position, path[index].position) < minDistance)
        {
            GetPointBehaviour();
            CheckNextIndex();         
        }
    }
    /// <summary>
    /// Looping paths wrap around; otherwise the walk goes back and forth without repeating the end
    /// point. Example with 4 waypoints, going forward from index 3: looping gives 0, otherwise the
    /// direction becomes back and the index 2. Going back from 0 gives 3, or forward at 1.
    /// </summary>
    void CheckNextIndex()
    {
        switch (direction)
        {
            case Dir.forward: //Adelante
                index++;
                if (index > path.Count - 1)
                {
                    if (loopingPath)
                    {
                        index = 0;
                    }
                    else
                    {
                        direction = Dir.back;
                        index = path.Count - 2;
                    }
                }
                break;
            case Dir.back: //Back
                index--;
                if (index < 0)
                {
                    if (loopingPath)
                    {
                        index = path.Count - 1;
                    }
                    else
                    {
                        direction = Dir.forward;
                        index = 1;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Compares squared distances; ties keep the earlier index, and an empty path leaves index 0.
    /// </summary>
    void GetClosestPoint()
    {
        float bestDistance = Mathf.Infinity;
        int bestIndex = 0;
        float tempDist = 0;
        for(int i = 0; i < path.Count; i++)
        {
            tempDist = (path[i].position - transform.position).sqrMagnitude;
            if (tempDist < bestDistance)
            { 
                bestDistance = tempDist;
                bestIndex = i;
            }
        }
        index = bestIndex;
    }
    void GetPointBehaviour()
    {        
        PatrolPathPoint point = path[index].GetComponent<PatrolPathPoint>();
        // Waypoints with no PatrolPathPoint, or an inactive one, add no wait, switch or event.
        if (point == null || !point.isActive)
        {
            return;
        }
        point.ApplyPointBehaviour(ref lastWait, ref direction);        
        
    }
}

public class PatrolPathPoint : MonoBehaviour
{
    [Space(16)]
    [SerializeField]
    private float waitingTime = 2;
    [SerializeField]
    private bool switchDirection;
    [Space(16)]
    [SerializeField]
    private UnityEvent onReachPointEvent;

    public bool isActive = true;

    /// <summary>
    /// Writes both ref arguments: the wait ends waitingTime seconds from now, and with
    /// switchDirection set the direction flips. The event fires last.
    /// </summary>
    public void ApplyPointBehaviour(ref float delay, ref PatrolPatternFollowPath.Dir direction)
    {
        delay = Time.time + waitingTime;
        if (switchDirection)
        {
            switch (direction)
            {
                case PatrolPatternFollowPath.Dir.forward:
                    direction = PatrolPatternFollowPath.Dir.back;
                    break;
                case PatrolPatternFollowPath.Dir.back:
                    direction = PatrolPatternFollowPath.Dir.forward;
                    break;
            }
        }
        onReachPointEvent.Invoke();
    }

    /// <summary>
    /// While false, the follower skips this point's wait, switch and event.
    /// </summary>
    public void SetActive(bool value)
    {
        isActive = value;
    }
}
#endregion

public class PatrolPatternBeatRollPath : PatrolPattern
{
    private enum Dir { forward, back }
    [SerializeField]
    private Transform pathGroup;
    [SerializeField]
    private float followSpeed = 0.8f;
    [SerializeField]
    private float turningSpeed = 1.6f;
    [SerializeField]
    private float minDistance = 1f;
    [SerializeField]
    private Dir direction;
    [SerializeField]
    private bool loopingPath = true;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private float changeDirectionInterval = 1;

    /// <summary>
    /// Starts at 0, so movement begins only once Time.time reaches changeDirectionInterval.
    /// </summary>
    private float lastChange;
    List<Transform> path = new List<Transform>();
    /// <summary>
    /// Begins at waypoint 0, not at the nearest point.
    /// </summary>
    private int index;

    public void Start()
    {
        // anim is replaced by this object's Animator, whatever the inspector held.
        anim = GetComponent<Animator>();
        foreach(Transform child in pathGroup)
        {
            path.Add(child);
        }
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        agent.isStopped = true;
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        agent.isStopped = false;
        agent.SetDestination(transform.position);
    }

    public override void OnUpdate()
    {
        // Paused until changeDirectionInterval seconds after the last turnaround or SetPause.
        if (lastChange + changeDirectionInterval > Time.time)
        { return; }

        Vector3 dir = path[index].position - transform.position;
        dir.y = 0;

        agent.Move(transform.forward * followSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dir), turningSpeed * Time.deltaTime);

        anim.SetFloat("speed", 1);

        
        // Same index stepping as the follower; only a non-looping turnaround calls ChangeEvent.
        if (Vector3.Distance(transform.position, path[index].position) < minDistance)
        {
            switch (direction)
            {
                case Dir.forward: //Adelante
                    index++;
                    if (index > path.Count - 1)
                    {
                        if (loopingPath)
                        {
                            index = 0;
                        }
                        else
                        {
                            direction = Dir.back;
                            index = path.Count - 2;
                            ChangeEvent();
                        }
                    }
                    break;
                case Dir.back: //Back
                    index--;
                    if (index < 0)
                    {
                        if (loopingPath)
                        {
                            index = path.Count - 1;
                        }
                        else
                        {
                            direction = Dir.forward;
                            index = 1;
                            ChangeEvent();
                        }
                    }
                    break;
            }
        }
    }
    void ChangeEvent()
    {
        anim.SetTrigger("extra");
        lastChange = Time.time;
    }

    /// <summary>
    /// Makes lastChange + interval equal now + pauseTime, so the pause check ends exactly pauseTime
    /// from now: 3 halts the walk for 3 seconds, and 0 resumes it at once.
    /// </summary>
    public void SetPause(float pauseTime)
    {
        lastChange = Time.time - changeDirectionInterval + pauseTime;
    }
}

/// <summary>
/// Behaves like PatrolBadmoodillo: walks back to the Start pose, then turns to the start rotation
/// over one second.
/// </summary>
public class PatrolPatternFixedPosition : PatrolPattern
{
    private Vector3 myPosition;
    private Quaternion myRotation;
    private bool onPosition;

    void Start()
    {
        myPosition = transform.position;
        myRotation = transform.rotation;
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        onPosition = false;
        agent.SetDestination(myPosition);
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        StopAllCoroutines();
    }

    public override void OnUpdate()
    {
        if (onPosition)
        {
            return;
        }
        // Within 0.2 units counts as arrived; onPosition keeps the turn from starting twice.
        if(Vector3.Distance(transform.position, myPosition) < 0.2f)
        {
            onPosition = true;
            StartCoroutine(AlignRotation());
        }
    }

    IEnumerator AlignRotation()
    {
        agent.SetDestination(transform.position);
        Quaternion startRot = transform.rotation;
        float t = 0;
        while(t < 1)
        {
            transform.rotation = Quaternion.Lerp(startRot, myRotation, t);
            // Dividing by a duration of 1 makes the turn take one second; the final assignment
            // covers the last frame's shortfall.
            t += Time.deltaTime / 1;
            yield return null;
        }
        transform.rotation = myRotation;
    }
}

public class PatrolPatternWander : PatrolPattern
{
    [SerializeField]
    private float castIntervalMin = 5;
    [SerializeField]
    private float castIntervalMax = 8;
    [SerializeField]
    private float castDistance = 3;
    [SerializeField]
    private float castRadius = 3;
    [SerializeField]
    private LayerMask obstacleLayer;
    [Space(8)]
    public NavMeshPathStatus myStatus;
    public bool hasPath;
    private const int castInCircleSteps = 6;
    private List<Quaternion> stepsDir;
    private List<int> indexOrder;

    private Coroutine co;

    /// <summary>
    /// Unity applies serialized inspector values after construction, so they still replace these
    /// defaults.
    /// </summary>
    public PatrolPatternWander()
    {
        castIntervalMin = 5;
        castIntervalMax = 8;
        castDistance = 3;
        castRadius = 3;
        stepsDir = new List<Quaternion>();
        // Order of sectors to try: ahead, then 60 degrees to each side, then 120 to each side, and
        // straight behind last.
        indexOrder = new List<int>() { 0, 1, 5, 2, 4, 3 };
    }

    private void Start()
    {
        // Builds one rotation per 60-degree sector; sampling indexes this list, so Start must run
        // first.
        float step = 60;
        for(int i = 0; i < castInCircleSteps; i++)
        {
            stepsDir.Add(Quaternion.AngleAxis(i * step, Vector3.up));
        }
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        if(co != null)
        { StopCoroutine(co); }
        co = StartCoroutine(SetRandomPoint());
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        if (co != null)
        { StopCoroutine(co); }
    }

    /// <summary>
    /// Copies the agent's path state into public fields so it shows in the inspector.
    /// </summary>
    void Update()
    {
        if (agent == null)
        { return; }

        myStatus = agent.pathStatus;
        hasPath = agent.hasPath;
    }

    /// <summary>
    /// Every castIntervalMin to castIntervalMax seconds, tries sectors in indexOrder, one per
    /// frame, until a NavMesh sample hits, then sets that destination and waits for the path. If
    /// the path is incomplete, it moves on to the next untried sector; tries resets for the next
    /// round.
    /// </summary>
    IEnumerator SetRandomPoint()
    {
        Vector3 destination = Vector3.zero;
        int tries = 0;
        while (agent.isActiveAndEnabled)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(castIntervalMin, castIntervalMax));
            do
            {
                // If all six samples fail, destination holds the enemy's own position from the
                // last failed sample, so the agent stays put.
                while (tries < castInCircleSteps && !GetRandomPointOnNavMesh(tries++, out destination))
                { yield return null; }
                agent.ResetPath();
                agent.SetDestination(destination);
                while (agent.pathPending)
                {
                    yield return null;
                }

            } while (tries < castInCircleSteps && agent.pathStatus != NavMeshPathStatus.PathComplete);
            tries = 0;
        }
    }

    Vector3 GetRandomPointAround(Vector3 center, float radius)
    {
        // Normalizing puts the point on the circle's edge, exactly radius units from center, not
        // inside it.
        Vector2 randomCirclePoint = UnityEngine.Random.insideUnitCircle.normalized * radius;
        center.x += randomCirclePoint.x;
        center.z += randomCirclePoint.y;
        return center;
    }
    
    bool GetRandomPointOnNavMesh(int tryIndex, out Vector3 result)
    {
        NavMeshHit hit;
        // Rotates forward into the sector, steps castDistance ahead, then moves castRadius in a
        // random direction; with 3 and 3, the point ends 0 to 6 units from the enemy.
        Vector3 testPos = stepsDir[indexOrder[tryIndex]] * transform.forward * castDistance + transform.position;        
        testPos = GetRandomPointAround(testPos, castRadius);
        // Accepts a NavMesh point within 1 unit of the test position.
        if (NavMesh.SamplePosition(testPos, out hit, 1, NavMesh.AllAreas))
        {
            result = hit.position;
            return true;
        }
        result = transform.position;
        return false;
    }

    void DrawPath(NavMeshPath path)
    {
        if (path.corners.Length < 2)
        {
            return;
        }      
        for (int i = 0; i < path.corners.Length - 1; i++)
        {
            Debug.DrawLine(path.corners[i], path.corners[i + 1], Color.black, 2);
        }
    }
}
