using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlatformRollSphereRigidbody : MonoBehaviour, IReceiveJumpCallback, ILeaveGroundCallback
{
    [SerializeField] private Rigidbody rb;

    [Header("•Rotation")]
    [SerializeField] private float damp = 0.2f;
    [SerializeField] private float accel = 1f;

    [Header("•Move Force")]
    [SerializeField] private float moveForce = 1f;
    Vector3 velocity = Vector3.zero;
    Vector3 direction = Vector3.zero;
    Vector3 rotation = Vector3.zero;

    List<Transform> objectsOver = new List<Transform>();

    void Start()
    {
        if(rb == null)
        {
            rb = transform.GetComponent<Rigidbody>();
        }
    }

    void OnEnable()
    {
        Start();
    }

    public void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        if (!objectsOver.Contains(j_transform))
        {
            objectsOver.Add(j_transform);
        }
    }

    public void OnLeaveGround(Transform j_transform = null)
    {
        if (objectsOver.Contains(j_transform))
        {
            objectsOver.Remove(j_transform);
        }
    }

    Vector3 GetMiddlePoint()
    {
        if(objectsOver.Count == 0)
        {
            return transform.position;
        }else if (objectsOver.Count == 1)
        {
            return objectsOver[0].position;
        }
        Bounds bounds = new Bounds(objectsOver[0].position, Vector3.zero);
        for (int i = 0; i < objectsOver.Count; i++)
        {
            bounds.Encapsulate(objectsOver[i].position);
        }
        return bounds.center;
    }

    void LateUpdate()
    {
        direction = transform.position - GetMiddlePoint();
        direction.y = 0;

        direction = new Vector3(-direction.z, 0, direction.x);

        rotation = direction;
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.U))
        {
            StartTorque();
        }
#endif
    }

    public void StartTorque()
    {
        rb.AddTorque(Vector3.up * 3, ForceMode.VelocityChange);
    }

    void FixedUpdate()
    {
        velocity -= velocity * (damp * Time.deltaTime);
        velocity.y = 0;

        Move();
        if (objectsOver.Count == 0)
        {
            return;
        }
        velocity += rotation * (accel * Time.fixedDeltaTime);
    }

    void Move()
    {
        float moveSpeed = moveForce * Time.fixedDeltaTime;
        rb.AddTorque(velocity * (moveSpeed * Time.fixedDeltaTime), ForceMode.VelocityChange);
    }
}
