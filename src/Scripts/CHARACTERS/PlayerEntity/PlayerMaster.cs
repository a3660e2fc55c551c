/*
 * Drives the player character: it holds the tuning values, registers eighteen state objects with
 * the inherited state machine, and forwards Update, LateUpdate and FixedUpdate to the current
 * state unless the game is paused or a transition is running. Unity callbacks and input handlers
 * decide most state changes. Ground and water checks run on every unpaused frame, trigger contacts
 * track water volumes and dead zones, and button actions pick the jump, ground-pound, grab or
 * throw states. Movement comes from smoothed, camera-relative input and is handed to
 * SeventhController, whose SC_Update runs on every unpaused physics step. The states and animation
 * events call its methods for grabbing, combo scoring, prize placement, damage filtering and sound
 * playback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using FMOD.Studio;


public class PlayerMaster : StateMachine<PlayerMaster>, IKillable
{
	public delegate void MyDelegate();
	/// <summary>
	/// Static delegates shared by every PlayerMaster instance, so listeners can subscribe without
	/// holding a player reference.
	/// </summary>
	public static MyDelegate OnDamageCallback;

	public delegate void MyTransfDelegate(Transform t);
	public static MyTransfDelegate OnGrabCallback;
	public static MyTransfDelegate OnThrowCallback;

	[Header("•Player Configuration")]
	public float normalSpeed = 2.7f;
	public float grabbingSpeed = 1.5f;
	public float actionInterval = 1f;
	public float jumpPower = 5f;
	public float jumpCounterForce = 2f;
	public float jumpingMultiplier = 2f;
	public float fallingMultiplier = 2.5f;
	public float damageInvicibleTime = 1.4f;
	/// <summary>
	/// Bit mask of ObjectKind values. ApplyDamage ignores any kind whose bits do not overlap this
	/// mask.
	/// </summary>
	[EnumFlag( "•Receive Damage From" )]
	public ObjectKind receiveDamageFrom;

	[Header("•GameObject Configuration")]
	public GameObject playerVisibleArt;
	[ SerializeField ] internal GameObject playerObject;

	[Header("•Colliders")]
	[ SerializeField ] internal Collider defaultCollider;
	[ SerializeField ] internal GameObject standingColliderObj;
	[ SerializeField ] internal GameObject grabbingColliderObj;
	[ SerializeField ] internal GameObject divingColliderObj;
	[ SerializeField ] internal PhysicMaterial groundedPhysMaterial;
	[ SerializeField ] internal PhysicMaterial jumpingPhysMaterial;
	internal bool isGrabbing;
	public LayerMask enemyLayer;

	[Header("•Controller Input")]
	[ SerializeField ] internal float deadZone = 0.01f;
	[ SerializeField ] internal float inputAccel = 7.5f;

	public GameObject playerShadow;

	[Header("•Ground Checker")]
	public bool isGrounded;
	public LayerMask groundLayer;
	public LayerMask bouncingLandLayer;
	public LayerMask waterLayer;
	public Vector3 surfaceNormal;

	public float groundCastOrigin = .25f;
	public float groundCastRadiusIn = .08f;
	public float groundCastMaxDistanceIn = .2f;
	public float groundCastRadiusOut = .2f;
	public float groundCastMaxDistanceOut = .17f;

	/// <summary>
	/// Only its y is used. OnLandCallback writes it into the controller's gravity accumulator when
	/// the player lands on a bouncingLandLayer surface, which makes an automatic hop.
	/// </summary>
	public Vector3 rebootForce = new Vector3(0, 1.5f   , 0);

	[Header("•Grab Configuration")]
	public float grabRadius = 1f;
	public float grabMinSight = .7f;
	[ SerializeField ] private Transform grabAnchor;
	[ SerializeField ] private float throwPower = 10f;
	[ SerializeField ] private float dropDistance = 1f;
	/// <summary>
	/// Set by TryToGrab after CastForGrabbables has already locked the object as unavailable.
	/// Throwing, dropping, vanishing and MechInteract clear it.
	/// </summary>
	[HideInInspector] public IGrabbable grabbedObj;

	[Header("•Ground Pound Configuration")]
	public float groundPoundSpeed = 40f;
	public float groundPoundRadius = .3f;
	public float castRadius = .4f;
	public LayerMask groundPoundLayer;

	public float floatOffset;
	[Header("•Underwater Configuration")]
	public float waterDamp = .8f;
	public float waterPushBack = 60f;
	public float floatMaxHeight = .55f;
	[ SerializeField ] private float minWaterLevel = .6f;
	[ SerializeField ] private float swinSpeed = 1.5f;
	[ SerializeField ] private float diveSpeed = 1.65f;
	/// <summary>
	/// Y of the last water trigger entered. WaterLevelChecker uses it as the surface height.
	/// </summary>
	[HideInInspector] public float waterLevel;
	[HideInInspector] public bool inWater;

	[Header("•Miniatures Configuration")]
	public GameObject miniaturesHolder;

	[Header("•FX Particles Configuration")]
	public ParticleSystem fxRunningTrail;
	public ParticleSystem fxGroundPound;
	public ParticleSystem fxUnderwaterBubbles;
	public ParticleSystem fxWaterPuddle;
	public ParticleSystem fxJump;
	public ParticleSystem fxLand;
	public ParticleSystem fxInvisibleFloor;
	public ParticleSystem fxPoundTrail;

	[Space(16)]
	[Header("FMOD Sounds")]
	[SerializeField, EventRef] string sfx_playerOuch;
	[SerializeField, EventRef] string sfx_playerJump;
	[SerializeField, EventRef] string sfx_playerThrow;
	[SerializeField, EventRef] string sfx_playerGroundPound;

	[ HideInInspector ] public SeventhController sc;
	[ HideInInspector ] public Animator anim;
	[ HideInInspector ] public bool isJumping;
	[ HideInInspector ] public bool isBusy;
	[ HideInInspector ] public PlayerDamageFlicker flick;
	[ HideInInspector ] public Vector3 receivePrizePosition;

	[ HideInInspector ] internal float animSpeed;
	internal float nextDamage;
	internal StepSounds stepSounds;

	internal Transform mainCameraTransform;
	[ HideInInspector ] public bool canDoubleJump;
	Vector3 moveVector;
	/// <summary>
	/// Hits counted by AddCombo since the last FinishCombo. FinishCombo turns this count into coins
	/// and resets it to zero.
	/// </summary>
	int totalCombo;

	public PlayerIdleState        idleState         = new PlayerIdleState();
	public PlayerRunningState     runningState      = new PlayerRunningState();
	public PlayerGrabIdleState    grabIdleState     = new PlayerGrabIdleState();
	public PlayerGrabRunningState grabRunningState  = new PlayerGrabRunningState();
	public PlayerGrabFallingState grabFallingState  = new PlayerGrabFallingState();
	public PlayerFallingState     fallingState      = new PlayerFallingState();
	public PlayerJumpingState     jumpingState      = new PlayerJumpingState();
	public PlayerThrowingState    throwingState     = new PlayerThrowingState();
	public PlayerDroppingState    droppingState     = new PlayerDroppingState();
	public PlayerGroundSlamState  grounPoundState   = new PlayerGroundSlamState();
	public PlayerDamageState      damageState       = new PlayerDamageState();
	public PlayerSwimState        swimState         = new PlayerSwimState();
	public PlayerDiveState        diveState         = new PlayerDiveState();
	public PlayerJumpDiveState    jumpDiveState     = new PlayerJumpDiveState();
	public PlayerDeadState        deadState         = new PlayerDeadState();
	public PlayerStaticState      staticState       = new PlayerStaticState();
	public PlayerPrizeState       prizeState        = new PlayerPrizeState();
	public PlayerFinishLevelState finishState       = new PlayerFinishLevelState();

	/// <summary>
	/// Caches components, registers every state and enters idle. SetupStates receives this instance
	/// with the states, so it runs before the first ChangeState. It also subscribes Revive to
	/// checkpoint reloads and OnLandCallback to the controller, and adds this transform to
	/// SharedManager.players.
	/// </summary>
	void Start()
	{
		InputControl.current.Enable();
		sc              = GetComponent<SeventhController>();
		anim            = GetComponent<Animator>();
		flick           = GetComponent<PlayerDamageFlicker>();
		stepSounds      = GetComponent<StepSounds>();
		mainCameraTransform = Camera.main.transform;
		
		SetupStates( this,
			idleState,
			runningState,
			grabIdleState,
			grabRunningState,
			grabFallingState,
			fallingState,
			jumpingState,
			throwingState,
			droppingState,
			grounPoundState,
			damageState,
			swimState,
			diveState,
			jumpDiveState,
			deadState,
			staticState,
			prizeState,
			finishState
		);
		ChangeState( idleState );
			
		// Miniatures stay hidden until ShowMiniature enables the holder.
		miniaturesHolder.SetActive( false );

		CheckpointManager.main.OnReload_Durable += Revive;

		sc.OnLandCallback += OnLandCallback;

		// add the transform to player list
		SharedManager.players.Add( transform );
	}

	
	/// <summary>
	/// Lets the active state undo its input bindings through ExitState (idle unbinds its buttons
	/// there), then detaches the checkpoint and landing subscriptions.
	/// </summary>
	void OnDestroy()
	{
		if( this.currentState != null )
			this.currentState.ExitState(null);

		if( this.currentState == null )
			return;

		CheckpointManager.main.OnReload_Durable -= Revive;
		sc.OnLandCallback -= OnLandCallback;
	}


	/// <summary>
	/// State logic runs first. Ground and water checks may then switch states using this frame's
	/// controller data. Input axes are smoothed last, so a state's Move reads input computed on the
	/// previous frame.
	/// </summary>
	void Update()
	{
		if( Singleton<GameMaster>.main.isPaused )
			return;

		if( !inTransition )
			currentState.UpdateState();

		GroundChecker();
		WaterLevelChecker();
		ComputeInputAxis();
	}


	void LateUpdate()
	{
		if( Singleton<GameMaster>.main.isPaused )
			return;

		if( !inTransition )
			currentState.LateUpdateState();
	}


	/// <summary>
	/// SC_Update runs even during a transition, so the controller keeps integrating motion. Only
	/// pause stops it.
	/// </summary>
	void FixedUpdate()
	{
		if( Singleton<GameMaster>.main.isPaused )
			return;

		if( !inTransition )
			currentState.FixedUpdateState();

		// always update this
		sc.SC_Update();
	}


	/// <summary>
	/// Counts overlapping water triggers, so inWater is set only on the first enter and cleared
	/// only on the last exit. For example, entering two volumes gives 2, and leaving one gives 1,
	/// so the player stays in water.
	/// </summary>
	[ SerializeField ] internal int waterTriggersIn = 0;

	void OnTriggerEnter( Collider other )
	{
		if( other.CompareTag("Water") )
		{
			waterLevel = other.transform.position.y;
			// Post-increment: the block runs only when the count was zero or below before this
			// enter.
			if( waterTriggersIn++ <= 0 )
			{
				inWater = true;

				if( currentState != swimState && currentState != diveState )
					fxWaterPuddle.Play();

				fxRunningTrail.Stop();

				// Keeps a fifth of the vertical movement on entry, so a fall of -5 becomes -1. A
				// jump-dive keeps its full speed.
				if( currentState != jumpDiveState )
				{
					Vector3 f = sc.move;
					f.y = f.y * .2f;
					sc.move = f;
				}
			}
		}
		else if( other.CompareTag("DeadZone") )
		{
			// already dead
			if( currentState == damageState || currentState == deadState )
				return;

			// Falling into a dead zone ends the game at once. States already handling damage or
			// death are skipped, so game over is not triggered twice.
			DeadFall();
		}
		
		// After the shared handling, the current state also gets the trigger, except for a dead
		// zone met while damaged or dead.
		currentState.OnTriggerEnter( other );
	}


	void OnTriggerExit( Collider other )
	{
		if( other.CompareTag("Water") )
		{
			// Pre-decrement: water is left only when no water trigger remains, and the running
			// trail resumes if the player is running.
			if( --waterTriggersIn <= 0 )
			{
				inWater = false;
				fxWaterPuddle.Stop();

				if( currentState == runningState )
					fxRunningTrail.Play();
			}
		}
			
		currentState.OnTriggerExit( other );
	}


	/// <summary>
	/// Copies grounded state and surface normal from the controller. When not grounded, idle or
	/// running switches to falling unless busy, and grab idle or grab running switches to grab
	/// falling.
	/// </summary>
	void GroundChecker()
	{
		bool _g = sc.isGrounded;
		surfaceNormal = sc.surfaceNormal;

		if( _g == false )
		{
			if( (currentState == idleState || currentState == runningState) && !isBusy )
				ChangeState(fallingState);
		}

		if( _g == false )
		{
			if (currentState == grabIdleState || currentState == grabRunningState)
				ChangeState(grabFallingState);
		}

		// Assigned after the switches, so state updates earlier this frame read the previous
		// frame's value.
		isGrounded = _g;
	}

	
	// called by controller when land
	void OnLandCallback( RaycastHit _hit )
	{
		if( currentState == deadState )
			return;

		// Bouncy landing test: ORs the collider's layer bit into bouncingLandLayer and checks that
		// the mask is unchanged. For example, layer 9 matches a mask that already holds bit 9.
		// Ground pound and trigger colliders never bounce.
		if( currentState != grounPoundState && !_hit.collider.isTrigger )
		{
			if( bouncingLandLayer == (bouncingLandLayer | (1 << _hit.collider.gameObject.layer)) )
			{
				sc.accel_gravity.y = rebootForce.y;
				anim.SetTrigger("jump");
			}
		}

		// Any IReceiveJumpCallback on the hit transform is told it was landed on, even after a
		// bounce or during a ground pound.
		IReceiveJumpCallback IL = _hit.transform.GetComponent<IReceiveJumpCallback>();
		if( IL == null )
			return;

		IL.OnReceiveJump( transform, this );
	}


	/// <summary>
	/// Keeps the puddle effect on the surface while the player is less than 5 units below it, or
	/// anywhere above it, since the difference is then negative. When in water and not damaged,
	/// static or dead, it uses depth = waterLevel - y to switch between swimming, diving and idle.
	/// </summary>
	void WaterLevelChecker()
	{
		if( waterLevel - transform.position.y < 5f )
		{
			Vector3 wp = fxWaterPuddle.transform.position;
			wp.y = waterLevel + .02f;
			fxWaterPuddle.transform.position = wp;
		}

		if( !inWater || currentState == damageState || currentState == staticState ||
			currentState == deadState )
				return;

		float _diff = waterLevel - transform.position.y;

		if( currentState == swimState || currentState == diveState )
		{
			// Leaves the water to idle only when grounded and depth plus 0.04 is under
			// minWaterLevel. With 0.6, depth 0.5 gives 0.54 and exits, while depth 0.58 gives 0.62
			// and keeps swimming.
			if( isGrounded && (_diff + 0.04f < minWaterLevel) )
				ChangeState(idleState);
			return;
		}

		if( currentState == jumpDiveState )
		{
			// A jump-dive becomes a dive once deeper than minWaterLevel, or ends on ground in
			// shallow water.
			if( _diff > minWaterLevel )
				ChangeState(diveState);
			else if( isGrounded )
				ChangeState(idleState);
			return;
		}

		// Any other state deeper than minWaterLevel starts swimming. For example, waterLevel 3 and
		// y 2.3 give 0.7, which is over 0.6.
		if( _diff > minWaterLevel )
			ChangeState(swimState);
	}


	internal void JumpAction( InputAction.CallbackContext callback )
	{
		// Idle binds this to the A button. It is ignored outside normal play or when GameMaster
		// reports the jump button as overridden.
		if( Singleton<GameMaster>.main.state != _GameState.play || Singleton<GameMaster>.main.JumpButtonOverridden )
			return;

		ChangeState(jumpingState);
	}


	/// <summary>
	/// Probes downward from 0.25 above the feet. Water with ground more than 0.5 below its surface,
	/// or with no ground within 10 units, means a jump-dive. Anything else means a ground pound.
	/// </summary>
	internal void GroundPoundAction( InputAction.CallbackContext callback )
	{
		// Ignored within 0.15 s of the last state change.
		if( lastTransition + .15f > Time.time )
			return;

		RaycastHit _hit;
		Vector3 p = transform.position + Vector3.up * .25f;

		// check if there is water below
		if( Physics.Raycast( p , Vector3.down, out _hit, 100f, waterLayer ) )
		{
			if( _hit.collider.CompareTag("Water") )
			{
				float _diff = _hit.point.y;

				// check if there is ground below
				if( Physics.Raycast( p, Vector3.down, out _hit, 10f, groundLayer ) )
				{
					// For example, a surface at y 2 and ground at 1.2 give 0.8, deep enough to
					// jump-dive.
					if( _diff - _hit.point.y > .5f )
						ChangeState(jumpDiveState);
					else
						ChangeState(grounPoundState);
				}
				else
					ChangeState(jumpDiveState);
			}
			else
				ChangeState(grounPoundState);
		}
		else
			ChangeState(grounPoundState);
	}

	
	internal void DropThrowAction( InputAction.CallbackContext callback )
	{
		if( Singleton<GameMaster>.main.lockActionButton )
			return;

		// inputMagnitudeRaw is the squared, unsmoothed stick length, so 0.06 means about 0.245 of
		// full deflection. Pushing the stick throws and leaving it still drops.
		if( inputMagnitudeRaw > .06f )
			ChangeState(throwingState);
		else
			ChangeState(droppingState);
	}


	/// <summary>
	/// Moves by camera-relative input times grab or normal speed per second. It turns toward the
	/// movement with a lerp factor of 20 × deltaTime, about 0.33 at 60 fps.
	/// </summary>
	public void Move()
	{
		moveVector = GetMoveVector();
		animSpeed = GetInputMagnitude();

		float _s = isGrabbing ? grabbingSpeed : normalSpeed;
		anim.SetFloat( "speed", animSpeed );
		sc.Move( moveVector * (_s * Time.deltaTime) );

		if( moveVector.sqrMagnitude > .001f )
		{
			Quaternion _r = Quaternion.LookRotation( moveVector, Vector3.up );
			sc.Rotate( Quaternion.Lerp(transform.rotation, _r, 20f * Time.deltaTime) );
		}
	}


	/// <summary>
	/// Like Move, but at swinSpeed and with an instant turn instead of a lerp. Does nothing while
	/// busy.
	/// </summary>
	public void Swim()
	{
		if( isBusy )
			return;

		moveVector = GetMoveVector();
		float m = GetInputMagnitude();
		anim.SetFloat( "speed", m );

		sc.Move( moveVector * (swinSpeed * Time.deltaTime) );

		if( moveVector.sqrMagnitude > .001f )
			sc.Rotate( Quaternion.LookRotation( moveVector, Vector3.up) );
	}


	/// <summary>
	/// Held-button flags. Pressing one clears the other, so only one vertical direction is active
	/// at a time.
	/// </summary>
	internal bool sink;
	internal bool rise;

	internal void SinkInput( InputAction.CallbackContext callback )
	{
		if( callback.started )
		{
			sink = true;
			rise = false;
		}

		if( callback.canceled )
			sink = false;
	}


	internal void RiseInput( InputAction.CallbackContext callback )
	{
		if( callback.started )
		{
			rise = true;
			sink = false;
		}

		if( callback.canceled )
			rise = false;
	}


	/// <summary>
	/// Adds force instead of moving directly: horizontal input plus -1 or +1 on y for sink or rise,
	/// scaled by diveSpeed per second. The animation counts a held vertical button as full input.
	/// </summary>
	public void Dive()
	{
		if( isBusy )
			return;

		moveVector = GetMoveVector();
		float m = GetInputMagnitude();

		m += (!sink && !rise) ? 0 : 1;

		anim.SetFloat("speed", Mathf.Clamp01(m));

		if( moveVector.sqrMagnitude > .001f )
			sc.Rotate( Quaternion.Lerp(transform.rotation, Quaternion.LookRotation( moveVector, Vector3.up), .1f ) );

		if( sink )
			moveVector.y--;

		if( rise )
			moveVector.y++;

		// A horizontal vector of length 1 plus sink has length 1.41 and is scaled back to 1, about
		// 0.71 per component.
		moveVector = Vector3.ClampMagnitude( moveVector, 1 );
		sc.AddForce( moveVector * (diveSpeed * Time.deltaTime) );

		if( sc.externalForces.sqrMagnitude > .001f )
		{
			// Pitches the model from the external force direction: asin of the normalized y gives
			// the climb angle in degrees (y = 0.5 gives 30), applied about Vector3.left.
			float a = sc.externalForces.normalized.y;
			a = Mathf.Asin(a) * 180 / Mathf.PI;
			playerObject.transform.localRotation = Quaternion.AngleAxis( a, Vector3.left );
		}
	}


	void DeadFall()
	{
		Singleton<GameMaster>.main.OnGameOver();
		ChangeState(deadState);
	}


	/// <summary>
	/// Smoothed stick axes kept across frames. ResetInputAxis zeroes them to drop momentum.
	/// </summary>
	float x, z;
	Vector3 inputVector;
	internal float inputMagnitude;
	internal float inputMagnitudeRaw;

	/// <summary>
	/// Moves x and z toward the raw stick by deltaTime × inputAccel each frame, 0.125 of the
	/// remaining gap at 60 fps. It then rotates them into the camera's flattened heading, so stick
	/// forward means camera forward along the ground, and clamps the result to length 1.
	/// </summary>
	public void ComputeInputAxis()
	{
		Vector2 _a = InputControl.current.Main.Move.ReadValue<Vector2>();

		x = Mathf.Lerp(x, _a.x, Time.deltaTime * inputAccel);
		z = Mathf.Lerp(z, _a.y, Time.deltaTime * inputAccel);

		// rotate to camera
		Vector3 _forward = mainCameraTransform.forward;
		_forward.y = 0;
		_forward.Normalize();
		Vector3 vec = Quaternion.LookRotation(_forward, Vector3.up) * new Vector3(x, 0, z);

		// re-clamp
		inputVector = Vector3.ClampMagnitude( vec, 1f );

		// raw value is the cartesian radios, might be over 1 if at the corners
		// magnitude is the clamped (raw/sqrt) below:
		float _radios = x * x + z * z;
		// For example, x = z = 0.5 gives 0.5. The raw value uses the unsmoothed stick and is not
		// clamped.
		inputMagnitude = Mathf.Clamp01(_radios);
		inputMagnitudeRaw = _a.x * _a.x + _a.y * _a.y;
	}


	public void ResetInputAxis()
	{
		x = z = 0f;
	}

	public Vector3 GetMoveVector()
	{
		return inputVector;
	}

	public float GetInputMagnitude()
	{
		return inputMagnitude;
	}


	public void ResetControllerVelocities()
	{
		sc.accel_gravity = Vector3.zero;
		sc.externalForces = Vector3.zero;
		sc.inertia = Vector3.zero;
	}


	public void ForceWaterSurfaceDown()
	{
		// Pushes down by a fifth of the controller's jump power.
		sc.externalForces.y = -sc.jumpPower * .2f;
	}


	/// <summary>
	/// Idle binds this to the X button. A found object is already locked by CastForGrabbables
	/// before the grab state starts.
	/// </summary>
	internal void TryToGrab( InputAction.CallbackContext callback )
	{
		if( isBusy )
			return;

		grabbedObj = CastForGrabbables();
		if( grabbedObj != null )
			ChangeState( grabIdleState );
	}


	/// <summary>
	/// Attaches the held object to grabAnchor and enables the grabbing collider.
	/// </summary>
	public void ParentGrabbedObj()
	{
		if( grabbedObj == null )
			return;

		// grab the object
		grabbedObj.Grab( grabAnchor );
		grabbingColliderObj.SetActive(true);
	}


	// event from animation when it is throwing and receive the impulse to throw
	public void TrowGrabbedObj()
	{
		// Throws along the facing direction tilted 0.15 upward with throwPower, releases the
		// availability lock and returns to idle.
		if( grabbedObj != null )
		{
			// update any acheievement
			if( grabbedObj.GetKind() == ObjectKind.mushroom && Singleton<SteamAchievementsManager>.main != null )
				Singleton<SteamAchievementsManager>.main.IncrementStatValue(SteamStats_APIname.stat_thrownMushrooms, 1);

			// drop, and receive the correct direction
			grabbedObj.Drop(transform.forward + Vector3.up * .15f , throwPower);

			// restore the grabbedOnj
			grabbedObj.SetAvailable(true);
			grabbedObj = null;
		}

		ChangeState( idleState );
		// Clears smoothed input after the state change, so idle starts without leftover stick
		// momentum.
		ResetInputAxis();
	}


	/// <summary>
	/// Like throwing but with zero direction and power, and smoothed input is kept.
	/// </summary>
	public void DropGrabbedObj()
	{
		if( grabbedObj != null )
		{
			// drop, and receive the correct direction
			grabbedObj.Drop( Vector3.zero, 0f );

			// restore the grabbedOnj
			grabbedObj.SetAvailable(true);
			grabbedObj = null;
		}

		ChangeState( idleState );
	}


	/// <summary>
	/// Precondition: an object is held, since grabbedObj is used without a null check. The object
	/// is removed rather than released.
	/// </summary>
	public void VanishGrabbedObj()
	{
		grabbedObj.Vanish();
		grabbedObj = null;

		ChangeState( idleState );
	}


	/// <summary>
	/// Hands the held object off with a small drop power and marks the player static in GameMaster.
	/// The current state is left unchanged here.
	/// </summary>
	public void MechInteract()
	{
		if( debug )
			Debug.Log("PlayerMaster: MechInteract()");

		grabbedObj.Drop( Vector3.zero, .1f );
		grabbedObj = null;
		Singleton<GameMaster>.main.StaticPlayer = true;
	}


	/// <summary>
	/// Coroutine: if ground-layer geometry lies within dropDistance ahead (cast from 0.2 up,
	/// triggers ignored), it slides the player back to dropDistance from the hit point over 0.08 s,
	/// keeping its height. It ends at once when nothing is hit.
	/// </summary>
	public IEnumerator GetDropDistance()
	{
		RaycastHit hit;
		Physics.Raycast(transform.position + Vector3.up * .2f, transform.forward, out hit, dropDistance, groundLayer, QueryTriggerInteraction.Ignore);

		if( hit.collider == null )
			yield break;

		// DROP FORWARD
		float t = 0f;
		Vector3 p0 = transform.position;
		Vector3 p1 = (hit.point - transform.forward * dropDistance);
		p1.y = p0.y;
		while(t < 1)
		{
			transform.position = Vector3.Lerp(p0, p1, t);
			// t grows by deltaTime / 0.08, so the slide takes about 5 frames at 60 fps. The final
			// assignment snaps to p1 if t overshot.
			t += Time.deltaTime / .08f;
			yield return null;
		}

		transform.position = p1;
	}


	/// <summary>
	/// Shows the requested miniature and picks where the player stands for the prize: the ground up
	/// to 2 units below _position, or else _position at the player's current height.
	/// </summary>
	public void PreparePrizeMove( int miniatureIndex, Vector3 _position )
	{
		// find which miniature must be enabled then check foor ground below
		// to position the character before it receives the prize
		Transform t = miniaturesHolder.transform;
		// Starts at 1, so child 0 is not hidden by this loop. The chosen index is then enabled,
		// even if it is 0.
		for( int i = 1 ; i < t.childCount ; i++ )
			t.GetChild(i).gameObject.SetActive(false);

		miniaturesHolder.transform.GetChild( miniatureIndex ).gameObject.SetActive(true);

		RaycastHit hit;
		if( Physics.Raycast( _position, Vector3.down, out hit, 2f, groundLayer ) )
			receivePrizePosition = hit.point;
		else
		{
			receivePrizePosition = _position;
			receivePrizePosition.y = transform.position.y;
		}
	}


	public void ShowMiniature()
	{
		miniaturesHolder.SetActive( true );
	}


	/// <summary>
	/// Runs on checkpoint reload. It makes the player busy for 1.2 s, which blocks grabbing,
	/// swimming and idle-to-falling, then returns to idle, rebinds the animator and clears legacy
	/// input axes.
	/// </summary>
	public void Revive()
	{
		StartCoroutine( BusyInterval(1.2f) );
		ChangeState( idleState );
		anim.Rebind();
		Input.ResetInputAxes();
	}


	/// <summary>
	/// Makes the player busy for one frame after unpausing.
	/// </summary>
	public void IntervalAfterPause() {
		StartCoroutine( PauseInterval() );
	}


	/// <summary>
	/// Each Play method fires its FMOD event once at the player's position.
	/// </summary>
	public void PlayOuch()
	{
		RuntimeManager.PlayOneShot(sfx_playerOuch, transform.position);
	}


	// ANIMATION CALLBACK
	public void PlayJump()
	{
		RuntimeManager.PlayOneShot(sfx_playerJump, transform.position);
	}

	// ANIMATION CALLBACK
	public void PlayThrow()
	{
		RuntimeManager.PlayOneShot(sfx_playerThrow, transform.position);
	}


	public void PlayGroundPoundSfx()
	{
		RuntimeManager.PlayOneShot(sfx_playerGroundPound, transform.position);
	}


	// this could be when pressing an NPC button, too
	public bool CastForPressables( Vector3 castPos )
	{
		// Presses every IPressable within castRadius and returns true if at least one returned
		// true. Each is pressed even after an earlier success.
		Collider[] lc = Physics.OverlapSphere( castPos, castRadius );

		if( debug )
		{
			Debug.DrawRay(castPos, Vector3.down * castRadius, Color.magenta, 10f);
			Debug.DrawRay(castPos, Vector3.right * castRadius, Color.magenta, 10f);
		}

		if( lc.Length < 1 )
			return false;

		IPressable pressable = null;
		bool returnValue = false;

		foreach(Collider col in lc)
		{
			pressable = col.GetComponent<IPressable>();
			if( pressable != null )
				returnValue |= pressable.Press(this);
		}

		return returnValue;
	}


	/// <summary>
	/// Returns the first available grabbable within grabRadius of a point 0.25 above the feet whose
	/// direction dotted with facing exceeds grabMinSight (0.7 is about 45.6° either side). It marks
	/// that object unavailable before returning it.
	/// </summary>
	IGrabbable CastForGrabbables()
	{
		Collider[] lc = Physics.OverlapSphere( transform.position + new Vector3(0, .25f, 0), grabRadius );

		if( lc.Length == 0 )
			return null;

		IGrabbable g = null;
		foreach( Collider col in lc )
		{
			g = col.GetComponent<IGrabbable>();

			if( g != null && g.IsAvailable() )
			{
				// check if the player has sight on the object
				Vector3 dir = (col.transform.position - transform.position).normalized;
				if( Vector3.Dot(transform.forward, dir) > grabMinSight )
				{
					// lock this grabbable
					g.SetAvailable(false);
					return g;
				}
			}
		}

		return null;
	}


	/// <summary>
	/// Takes the first IInteractable in range and snaps the player 0.6 units before it on the
	/// horizontal plane, facing it, then tells the controller to ignore inertia this frame.
	/// </summary>
	public IInteractable CastForInteractables()
	{
		Collider[] lc = Physics.OverlapSphere( transform.position, grabRadius );

		if( lc.Length == 0 )
			return null;

		IInteractable i = null;
		foreach( Collider col in lc )
		{
			i = col.GetComponent<IInteractable>();
			if( i != null )
			{
				// adjust FIRST
				Vector3 _adjust = col.transform.position;
				_adjust.y = transform.position.y;

				// adjust POSITION and ROTATION
				Vector3 _dir = (_adjust - transform.position);
				_dir.y = 0;
				_dir.Normalize();

				transform.position = _adjust - _dir * .6f;
				transform.rotation = Quaternion.LookRotation(_dir);

				sc.IgnoreInertiaThisFrame();

				return i;
			}
		}

		return null;
	}


	/// <summary>
	/// Parents obj to the hand anchor with the given local pose. UnlinkObjectToHand reverses this
	/// with a new parent and pose.
	/// </summary>
	public void LinkObjectToHand( Transform obj, Vector3 _localPosition, Quaternion _localRotation )
	{
		obj.SetParent( grabAnchor );
		obj.localPosition = _localPosition;
		obj.localRotation = _localRotation;
	}


	public void UnlinkObjectToHand( Transform obj, Transform newParent, Vector3 _returnPosition, Quaternion _returnRotation )
	{
		obj.SetParent( newParent );
		obj.localPosition = _returnPosition;
		obj.localRotation = _returnRotation;
	}


	/// <summary>
	/// Any non-zero value shows the shadow; zero hides it.
	/// </summary>
	public void SetShadow( int value ) {
		playerShadow.SetActive( value != 0 );
	}


	/// <summary>
	/// Filters hits in order: cooldown, game state (play or secPlayer), the receiveDamageFrom mask,
	/// then enemies during a ground pound. A hit that passes only switches to damageState, and
	/// damage is used just for logging.
	/// </summary>
	public void ApplyDamage( int damage, Vector3 damageDir, ObjectKind kind )
	{
		if( Time.time < nextDamage )
			return;

		if (Singleton<GameMaster>.main.state != _GameState.play && Singleton<GameMaster>.main.state != _GameState.secPlayer)
			return;

		// if this kind of object CAN'T damage the player
		if( (receiveDamageFrom & kind) <= 0 )
			return;

		// don't receive damage from enemy whilst in ground pound state
		if( kind == ObjectKind.enemy && currentState == grounPoundState )
			return;

		ChangeState( damageState );

		if( debug )
		{
			Debug.DrawRay(transform.position, damageDir.normalized, Color.yellow, 10);
			Debug.Log( "Player received damage: " + damage );

		}
	}


	internal void AddCombo()
	{
		// add combo
		totalCombo++;

		// show combo only when on the second hit
		if( totalCombo > 1 )
			Singleton<GameMaster>.main.hitCounter.SetValue( totalCombo );
	}


	/// <summary>
	/// Turns the combo into coins. Three hits give 3, each further hit adds 2 up to 13 at eight
	/// hits, and nine or more give 20. Two hits give nothing, although the counter was shown. Coins
	/// are skipped after game over or finish, but the counter is always hidden and the count reset.
	/// </summary>
	internal void FinishCombo()
	{
		// gain score from combo
		if( totalCombo > 1 )
		{
			int score = 0;
			string comboName = "";

			switch( totalCombo )
			{
				case 3:
					score = 3;
					comboName = Lang.GetString("combo_level1").ToUpper();
					break;
				case 4:
					score = 5;
					comboName = Lang.GetString("combo_level2").ToUpper();
					break;
				case 5:
					score = 7;
					comboName = Lang.GetString("combo_level3").ToUpper();
					break;
				case 6:
					score = 9;
					comboName = Lang.GetString("combo_level4").ToUpper();
					break;
				case 7:
					score = 11;
					comboName = Lang.GetString("combo_level5").ToUpper();
					break;
				case 8:
					score = 13;
					comboName = Lang.GetString("combo_level6").ToUpper();
					break;
				case 0:
				case 1:
				case 2:
					break;
				default:
					score = 20;
					comboName = Lang.GetString("combo_level7").ToUpper();
					break;
			}

			if( score > 0 && Singleton<GameMaster>.main.state != _GameState.gameover && Singleton<GameMaster>.main.state != _GameState.finished )
			{
				Singleton<GameMaster>.main.AddCoins( score );
				Singleton<GameMaster>.main.hitCounter.ShowReward( score, comboName );
			}
		}

		// hide HIT COUNTER
		Singleton<GameMaster>.main.hitCounter.Hide();

		// reset
		this.totalCombo = 0;
	}


	/// <summary>
	/// Holds isBusy for t seconds and by default clears smoothed input afterwards. Overlapping
	/// intervals are not counted, so the first to end clears isBusy.
	/// </summary>
	internal IEnumerator BusyInterval( float t, bool breakMomentum = true )
	{
		isBusy = true;
		yield return new WaitForSeconds( t );
		isBusy = false;

		if( breakMomentum )
			ResetInputAxis();
	}


	/// <summary>
	/// Busy for a single frame.
	/// </summary>
	internal IEnumerator PauseInterval()
	{
		isBusy = true;
		yield return null;
		isBusy = false;
	}
}
