/*
 * Turns the enemy in place toward its target during the chase. Each time its heading has swung
 * past an angle threshold since the last trigger, it fires the "jog" animation trigger. Entering
 * and leaving toggles the deflect trigger object and raises the inspector events; "prepareOn"
 * fires only when the enemy arrives from patrol or alert.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ChaseBadmoodillo : ChasePattern
{
    [SerializeField]
    private GameObject deflectTrigger;
    [SerializeField]
    private float minAnimationSight = 0.9f;
    [SerializeField]
    private GameObject invisibleWall;
    [SerializeField]
    private UnityEvent onChaseEnterEvent;
    [SerializeField]
    private UnityEvent onChaseExitEvent;

    private Animator anim;
    private Vector3 lastAnimatedSight;
    private Transform target;
    private Coroutine moveco;

    void Start()
    {
        anim = GetComponent<Animator>();
        // The target defaults to the Player-tagged object; SetTarget can replace it.
        target = GameObject.FindGameObjectWithTag("Player").transform;
        lastAnimatedSight = transform.forward;
    }    

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        lastAnimatedSight = transform.forward;
        deflectTrigger.SetActive(true);
        // The type check is exact, so subclasses of these states do not fire prepareOn; a null
        // lastState skips it.
        if(lastState != null && (lastState.GetType() == typeof(EnemyPatrolState) || lastState.GetType() == typeof(EnemyAlertState)))
        {
            anim.SetTrigger("prepareOn");
        }
        onChaseEnterEvent.Invoke();
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {        
        deflectTrigger.SetActive(false);
        onChaseExitEvent.Invoke();
    }

    public override void OnUpdate()
    {
        Vector3 playerDir = target.position - transform.position;
        playerDir.y = 0;
        playerDir.Normalize();
        // Each frame the rotation covers a deltaTime*4 fraction of the remaining turn, so turning
        // slows as the enemy lines up.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(playerDir), Time.deltaTime * 4);
        if (OutOfAngle(playerDir))
        {
            anim.SetTrigger("jog");
            lastAnimatedSight = playerDir;
        }
    }

    IEnumerator SmoothRotateTo(Vector3 dir)
    {
        float t = 0;
        float d = 0.7f;
        Quaternion q0 = transform.rotation, q1 = Quaternion.LookRotation(dir);
        while (t < 1)
        {
            transform.rotation = Quaternion.Lerp(q0, q1, Mathf.SmoothStep(0, 1, t));
            t += Time.deltaTime / d;
            yield return null;
        }
        transform.rotation = q1;
    }

    public override void SetTarget(Transform _target)
    {
        target = _target;
    }

    /// <summary>
    /// With the default 0.9 the jog trigger fires once the heading differs from the last animated
    /// heading by more than about 26 degrees.
    /// </summary>
    bool OutOfAngle(Vector3 dir)
    {
        return Vector3.Dot(lastAnimatedSight, dir) < minAnimationSight;
    }
}
