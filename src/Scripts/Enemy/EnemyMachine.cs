/*
 * Drives one enemy as a state machine. Start wires the optional movement pattern components to the
 * NavMeshAgent, registers the ten state objects and enters patrol. After that, Update and
 * FixedUpdate forward to the current state only while the game is in play or secPlayer. The states
 * read this component's tuning fields and call back into it for sight checks (CanSeeTarget sets
 * activeTarget and its forget timer), distances and ChangeState. Damage arrives through
 * ApplyDamage and Press, which share one cooldown, and lowers health until the dead state is
 * entered; at checkpoints living enemies snapshot position, rotation and health, which
 * RestoreEnemy later puts back.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using FMODUnity;
using System.Collections.Generic;

/*      MACHINE & STATE     */
public class EnemyMachine : StateMachine<EnemyMachine>, IKillable, IPressable, IAttractable, IReceiveJumpCallback, IRestorable
{
    #region Members
    //  Inspector
    [Header("Checkpoint Control")]
    public bool subscribeToCheckpoint = true;
    [Header("Enemy Area")]
    [SerializeField]internal Collider mainWalkableArea;
    /// <summary>
    /// Walkable-area colliders the enemy is currently inside, kept by the trigger callbacks; only
    /// used when mainWalkableArea is set, and once it empties the enemy is sent back toward
    /// mainWalkableArea.
    /// </summary>
    [SerializeField]internal List<Collider> walkableAreaList = new List<Collider>();
    [Header("Residual Object")]
    public GameObject residualObject;
    [Header("Health Configuration")]
    [SerializeField]
    private int health = 1;
    public float vulnerableTime = 3.0f;
    /// <summary>
    /// When true, isVulnerable starts false and IKillable damage leads to vulnerableState; ground
    /// slams only hurt while isVulnerable is true. When false the enemy is always vulnerable and
    /// hits lead to damageState.
    /// </summary>
    public bool canBecomeInvincible = true;
    public bool canReceiveDamageWhenPatrol = true;
    [Header("Behaviour")]
    public float reactionTime = 0.2f;
    public float decisionTime = 0.5f;
    public float dizzyTime = 5.0f;
    public bool instantiateResidualObj = true;

    [Header("Head look to Player")]
    [SerializeField]private Transform headBone = null;
    [SerializeField]private Vector3 headBoneAxis = new Vector3();
    [SerializeField]private Transform chestBone = null;
    [SerializeField]private LayerMask sightObstacleLayer = 0;
    [SerializeField]private float maxLookAngle = 70;
    [SerializeField]private float headMoveSpeed = 12;
    /// <summary>
    /// Lets the chase state give up to alert when the target is steeply above the enemy, using
    /// breakChaseMaxDot as the limit.
    /// </summary>
    [SerializeField]internal bool breakChaseIfJumps = false; // for plans or sage chasing

    [Header("Patrol State Configuration")]
    public float patrolSpeed = 1.2f;
    public float patrolSpeedVariation = 0.2f;
    public float patrolMinDistance = 5.0f;
    [Tooltip("0 = 180 deg, 1 = 0 deg")][Range(-1, 1)]
    public float patrolMinSight = 0.7f;
    public float sightPointHeight = 1.0f;
    [Header("Chase State Configuration")]
    public float chaseSpeed = 2.2f;
    public float chaseSpeedVariation = 0.3f;
    public float chaseMaxDistance = 7.0f;
    public float chaseMaxIdleTime = 2.0f;
    [SerializeField]
    internal float breakChaseMaxDot = 0.86f; // for plans or sage chasing
    [Header("Alert State Configuration")]
    public float alertSpeed = 0.5f;
    public float alertTime = 3.0f;
    public bool canAttack = true;
    
    [Header("Combat Configuration")]
    [SerializeField]internal LayerMask attackLayer;
    public float attackDistance = 0.8f;
    public float attackRange = 1.5f;
    [Tooltip("0 = 180 deg, 1 = 0 deg")][Range(-1,1)]
    public float attackMinSight = .7f;
    public float attackRecoverTime = 1.0f;
    public float defendRecoverMinTime = 0.8f;
    public bool hurtOnTouch = false;
    public bool canDefend = false;
    public float defendStartDistance = 1.5f;
    public float defendEndDistance = 2.0f;
    public float recoverFromDamageTime = 1.0f;
    /// <summary>
    /// Cooldown after a hit or press during which further ApplyDamage and Press calls are ignored.
    /// </summary>
    public float receiveDamageMinInterval = 0.5f;
    [Header("Damage State Configuration")]
    [EnumFlag("Receive Damage From")]
    public ObjectKind receiveDamageFrom;
    [HideInInspector]public bool isVulnerable = false;

    [Header("Attract Configuration")]
    public bool canBeAttracted = true;
    [HideInInspector]public Transform attractObj;
    public bool isUnderAttract;

    [Header("Die Configuration")]
    public Vector2 dieDelayTime = new Vector2(1.0f, 2.0f);

    [HideInInspector]public PatrolPattern patrolPattern;
    [HideInInspector]public ChasePattern chasePattern;
    [HideInInspector]public AlertPattern alertPattern;
    [HideInInspector]public AttackPattern attackPattern;

    [Header("Animator")]
    public Animator anim;

    [Header("FX Configuration")]
    [SerializeField]private GameObject fxHitParticlePrefab;
    [SerializeField]private GameObject fxResidualParticlePrefab;
    [SerializeField]private GameObject fxDefendHitParticlePrefab;
    public GameObject fxDizzy;

    [Header("Sound Effects")]
    [SerializeField][EventRef] protected string sfx_Vanish = "";
    [SerializeField][EventRef] protected string sfx_Attack = "";

    [Header("Events Configuration")]
    public ToggleEvent onToggleAttack;
    public UnityEvent onAttractedEnter;
    public UnityEvent onAttractedExit;
    public UnityEvent onDefenseEnter;
    public UnityEvent onDefenseExit;
    public UnityEvent onVulnerableEnter;
    public UnityEvent onVulnerableExit;
    public UnityEvent onDieEvent;
    public UnityEvent onDestroyEvent;
    public UnityEvent onRestoreEvent;

    // Local
    [HideInInspector]public ParticleSystem fxHitParticle;
    [HideInInspector]public ParticleSystem fxResidualParticle;
    [HideInInspector]public ParticleSystem fxDefendHitParticle;
    [HideInInspector]public NavMeshAgent agent;

    /// <summary>
    /// Added to the head-to-target vector, so the head aims 0.5 units above the target's pivot.
    /// </summary>
    private Vector3 lookOffset = new Vector3(0, 0.5f, 0);
    /// <summary>
    /// Holds the time until which damage is ignored, not the time of the last hit.
    /// </summary>
    private float lastDamage;
    /// <summary>
    /// Until this time the patrol state skips all target checks.
    /// </summary>
    internal float blindTime;
    internal Transform activeTarget;
    /// <summary>
    /// Reused buffer for the attack overlap query; colliders beyond the eighth are not reported.
    /// </summary>
    private Collider[] attackResult = new Collider[8];
    internal List<IKillable> ikillables = new List<IKillable>();
    /// <summary>
    /// Round-robin index into SharedManager.players; CanSeeTarget tests one player per call.
    /// </summary>
    private int targetCheckIndex;
    public bool isDead;
    /// <summary>
    /// Snapshot taken by CheckDeath and written back by RestoreEnemy.
    /// </summary>
    private Vector3 checkpointPosition;
    private Quaternion checkpointRotation;
    private int checkpointHealth;
    /// <summary>
    /// Original parent and rotation of a scene-placed residual object, recorded in Awake before it
    /// is parented under this enemy.
    /// </summary>
    internal Transform residualParent;
    internal Quaternion residualRotation;
    /// <summary>
    /// Head direction in the body's local space from the previous LateUpdate, used as the start
    /// point of the smoothing lerp.
    /// </summary>
    private Vector3 lastHeadBoneForward = Vector3.forward;
	/// <summary>
	/// Time after which activeTarget is dropped unless the target is seen again; each sighting
	/// pushes it chaseMaxIdleTime ahead.
	/// </summary>
	private float willForgetOn;
    #endregion

	#region Accessors
    public int Health { get { return health; } set { health = value; } }
	#endregion

    #region States declaration
    /// <summary>
    /// One instance per state; Start registers them with SetupStates, so a new state field must
    /// also be added to that call.
    /// </summary>
    public EnemyPatrolState patrolState = new EnemyPatrolState();
    public EnemyChaseState chaseState = new EnemyChaseState();
    public EnemyAlertState alertState = new EnemyAlertState();
    public EnemyAttackState attackState = new EnemyAttackState();
    public EnemyDefendState defendState = new EnemyDefendState();
    public EnemyAttractedState attractedState = new EnemyAttractedState();
    public EnemyVulnerableState vulnerableState = new EnemyVulnerableState();
    public EnemyDamageState damageState = new EnemyDamageState();
    public EnemyDeadState deadState = new EnemyDeadState();
    public EnemyDizzyState dizzyState = new EnemyDizzyState();
    #endregion

    #region Frameworks
    /// <summary>
    /// Readies the residual object before Start: a prefab reference is cloned as a child, while an
    /// object already in the scene is configured, has its parent and rotation stored, and is moved
    /// under this enemy. Either way it sits 0.5 units up and hidden until needed.
    /// </summary>
    private void Awake ()
    {
        if (residualObject != null)
        {
            if (instantiateResidualObj)
            {
                // The field now points at the clone, so later code moves and restores the child
                // copy, not the asset.
                residualObject = Instantiate(residualObject, transform);
            }
            else
            {
                // try to set properties
                IResidual residual = residualObject.GetComponent<IResidual>();
                if (residual != null) residual.ConfigureResidual();
                residualParent = residualObject.transform.parent;
                residualRotation = residualObject.transform.rotation;
                residualObject.transform.SetParent(transform);
            }

			residualObject.transform.localPosition = Vector3.up * .5f;
            residualObject.SetActive(false);
        }
    }
    /// <summary>
    /// Order matters here: the patterns receive the agent before the states are registered and
    /// patrol is entered, since patrol's EnterState uses the agent and the patrol pattern. All
    /// three FX prefabs must be assigned, as GetComponent is called on each clone.
    /// </summary>
    public virtual void Start ()
    {
		// Setup
        fxResidualParticle = Instantiate(fxResidualParticlePrefab, transform).GetComponent<ParticleSystem>();
        fxHitParticle = Instantiate(fxHitParticlePrefab, transform).GetComponent<ParticleSystem>();
        fxDefendHitParticle = Instantiate(fxDefendHitParticlePrefab, transform).GetComponent<ParticleSystem>();
        agent = GetComponent<NavMeshAgent>();
        patrolPattern = GetComponent<PatrolPattern>();
        chasePattern = GetComponent<ChasePattern>();
        alertPattern = GetComponent<AlertPattern>();
        attackPattern = GetComponent<AttackPattern>();
		// Patterns
        if (patrolPattern != null) patrolPattern.Setup(agent);
        if (chasePattern != null) chasePattern.Setup(agent);
        if (alertPattern != null) alertPattern.Setup(agent);
        if (attackPattern != null) attackPattern.Setup(agent);
		// States
        SetupStates(this, patrolState, chaseState, attackState, defendState, alertState, attractedState, vulnerableState, damageState, deadState, dizzyState);
        ChangeState(patrolState);
        // Defaults
        isVulnerable = !canBecomeInvincible;
        onToggleAttack.Invoke(false);
		// Configs
        if (canBeAttracted) SharedManager.attractables.Add(this);
		if (subscribeToCheckpoint) CheckpointManager.main.CheckForActives += CheckDeath;
        // Random.value lies in 0..1, so each speed shifts by up to half its variation either way;
        // chaseSpeed 2.2 with variation 0.3 ends between 2.05 and 2.35.
        chaseSpeed += (UnityEngine.Random.value - 0.5f) * chaseSpeedVariation;
        patrolSpeed += (UnityEngine.Random.value - 0.5f) * patrolSpeedVariation;
        // Global hooks; OnDestroy removes the same handlers, so both lists must change together.
        GameMaster.OnFreezePlayer += Freeze;
        GameMaster.OnUnfreezePlayer += Unfreeze;
        GameMaster.VanishAllEnemies += Vanish;
    }
    private void OnDestroy()
    {
        if (subscribeToCheckpoint) CheckpointManager.main.CheckForActives -= CheckDeath;
        GameMaster.OnFreezePlayer -= Freeze;
        GameMaster.OnUnfreezePlayer -= Unfreeze;
        GameMaster.VanishAllEnemies -= Vanish;
    }
    private void Update ()
    {
		// Outside of the running states the enemy stands still
        if (Singleton<GameMaster>.main.state != _GameState.play && Singleton<GameMaster>.main.state != _GameState.secPlayer)
		{
			// Sending the agent to its own position stops it and the speed parameter is zeroed so
			// the animator idles; the current state gets no update at all.
			agent.SetDestination(transform.position);
			anim.SetFloat("speed", 0);
			return;
		}
		// Current state callback
		currentState.UpdateState();
    }
    private void LateUpdate ()
    {
        // Head tracking only runs while chasing with a head bone and a live target (the Unity
        // object bool check treats a destroyed target as none). Resetting the stored direction
        // makes the next chase start turning from straight ahead.
        if (activeTarget == false || headBone == null || currentState != chaseState)
        {
            lastHeadBoneForward = Vector3.forward;
            return;
        }
		// Config
		float coneLimit = Mathf.Cos(maxLookAngle * Mathf.Deg2Rad);
		float roughLimit = Mathf.Sin(maxLookAngle * Mathf.Deg2Rad);
		// Get the direction in local space
		Vector3 direction = (activeTarget.position - headBone.position + lookOffset).normalized;
		// Direction expressed relative to the body, so z measures how far in front of the enemy
		// the target is.
		Vector3 localDirection = Quaternion.Inverse(transform.rotation) * direction;
		// A target outside the cone is replaced by the level cone edge on the same side; a target
		// behind and slightly right gives (0.940, 0, 0.342). With x exactly 0 the left edge is
		// chosen.
		if (localDirection.z < coneLimit)
		{
			localDirection.z = coneLimit;
			localDirection.x = localDirection.x > 0 ? roughLimit : -roughLimit;
			localDirection.y = 0;
		}
		// Actual aim step
		localDirection = Vector3.Lerp(lastHeadBoneForward, localDirection, Time.deltaTime * headMoveSpeed);
		Quaternion look = Quaternion.LookRotation(localDirection, transform.up);
		// headBoneAxis maps the look rotation onto whichever local axis of the bone points out of
		// the face.
		look *= Quaternion.FromToRotation(Vector3.forward, headBoneAxis);
		// The chest receives half the look rotation on top of its animated pose; LateUpdate runs
		// after the animator has written the frame's pose, so this is not overwritten.
		if (chestBone != null) chestBone.rotation *= Quaternion.Lerp(Quaternion.identity, look, .5f);
		headBone.rotation = transform.rotation * look;
		// The resulting head forward, in body space, seeds the next frame's lerp.
		lastHeadBoneForward = transform.InverseTransformDirection(headBone.forward);
    }
    /// <summary>
    /// Same gate as Update: physics-step state work is skipped outside play and secPlayer.
    /// </summary>
    protected virtual void FixedUpdate ()
    {
		// Outside of the running states the enemy stands still
        if (Singleton<GameMaster>.main.state != _GameState.play && Singleton<GameMaster>.main.state != _GameState.secPlayer) return;
		// Current state callback
		currentState.FixedUpdateState();
    }
    /// <summary>
    /// Only used when a main area is set; colliders tagged EnemyWalkableArea are added once each.
    /// </summary>
    protected virtual void OnTriggerEnter (Collider other)
    {
        if (mainWalkableArea == null) return;
        if (!other.CompareTag("EnemyWalkableArea")) return;
        if (!walkableAreaList.Contains(other))
        {
            walkableAreaList.Add(other);
        }
    }
    protected virtual void OnTriggerExit (Collider other)
    {
        if (mainWalkableArea == null) return;
        if (!other.CompareTag("EnemyWalkableArea")) return;
        if (walkableAreaList.Contains(other))
        {
            walkableAreaList.Remove(other);
        }
        // Leaving the last area blinds patrol for 1.2 seconds so it does not re-acquire the target
        // at once, forces patrol and walks back to the main area. SetDestination comes after
        // ChangeState because the previous state's ExitState may reset the destination to the
        // current position.
        if (walkableAreaList.Count == 0)
        {
            blindTime = Time.time + 1.2f;
            ChangeState(patrolState);
            agent.SetDestination(mainWalkableArea.transform.position);
        }
    }

    /// <summary>
    /// Same return as leaving the last area, without the blind time.
    /// </summary>
    private void BackToWalkableArea()
    {
        if (mainWalkableArea == null) return;
        ChangeState(patrolState);
        agent.SetDestination(mainWalkableArea.transform.position);
    }
    #endregion

    #region Customs
    /// <summary>
    /// Vulnerable whenever canBecomeInvincible is false; otherwise vulnerable exactly when value is
    /// false.
    /// </summary>
    public void SetInvincibility (bool value) => isVulnerable = !canBecomeInvincible || !value;

    public float GetTargetSqrDistance ()
    {
        // Infinity makes every closer-than test fail when there is no target.
        if (activeTarget == null) return Mathf.Infinity;
        return (activeTarget.position - transform.position).sqrMagnitude;
    }

    /// <summary>
    /// Returns true while a target is remembered, not only when one is seen this call. A visible
    /// player inside the sight cone becomes the target if there is none, refreshes it if it already
    /// is the target, or replaces it if nearer; each case pushes willForgetOn ahead. A new target
    /// is also passed to the chase pattern, and a target no longer in SharedManager.players is
    /// dropped first.
    /// </summary>
    public bool CanSeeTarget (float sight)
    {
        // Test for target
        if (activeTarget != null && !SharedManager.players.Contains(activeTarget))
        {
            activeTarget = null;
        }
        // No players to test
        if (SharedManager.players.Count <= 0) return false;

		// Fast Check loop
		int checkIndex = targetCheckIndex++;
		if (checkIndex >= SharedManager.players.Count) targetCheckIndex = checkIndex = 0;

        // Precalcs
        Vector3 direction = SharedManager.players[checkIndex].position - transform.position;
		// The ray starts sightPointHeight above the pivot and runs the full, still unnormalized
		// distance to the player's pivot; any sightObstacleLayer hit in between blocks sight.
		bool hasLineOfSight = !Physics.Raycast(transform.position + Vector3.up * sightPointHeight, direction, direction.magnitude, sightObstacleLayer);
        direction.Normalize();

        if (debug)
        {
            Debug.DrawRay(transform.position + Vector3.up * sightPointHeight, direction * patrolMinDistance,
                hasLineOfSight ? Color.green : (activeTarget == SharedManager.players[checkIndex] && willForgetOn > Time.time ? Color.yellow : Color.red));
        }
        
        // Test dot and line of sight
		if (hasLineOfSight)
		{
			// Cone test on the normalized direction; only players ahead within the sight threshold
			// pass.
			if (Vector3.Dot(transform.forward, direction) > sight)
			{
				// Set best target
				if (activeTarget == null)
				{
					activeTarget = SharedManager.players[checkIndex];
					if (chasePattern != null) chasePattern.SetTarget(activeTarget);
					willForgetOn = Time.time + chaseMaxIdleTime;
					return true;
				}
				else if (activeTarget == SharedManager.players[checkIndex])
				{
					willForgetOn = Time.time + chaseMaxIdleTime;
					return true;
				}
				else
				{
                    // Get sqr distances and compare
					Vector3 distance = activeTarget.position - transform.position;
					// Squared distances are compared to avoid roots; a visible but farther player
					// leaves the target and forget timer unchanged and falls through to the forget
					// check.
					float squareDistance = distance.sqrMagnitude;
					distance = SharedManager.players[checkIndex].position - transform.position;
					if (distance.sqrMagnitude < squareDistance)
					{
						activeTarget = SharedManager.players[checkIndex];
						if (chasePattern != null) chasePattern.SetTarget(activeTarget);
						willForgetOn = Time.time + chaseMaxIdleTime;
						return true;
					}
				}
			}
		}

        // Forget it over time, so npcs will have an idle time before forgetting
        if (willForgetOn < Time.time) activeTarget = null;

        // Return last state
        return activeTarget != null;
    }

   /// <summary>
   /// True only when canDefend is set, the target is within defendStartDistance in 3D, and it is
   /// more than 0.5 units above the enemy's pivot.
   /// </summary>
   public bool PlayerIsAboveHead { get {
            if (activeTarget == null) return false;
            Vector3 distance = activeTarget.position - transform.position;
            float heightDifference = activeTarget.position.y - transform.position.y;
            return distance.sqrMagnitude < (defendStartDistance * defendStartDistance) && canDefend && heightDifference > 0.5f;
        } }

    /// <summary>
    /// Collects every IKillable found on colliders within attackRange on attackLayer into
    /// ikillables, then calls OnAttackCallback, which subclasses override to act on that list; the
    /// base callback does nothing. Clearing first means the list holds only this attack's hits.
    /// </summary>
    protected virtual void Attack ()
    {
        int attackResultLength = Physics.OverlapSphereNonAlloc(transform.position, attackRange, attackResult, attackLayer);
        ikillables.Clear();
        for (int i = 0; i < attackResultLength; i++)
        {
            IKillable killable = attackResult[i].GetComponent<IKillable>();
            if (killable != null)
            {
                ikillables.Add(killable);
            }
        }
        OnAttackCallback();
        // An unset FMOD event is skipped.
        if (!sfx_Attack.Equals(""))
            FMODUnity.RuntimeManager.PlayOneShot(sfx_Attack, transform.position);
    }
    public void PlayVanishSfx()
    {
        FMODUnity.RuntimeManager.PlayOneShot(sfx_Vanish, transform.position);
    }

    #endregion

    #region Interfaces

    // IKillable
    public void ApplyDamage (int damage, Vector3 damageDir, ObjectKind kind) // from Attack State
    {
        // lastDamage holds the end of the cooldown: a hit at t=10 with receiveDamageMinInterval
        // 0.5 blocks hits until 10.5. The kind is passed on, not filtered here.
        if (lastDamage > Time.time) return;
        OnReceiveDamageFromIKillable(kind);
        lastDamage = Time.time + receiveDamageMinInterval;
    }

    // IPressable
    public bool Press(IKillable attackOwner) // from Groundslam callback
    {
        // The cooldown starts before the outcome is known, so a rejected press still blocks
        // further hits for the interval. Returns true only when health was lowered.
        if (lastDamage > Time.time) return false;
        lastDamage = Time.time + receiveDamageMinInterval;
        return OnReceiveDamageFromGroundSlam(attackOwner);
    }

    // IAttractabnle
    public void OnAttract (Transform obj) // from Attractable callback
    {
        // Attraction only starts from patrol on a living, active enemy.
        if (!canBeAttracted || isDead || !gameObject.activeInHierarchy) return;
        if (currentState != patrolState) return;
        attractObj = obj;
        ChangeState(attractedState);
    }
    public void EndAttraction () // from Attractable callback
    {
        // Ends into alert only if still attracted, so a state change in between is not overridden.
        if (!canBeAttracted || isDead) return;
        if (currentState != attractedState) return;
        ChangeState(alertState);
    }

    // IKillable & IAttractable
    public Vector3 GetPosition () => transform.position;

    // Callbacks: they will be dispatched by attack object callbacks
    public virtual void OnReceiveDamageFromIKillable(ObjectKind kind) // from another IKillable callback
    {
        // Each hit costs one health whatever the damage value; with health 1 the first hit kills.
        Health -= 1;
        if (Health <= 0)
        {
            ChangeState(deadState);
        }
        else if (canBecomeInvincible)
        {
            ChangeState(vulnerableState);
        }
        else
        {
            ChangeState(damageState);
        }
    }
    public virtual bool OnReceiveDamageFromGroundSlam(IKillable attackOwner) // from another IPressable callback
    {
        // With hurtOnTouch the presser receives one counterAttack damage and this enemy takes
        // none.
        if (hurtOnTouch)
        {
            attackOwner.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);
            return false;
        }
        else
        {
            // Only a vulnerable enemy can be pressed; with canBecomeInvincible off it always is.
            if (!isVulnerable) return false;
            Health -= 1;
            if (Health <= 0)
            {
                ChangeState(deadState);
                return true;
            }
            else
            {
                ChangeState(damageState);
                return true;
            }
        }
    }

    public virtual void OnAttackCallback() {} // from OnToggleEvent triggerd on Attack State and Defend State

    // Callbacks: These will be dispatched directly by the Globals
    public virtual void Freeze()
    {
        // Only acts on a living enemy whose agent is active.
        if (!isDead && agent.isActiveAndEnabled)
        {
            agent.isStopped = true;
            canAttack = false;
        }
    }
    public virtual void Unfreeze()
    {
        if (!isDead && agent.isActiveAndEnabled)
        {
            // canAttack is set to true on resume, whatever it held before the freeze.
            agent.isStopped = false;
            canAttack = true;
        }
    }
    public virtual void Vanish()
    {
        // Handled as a death through deadState.
        ChangeState(deadState);
    }

    // IRestorable
    public void CheckDeath()
    {
        // Runs when the checkpoint asks for actives; dead enemies take no snapshot and do not
        // register for restore, while living ones store their state and register RestoreEnemy on
        // the reload event.
        if (isDead) return;
        CheckpointManager.main.OnReload_Temporary += RestoreEnemy;
        checkpointPosition = transform.position;
        checkpointRotation = transform.rotation;
        checkpointHealth = health;
    }
    public void Restore()
    {
        RestoreEnemy();
    }
    public void RestoreEnemy()
    {
        // Reverses death: flag, transform and health return to the snapshot, and the animator,
        // agent, collider and this component are re-enabled before patrol is entered, since
        // patrol's EnterState and ExitState use the agent.
        isDead = false;
        transform.position = checkpointPosition;
        transform.rotation = checkpointRotation;
        health = checkpointHealth;
        anim.enabled = true;
        // Rebind resets the animator to its default state; it is only called when the animator's
        // object is active.
        if (anim.gameObject.activeInHierarchy)
        {
            anim.SetBool("isDead", false);
            anim.Rebind();
        }
        agent.enabled = true;
        GetComponent<Collider>().enabled = true;
        enabled = true;
        if (residualObject != null)
        {
            IRestorable res = residualObject.GetComponent<IRestorable>();
            if (res != null) res.Restore();
            // The residual may have been reparented since Awake, so it is put back under this
            // enemy, placed 0.5 units up and hidden as in Awake.
            if (residualObject.transform.parent != transform)
            {
                residualObject.transform.SetParent(transform);
            }
            residualObject.transform.localPosition = Vector3.up * .5f;
            residualObject.SetActive(false);
        }
        onRestoreEvent.Invoke();
        ChangeState(patrolState);
    }

    #endregion
    public virtual void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        // A jump on the enemy plays its reaction and sends it into alert from any state.
        anim.SetTrigger("receiveJump");
        ChangeState(alertState);
    }
}
