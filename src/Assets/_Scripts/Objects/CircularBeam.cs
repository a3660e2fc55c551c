/*
 * Fires expanding damage rings at timed intervals. Update samples attackCycle over a repeating
 * phase and shoots a ring each time the value rises past 0.5. Five LineRenderers (the original
 * plus four clones) are reused in turn, one coroutine slot each. Every ring charges, then grows
 * from radius 0.5 to range over moveTime, hitting players inside a thin band around its radius
 * with a two-second cooldown per player. Mushroom-kind damage disables the emitter for
 * disabledTime plus one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CircularBeam : MonoBehaviour, IKillable
{
    [Header("•Attack Configuration")]
    [SerializeField] AnimationCurve attackCycle = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    [SerializeField] float attackCycleDuration = 4;
    [SerializeField] float chargingTime = 1;
    [SerializeField] float moveTime = 4;
    [SerializeField] float range = 8;
    /// <summary>
    /// Half-width of the damage band around the ring's current radius.
    /// </summary>
    [SerializeField] float damageRange = 0.5f;
    /// <summary>
    /// Players count as hit from damageHeight below the pivot up to 0.3 above it.
    /// </summary>
    [SerializeField] float damageHeight = 1;
    /// <summary>
    /// Phase offset added before wrapping, so with attackCycleDuration 4 a phase of 0.25 shifts the
    /// cycle by one second.
    /// </summary>
    [SerializeField] private float attackPhase;
    [SerializeField] private bool autoPlay = true;

    [Header("•Damage Configuration")]
    [SerializeField] float disabledTime = 8;

    [Header("•Ring Configuration")]
    [SerializeField] private LineRenderer line;
    /// <summary>
    /// Points per ring; angleStep = 360 / segments, so 12 gives 30° between points.
    /// </summary>
    [SerializeField] private int segments = 12;
    [SerializeField] private AnimationCurve fadeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

    [Header("•Visual Effects")]
    [SerializeField] ParticleSystem fx_shoot;
    [SerializeField] ParticleSystem fx_disabled;
    [SerializeField] Renderer rend;

    [Header("•Sounds")]
    [SerializeField, FMODUnity.EventRef]
    string sfx_charge = "";
    [SerializeField, FMODUnity.EventRef]
    string sfx_shoot = "";
    [SerializeField, FMODUnity.EventRef]
    string sfx_damaged = "";

    private List<LineRenderer> lines = new List<LineRenderer>();
    /// <summary>
    /// Slot of the ring to fire next, wrapping after the last one.
    /// </summary>
    int index;
    /// <summary>
    /// For each player, the time before which no new ring damage applies.
    /// </summary>
    Dictionary<Transform, float> nextDamage = new Dictionary<Transform, float>();
    float angleStep;
    float attackTime;
    bool attackDone;

    bool isDisabled;
    Animator anim;

    /// <summary>
    /// Holds the running coroutine for each ring, parallel to lines, so a reused ring's old motion
    /// can be stopped.
    /// </summary>
    List<Coroutine> cos = new List<Coroutine>();

    // Start is called before the first frame update
    void Start()
    {
        line.positionCount = segments;
        angleStep = 360f / segments;

        //Create all rings
        lines.Add(line);
        // Four clones plus the original give five rings.
        for (int i = 0; i < 4; i++)
        {
            GameObject ring = Instantiate(line.gameObject, line.transform.position, transform.rotation, transform);
            lines.Add(ring.GetComponent<LineRenderer>());
        }

        cos.Clear();
        nextDamage.Clear();

        Color c = Color.white;
        // Every ring starts fully transparent until it is shot.
        c.a = 0;
        //Clear all rings
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].startColor = lines[i].endColor = c;
            cos.Add(null);
        }
        
        // get the animator from the object
        anim = GetComponent< Animator >();
    }

    // Update is called once per frame
    void Update()
    {
        if (isDisabled || !autoPlay) return;

        // Example: Time.time 5, duration 4, phase 0 gives phase 0.25. With the default falling
        // curve the value is high at the start of each cycle, so one ring fires per cycle as the
        // phase wraps.
        attackTime = attackCycle.Evaluate((Time.time / attackCycleDuration + attackPhase) % 1);
        if (!attackDone && attackTime > 0.5f)
        {
            attackDone = true;
            ShootRing();
            return;
        }

        if (attackDone && attackTime < 0.5f)
        {
            // Rearms only once the value falls back below 0.5, so a single crossing never fires
            // twice.
            attackDone = false;
        }
    }

    public void ShootRing()
    {
        // If this ring is still moving from an earlier shot, that motion is cancelled and
        // restarted.
        if (cos[index] != null) StopCoroutine(cos[index]);
        // Post-increment picks the current ring and then advances; after the fifth ring, index
        // wraps to 0.
        cos[index] = StartCoroutine(RingMove(lines[index++]));

        if (index >= lines.Count)
            index = 0;
    }

    void CheckDamage(float damageOnRadius)
    {
        bool containsPlayer = false;
        Vector3 vecDistance = Vector3.zero;
        // Example: radius 4 with damageRange 0.5 hits between 3.5 and 4.5. The squared test passes
        // when 12.25 < d² < 20.25, and d includes the vertical offset.
        float innerRange = damageOnRadius - damageRange;
        float outerRange = damageOnRadius + damageRange;

        foreach (Transform player in SharedManager.players)
        {
            containsPlayer = nextDamage.ContainsKey(player);
            // Still on cooldown from an earlier hit.
            if (containsPlayer && nextDamage[player] > Time.time) continue;

            vecDistance = player.position - transform.position;
            if ((vecDistance.y > 0.3f) || (vecDistance.y < -damageHeight)) continue;

            if (vecDistance.sqrMagnitude < outerRange * outerRange && vecDistance.sqrMagnitude > innerRange * innerRange)
            {
                player.GetComponent<IKillable>().ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
                if (containsPlayer)
                    nextDamage[player] = Time.time + 2;
                else
                    nextDamage.Add(player, Time.time + 2);
            }
        }
    }

    IEnumerator RingMove(LineRenderer line)
    {
        //Start fx
        fx_shoot.Play();
        if ( sfx_charge.Equals( "" ) == false )
                FMODUnity.RuntimeManager.PlayOneShot(sfx_charge, transform.position);

        anim.SetTrigger( "charge" );
        yield return new WaitForSeconds(chargingTime);

        // If the emitter was disabled during the charge, the ring never launches and stays
        // invisible.
        if (isDisabled) yield break;

        anim.SetTrigger( "shoot" );
        if ( sfx_shoot.Equals( "" ) == false )
            FMODUnity.RuntimeManager.PlayOneShot(sfx_shoot, transform.position);

        Vector3 pointDir = transform.forward;

        float time = 0;
        float curRange = 0.5f;
        Color c = line.startColor;
        // time runs from 0 to 1 over moveTime seconds while the radius grows linearly from 0.5 to
        // range. With moveTime 4 and range 8, after 2 s time is 0.5 and the radius is 4.25.
        while (time < 1)
        {
            for (int i = 0; i < segments; i++)
            {
                // Each point is transform.forward turned about world up by i × angleStep, scaled
                // to the current radius.
                pointDir = Quaternion.AngleAxis(i * angleStep, Vector3.up) * transform.forward;
                line.SetPosition(i, pointDir * curRange);
            }
            // Transparency follows fadeCurve over the ring's life.
            c.a = fadeCurve.Evaluate(time);
            line.startColor = line.endColor = c;

            //prepare loop
            time += Time.deltaTime / moveTime;
            curRange = Mathf.Lerp(0.5f, range, time);

            // Damage is tested against the radius just computed, the same one drawn next frame.
            CheckDamage(curRange);
            yield return null;
        }

        c.a = 0;
        // Hidden again once the ring reaches full range.
        line.startColor = line.endColor = c;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        Debug.Log( "Receive Damage" );

        // Only mushroom-kind hits count, and not while already disabled; the damage amount is
        // ignored.
        if (isDisabled || kind != ObjectKind.mushroom) return;
        StartCoroutine(DamageCycle());
    }

    IEnumerator DamageCycle()
    {
        // Stops Update from firing and aborts rings still charging; rings already moving keep
        // going.
        isDisabled = true;
        anim.SetTrigger( "hit" );
        fx_disabled.Play();
        FMODUnity.RuntimeManager.PlayOneShot(sfx_damaged, transform.position);
        rend.material.SetFloat("_IsActive", 0);

        yield return new WaitForSeconds(disabledTime);
        anim.SetTrigger( "recover" );

        if ( sfx_damaged.Equals( "" ) == false )
            FMODUnity.RuntimeManager.PlayOneShot(sfx_damaged, transform.position);

        fx_disabled.Stop();
        // An extra second of recovery before the material flag and firing come back.
        yield return new WaitForSeconds(1);

        rend.material.SetFloat("_IsActive", 1);
        isDisabled = false;
    }
}
