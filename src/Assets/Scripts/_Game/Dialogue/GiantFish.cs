/*
 * Drives a giant fish that rises from the water to strike a player or fruit entering a child
 * trigger, then sinks, waits and resurfaces. The AttackMove coroutine runs the whole cycle. The
 * ready flag blocks any new attack until that cycle ends, so strikes never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiantFish : MonoBehaviour, IParentTrigger
{
    [SerializeField] private Transform attackPosition;
    [SerializeField] private Transform waterPosition;
    [SerializeField] private Transform model;
    [SerializeField] private float attackMoveTime = 0.3f;
    [SerializeField] private float attackInterval = 2.5f;
    [SerializeField] private float accel = 0.1f;

    private bool ready = true;

    private void Start()
    {
        model.position = waterPosition.position;
    }

    public void OnChildTriggerEnter(Collider other)
    {
        if (!ready)
            return;

        if (other.CompareTag("Player"))
            Attack(other.gameObject);

        if (other.CompareTag("Fruits"))
            Attack(other.gameObject);
    }

    public void OnChildTriggerExit(Collider other)
    {

    }

    private void Attack(GameObject obj)
    {
        StartCoroutine(AttackMove(obj));
    }

    private IEnumerator AttackMove(GameObject obj)
    {
        ready = false;

        // t runs from 0 to 1 over attackMoveTime seconds, and SmoothStep eases the rise at both
        // ends.
        float t = 0;
        while(t < 1)
        {
            model.position = Vector3.Lerp(waterPosition.position, attackPosition.position, Mathf.SmoothStep(0, 1, t));
            t += Time.deltaTime / attackMoveTime;
            yield return null;
        }

        // Deal Damage
        if (obj != null)
        {
            Debug.Log("Attack on " + obj.name);
            obj.GetComponent<IKillable>().ApplyDamage(1, Vector3.up * 2, ObjectKind.enemy);
        }

        // Sinks the model to two units below the water point, with a drop that speeds up as it
        // goes: speed grows by accel·dt·(0.01+speed). For example, accel 0.1, dt 0.02 and speed
        // 0.5 add 0.00102 per frame.
        float hide = waterPosition.position.y - 2;
        float speed = 0;
        var pos = model.position;
        while (model.position.y > hide)
        {
            pos.y -= speed;
            speed += accel * Time.deltaTime * ( 1.01f - (1 - speed) );
            model.position = pos;
            yield return null;
        }


        yield return new WaitForSeconds(attackInterval);

        // Rises from the sunk position back to the water point over a fixed two seconds, since t
        // grows by deltaTime/2.
        t = 0;
        while(t < 1)
        {
            model.position = Vector3.Lerp(pos, waterPosition.position, Mathf.SmoothStep(0, 1, t));
            t += Time.deltaTime / 2;
            yield return null;
        }

        Debug.Log("End of action");
        ready = true;
    }
}
