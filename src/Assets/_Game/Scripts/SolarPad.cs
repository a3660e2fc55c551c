/*
 * Lights a pad when nothing on occludingLayer lies between it and the light direction, and fires
 * onActivateEvent only after the light has stayed unblocked for validateTime seconds. Start waits
 * two frames, reads the material and sets the pad off; LateUpdate then raycasts every frame. Each
 * change between lit and blocked swaps the color and cancels any pending activation, and losing
 * light after activation fires onDeactivateEvent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SolarPad : MonoBehaviour
{
    [SerializeField]
    private bool debug;
    [SerializeField]
    private Transform lightPoint;
    [SerializeField]
    private LayerMask occludingLayer;
    [SerializeField]
    private int materialIndex;
    [SerializeField]
    private float validateTime = 0.3f;
    [SerializeField]
    private Color offColor;
    [SerializeField]
    [ColorUsage(true, true)]
    private Color onColor;
    [SerializeField]
    private UnityEvent onActivateEvent;
    [SerializeField]
    private UnityEvent onDeactivateEvent;

    private Material mat;
    private Vector3 direction;

    private bool active;

    private bool blockingLight;
    private Coroutine co;
    private WaitForSeconds wait;

    private float dist = 25;

    bool isOn;

    bool initialized;

    IEnumerator Start ()
    {
        yield return null;

        yield return null;

        mat = GetComponent<Renderer>().materials[materialIndex];
        // The ray is cast toward the light, opposite to the direction lightPoint faces.
        direction = -lightPoint.forward;

        mat.color = offColor;
        active = false;

        blockingLight = true;

        if (debug) UnityEngine.Debug.Log("[SolarPad] Start Deactivate");
        onDeactivateEvent.Invoke();

        wait = new WaitForSeconds(validateTime);

        initialized = true;
    }

    void LateUpdate()
    {
        if (!initialized) return;

        // Only hits within dist, 25 units, count as blocking the light.
        blockingLight = Physics.Raycast( transform.position, direction, dist, occludingLayer);

        // active equal to blockingLight means the state and the ray disagree: the ray is blocked
        // while active, or clear while inactive.
        if (active == blockingLight )
        {
            active = !active;

            mat.color = active ? onColor : offColor;

            if (co != null)
            {
                StopCoroutine(co);
            }

            if (active)
            {
                co = StartCoroutine(Validate());
            }
            else if (isOn)
            {
                if (debug) UnityEngine.Debug.Log("[SolarPad] Deactivate");

                onDeactivateEvent.Invoke();
                isOn = false;
            }
            return;
        }

    }

    IEnumerator Validate()
    {
            if(debug) Debug.Log("[SolarPad] Start Coroutine.");
            yield return wait;

            if (debug) Debug.Log("[SolarPad] Activate");

            onActivateEvent.Invoke();

            isOn = true;

            if (debug) Debug.Log("[SolarPad] End of Coroutine");
    }
}
