/*
 * Moves the level-select character from smoothed, camera-relative stick input and swaps its
 * particle trail between ground and water. Update runs the current state before ComputeInputAxis,
 * so states test the previous frame's inputMagnitude against deadZone. Only the running state's
 * FixedUpdateState calls Move. LevelSelectManager freezes the character by switching to
 * staticState.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerLevelSelect : StateMachine<PlayerLevelSelect> {

    #region Internal Variabes

    [Header("Player Configuration")]
    public float normalSpeed = 2.7f;
    public float minSqrVelTrail = 1f;
    /// <summary>
    /// Compared with inputMagnitude, which is a squared length, so 0.02 matches a stick length of
    /// about 0.14.
    /// </summary>
    public float deadZone = 0.02f;
    [SerializeField] internal float inputAccel=7.5f;

    [Header("Ground Checker")]
    public bool isGrounded;
    public LayerMask groundLayer;
    public float distToGround = 0.15f;

    [Header("FX Particles Configuration")]
    public ParticleSystem fxRunningTrail;
    public ParticleSystem fxWaterTrail;
    public ParticleSystem fxWaterPuddle;


    // Estados ====
    internal PlayerSelectIdleState idleState = new PlayerSelectIdleState();
    internal PlayerSelectRunningState runningState = new PlayerSelectRunningState();
    internal PlayerSelectStaticState staticState = new PlayerSelectStaticState();
    // - Otros elementos:
    [HideInInspector] public Animator anim;
    [HideInInspector] public Rigidbody rb;

    /// <summary>
    /// When true, Move returns before touching the animator or the Rigidbody, so even the running
    /// state leaves the character in place.
    /// </summary>
    [HideInInspector] public bool isBusy = false;

    // Control del personaje.

    Vector3 moveVector;

    float lastUpdate;


    // Trail System
    [HideInInspector] public ParticleSystem currentTrail;
    [HideInInspector] public bool fxWaterTrailIsPlaying = false;
    #endregion

    void Awake() {
        // Conocer los animadores del player.
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();

        // Set before the first ChangeState because the running state plays and stops currentTrail
        // on enter and exit.
        currentTrail = fxRunningTrail;

        mainCameraTransform = Camera.main.transform;

        // Configurar el player.
        SetupStates(this, idleState, runningState, staticState);

        // Primer State por defecto del player
        ChangeState(idleState);
    }

    #region Monobehaviour Functions
    private void Update() {
        // Validar si está en transición de State -> True: No ejecuta State.
        if (!inTransition)
            currentState.UpdateState();

        GroundChecker();

        ComputeInputAxis();
    }

    private void LateUpdate() {
        if (!inTransition)
            currentState.LateUpdateState();

        CheckTrailFX();
    }

    private void FixedUpdate() {
        if(!inTransition)
            currentState.FixedUpdateState();
    }
    #endregion


    #region Input Functions

    /// <summary>
    /// Runs from FixedUpdateState, so Time.deltaTime below is the fixed step: at full input, with a
    /// 0.02 s step and normalSpeed 2.7, each step moves 0.054 units.
    /// </summary>
    public void Move() {
        // Salir si está bloqueado el movimiento.
        if (isBusy)
            return;

        moveVector = GetMoveVector();

        var inputValue = GetInputMagnitude();
        anim.SetFloat("speed",inputValue);

        rb.MovePosition(transform.position + moveVector * normalSpeed * Time.deltaTime);

        // The guard keeps the last facing when input reaches zero.
        if(moveVector.sqrMagnitude > 0)
            rb.MoveRotation(Quaternion.LookRotation(moveVector, Vector3.up));
    }
    #endregion

    #region Vector Functions
    
    public Vector3 GetMoveVector() {
        return inputVector;
    }


    public float GetInputMagnitude() {
        return inputMagnitude;
    }

    Transform mainCameraTransform;
    Vector3 inputVector;
    float inputMagnitude, inputMagnitudeRaw;
    float x = 0, z = 0;

    public void ComputeInputAxis() {
        // 1. Leer el input actual.
        var inputRaw = InputControl.current.Main.Move.ReadValue<Vector2>();

        // 2. Producir Aceleración/Desaceleración.
        x = Mathf.Lerp(x, inputRaw.x, Time.deltaTime * inputAccel);
        // Each frame x and z close a deltaTime*inputAccel share of the gap to the raw stick: at 60
        // fps and 7.5 that is 0.125, so a full push from rest gives 0.125, then about 0.234.
        z = Mathf.Lerp(z, inputRaw.y, Time.deltaTime * inputAccel);

        // 3. Contabilizar el vector de la cámara.
        Vector3 camForward = mainCameraTransform.forward;
        // Flattening the camera forward keeps its pitch from tilting or shortening the move
        // direction.
        camForward.y = 0;
        camForward.Normalize();

        Vector3 calcVector = Quaternion.LookRotation(camForward, Vector3.up) * new Vector3(x, 0, z);

        inputVector = Vector3.ClampMagnitude(calcVector, 1f);

        // The squared length, not the length: x = 0.5 gives 0.25, and a full diagonal gives 2,
        // clamped to 1. It feeds the deadZone checks and the animator speed.
        float sqrMag = x * x + z * z;
        inputMagnitude = Mathf.Clamp01(sqrMag);

        inputMagnitudeRaw = inputRaw.x * inputRaw.x + inputRaw.y * inputRaw.y;
    }
    #endregion


    void GroundChecker() {

        RaycastHit hit;
        // Sphere of radius distToGround starts 0.25 above the pivot and sweeps distToGround down,
        // ignoring triggers; with 0.15 its bottom moves from 0.10 above to 0.05 below the pivot.
        isGrounded = Physics.SphereCast(transform.position+Vector3.up*0.25f, distToGround, Vector3.down, out hit, distToGround, groundLayer, QueryTriggerInteraction.Ignore);

    }

    /// <summary>
    /// Runs at most every 0.08 s; the water flag makes each switch happen once per change of
    /// surface, and a miss keeps the current trail.
    /// </summary>
    void CheckTrailFX() {
        // Esperar por el siguiente update, no necesita actualizar todos los FRAMES.
        if (lastUpdate > Time.time)
            return;


        // Buscar el elemento del suelo con el PlayerSelect
        RaycastHit hit;
        // Unlike GroundChecker, this ray includes triggers, so water volumes on groundLayer count;
        // it reaches 0.2 below the pivot.
        if(Physics.Raycast(transform.position+Vector3.up, Vector3.down, out hit, 1.2f, groundLayer, QueryTriggerInteraction.Collide))
        {
            if(hit.collider.CompareTag("Water") && !fxWaterTrailIsPlaying)
            {
                // Cambiar trail a agua
                fxWaterTrail.Play();
                fxWaterPuddle.Play();

                fxRunningTrail.Stop();

                currentTrail = fxWaterTrail;
                fxWaterTrailIsPlaying = true;
            }
            else if(!hit.collider.CompareTag("Water") && fxWaterTrailIsPlaying)
            {
                // Cambiar trail a correr
                fxWaterTrail.Stop();
                fxWaterPuddle.Stop();

                fxRunningTrail.Play();

                currentTrail = fxRunningTrail;
                fxWaterTrailIsPlaying = false;
            }
        }

        // Configurar tiempo de espera.
        lastUpdate = Time.time + 0.08f;
    }
}


public class PlayerSelectIdleState : State<PlayerLevelSelect>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
    }

    /// <summary>
    /// Idle leaves above deadZone and running returns below it, using one threshold both ways.
    /// </summary>
    public override void UpdateState()
    {
        // Si presiona el input, va running.
        if (owner.GetInputMagnitude() > owner.deadZone) {
            owner.ChangeState(owner.runningState);
            return;
        }
    }
}

public class PlayerSelectRunningState : State<PlayerLevelSelect>
{
    public override void EnterState()
    {
        owner.currentTrail.Play();
    }

    public override void ExitState(State<PlayerLevelSelect> nextState)
    {
        owner.currentTrail.Stop();
    }

    public override void UpdateState()
    {
        // Vuelve a Idle si ya no presiona.
        if (owner.GetInputMagnitude() < owner.deadZone) {
            owner.ChangeState(owner.idleState);
            return;
        }
    }

    public override void FixedUpdateState()
    {
        owner.Move();
    }

}

/// <summary>
/// Zeroes the animator speed and never moves or changes state, so the character stays frozen until
/// another state is set from outside.
/// </summary>
public class PlayerSelectStaticState : State<PlayerLevelSelect>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
    }

    public override void UpdateState()
    {
        
    }

}
