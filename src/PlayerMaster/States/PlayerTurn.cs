using System;
using UnityEngine;

// Provides turn values for animations parameter.
public class PlayerTurn : MonoBehaviour
{
    [SerializeField] bool debug = true;
    [SerializeField, Range(0.0f, 10.0f)]
    private float smooth = 0.2f;
    [SerializeField]
    private float turningMultiplyer = 1.0f;

    Vector3 dynamicDirection = Vector3.forward;    // Player's forward facing direction with dinamyc smootherig
    Animator anim;

    void Start()
    {
        dynamicDirection = transform.forward;
        anim = GetComponent<Animator>();
    }

    void Update()
    {
        if (GameMaster.main && GameMaster.main.isPaused) return;

        Vector3 facingDirection = transform.forward;
        // Lerp factor is smooth * deltaTime: with smooth 0.2 at 60 fps the lagging direction
        // closes about 0.33% of the gap per frame.
        dynamicDirection = Vector3.Lerp(dynamicDirection, facingDirection, smooth * Time.deltaTime);

        float speed = anim.GetFloat("speed");
        // Positive when the lagging direction is left of facing, as after a right turn; multiplied
        // by speed, so standing still gives zero turn.
        float turn = -Vector3.Dot(transform.right, dynamicDirection) * turningMultiplyer * speed;
        anim.SetFloat("turn", turn);

        if (debug)
        {
            Debug.DrawRay(transform.position, facingDirection, Color.blue);                  // Player forward facing direction.
            Debug.DrawRay(transform.position, dynamicDirection, Color.magenta);              // Facing direction with smoothing.
            Debug.DrawRay(transform.position, transform.right * turn, Color.red);           // Character right multiplied by turning amount.
        }
    }
}
