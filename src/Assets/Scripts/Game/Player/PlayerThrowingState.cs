/*
 * Throw state: on entry it either starts an interactable found in front, as the dropping state
 * does, or turns toward the nearest enemy in a forward cone and plays the throw; either way it
 * then fires OnThrowCallback. Both paths lock the player busy. ExitState adds a further 0.2 s busy
 * interval and, if damage interrupts, first releases any object still held upward.
 */
using UnityEngine;

public class PlayerThrowingState : State<PlayerMaster>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
        IInteractable inter = owner.CastForInteractables();
        if (inter != null)
        {
            // IS INTERACTABLE
            owner.anim.SetTrigger("placeItem");
            owner.StartCoroutine(owner.BusyInterval(1.2f, true));
            inter.StartInteraction();
            if (owner.debug)
            {
                Debug.Log("Interactable detected");
            }
        }
        else
        {
            // NORMAL THROW
            Collider enemy = EnemyInSight();
            if (enemy != null)
            {
                // Facing the enemy before the throw animation aims the throw; y is flattened so
                // the player only turns about the vertical axis.
                Vector3 lookDir = enemy.transform.position - owner.transform.position;
                lookDir.Normalize();
                lookDir.y = 0;
                owner.transform.rotation = Quaternion.LookRotation(lookDir, Vector3.up);
            }
            owner.StartCoroutine(owner.GetDropDistance());
            owner.anim.SetTrigger("throw");
            owner.StartCoroutine(owner.BusyInterval(owner.actionInterval, true));
            owner.PlayThrow();
        }
        if (PlayerMaster.OnThrowCallback != null)
        {
            PlayerMaster.OnThrowCallback(owner.transform);
        }
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        // When damage interrupts with nothing held, the early return also skips the extra busy
        // interval.
        if (nextState == owner.damageState)
        {
            if (owner.grabbedObj == null)
            {
                return;
            }
            owner.grabbedObj.Drop(Vector3.up, 5);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
        owner.StartCoroutine(owner.BusyInterval(0.2f, true));
    }
    Collider EnemyInSight()
    {
        // Up to 10 colliders within radius 7 are gathered; OverlapSphereNonAlloc leaves out any
        // overlaps beyond the buffer size.
        Collider[] enemies = new Collider[10];
        int hits = Physics.OverlapSphereNonAlloc
        (
            owner.transform.position, 
            7, 
            enemies, 
            owner.enemyLayer, 
            QueryTriggerInteraction.Collide
        );
        // Starts at length 20*sqrt(3), about 34.6, far beyond the search radius, so it stands for
        // no candidate yet.
        Vector3 distance = Vector3.one * 20;
        Vector3 candidateDistance = Vector3.zero;
        Collider candidateEnemy = null;
        for (int i = 0; i < hits; i++)
        {
            // Only colliders carrying an IKillable component are considered.
            if (enemies[i].GetComponent<IKillable>() != null)
            {
                candidateDistance = enemies[i].transform.position - owner.transform.position;
                float dot = Vector3.Dot(owner.transform.forward, candidateDistance.normalized);
                // A dot of 0.86 keeps targets within roughly 30 degrees of straight ahead; e.g. an
                // enemy at 45 degrees gives about 0.71 and is skipped.
                if (dot < 0.86f)
                {
                    continue;
                }
                // Squared lengths compare distances without square roots; the closest in-cone
                // enemy wins, and null is returned when none qualifies.
                if (candidateDistance.sqrMagnitude < distance.sqrMagnitude)
                {
                    distance = candidateDistance;
                    candidateEnemy = enemies[i];
                }
            }
        }
        return candidateEnemy;
    }
}
