/*
 * Adds a slow handheld wobble to the local position and rotation around their starting values
 * while active. It hands itself to the CameraPoint on the same object.
 */
using UnityEngine;

public class CameraHandShake : MonoBehaviour
{
    [SerializeField] private float speed = 0.8f;
    [SerializeField] private float amplitude = 0.015f;

    [SerializeField] private float degrees = 0.3f;

    private Vector3 initPosition;
    private Quaternion initRotation;
    private bool active;

    private void Start()
    {
        initPosition = transform.localPosition;
        initRotation = transform.localRotation;
        GetComponent<CameraPoint>().SetHandcamShake(this);
    }

    private void Update()
    {
        if (!active) return;

        // Subtracting 0.5 centres the noise near zero. Sampling along different axes keeps the x
        // and y motion apart, so offsets stay near ±amplitude/2 and ±degrees/2.
        float increaseX = Mathf.PerlinNoise(Time.time * speed, 0f) - .5f;
        float increaseY = Mathf.PerlinNoise(0f, Time.time * speed) - .5f;

        Vector3 position = new Vector3(increaseX * amplitude, increaseY * amplitude, 0f);
        transform.localPosition = initPosition + position;

        Quaternion dir = Quaternion.Euler(increaseX * degrees, increaseY * degrees, 0f);
        transform.localRotation = initRotation * dir;
    }

    public void SetActive(bool value)
    {
        active = value;
    }
}
