/*
 * Throws or places the held item. If a cast finds an interactable, the clone places the item and
 * starts that interaction. Otherwise it turns toward the nearest enemy in a forward cone, starts
 * the drop-distance coroutine, plays the throw animation and sound, and stays busy for
 * actionInterval. The throw event fires in both cases, and dying during the state releases the
 * item.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneThrowingState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        var interactable = owner.CastForInteractables();

        if (interactable != null) {
            owner.anim.SetTrigger("placeItem");
            owner.SetBusy(1.2f);
            interactable.StartInteraction();

            if (owner.debug) {
                Debug.Log("Interactable detected");
            }
        } else {

            var targetCollider = EnemyInSight();
            if (targetCollider != null) {
                var direction = targetCollider.transform.position - owner.transform.position;
                direction.Normalize();
                // Zeroing y keeps the rotation level, so the clone turns only around the vertical
                // axis.
                direction.y = 0;
                owner.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }

            owner.StartCoroutine(owner.GetDropDistance());

            owner.anim.SetTrigger("throw");
            owner.SetBusy(owner.actionInterval);
            owner.PlayThrow();
        }
        if (RaccooCloneMaster.OnThrowCallback != null) {
            RaccooCloneMaster.OnThrowCallback(owner.transform);
        }
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        if (nextState == owner.deadState) {
            if(owner.grabbedObj == null) {
                return;
            }
            owner.grabbedObj.Drop(Vector3.up, 5f);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
    }

    /// <summary>
    /// Checks at most 10 colliders within 7 units on enemyLayer, triggers included, and keeps only
    /// those carrying an IKillable component.
    /// </summary>
    private Collider EnemyInSight() {
        var enemies = new Collider[10];
        var hitAmount = Physics.OverlapSphereNonAlloc(owner.transform.position, 7f, enemies, owner.enemyLayer, QueryTriggerInteraction.Collide);

        // The starting value has squared length 1200, so the first enemy in the cone closer than
        // about 34.6 units replaces it.
        var closestEnemy = Vector3.one * 20f;
        var enemyCast = Vector3.zero;
        Collider currentCollider = null;

        for (int i = 0; i < hitAmount; i++) {
            if (enemies[i].GetComponent<IKillable>() != null) {
                enemyCast = enemies[i].transform.position - owner.transform.position;
                // A dot of 0.86 keeps targets within about 31 degrees of the clone's forward
                // direction.
                if (Vector3.Dot(owner.transform.forward, enemyCast.normalized) < .86f) { continue; }
                if (enemyCast.sqrMagnitude < closestEnemy.sqrMagnitude) {
                    closestEnemy = enemyCast;
                    currentCollider = enemies[i];
                }
            }

        }

        return currentCollider;
    }

}
