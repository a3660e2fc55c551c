/*
 * Drives player sound effects through FMOD. One looping footsteps event is created, attached and
 * started in Start, then steered through its doStep, groundKind, water and bush parameters.
 * LateUpdate classifies the ground by collider tag, and PlayStep maps that to a number.
 * Overlapping water triggers are counted so the water parameter stays on until the last one is
 * left. Swim and dive one-shots follow the swim kind that the player states set.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class StepSounds : MonoBehaviour
{

    [Header("Footsteps Configuration")]
    [SerializeField]
    private LayerMask groundLayer;

    public enum groundKind { general, grass, water, wood, iron, snow, rock, dirt }
    /// <summary>
    /// Written by LateUpdate's raycast or SetKind, and read by PlayStep.
    /// </summary>
    groundKind kind;

    public enum swimKind { none, idle, moving, diving}
    [SerializeField]
    swimKind _swimKind;

    [Space(16)]
    [Header("FMOD Sounds")]
    [EventRef][SerializeField]
    string sfx_playerFootsteps;
    EventInstance e_footsteps;
    ParameterInstance p_groundkind;
    ParameterInstance p_water;
    ParameterInstance p_bush;
    ParameterInstance p_doStep;

    [Header("Swim and Dive")]
    [EventRef][SerializeField]
    string sfx_playerSwimMove;
    [EventRef][SerializeField]
    string sfx_playerSwimIdle;
    [EventRef][SerializeField]
    string sfx_playerDiveMove;

    float lastStep;
    float lastUpdate;

    [SerializeField]
    int waterTriggersIn;

    // Start is called before the first frame update
    void Start()
    {
        e_footsteps = RuntimeManager.CreateInstance(sfx_playerFootsteps);
        e_footsteps.getParameter("doStep", out p_doStep);
        e_footsteps.getParameter("groundKind", out p_groundkind);
        e_footsteps.getParameter("water", out p_water);
        e_footsteps.getParameter("bush", out p_bush);

        Rigidbody rb = GetComponent<Rigidbody>();
        RuntimeManager.AttachInstanceToGameObject(e_footsteps, transform, rb);
        e_footsteps.start();
    }

    private void OnDestroy()
    {
        e_footsteps.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        e_footsteps.release();
    }

    public void PlayStep()
    {
        if (sfx_playerFootsteps == "") return;

        // Map the ground kind to the event's numeric value; snow, water and general all send 0,
        // while wood, for example, sends 2.
        switch (kind)
        {
            case groundKind.grass:
                p_groundkind.setValue(1);
                break;
            case groundKind.wood:
                p_groundkind.setValue(2);
                break;
            case groundKind.dirt:
                p_groundkind.setValue(3);
                break;
            case groundKind.iron:
                p_groundkind.setValue(4);
                break;
            case groundKind.rock:
                p_groundkind.setValue(5);
                break;
            default:
                p_groundkind.setValue(0);
                break;            
        }
        p_doStep.setValue(1);
    }
    
    public void SetKind(groundKind g_kind)
    {
        kind = g_kind;
    }

    public void SetSwimKind(swimKind s_kind)
    {
        _swimKind = s_kind;
    }

    private void LateUpdate()
    {
        // lastUpdate holds the next allowed time, so the raycast runs at most once per 0.08 s,
        // e.g. after t=1.00 the next is at t=1.08.
        if (lastUpdate > Time.time) return;

        // The ray starts one unit above the pivot and reaches 1.2 units, so it finds ground up to
        // 0.2 below the pivot, triggers included; with no hit, the previous kind is kept. Sand
        // maps to rock.
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit, 1.2f, groundLayer, QueryTriggerInteraction.Collide))
        {
            if (hit.collider.CompareTag("Grass"))
                kind = groundKind.grass;
            else if (hit.collider.CompareTag("Wood"))
                kind = groundKind.wood;
            else if (hit.collider.CompareTag("Iron"))
                kind = groundKind.iron;
            else if (hit.collider.CompareTag("Snow"))
                kind = groundKind.snow;
            else if (hit.collider.CompareTag("Sand"))
                kind = groundKind.rock;
            else if (hit.collider.CompareTag("Dirt"))
                kind = groundKind.dirt;
            else kind = groundKind.general;
        }

        lastUpdate = Time.time + 0.08f;
    }

    void PlaySwim(int value)
    {
        // Read step loop 
        if (Time.time <= lastStep) return;

        // Moving plays nothing; idle picks the idle sound only when value is 0, and the move sound
        // otherwise.
        switch(_swimKind)
        {
            case swimKind.idle:
                RuntimeManager.PlayOneShot(value == 0 ? sfx_playerSwimIdle : sfx_playerSwimMove);
                break;
            case swimKind.diving:
                RuntimeManager.PlayOneShot(sfx_playerDiveMove);
                break;
        }

        // lastStep holds the earliest next time, which limits these sounds to one per 0.4 s; it is
        // pushed forward even when nothing played.
        lastStep = Time.time + 0.4f;
    }

    private void OnTriggerEnter(Collider other)
    {
        // The post-increment tests the count before entering, so water switches on only for the
        // first of overlapping triggers (0 to 1).
        if (other.CompareTag("Water"))
            if (waterTriggersIn++ <= 0)
                p_water.setValue(1);

        if (other.CompareTag("Bush"))
            p_bush.setValue(1);
    }

    private void OnTriggerExit(Collider other)
    {
        // The pre-decrement tests the count after leaving, so water switches off only when the
        // last overlapped trigger is exited (1 to 0).
        if (other.CompareTag("Water"))
            if (--waterTriggersIn <= 0)
                p_water.setValue(0);

        if (other.CompareTag("Bush"))
            p_bush.setValue(0);
    }
}
