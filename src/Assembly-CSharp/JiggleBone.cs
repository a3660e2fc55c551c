/*
 * Swings a bone toward a springy point. Each LateUpdate places a target targetDistance along
 * boneDirection, rotated by the parent's rotation. A lagging dynamicPos is pulled toward that
 * target using stiffness, mass, bounciness and gravity, and the bone is turned to face dynamicPos.
 * Updates stop while the game is paused, and when debug is on, gizmos show the point and the bone
 * direction.
 */
using UnityEngine;

public class JiggleBone : MonoBehaviour
{
    [Header ("Bone Setup")]
    public Transform masterParent;
    public Vector3 boneDirection = Vector3.forward;
    public Vector3 boneEulerOffset;
    public float targetDistance = 1f;
    [HideInInspector]
    public Vector3 dynamicPos;

    [Header ("Jiggle Setup")]
    [SerializeField, Range(0,5)]private float bounciness = 0.4f;
    [SerializeField, Range(0,1)]private float stiffness = 0.2f;
    [SerializeField, Range(0,10)]private float mass = 1f;
    [SerializeField]private float gravity = 0.2f;
    public bool debug = true;

    Vector3 force;
    Vector3 accel;
    Vector3 vel = Vector3.zero;

    private void Awake()
    {
        dynamicPos = transform.position + (transform.parent.rotation * boneDirection) * targetDistance;
    }

    void LateUpdate()
    {
        if (Singleton<GameMaster>.main != null)
        {
            if (Singleton<GameMaster>.main.isPaused)
                return;
        }

        var targetPos = transform.position + (transform.parent.rotation * boneDirection) * targetDistance;

        force = (targetPos - dynamicPos) * stiffness;
        force.y -= gravity * Time.fixedDeltaTime;
        accel = force / mass;
        // Velocity keeps accumulating across frames. For example, stiffness 0.2 and a 1-unit gap
        // give a force of 0.2, and with mass 1 and bounciness 0.4 the velocity grows by 0.08.
        vel += accel * bounciness;
        dynamicPos += vel + force;
        var deltaPos = dynamicPos - transform.position;
        if (deltaPos.sqrMagnitude > 0)
            transform.rotation = Quaternion.LookRotation(deltaPos, masterParent.up) * Quaternion.Euler (boneEulerOffset);
    }

    private void OnDrawGizmos()
    {
        if(!debug) return;
        var c = Color.yellow;
        Debug.DrawRay(transform.position, (transform.rotation * boneDirection) * 0.2f, Color.blue);

        Gizmos.color = c;
        Gizmos.DrawSphere(dynamicPos,0.02f);
        c = Color.black;
        c.a = 0.2f;
        Gizmos.color = c;
        Gizmos.DrawLine(dynamicPos, transform.position);
    }
}
