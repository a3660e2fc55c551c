/*
 * Runs the roll attack, where chasing alternates with rolling. While isChasing is set,
 * FixedUpdateState chases the player until UpdateState sees the boss in range. The first coroutine
 * then rolls straight toward the player a set number of times, each with recovery and a fresh
 * chase. It then hands off to a second coroutine for one steered roll. That coroutine raises
 * rollingAttack and waits while FixedUpdateState steers using the m_ fields, until time runs out
 * or an obstacle is ahead. The state then switches to the bomb attack.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_Attack04 : State<Boss_01>
{
    private Coroutine co;

    private int rolls = 3;

    private bool isChasing;

    Vector3 m_raycastOffset = Vector3.up * 0.5f;

    float perc;


    public override void EnterState()
    {
        owner.lastAttack = Boss_01.M_AttackState.roll;

        perc = 1 - (float)owner.dynPreHealth / (float)owner.startPreHealth;
        rolls = Mathf.RoundToInt(Mathf.Lerp(owner.rollAttacks.x, owner.rollAttacks.y, perc));

        isChasing = true;
        // Cleared so FixedUpdateState does no steering until RollAttack02 starts the steered roll.
        rollingAttack = false;

        if (co != null) { owner.StopCoroutine(co); }
        
        co = owner.StartCoroutine(RollAttack());
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }

        // Resets animation speed, roll effect, mesh and colliders in case the state is left
        // mid-roll.
        owner.anim.SetFloat("speed", 0);
        owner.fxRoll.Stop();
        owner.SetRollingMesh(false);
        owner.SetDamageCollider(true);
        owner.defaultCollider.enabled = true;
    }

    public override void UpdateState()
    {
        // Reaching rollMinDistance ends the chase and zeroes the speed parameter so the run
        // animation stops.
        if(isChasing && owner.ReachPlayer(owner.rollMinDistance))
        {
            owner.anim.SetFloat("speed", 0);

            isChasing = false;
        }
    }

    public override void FixedUpdateState()
    {
        if (isChasing)
        {
            owner.ChasePlayer();
        }

        if (rollingAttack == false) { return; }

        // Squared distance over squared rollTurnDistance: 0 at the boss, 1 at that distance. With
        // turn 30–90 deg/s and the player at half the distance, the factor is 0.25 and the turn
        // rate 45 deg/s.
        m_distanceFactor = owner.GetPlayerSqrtDistance() / (owner.rollTurnDistance * owner.rollTurnDistance);
        m_degrees = Mathf.Lerp(owner.rollTurnMin, owner.rollTurnMax, m_distanceFactor);
        // Dot product is 1 when facing the player and 0 when side-on; negative values clamp to
        // rollSpeedMin in Lerp. The result is scaled by the rollSpeed curve sampled at m_t.
        m_sight = Vector3.Dot(owner.transform.forward, owner.GetPlayerFlatDirection());
        m_speed = Mathf.Lerp(owner.rollSpeedMin, owner.rollSpeedMax, m_sight) * owner.rollSpeed.Evaluate(m_t);

        owner.rb.MoveRotation(Quaternion.RotateTowards(owner.rb.rotation, Quaternion.LookRotation(owner.GetPlayerFlatDirection()), m_degrees * Time.fixedDeltaTime));
        owner.rb.MovePosition(owner.transform.position + owner.transform.forward * (m_speed * Time.fixedDeltaTime));

        // m_t goes from 0 to 1 over rollChaseTime seconds.
        m_t += Time.fixedDeltaTime / owner.rollChaseTime;

        // The steered roll ends on timeout or when groundLayer geometry lies within 1 unit ahead
        // of a point 0.5 above the boss.
        if(m_t >= 1 || Physics.Raycast(owner.transform.position + m_raycastOffset, owner.transform.forward, 1, owner.groundLayer))
        {
            rollingAttack = false;
        }
    }

    public override void OnTriggerEnter(Collider other)
    {
        // Fruits are only pressed while the boss is not chasing, that is during rolls and
        // recovery.
        if (isChasing == true) { return; }

        if (!other.CompareTag("Fruits")) { return; }
        GrabbableTimeBomb fruit = other.GetComponent<GrabbableTimeBomb>();
        if (fruit == null) { return; }

        fruit.Press(owner);
    }

    private IEnumerator RollAttack()
    {
        while (rolls-- > 0)
        {
            while (isChasing) { yield return null; }

            owner.SetDamageCollider(false);
            owner.defaultCollider.enabled = false;

            Vector3 p0 = owner.rb.position;

            Vector3 dir = owner.player.transform.position - p0;
            dir.y = 0;

            // The roll covers a fixed rollMoveSize toward the player rather than ending on the
            // player.
            Vector3 p1 = p0 + dir.normalized * owner.rollMoveSize;
            p1.y = owner.transform.position.y;

            Quaternion q0 = owner.rb.rotation;

            Quaternion q1 = Quaternion.LookRotation(dir);

            float t = 0;
            float moveTime = Mathf.Lerp(owner.rollMoveTime.x, owner.rollMoveTime.y, perc);

            Vector3 raycastOffset = Vector3.up * 0.5f;

            //Turn on the roll art
            owner.SetRollingMesh(true);

            //Play roll in animation
            owner.anim.SetTrigger("roll_in");

            var value = 0.0f;
            owner.fxRoll.Play();
            // The roll stops early on a groundLayer hit 1 unit ahead; unlike the jumps, there is
            // no snap to p1 afterward.
            while (t < 1 && !Physics.Raycast(owner.transform.position + raycastOffset, owner.transform.forward, 1, owner.groundLayer))
            {
                value = owner.rollCurve.Evaluate(t);

                owner.rb.MovePosition(Vector3.Lerp(p0, p1, value));
                owner.rb.MoveRotation(Quaternion.Lerp(q0, q1, value));
                t += Time.deltaTime / moveTime;
                yield return null;
            }

            owner.fxRoll.Stop();

            //Turn off the roll art
            owner.SetRollingMesh(false);

            //Play roll out animation
            owner.anim.SetTrigger("roll_out");

            owner.SetDamageCollider(true);
            owner.defaultCollider.enabled = true;

            yield return new WaitForSeconds(owner.rollRecoveryTime);

            isChasing = true;
        }

        // Storing the new coroutine in co lets ExitState stop the second phase as well.
        co = owner.StartCoroutine(RollAttack02());
    }

    bool rollingAttack;

    float m_t;

    float m_degrees;
    float m_distanceFactor;

    float m_speed;
    float m_sight;

    private IEnumerator RollAttack02()
    {
        while (isChasing == true) { yield return null; }

        owner.SetDamageCollider(false);
        owner.defaultCollider.enabled = false;
        owner.fxRoll.Play();

        //Turn on the roll art
        owner.SetRollingMesh(true);

        //Play roll in animation
        owner.anim.SetTrigger("roll_in");

        m_t = 0;
        rollingAttack = true;

        // Waits until FixedUpdateState clears rollingAttack.
        while (rollingAttack == true) { yield return null; }

        owner.fxRoll.Stop();
        owner.SetRollingMesh(false);
        owner.anim.SetTrigger("roll_out");

        owner.SetDamageCollider(true);
        owner.defaultCollider.enabled = true;

        yield return new WaitForSeconds(owner.rollRecoveryTime);

        isChasing = true;

        owner.ChangeState(owner.attack02State);
    }
}
