/*
 * Enemy01 variant that knocks back objects tagged Fruits by turning on their physics. On its
 * attack callback it damages every entry in ikillables.
 */
using UnityEngine;

public class BadMoodilloEnemy : Enemy01
{
    public float attackPower = 5.0f;

    protected override void OnTriggerEnter(Collider other) 
    {
        base.OnTriggerEnter(other);

        if(other.CompareTag("Fruits"))
        {
            Debug.Log("Fruit detected: " + other.name);
            DeflectMushroom(other.gameObject);
        }
        else if(other.CompareTag("Player"))
        {
            Debug.LogWarning("TODO: get the player IKillable to apply damage");
        }
    }

    public void DeflectMushroom(GameObject obj)
    {
        anim.SetTrigger("deflect");

        // y is set after normalizing, so the impulse always has an upward part of 5. A target
        // straight along x gives (1, 1, 0) times 5.
        Vector3 dir = (activeTarget.transform.position - transform.position).normalized; dir.y = 1;

        Rigidbody rb = obj.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.useGravity = true;
        // Clearing velocity first makes the knock-back independent of how the object was moving.
        rb.velocity = Vector3.zero;
        rb.AddForce(dir * 5.0f, ForceMode.Impulse);
    }

    public override void OnAttackCallback()
    {
        // y is set before normalizing, so the hit direction tilts slightly upward, for example (1,
        // 0.45, 0) normalized.
        Vector3 dir = activeTarget.position - transform.position; dir.y = 0.45f;
        for (int i = 0; i < ikillables.Count; i++)
        {
            ikillables[i].ApplyDamage(1, dir.normalized, ObjectKind.enemy);
        }
    }
}
