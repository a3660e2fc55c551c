/*
 * Drives one player clone: spawning it at a position with a limited lifetime, running its state
 * logic each frame, and killing it when its lifetime runs out, it leaves the camera view, sinks
 * too far below water, enters a dead zone or takes damage of an accepted kind. Start wires the
 * states, the life-time UI found by tag, checkpoint save and reload, and game-wide freeze,
 * game-over and spawn events, and OnDestroy removes the same handlers. Each frame Update runs the
 * current state, then the ground and water checks, then reads movement input turned to the camera,
 * which states consume through Move, Swim and GetMoveVector. Grab, throw, drop, jump and
 * ground-pound input callbacks switch states, and the held object lives in grabbedObj until it is
 * thrown, dropped, vanished or handed to a mechanism.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

/// <summary>
/// isMirrored selects which clone this instance is: the black clone's tagged life-time UI, its
/// spawn event and negated stick input, or the white clone's counterparts.
/// </summary>
public class RaccooCloneMaster : StateMachine<RaccooCloneMaster>, IKillable {
    // All data that needs to be part of the Checkpoint Saved Data
    internal struct SavedState
    {
        /// <summary>
        /// Filled by SaveCheckpointData and read back field by field in LoadCheckpointData; only
        /// the held object's reference is kept, not its position.
        /// </summary>
        internal State<RaccooCloneMaster> currentState;
        internal State<RaccooCloneMaster> lastState;
        internal Vector3 position;
        internal Quaternion rotation;
        internal IGrabbable grabbedObj;

        public void SetState(State<RaccooCloneMaster> _curState, State<RaccooCloneMaster> _lastState, Vector3 _position, Quaternion _rotation, IGrabbable _grabbedObj){
            currentState = _curState;
            lastState = _lastState;
            position = _position;
            rotation = _rotation;
            grabbedObj = _grabbedObj;
        }

        public void GetState(out State<RaccooCloneMaster> _curState, out State<RaccooCloneMaster> _lastState, out Vector3 _position, out Quaternion _rotation, out IGrabbable _grabbedObj){
            _curState = currentState;
            _lastState = lastState;
            _position = position;
            _rotation = rotation;
            _grabbedObj = grabbedObj;
        }
    }


    public delegate void MyDelegate(Vector3 position, float lifeTime);
    /// <summary>
    /// Static events shared by every clone instance; Start subscribes SpawnClone only to the one
    /// matching isMirrored, so OnActivateBlackClone spawns the mirrored clone.
    /// </summary>
    public static MyDelegate OnActivateBlackClone;
    public static MyDelegate OnActivateWhiteClone;
    
    public delegate void MyTransfDelegate(Transform t);
    public static MyTransfDelegate OnDestroyBlackClone;
    public static MyTransfDelegate OnDestroyWhiteClone;
    public static MyTransfDelegate OnGrabCallback;
    public static MyTransfDelegate OnThrowCallback;

    public delegate void MyVoidDelegate();

	/// <summary>
	/// Bit flags tested against the kind passed to ApplyDamage; a kind sharing no bit with this
	/// mask is ignored.
	/// </summary>
	[EnumFlag("•Receive Damage From")]
	public ObjectKind receiveDamageFrom;

    [Header("•GameObject Configuration")]
    [SerializeField] internal GameObject playerObject = null;
    [SerializeField] internal GameObject baseMesh = null;

    [Header("•Colliders")]
    [SerializeField] internal GameObject standingColliderObj = null;
    [SerializeField] internal GameObject grabbingColliderObj = null;
    [SerializeField] internal GameObject divingColliderObj = null;

    /// <summary>
    /// Units per second used by Move; grabbingSpeed replaces normalSpeed while isGrabbing is set.
    /// </summary>
    [SerializeField] internal float normalSpeed = 4.25f;
    [SerializeField] internal float grabbingSpeed = 2.5f;
    [SerializeField] internal float actionInterval = 0.4f;
    [SerializeField] internal float jumpPower = 7.8f;
	[SerializeField] internal float jumpCounterForce = 30;
	[SerializeField] internal float jumpingMultiplier = 2.5f;
	[SerializeField] internal float fallingMultiplier = 2.2f;
    [SerializeField] internal float damageInvicibleTime = 1.4f;
    [Header("•Player Configuration")]
    [SerializeField] internal bool isMirrored = false;
    [SerializeField] internal bool isGrabbing = false;
    [SerializeField] internal LayerMask enemyLayer = new LayerMask();
    [SerializeField] internal GameObject playerShadow = null;
   
	[Header("•Controller Input")]
	[SerializeField] internal float deadZone = 0.01f;
	[SerializeField] internal float inputAccel = 7.5f;

	[SerializeField] internal float groundCastOrigin = 0.3f;
	[SerializeField] internal float groundCastRadiusIn = 0.08f;
	[SerializeField] internal float groundCastMaxDistanceIn = 0.25f;
	[SerializeField] internal float groundCastRadiusOut = 0.18f;
	[SerializeField] internal float groundCastMaxDistanceOut = 0.22f;
	[Header("•Ground Checker")]
	[SerializeField] internal bool isGrounded = false;
	[SerializeField] internal LayerMask groundLayer = new LayerMask();
	[SerializeField] internal LayerMask bouncingLandLayer = new LayerMask();
	[SerializeField] internal LayerMask waterLayer = new LayerMask();
	[SerializeField] internal Vector3 surfaceNormal = new Vector3();
	/// <summary>
	/// Only the y component is used: landing on bouncingLandLayer sets sc.accel_gravity.y to it.
	/// </summary>
	[SerializeField] internal Vector3 rebootForce = new Vector3(0, 7, 0);
	[SerializeField] private Transform grabAnchor = null; 

    [Header("•Grab Configuration")]
	[SerializeField] internal float grabRadius = 0.75f;
	/// <summary>
	/// A dot-product threshold: a grabbable counts as in front only when the cosine between forward
	/// and the direction to it exceeds this, so 0.10 allows about 84 degrees either side.
	/// </summary>
	[SerializeField] internal float grabMinSight = 0.10f;
	[SerializeField] private float throwPower = 12;
	/// <summary>
	/// Serves both as the ray length in GetDropDistance and as the gap kept between the clone and
	/// the hit point.
	/// </summary>
	[SerializeField] private float dropDistance = 0.64f;
	[HideInInspector] public IGrabbable grabbedObj;

	[Header("•Ground Pound Configuration")]
	[SerializeField] internal float groundPoundSpeed = 37;
	[SerializeField] internal float groundPoundRadius = 0.25f;
    [SerializeField] internal LayerMask groundPoundLayer = new LayerMask();
	[SerializeField] internal float castRadius = 0.4f;

	/// <summary>
	/// World y of the last Water trigger entered; WaterLevelChecker compares the clone's height
	/// against it.
	/// </summary>
	[HideInInspector] public float waterLevel = 0;
	[HideInInspector] public bool inWater = false;
	[Header("•Underwater Configuration")]
	[SerializeField] internal float waterDamp = 15;
	[SerializeField] internal float waterPushBack = 80;
	[SerializeField] internal float floatOffset = 0.25f;
	[SerializeField] internal float floatMaxHeight = 0.75f;
	/// <summary>
	/// Depth below waterLevel beyond which the clone dies: with 0.65, a clone 0.7 below the surface
	/// switches to deadState.
	/// </summary>
	[SerializeField] private float minWaterLevel = 0.65f;
	[SerializeField] private float swinSpeed = 1.4f;
	[SerializeField] private float diveSpeed = 1.6f;

	[Header("•FX Particles Configuration")]
	[SerializeField] internal ParticleSystem fxRunningTrail = null;
	[SerializeField] internal ParticleSystem fxGroundPound = null;
	[SerializeField] internal ParticleSystem fxUnderwaterBubbles = null;
	[SerializeField] internal ParticleSystem fxWaterPuddle = null;
	[SerializeField] internal ParticleSystem fxJump = null;
	[SerializeField] internal ParticleSystem fxLand = null;
	[SerializeField] internal ParticleSystem fxInvisibleFloor = null;
	[SerializeField] internal ParticleSystem fxPoundTrail = null;
	[SerializeField] internal ParticleSystem fxDissolve = null;
    [SerializeField] internal ParticleSystem fxAwake = null;

    [Header("FMOD Sounds")]
	[Space(16)]
    [EventRef][SerializeField] private string sfx_playerJump = "";
    [EventRef][SerializeField] private string sfx_playerThrow = "";
    [EventRef][SerializeField] private string sfx_playerGroundPound = "";
    [EventRef][SerializeField] private string sfx_cloneBreak = "";


    //Monos
    internal SeventhController sc = null;
    internal CharacterController cc = null;
    internal Animator anim = null;

	[Header("•UI Configuration")]
	[SerializeField] internal Transform ui_LifeTransform = null;
    [SerializeField] internal UICloneLifeTime ui_LifeTime = null;


	//Character Variables
	internal bool isJumping = false;
    internal bool isBusy = false;
    [SerializeField] internal bool isActive = true;
    internal Vector3 receivePrizePosition = new Vector3();
    internal float animSpeed = 0;
    internal float nextDamage = 0;
	internal StepSounds stepSounds = null;

    // Player Movement
	private Vector3 moveVector = new Vector3(); //Final Direction

	// Coroutines
	private Coroutine co = null;

    // Components
    private Camera mainCamera;
    /// <summary>
    /// Lifetime in seconds; myLifeTime below is the remaining fraction, running from 1 down to 0,
    /// and spawnTime is when the countdown may begin.
    /// </summary>
    private float myLifeTimeDuration;
    private float myLifeTime = 0;
    private float spawnTime = 0;
    internal SavedState savedData;

    //States
    internal RaccooCloneInactiveState inactiveState = new RaccooCloneInactiveState();
    internal RaccooCloneIdleState idleState = new RaccooCloneIdleState();
    internal RaccooCloneRunningState runningState = new RaccooCloneRunningState();
    internal RaccooCloneJumpingState jumpingState = new RaccooCloneJumpingState();
    internal RaccooCloneGrabIdleState grabIdleState = new RaccooCloneGrabIdleState();
    internal RaccooCloneGrabRunningState grabRunningState = new RaccooCloneGrabRunningState();
    internal RaccooCloneGrabFallingState grabFallingState = new RaccooCloneGrabFallingState();
    internal RaccooCloneFallingState fallingState = new RaccooCloneFallingState();
    internal RaccooCloneThrowingState throwingState = new RaccooCloneThrowingState();
    internal RaccooCloneDroppingState droppingState = new RaccooCloneDroppingState();
    internal RaccooCloneGroundSlamState grounPoundState = new RaccooCloneGroundSlamState();
    internal RaccooCloneDeadState deadState = new RaccooCloneDeadState();
    internal RaccooCloneStaticState staticState = new RaccooCloneStaticState();


    /// <summary>
    /// Spawns the clone in the given position with a given lifeTime duration.
    /// This function is used as a callback
    /// </summary>
    public void SpawnClone(Vector3 spawnPosition, float lifeTime){

        // Ignored once the game is over or finished. Any running spawn coroutine is stopped, so a
        // repeated call restarts the sequence instead of running two at once.
        if(GameMaster.main.state == _GameState.gameover || GameMaster.main.state == _GameState.finished) return;

        if(co != null) StopCoroutine(co);

        // A held object is released upward and made available again before the clone is moved to
        // the new spawn point.
        if(grabbedObj != null){
            grabbedObj.Drop(Vector3.up, 5);
            grabbedObj.SetAvailable(true);
            grabbedObj = null;
        }

    	co = StartCoroutine(IESpawnClone(spawnPosition));

        // Life restarts full; with lifeTime 10, SetUiLifeTime subtracts deltaTime/10 per frame, so
        // myLifeTime reaches 0 about 10 seconds after the countdown begins.
        myLifeTimeDuration = lifeTime;
        myLifeTime = 1;
        ui_LifeTime.mainFill = 1;
        ui_LifeTime.SetFlick(false);
        ui_LifeTime.UpdateValue();

        // SetUiLifeTime skips the decrement until this time, so the countdown starts 1.2 seconds
        // after the call.
        spawnTime = Time.time + 1.2f;
    }

    /// <summary>
    /// Spans at least two frames: a live clone is sent to deadState first, moved on the next frame,
    /// and only a frame later made non-kinematic, reset and put into idleState. It then registers
    /// with the camera and SharedManager.players and ends with a one-second busy window.
    /// </summary>
    private IEnumerator IESpawnClone(Vector3 spawnPosition) {
        isBusy = true;
        sc.isKinematic = true;
        if(currentState != deadState && currentState != inactiveState) ChangeState(deadState);

        yield return null;

        transform.position = spawnPosition;

        yield return null;

        //Spawn Smoke
        fxAwake.Play();

        sc.isKinematic = false;
        ResetControllerVelocities();
        sc.DampInertia();

        anim.SetFloat("speed",0);
        // Rebind returns the Animator to its default pose before the awake trigger is set, so the
        // trigger starts from a clean state.
        anim.Rebind();
        anim.SetTrigger("awake");

        SetDefaultColliders();
        cc.detectCollisions = true;
        baseMesh.SetActive(true);        
        ChangeState(idleState);

        if(CameraView.main != null) CameraView.main.AddCameraTarget(transform);
        SharedManager.players.Add(transform);

        SetBusy(1.0f);
    }

    /// <summary>
    /// Restarts the busy window: the previous BusyInterval is stopped, so the latest interval wins
    /// rather than the longest; SetBusy(1.6) followed by SetBusy(0.5) clears isBusy after 0.5
    /// seconds.
    /// </summary>
    internal void SetBusy(float interval){
        if(busyCo != null) StopCoroutine(busyCo);
        busyCo = StartCoroutine(BusyInterval(interval));
    }


    // Start is called before the first frame update
    void Start()
    {
        // Components are fetched here, so the other methods rely on Start having run; the
        // life-time UI is located by tag according to isMirrored.
        sc = GetComponent<SeventhController>();
        cc = GetComponent<CharacterController>();
    	anim = GetComponent<Animator>();
        stepSounds = GetComponent<StepSounds>();
        
        mainCamera = Camera.main;

    	ui_LifeTransform = isMirrored ? GameObject.FindGameObjectWithTag("BlackRaccooUILifeTime").transform : GameObject.FindGameObjectWithTag("WhiteRaccooUILifeTime").transform;
        ui_LifeTime = ui_LifeTransform.GetComponent<UICloneLifeTime>();

        SetupStates(this, new State<RaccooCloneMaster>[]{
            inactiveState,
            idleState,
            runningState,
            jumpingState,
            grabIdleState,
            grabRunningState,
            grabFallingState,
            fallingState,
            throwingState,
            droppingState,
            grounPoundState,
            deadState,
            staticState
        });

        // The clone stays in inactiveState until SpawnClone moves it through deadState to
        // idleState.
        ChangeState(inactiveState);

        // Each subscription here is matched by a removal in OnDestroy; keeping the two lists in
        // step stops static events from calling into a destroyed object.
        CheckpointManager.main.CheckForActives += SaveCheckpointData;
        CheckpointManager.main.OnReload_Durable += LoadCheckpointData;

        sc.OnLandCallback += OnLandCallback;

        GameMaster.GameOverDelegate += OnMainPlayerDie;
        GameMaster.OnFreezePlayer += OnFreezePlayer;
        GameMaster.OnUnfreezePlayer += OnUnfreezePlayer;
        GameMaster.VanishAllEnemies += OnMainPlayerDie;

        // Only the spawn event for this clone's colour is subscribed; OnDestroy removes SpawnClone
        // from both, and removing a delegate that was never added does nothing.
        if(isMirrored) OnActivateBlackClone += SpawnClone;
        else OnActivateWhiteClone += SpawnClone;
    }

    void OnDestroy(){
        CheckpointManager.main.CheckForActives -= SaveCheckpointData;
        CheckpointManager.main.OnReload_Durable -= LoadCheckpointData;

        sc.OnLandCallback -= OnLandCallback;

        GameMaster.GameOverDelegate -= OnMainPlayerDie;
        GameMaster.OnFreezePlayer -= OnFreezePlayer;
        GameMaster.OnUnfreezePlayer -= OnUnfreezePlayer;
        GameMaster.VanishAllEnemies -= OnMainPlayerDie;

        OnActivateBlackClone -= SpawnClone;
        OnActivateWhiteClone -= SpawnClone;

        // Lets the current state run its exit logic on destruction, with null as the next state.
        if(currentState != null) currentState.ExitState(null);
    }
   
    // Update is called once per frame
    void Update() {
        // While paused nothing runs; outside play mode the state update stops, but ground, water
        // and input checks still run.
        if(GameMaster.main.isPaused) return;
        if(!inTransition && GameMaster.main.state == _GameState.play) currentState.UpdateState();
        
        GroundChecker();
        WaterLevelChecker();
        ComputeInputAxis();

        // The life countdown and the off-screen check run only for a live clone, so an inactive or
        // dead clone never triggers them.
        if(currentState != deadState && currentState != inactiveState){
            SetUiLifeTime();
            CheckViewport();
        }
    }

    void LateUpdate() {
        if(GameMaster.main.isPaused || GameMaster.main.state != _GameState.play) return;
        if(!inTransition) currentState.LateUpdateState();
    }

    void FixedUpdate() {
        if(GameMaster.main.isPaused) return;
        if(!inTransition && GameMaster.main.state == _GameState.play) currentState.FixedUpdateState();
        // Called on every physics step that is not paused, even when the state's FixedUpdateState
        // is skipped.
        sc.SC_Update();
    }

    void OnTriggerEnter(Collider other){
        // The state sees every trigger first; the water and dead-zone handling below runs whatever
        // the state did.
        currentState.OnTriggerEnter(other);

        //Water Box Check
        if(other.CompareTag("Water")){
            waterLevel = other.transform.position.y;
            inWater = true;
            fxWaterPuddle.Play();
            fxRunningTrail.Stop();
        }
        else if(other.CompareTag("DeadZone")){
            // Skipped when already dead, so a dead-zone trigger does not enter deadState again.
            if(currentState == deadState) return;
            DeadFall();
        }
    }

    void OnTriggerExit(Collider other){
        currentState.OnTriggerExit(other);

        //Water Box Check
        if(other.CompareTag("Water")){
            inWater = false;
            fxWaterPuddle.Stop();

            // The running trail, stopped on entering water, restarts only if the clone is still
            // running when it leaves.
            if(currentState == runningState) fxRunningTrail.Play();
        }
    }

    private void GroundChecker(){
        bool grounded = sc.isGrounded;
        surfaceNormal = sc.surfaceNormal;

        // Losing ground while idle or running switches to fallingState unless busy; losing it
        // while carrying switches to grabFallingState even when busy.
        if(!grounded && (currentState == idleState || currentState == runningState) && !isBusy){
            ChangeState(fallingState);
        }
        else if(!grounded && (currentState == grabIdleState || currentState == grabRunningState)){
            ChangeState(grabFallingState);
        }

        isGrounded = grounded;
    }

    private void OnLandCallback(RaycastHit _hit){
        if(currentState == deadState) return;

        // A bounce needs a non-trigger collider whose layer bit is in bouncingLandLayer and no
        // ground pound; a collider on layer 8 tests bit 1 << 8 = 256 against the mask.
        if(currentState != grounPoundState && !_hit.collider.isTrigger && ((1 << _hit.collider.gameObject.layer) & bouncingLandLayer) != 0){
            sc.accel_gravity.y = rebootForce.y;
            anim.SetTrigger("jump");
        }

        // Any landing surface with an IReceiveJumpCallback is notified, whether or not a bounce
        // happened.
        var jumpReceiver = _hit.transform.GetComponent<IReceiveJumpCallback>();
        if(jumpReceiver != null){
            jumpReceiver.OnReceiveJump(transform, this);
        }
    }

    private void WaterLevelChecker(){
        if(!inWater || currentState == staticState || currentState == deadState) return;

        // Positive when the clone is below the surface: waterLevel 2 and y 1.5 give 0.5, under
        // minWaterLevel 0.65, so the clone lives.
        float wDistance = waterLevel - transform.position.y;

        //Move water puddle effect up following water level
        if(wDistance < 5){
            Vector3 w = fxWaterPuddle.transform.position;
            w.y = waterLevel + 0.02f;
            fxWaterPuddle.transform.position = w;
        }

        if(wDistance > minWaterLevel){
            ChangeState(deadState);
            return;
        }
    }

    private void CheckViewport(){
    	Vector3 pos = mainCamera.WorldToViewportPoint(transform.position);
    	// Viewport coordinates run 0 to 1 across the screen; the margins let the clone go 0.4 past
    	// either side, 0.7 below and 0.5 above before it dies, so x = 1.45 kills it.
    	if(pos.x < -0.4f || pos.x > 1.4f || pos.y < -0.7f || pos.y > 1.5f){
            Debug.Log(pos);
            ChangeState(deadState);
            return;
    	}
    }

    private void SetUiLifeTime(){

        // Death is checked before the decrement at the end, so the clone dies on the frame after
        // myLifeTime reaches zero. Below 30 percent the bar flicks, and it follows a point one
        // unit above the clone in screen space.
        if(myLifeTime <= 0){
            ChangeState(deadState);
            return;
        }

    	ui_LifeTime.mainFill = myLifeTime;
        if(ui_LifeTime.mainFill < 0.3f) ui_LifeTime.SetFlick(true);

        Vector2 pos = mainCamera.WorldToScreenPoint(transform.position + Vector3.up);
        ui_LifeTransform.position = pos;

        // The countdown pauses during the spawn delay and while frozen in staticState.
        if(spawnTime > Time.time || currentState == staticState) return;
        myLifeTime -= Time.deltaTime / myLifeTimeDuration;
    }
  
    private void OnFreezePlayer(){
        // Freezing only affects a live clone; OnUnfreezePlayer resumes from lastState.
        if(currentState != inactiveState && currentState != deadState) ChangeState(staticState);
    }
   
    private void OnUnfreezePlayer(){
        if(currentState == inactiveState || currentState == deadState) return;

        // Jumping, dropping and throwing are not resumed after a freeze; the clone returns to
        // idleState instead.
        if(lastState == jumpingState || lastState == droppingState || lastState == throwingState){
            ChangeState(idleState);
            return;
        }

        ChangeState(lastState);
    }

    private void DeadFall(){
        // Kill Player
        ChangeState(deadState);
    }

    public void ResetControllerVelocities(){
        sc.accel_gravity = Vector3.zero;
        sc.externalForces = Vector3.zero;
        sc.inertia = Vector3.zero;
    }

    // Normalize input vector using input accel and camera rotation
    float x, z;
    Vector3 inputVector;

    public void ComputeInputAxis(){
        // The mirrored clone negates both axes of the shared move input, so it moves opposite to
        // the stick.
        Vector2 input = isMirrored ? - InputControl.current.Main.Move.ReadValue<Vector2>() : InputControl.current.Main.Move.ReadValue<Vector2>();

        // Acceleration
        x = Mathf.Lerp(x, input.x, Time.deltaTime * inputAccel);
        z = Mathf.Lerp(z, input.y, Time.deltaTime * inputAccel);

        // Loooking to the mainCamera
        Vector3 cameraForward = mainCamera.transform.forward;
        // Flattening the camera's forward vector makes stick-up move the clone along the ground in
        // the direction the camera faces.
        cameraForward.y = 0;
        cameraForward.Normalize();
        Quaternion axisRot = Quaternion.LookRotation(cameraForward,Vector3.up);

        // Generate vector based on camera direction and magnitude
        Vector3 axis = axisRot * new Vector3(x,0,z);
        // Clamped to length 1, so diagonal input is no faster than straight input.
        inputVector = Vector3.ClampMagnitude(axis,1);

        // Handle animation magnitude

        float inputProd = x*x + z*z;
        inputMagnitude = Mathf.Clamp01(inputProd);
        
        inputMagnitudeRaw = input.x * input.x + input.y * input.y;
    }
    internal float inputMagnitude, inputMagnitudeRaw;

    /// <summary>
    /// Clearing the smoothed values makes movement restart from zero; BusyInterval and
    /// TrowGrabbedObj both call this.
    /// </summary>
    public void ResetInputAxis(){
        x = z = 0;
    }
   
    public Vector3 GetMoveVector(){
        return inputVector;
    }

    public float GetInputMagnitude(){
        return inputMagnitude;
    }

    /// <summary>
    /// Standing collider on, grabbing and diving colliders off; ParentGrabbedObj turns the grabbing
    /// collider back on.
    /// </summary>
    internal void SetDefaultColliders(){
        cc.enabled = true;
        standingColliderObj.SetActive(true);
        grabbingColliderObj.SetActive(false);
        divingColliderObj.SetActive(false);

    }

    private void SaveCheckpointData(){
        if(debug) Debug.Log("[RaccooCloneMaster] Save Checkpoint.");
        // Runs on CheckpointManager.CheckForActives and stores the current and last state, pose
        // and held object.
        savedData.SetState(currentState, lastState, transform.position, transform.rotation, grabbedObj);
    }

    private void LoadCheckpointData(){
        if(debug) Debug.Log("[RaccooCloneMaster] Loading Checkpoint.");

        // Pose is applied while kinematic. A saved held object takes precedence over the saved
        // state: it is marked unavailable again and the clone enters grabIdleState. lastState is
        // written after ChangeState, so the saved value is the one kept.
        sc.isKinematic = true;
        transform.position = savedData.position;
        transform.rotation = savedData.rotation;
        
        if(savedData.grabbedObj != null){
            grabbedObj = savedData.grabbedObj;
            grabbedObj.SetAvailable(false);
            ChangeState(grabIdleState);
        }
        else ChangeState(savedData.currentState);

        lastState = savedData.lastState;
        sc.isKinematic = false;
        sc.DampInertia();
    }


    /// <summary>
    /// Shows the mesh and colliders again and returns to idleState with a 1.6 second busy window,
    /// without moving the clone or refilling its lifetime.
    /// </summary>
    public void Revive(){

        baseMesh.SetActive(true);

        SetDefaultColliders();
        fxAwake.Play();

        SetBusy(1.6f);
        
        if(CameraView.main != null) CameraView.main.AddCameraTarget(transform);
        ChangeState(idleState);
        anim.Rebind();
    }

    private void OnMainPlayerDie(){
        if(currentState != inactiveState) ChangeState(deadState);
    }

    //Public Callback for Map Spikes
    public void IntervalAfterPause(){
        // isBusy is set for a single frame, which pauses Move and Swim and the idle/running fall
        // check for that frame.
        StartCoroutine(PauseInterval());
    }

    IEnumerator PauseInterval(){
        isBusy = true;
        yield return null;
        isBusy = false;
    }

    internal void JumpClone(UnityEngine.InputSystem.InputAction.CallbackContext callback){ 
        // Ignored outside play mode or when the jump button is overridden.
        if(GameMaster.main.state != _GameState.play || GameMaster.main.JumpButtonOverridden) return;
        ChangeState(jumpingState);
    }

    internal void GroundPoundClone(UnityEngine.InputSystem.InputAction.CallbackContext callback){
        // Rejected within 0.15 seconds of the last state transition, so a ground pound cannot
        // directly follow another state change.
        if(lastTransition + 0.15f > Time.time) return;
        ChangeState(grounPoundState);
    }

    internal void DropThrowAction(UnityEngine.InputSystem.InputAction.CallbackContext callback){ 
        if(GameMaster.main.lockActionButton) return;

        // A stick whose squared magnitude exceeds 0.06 (about 0.245 long) throws; anything less
        // drops.
        if(inputMagnitudeRaw > 0.06f) ChangeState(throwingState);
        else ChangeState(droppingState);
    }
  
    // To be used Callbacks States
    public void Move(){
        // Move and Swim both do nothing while busy. Speed is per second scaled by deltaTime, so at
        // 60 fps normalSpeed 4.25 gives about 0.07 units per frame; rotation eases toward the move
        // direction at 20 * deltaTime and is skipped for near-zero input so LookRotation never
        // gets a zero vector.
        if(isBusy) return;
        moveVector = GetMoveVector();
        animSpeed = GetInputMagnitude();

        float speed = isGrabbing ? grabbingSpeed : normalSpeed;
        anim.SetFloat("speed",animSpeed);
        sc.Move(moveVector * speed * Time.deltaTime);


        if(moveVector.sqrMagnitude > 0.001f){
            Quaternion q = Quaternion.LookRotation(moveVector, Vector3.up);
            sc.Rotate(Quaternion.Lerp(transform.rotation,q,20 * Time.deltaTime));
        }
    }

    public void Swim(){
        if(isBusy) return;
        moveVector = GetMoveVector();
        // Unlike Move, rotation snaps straight to the move direction and speed ignores isGrabbing.
        float animSpeed = GetInputMagnitude();

        anim.SetFloat("speed",animSpeed);
        sc.Move(moveVector * swinSpeed * Time.deltaTime);
        
        if(moveVector.sqrMagnitude > 0.001f){
            sc.Rotate(Quaternion.LookRotation(moveVector, Vector3.up));
        }
    }

    internal void TryToGrab(UnityEngine.InputSystem.InputAction.CallbackContext callback){
        if(isBusy) return;
        // CastForGrabbables marks the object unavailable before returning it, so another grab
        // cannot claim it while held.
        grabbedObj = CastForGrabbables();
        if(grabbedObj != null) ChangeState(grabIdleState);
    }

    public void ParentGrabbedObj(){
        if(grabbedObj == null) return;
        // The grabbing collider is enabled only here, after the object is handed grabAnchor.
        grabbedObj.Grab(grabAnchor);
        grabbingColliderObj.SetActive(true);
    }

    public void TrowGrabbedObj(){

        if (grabbedObj != null)
        {
            // The throw direction is forward tilted slightly upward, passed unnormalized to Drop
            // with throwPower.
            grabbedObj.Drop(transform.forward + Vector3.up * 0.15f, throwPower);
            grabbedObj.SetAvailable(true);
            grabbedObj = null;
        }

        ChangeState(idleState);
        ResetInputAxis();
    }
    
    public void DropGrabbedObj(){
        if (grabbedObj != null)
        {
            grabbedObj.Drop(Vector3.zero, 0);
            grabbedObj.SetAvailable(true);
            grabbedObj = null;
        }
        // Unlike TrowGrabbedObj, the smoothed input is not reset after dropping.
        ChangeState(idleState);
    }

    public void VanishGrabbedObj(){
        grabbedObj.Vanish();
        grabbedObj = null;
        ChangeState(idleState);
    }

    public void MechInteract(){
        if(debug) Debug.Log("[RaccooCloneMaster] MechInteract()");

        // Releases the held object with a 0.1 force and sets the game-wide StaticPlayer flag.
        grabbedObj.Drop(Vector3.zero, 0.1f);
        grabbedObj = null;

        GameMaster.main.StaticPlayer = true;
    }

    public IEnumerator GetDropDistance(){

        RaycastHit hit;
        
        // If something lies within dropDistance ahead, the clone slides over about 0.08 seconds to
        // dropDistance from the hit point at its own height; a hit 0.4 ahead moves it back 0.24.
        // With no hit the coroutine ends at once.
        if(Physics.Raycast(transform.position + Vector3.up * 0.2f,transform.forward,out hit, dropDistance)){

            float t = 0;
            Vector3 p0 = transform.position, p1 = hit.point - transform.forward * dropDistance;
            p1.y = p0.y;

            while(t < 1){
                transform.position = Vector3.Lerp(p0, p1, t);       
                t += Time.deltaTime/0.08f;
                yield return null;
            }

            // The loop stops at the last t below 1, so the final position is set exactly here.
            transform.position = p1;
        }
    }

    public void LinkObjectToHand(Transform obj,Vector3 _localPosition, Quaternion _localRotation){
        obj.SetParent(grabAnchor);
        obj.localPosition = _localPosition;
        obj.localRotation = _localRotation;
    }

    public void UnlinkObjectToHand(Transform obj, Transform newParent, Vector3 _returnPosition, Quaternion _returnRotation){
        obj.SetParent(newParent);
        obj.localPosition = _returnPosition;
        obj.localRotation = _returnRotation;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind){
        // The damage amount is only logged; any accepted hit kills the clone. Hits are ignored
        // before nextDamage, outside play and secPlayer states, or when kind shares no bit with
        // receiveDamageFrom.
        if(Time.time < nextDamage ) return;
        if(GameMaster.main.state != _GameState.secPlayer && GameMaster.main.state != _GameState.play) return;
		if((receiveDamageFrom & kind) <= 0) return;

        ChangeState(deadState);

        if(debug){
            Debug.DrawRay(transform.position, damageDir.normalized, Color.yellow,10);
            Debug.Log("[RaccooCloneMaster] Received Damage: " + damage);
        }
    }
  
    public void PlayJump(){
        RuntimeManager.PlayOneShot(sfx_playerJump, transform.position);
    }
    public void PlayBreak(){
        RuntimeManager.PlayOneShot(sfx_cloneBreak, transform.position);
    }
    public void PlayThrow(){
        RuntimeManager.PlayOneShot(sfx_playerThrow, transform.position);
    }
    public void PlayGroundPoundSfx(){
        RuntimeManager.PlayOneShot(sfx_playerGroundPound, transform.position);
    }
    public void SetShadow(int value){
        // Any nonzero value shows the shadow; zero hides it.
        playerShadow.SetActive(value != 0);
	}
 
    public void CastForPressables(Vector3 castPos){
        Collider[] colliders = Physics.OverlapSphere(castPos ,castRadius);

        if(debug){
            Debug.DrawRay(castPos,Vector3.down * castRadius,Color.magenta,10);
            Debug.DrawRay(castPos,Vector3.right * castRadius,Color.magenta,10);
        }

        if(colliders.Length < 1) return;

        IPressable p = null;
        // Every IPressable within castRadius of castPos is pressed, not just the first.
        foreach (var item in colliders)
        {
            p = item.GetComponent<IPressable>();
            if(p != null) p.Press(this);
        }
    }

    private IGrabbable CastForGrabbables(){

        // The sphere is centred 0.25 above the clone's origin; the first available grabbable in
        // front by grabMinSight is claimed, so OverlapSphere's collider order decides between
        // candidates.
        Collider[] overlap = Physics.OverlapSphere((transform.position + new Vector3(0, 0.25f, 0)),grabRadius);
        
        if(overlap.Length == 0) return null;

        IGrabbable g = null;

        foreach (var item in overlap)
        {
            g = item.GetComponent<IGrabbable>();
            if(g != null && g.IsAvailable()){
                Vector3 dir = (item.transform.position - transform.position).normalized;

                if(Vector3.Dot(transform.forward,dir) > grabMinSight){
                    g.SetAvailable(false);
                    return g;
                }
            }
        }
        return null;
    }

    public IInteractable CastForInteractables(){

        Collider[] overlap = Physics.OverlapSphere(transform.position ,grabRadius);
        
        if(overlap.Length == 0) return null;

        IInteractable i = null;
        foreach (var item in overlap) {
            i = item.GetComponent<IInteractable>();
            // The first interactable found snaps the clone onto the horizontal line to it, 0.6
            // units away and facing it, so this search moves the clone before returning.
            if( i != null){
                Vector3 itemPosition = item.transform.position;
                itemPosition.y = transform.position.y;
                Vector3 dir = itemPosition - transform.position;
                dir.y = 0;
                dir.Normalize();
                transform.position = itemPosition - dir * 0.6f;
                transform.rotation = Quaternion.LookRotation(dir);

                sc.IgnoreInertiaThisFrame();

                return i;
            }
        } 
        
        return null;
    }

    Coroutine busyCo;
    /// <summary>
    /// Clears isBusy after t seconds and resets the smoothed input, since ComputeInputAxis keeps
    /// accumulating stick input while the clone is busy.
    /// </summary>
    IEnumerator BusyInterval(float t){
    	isBusy = true;
        yield return new WaitForSeconds(t);
        isBusy = false;
        ResetInputAxis();
    }

}
