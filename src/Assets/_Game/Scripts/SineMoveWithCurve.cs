using UnityEngine;

public class SineMoveWithCurve : MonoBehaviour
{
    [Header("•Movement")]
    [SerializeField]
    private float distance = 0.25f;
    [SerializeField]
    private float frequency = 1f;
    [SerializeField]
    private Vector3 direction = Vector2.up;
    [SerializeField]
    private AnimationCurve curve = new AnimationCurve(new Keyframe(-1,-1), new Keyframe(1,1));
    [SerializeField]
    private bool localSpace = true;

    [SerializeField]
	private float phase;
    [SerializeField]
    private bool startFromZero = false;

    Vector3 initPos;

    void Start()
    {
             initPos = transform.localPosition;

             // Convert direction to local space
             if(localSpace)
             {
                 // Rotated once here, so later rotations of the object do not redirect the motion.
                 direction = transform.localRotation * direction;
             }
    }

    void OnEnable()
    {
        if(startFromZero)
        {
            // Shifts phase so that at enable time the argument equals 1. That gives f 0, the
            // curve's middle.
            phase = 1-Time.time*frequency;
        }
    }

    public void ForceInitPosition()
    {
        transform.localPosition = initPos;
    }

    void LateUpdate()
    {
            // PingPong trick: taking Abs of a shifted, wrapped time value creates a triangle-like (ping-pong) movement
            float f = Mathf.Abs( ((Time.time*frequency + phase) % 4) - 2) - 1;

            // Now instead of modyfying f make it an input for our animation curve
            Vector3 offset = direction * curve.Evaluate(f) * distance;

            // Aply movement (and mind your local space)
            transform.localPosition = initPos + offset;
    }
}
