/*
 * Runs the first boss fight as a state machine over twelve state objects held in fields,
 * forwarding Unity's Update, FixedUpdate and trigger callbacks to whichever state is current. The
 * states call back into this class for shared work: chasing, range and facing checks, picking the
 * next attack, deflecting and throwing pooled mushroom bombs, and routing hits through pre-health,
 * health and death. StartFight, checkpoint reloads and game over move it between waiting, intro,
 * fighting and reset. Defeat or death sets a saved flag, runs camera and dialogue sequences, and
 * finally raises afterBossDeathEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Boss_01 : StateMachine<Boss_01>, IKillable, IPressable, IRestorable
{
    /// <summary>
    /// Bit mask of ObjectKind values; hits and bombs whose kind shares no bit with it are ignored
    /// by ApplyDamage and DeflectMushroom.
    /// </summary>
    [EnumFlag] public ObjectKind receiveDamageFrom;

    [SerializeField] private GameObject mushroomPrefab   = default;
    public           Transform          throwPoint;
    public           Transform          arenaMidPoint;

    [Space(32)]
    [Header("•Extra Attacks")]
    [SerializeField] internal bool          useExtra;
    [SerializeField] internal GameObject    shadow;

    [Header("•Rolling Attack")]
    [SerializeField] internal GameObject    rollingShellTrigger;
    [SerializeField] internal LayerMask     groundLayer;
    [SerializeField] internal M_AttackState lastAttack;
    
    [Header("•Colliders")]
    [SerializeField] private   Collider     damageCollider;
    public                     Collider     defaultCollider;
    public                     GameObject   attackColliders;

    [Header("•VFXs")]
    [SerializeField] internal ParticleSystem              fxAttack;
    [SerializeField] internal ParticleSystem              fxJump;
    [SerializeField] internal ParticleSystem              fxStomp;
    [SerializeField] internal List<ParticleSystem>        fxStompCracks;
    [SerializeField] internal ParticleSystem              fxRoll;
    [SerializeField] internal ParticleSystem              fxDissolveLights;
    [SerializeField] internal ParticleSystem              fxDissolveExplosion;
    [SerializeField] internal GameObject                  artObject;

    [Header("FMOD Sounds")]
    [FMODUnity.EventRef] public string            sfx_Attack = "";
    [FMODUnity.EventRef] public string            sfx_Ouch = "";
    [FMODUnity.EventRef] public string            sfx_Talking = "";
    [FMODUnity.EventRef] public string            sfx_Yelling = "";
    [FMODUnity.EventRef] public string            sfx_Laugh = "";
    [FMODUnity.EventRef] [SerializeField] internal string sfx_Deathtalking = "";
    [FMODUnity.EventRef] [SerializeField] internal string sfx_chargingLight = "";
    [FMODUnity.EventRef] [SerializeField] internal string sfx_Explosion = "";
    [FMODUnity.EventRef] public string            bgm_BossMusic = default;
    private FMOD.Studio.EventInstance             e_bossMusic;

    [Header("•Cameras")]
    [SerializeField] private CameraPoint cameraIntro;
    [SerializeField] private CameraPoint cameraDefeat;
    [SerializeField] private Transform cameraDefeatPivot;

    [Header("•Dialogues")]
    [SerializeField] private DialogueRoot dialogueIntro;
    [SerializeField] private DialogueRoot dialogueDefeat;

    [Header("•Events")]
    public UnityEvent onStartFightEvent;
    public UnityEvent onEnterVulnerableEvent;
    public UnityEvent onExitVulnerableEvent;
    public UnityEvent onEnterDeathEvent;
    public UnityEvent afterBossDeathEvent;
    public UnityEvent onRestoreEvent;

    /// <summary>
    /// Found in Start through the object tagged "Player"; every distance and direction helper
    /// measures against it.
    /// </summary>
    internal PlayerMaster player;

    public bool wasIntroduced;
    public bool isFighting;
    public bool defeated;
    
    /// <summary>
    /// Captured once in Start and reapplied by RestartBoss on every checkpoint reset.
    /// </summary>
    private Vector3 startPosition;
    private Quaternion startRotation;

    /// <summary>
    /// - dynPreHealth is the boss's dynamic pre-health
    /// - dynHealth is the boss's dynamic health
    /// When the boss is damaged, dynPreHealth is decreased BEFORE dynHealth.
    /// You can set the boss's starting dyn health in the inspector.
    /// You can also set preHealth in the inspector, but you should not touch this value.
    /// </summary>
    [Header("•Health")]
    public int startPreHealth = 5;
    [SerializeField] private int startHealth = 3;
    public int dynPreHealth;
    public int dynHealth;
    public float damageRecoveryTime = 3f;
    public float vulnerableRecoveryTime = 6f;

    /// <summary>
    /// runSpeedVariation.x is the chase speed at full pre-health and .y the speed at zero; .y also
    /// scales the animator's speed parameter in ChasePlayer.
    /// </summary>
    [Header("•Behaviour")]
    [SerializeField]                                Vector2 runSpeedVariation = new Vector2(2f, 2.6f);
    /// <summary>
    /// Fraction of the remaining turn toward the player that ChasePlayer applies each physics step,
    /// so 0.2 closes a fifth of the angle per step.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField]                                float turnFactor = 0.2f;
    public                           Vector2            chasingTimeVariation = new Vector2(3f, 5f);
    public                           float              wanderTime = 2f;
    public                           float              deflectTime = 0.8f;

    [Header("•Attack 01 - Claws")]
    public              float              attack01Distance = 3f;
    public              float              attack01Range = 3f;
    public              float              attack01Radius = 3f;
    /// <summary>
    /// Minimum dot product between the boss's forward and the flat direction to the player for
    /// ReachPlayer to count the player as in front; 0.7 is a cone of about 45 degrees to each side.
    /// </summary>
    [Range(1f, 0f)]
    public              float              attack01Sight = 0.7f;
    public              int                attack01Damage = 1;
    public              Vector2            attack01RecoveryTimeVariation = new Vector2(6f, 3f);

    [Header("•Attack 02 - Bombs")]
    public                           float              attack02MinDistance = 3f;
    public                           float              attack02MaxDistance = 15f;
    public                           float              attack02PositionPrediction = 20f;
    public                           Vector2            attack02TimesVariation = new Vector2(3f, 6f);
    public                           Vector2            attack02IntervalVariation = new Vector2(2f, 1f);
    public                           float              stepBackSize = 6f;
    public                           float              throwAngle = 45f;

    [Header("•Stomp Attack")]
    [SerializeField] internal Vector2              stompMoveTime = new Vector2 (1.6f, 1.2f);
    [SerializeField] internal Vector2              stompEscapeTime = new Vector2 (0.7f, 0.4f);
    [SerializeField] internal Vector2              stompAttacks = new Vector2 (1f,3f);
    [SerializeField] internal float                stompRadius = 2f;
    [SerializeField] internal float                stompRecoveryTime = 0.2f;

    [SerializeField] internal Vector2              rollAttacks = new Vector2 (1f,3f);
    [SerializeField] internal float                rollMinDistance = 2f;
    [SerializeField] internal float                rollMoveSize = 8f;
    [SerializeField] internal float                rollRecoveryTime = 1f;

    [SerializeField] internal Vector2              rollMoveTime = new Vector2 (0.9f, 0.7f);
    [SerializeField] internal UnityEngine.AnimationCurve   rollCurve = new AnimationCurve ( new Keyframe (0f,0f), new Keyframe (1f,1f) );
    [SerializeField] internal UnityEngine.AnimationCurve   rollSpeed = new AnimationCurve ( new Keyframe (0f,0f), new Keyframe (1f,1f) );
    [SerializeField] internal float                rollSpeedMax = 12f;
    [SerializeField] internal float                rollSpeedMin = 2f;
    [SerializeField] internal float                rollTurnMax = 360f;
    [SerializeField] internal float                rollTurnMin = 60f;
    [SerializeField] internal float                rollChaseTime = 5f;
    [SerializeField] internal float                rollTurnDistance = 5f;

    /// <summary>
    /// Fixed pool filled in Start and cycled by GetAmmo; thrown bombs are reused rather than
    /// instantiated.
    /// </summary>
    private List<GameObject> ammo = new List<GameObject>();

    internal Rigidbody   rb;
    internal Animator    anim;
    private int ammoRow;

    /// <summary>
    /// Each state is created once with the boss and registered in Start; the code compares states
    /// by reference, as Press does.
    /// </summary>
    internal Boss01_StaticState    staticState  = new Boss01_StaticState();
    internal Boss01_IntroState     introState   = new Boss01_IntroState();
    internal Boss01_IdleState      idleState    = new Boss01_IdleState();
    internal Boss01_RunState       runState     = new Boss01_RunState();
    internal Boss01_Attack01       attack01State     = new Boss01_Attack01();
    internal Boss01_Attack02       attack02State     = new Boss01_Attack02();
    internal Boss01_DamageState    damageState  = new Boss01_DamageState();
    internal Boss01_VulnerableState vulnerableState = new Boss01_VulnerableState();
    internal Boss01_DeathState      deathState   = new Boss01_DeathState();
    internal Boss01_VictoryState    victoryState = new Boss01_VictoryState();
    internal Boss01_Attack03       attack03State     = new Boss01_Attack03();
    internal Boss01_Attack04       attack04State     = new Boss01_Attack04();

    /// <summary>
    /// Aim point read by ThrowMushroom; nothing in this class assigns it.
    /// </summary>
    internal Vector3 targetPoint;
    internal float   lastDeflect;

    internal bool    lastAttackSuccessed;

    internal enum M_AttackState
    {
        none,
        claws,  // attack01
        stomp,  // attack03
        bombs,  // attack02
        roll    // attack04
    }


    private bool isInitialized;
    /// <summary>
    /// Waits one frame before reading start values, the Player-tagged object and the
    /// CheckpointManager and GameMaster singletons. Until isInitialized is set at the end, Update
    /// and FixedUpdate return early because no state has been entered yet.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;

        dynPreHealth = startPreHealth;
        dynHealth    = startHealth;

        startPosition = transform.position;
        startRotation = transform.rotation;

        if (rollingShellTrigger != null) { rollingShellTrigger.SetActive ( false );}
        if (shadow != null)              { shadow.SetActive (false); }

        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMaster>();
        rb     = GetComponent<Rigidbody>();
        anim   = GetComponent<Animator>();

        // PreDisable Mushroom Bombs
        for (int i = 0; i < 5; i++)
        {
            // Five bombs are created inactive under the boss's parent, each with canReborn turned
            // off.
            GameObject bomb = Instantiate(mushroomPrefab, transform.parent);
            ammo.Add(bomb);

            bomb.gameObject.SetActive(false);
            bomb.GetComponent<GrabbableTimeBomb>().canReborn = false;
        }

        // Both subscriptions are removed again in OnDestroy.
        CheckpointManager.main.CheckForActives += CheckBossDefeat;
        GameMaster.GameOverDelegate += GameOverCallback;

        SetupStates(this, new State<Boss_01>[]
        {
            staticState, 
            introState,
            idleState,
            runState,
            attack01State,
            attack02State,
            attack03State,
            attack04State,
            damageState,
            vulnerableState,
            deathState,
            victoryState
        });
        // The fight begins in staticState; StartFight moves it on.
        ChangeState(staticState);

        e_bossMusic = FMODUnity.RuntimeManager.CreateInstance(bgm_BossMusic);
        isInitialized = true;
    }
    void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckBossDefeat;
        GameMaster.GameOverDelegate -= GameOverCallback;
        e_bossMusic.release();
    }

    private void Update()
    {
        if(!isInitialized) { return; }
        currentState.UpdateState();
    }

    private void FixedUpdate()
    {
        if(!isInitialized) { return; }
        currentState.FixedUpdateState();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Checks for null rather than isInitialized, because a trigger may arrive before Start has
        // entered the first state.
        if (currentState != null)
        {
            currentState.OnTriggerEnter(other);
        }
    }

    /// <summary>
    /// Knocks an incoming bomb aside when its kind passes receiveDamageFrom. The side is the boss's
    /// right or left, whichever the bomb is on, tilted up by setting y to 0.5. A bomb faster than
    /// 10 keeps its speed, but its velocity is turned toward that side: the unit old velocity plus
    /// twice the side vector, renormalized and scaled back. A slower bomb instead gets an impulse
    /// of ten times the side vector, for example (10, 5, 0) for a boss facing +z with the bomb on
    /// its right. The animation trigger mirrors the side.
    /// </summary>
    public void DeflectMushroom(GrabbableTimeBomb obj)
    {
        if((obj.GetKind() & receiveDamageFrom) == 0) { return; }

        lastDeflect = Time.time + deflectTime;

        Vector3 direction = obj.transform.position - transform.position;
        Vector3 forceDir = Vector3.Dot(transform.right, direction) > 0f ? transform.right : -transform.right;
        forceDir.y = 0.5f;

        Rigidbody bombRB = obj.GetComponent<Rigidbody>();
        bombRB.isKinematic = false;
        bombRB.useGravity = true;
        Vector3 force = bombRB.velocity;
        float magnitude = force.magnitude;
        force = force.normalized + forceDir * 2f;

        if(magnitude > 10f)
        {
            force = force.normalized * magnitude;
            bombRB.velocity = force;
        }
        else
        {
            force = forceDir * 10f;
            bombRB.AddForce(force, ForceMode.Impulse);
        }

        anim.SetTrigger(Vector3.Dot(transform.right, direction) > 0f ? "deflect_l" : "deflect_r");

        FMODUnity.RuntimeManager.PlayOneShot(sfx_Talking, Vector3.zero);
    }

    public void SetDamageCollider(bool value)
    {
        damageCollider.enabled = value;
    }

    public void SetBossAlreadyDefeated()
    {
        // Marking the boss defeated also stops CheckBossDefeat from subscribing Restore again at
        // later checkpoints.
        defeated = true;
        CheckpointManager.main.OnReload_Temporary -= Restore;
    }
    /// <summary>
    /// Runs on each CheckForActives broadcast; while the boss is undefeated it subscribes Restore,
    /// so the next OnReload_Temporary resets the fight.
    /// </summary>
    void CheckBossDefeat()
    {
        Debug.Log("Boss: CheckBossDefeat()");
        if (defeated)
        {
            return;
        }
        CheckpointManager.main.OnReload_Temporary += Restore;
    }

    /// <summary>
    /// A game over during a fight switches to victoryState; outside a fight it does nothing.
    /// </summary>
    void GameOverCallback()
    {
        Debug.Log("Boss01: GameOverCallback()");
        if (!isFighting)
        {
            return;
        }
        ChangeState(victoryState);
    }

    /// <summary>
    /// The first call plays the intro shot and dialogue in introState, and the fight begins in
    /// IntroCallback when the dialogue ends. Once wasIntroduced is true, later calls, such as after
    /// a reset, go straight to runState. It returns early while a fight is running, and it adds the
    /// boss as a camera target in both branches.
    /// </summary>
    public void StartFight()
    {
        if(isFighting) { return; }
        if(!wasIntroduced)
        {
            cameraIntro.StartShot();
            DialogueManager.main.StartDialogue(dialogueIntro, IntroCallback);
            ChangeState(introState);
        }
        else
        {
            ChangeState(runState);
            isFighting = true;

            StartBossMusic();

            onStartFightEvent.Invoke();
            GameMaster.main.ShowScreenTitle(Lang.GetString("boss01_name").ToUpper(), 3.5f);
        }

        CameraView.main.AddCameraTarget(transform);
    }

    /// <summary>
    /// Dialogue completion callback passed by StartFight; it does the same work as StartFight's
    /// direct branch and also ends the intro camera shot.
    /// </summary>
    public void IntroCallback()
    {
        wasIntroduced = true;
        CameraSystemManager.main.GetActiveCamera().EndShot();
        ChangeState(runState);
        isFighting = true;

        StartBossMusic();

        onStartFightEvent.Invoke();
        GameMaster.main.ShowScreenTitle(Lang.GetString("boss01_name").ToUpper(), 3.5f);
    }

    /// <summary>
    /// Music and the battle snapshot are switched together; StopBossMusic lets the event fade out.
    /// </summary>
    private void StartBossMusic()
    {
        AudioManager.main.SetBattleSnapshot(true);
        e_bossMusic.start();
    }

    private void StopBossMusic()
    {
        e_bossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        AudioManager.main.SetBattleSnapshot(false);
    }

    /// <summary>
    /// Returns the boss to its pre-fight state for a checkpoint reload. The object is reactivated
    /// first. The second activeInHierarchy check covers an inactive parent, in which case the
    /// coroutine is not started, because coroutines cannot run on an inactive object. wasIntroduced
    /// is left set, so the next StartFight skips the intro.
    /// </summary>
    private void RestartBoss()
    {
        if(!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        ChangeState(staticState);
        dynPreHealth = startPreHealth;
        dynHealth = startHealth;
        transform.position = startPosition;
        transform.rotation = startRotation;

        isFighting = false;

        CameraView.main.RemoveCameraTarget(transform);

        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(RestartBossIEnum());
        }

        StopBossMusic();
    }

    /// <summary>
    /// Raises onRestoreEvent one frame after the reset rather than during it.
    /// </summary>
    IEnumerator RestartBossIEnum()
    {
        yield return null;
        onRestoreEvent.Invoke();
    }

    /// <summary>
    /// Moves and turns the rigidbody toward the player on the horizontal plane each physics step.
    /// Speed blends from runSpeedVariation.x at full pre-health to .y at zero. With the defaults
    /// and dynPreHealth at 2 of 5, the ratio is 0.4 and the speed is 2.6 + (2 − 2.6) × 0.4 = 2.36.
    /// The animator then receives 2.36 / 2.6, about 0.91.
    /// </summary>
    public void ChasePlayer()
    {
        Vector3 direction = player.transform.position - transform.position;
        direction.y = 0f;
        direction.Normalize();
        float speed = Mathf.Lerp(runSpeedVariation.y, runSpeedVariation.x, (float)dynPreHealth / (float)startPreHealth);
        rb.MovePosition(transform.position + direction * speed * Time.fixedDeltaTime);
        rb.MoveRotation( Quaternion.Lerp (rb.rotation, Quaternion.LookRotation (direction), turnFactor) );
        anim.SetFloat("speed", speed / runSpeedVariation.y);
    }

    public void ChooseAttack()
    {        
        // Compares squared distances, so attack01Range 3 means a squared distance of 9. Beyond it
        // the next attack in the cycle is chosen; inside it the boss drops to idle, where the claw
        // check runs.
        if(GetPlayerSqrtDistance() > attack01Range * attack01Range)
        {
            NextAttack();
        }
        else
        {
            ChangeState( idleState );
        }
    }

    /// <summary>
    /// 
    /// This function should be the default next-attack function.
    /// You can add this function to the end of a moveset when you want to restart it.
    /// 
    /// </summary>
    internal void NextAttack()
    {
        // Without useExtra the next move is always the bomb attack.
        if(!useExtra)
        {
            ChangeState(attack02State);
            return;
        }

        // lastAttack picks the successor: claws leads to stomp, stomp to roll, roll to bombs, and
        // bombs back to the run state. The value none leaves the current state unchanged.
        switch (lastAttack)
        {
            case M_AttackState.claws:
                ChangeState(attack03State);
                break;
            
            case M_AttackState.stomp:
                ChangeState(attack04State);
                break;
            
            case M_AttackState.roll:
                ChangeState(attack02State);
                break;

            case M_AttackState.bombs:
                ChangeState(runState);
                break;
                
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the squared distance in 3D, height included, not its square root.
    /// </summary>
    public float GetPlayerSqrtDistance()
    {
        return ( player.transform.position - transform.position ).sqrMagnitude;
    }

    /// <summary>
    /// Unit vector toward the player with height removed; if the player is directly above or below,
    /// Normalize leaves the zero vector.
    /// </summary>
    public Vector3 GetPlayerFlatDirection()
    {
        Vector3 direction = player.transform.position - transform.position;
        direction.y = 0f;
        direction.Normalize();
        return direction;
    }

    /// <summary>
    /// Tells if the boss can to reach player with a sudden movement.
    /// </summary>
    /// <returns> A boolean answering the previous question. </returns>
    public bool ReachPlayer(float minDistance)
    {
        Vector3 direction = player.transform.position - transform.position;

        // The distance tests use the full 3D offset; only the facing test below uses the flattened
        // direction.
        bool reachDistance = direction.sqrMagnitude < minDistance * minDistance;
        bool reachPosition = direction.sqrMagnitude < 1f;

        direction.y = 0f;
        direction.Normalize();

        // Because && binds tighter than ||, this is true when the player is within minDistance and
        // inside the attack01Sight cone, or within one unit in any direction regardless of facing.
        return Vector3.Dot(transform.forward, direction) > attack01Sight && reachDistance || reachPosition;
    }

    public void Attack()
    {
        attack01State.attacked = true;
    }

    public void JumpFX()
    {
        fxJump.Play();
    }

    /// <summary>
    /// Throws the next pooled bomb from throwPoint at throwAngle, so that its arc passes through
    /// targetPoint. With a = tan(angle), horizontal distance zt and height difference ht, making
    /// the path y = a·z + g·z²/(2·vz²) reach ht at zt gives vz = sqrt(g·zt²/(2·(ht − a·zt))) and vy
    /// = a·vz. For example, at 45°, zt 10, ht 0 and g −9.81, vz = sqrt(49.05) ≈ 7.0 and vy ≈ 7.0.
    /// The vector is rotated to face the target and applied as an impulse, so the velocity change
    /// is this vector divided by the bomb's mass. Because g is negative, a real speed needs ht
    /// below a·zt.
    /// </summary>
    public void ThrowMushroom()
    {
        float g = Physics.gravity.y;   // Gravity acceleration

        // Calculating tangentOfAngle:
        float a = Mathf.Tan(throwAngle * Mathf.Deg2Rad);

        // - Calculating forward direction:
        Vector3 direction = targetPoint - throwPoint.position;
        direction.y = 0f;

        // - Instantiating projectile:
        GameObject bomb = GetAmmo();
        bomb.SetActive(true);
        // A reused bomb goes through IRestorable.Restore before it is moved to throwPoint and
        // thrown.
        bomb.GetComponent<IRestorable>().Restore();
        Rigidbody rb = bomb.GetComponent<Rigidbody>();
        rb.useGravity = true;
        bomb.transform.position = throwPoint.position;
        

        // Calculating initial velocity:
        Vector3 force;

        float zt = direction.magnitude; // z Distance
        float ht = targetPoint.y - throwPoint.position.y;     // height Distance
        float vz = Mathf.Sqrt( (g * zt * zt) / (2 * (ht - zt * a) ) );
        float vy = a * vz;
         
        Vector3 initialVelocity = new Vector3(0, vy, vz );
        force = Quaternion.LookRotation(direction) * initialVelocity;

        // - Applying force:
        rb.AddForce(force, ForceMode.Impulse );
        rb.angularVelocity = Vector3.one * 20f;
    }

    /// <summary>
    /// Increments before indexing, so the first throw uses the second pooled bomb, and with five
    /// bombs the sixth throw reuses the first one thrown.
    /// </summary>
    private GameObject GetAmmo()
    {
        ammoRow++;
        return ammo[ammoRow % ammo.Count];
    }

    public void SetRollingMesh(bool value)
    {
        rollingShellTrigger.SetActive(value);
    }

    /// <summary>
    /// Picks the reaction from the remaining health without changing it. While dynPreHealth is
    /// above zero, a hit leads to damageState; after that, while dynHealth is above zero, to
    /// vulnerableState; with both at zero, to deathState.
    /// </summary>
    private void TakeDamage()
    {
        if(dynPreHealth > 0)
        {
            ChangeState ( damageState );
        }
        else if(dynHealth > 0)
        {
            ChangeState ( vulnerableState );
        }
        else
        {
            ChangeState ( deathState );
        }
    }

    /// <summary>
    /// Defeat path: plays the defeat shot and dialogue with FinalMove as its callback, then sets
    /// one bit in gamebools_01 and saves.
    /// </summary>
    internal void OnDefeat()
    {
        cameraDefeatPivot.rotation = Quaternion.identity;
        cameraDefeat.StartShot();
        DialogueManager.main.StartDialogue(dialogueDefeat, FinalMove);

        GameMaster.main.LocalGameData.gamebools_01 |= 0b001000000000;
        GameMaster.main.SaveGameData();
    }

    /// <summary>
    /// Death path: freezes the player and starts the defeat shot, sets a different bit in
    /// gamebools_01 and saves, then runs IEDeathMove. The achievement call is skipped when no
    /// SteamAchievementsManager exists.
    /// </summary>
    internal void OnDie()
    {
        GameMaster.main.StaticPlayer = true;
        cameraDefeatPivot.rotation = Quaternion.identity;
        cameraDefeat.StartShot();

        GameMaster.main.LocalGameData.gamebools_01 |= 0b0010000000000000;
        GameMaster.main.SaveGameData();

        StartCoroutine(IEDeathMove());

        if (SteamAchievementsManager.main != null)
        {
            SteamAchievementsManager.main.SetAchievement(Achivevement_SKU.sku_50_boss02);
        }
    }

    void FinalMove()
    {
        StartCoroutine(IEFinalMove());
    }

    /// <summary>
    /// Keeps the player static and plays the exit animation and laugh. After 2 seconds it ends the
    /// shot, drops the camera target, fades the music and raises afterBossDeathEvent.
    /// </summary>
    IEnumerator IEFinalMove()
    {
        GameMaster.main.StaticPlayer = true;
        anim.SetTrigger("exit");
        FMODUnity.RuntimeManager.PlayOneShot(sfx_Laugh, transform.position);

        yield return new WaitForSeconds(2f);
        CameraSystemManager.main.GetActiveCamera().EndShot();
        CameraView.main.RemoveCameraTarget(transform);
        StopBossMusic();
        afterBossDeathEvent.Invoke();
    }

    /// <summary>
    /// Timed sequence of about 7.8 seconds: 4 seconds of death talk with the player hidden, then 2
    /// seconds of charging lights, then an explosion that hides artObject and shakes the camera.
    /// After another 1.8 seconds the camera and player are released and afterBossDeathEvent is
    /// raised.
    /// </summary>
    IEnumerator IEDeathMove()
    {
        StopBossMusic();
        FMODUnity.RuntimeManager.PlayOneShot(sfx_Deathtalking, Vector3.zero);
        GameMaster.main.HidePlayer = true;
        yield return new WaitForSeconds(4f);

        fxDissolveLights.Play();
        FMODUnity.RuntimeManager.PlayOneShot(sfx_chargingLight, Vector3.zero);
        yield return new WaitForSeconds(2f);

        fxDissolveExplosion.Play();
        fxDissolveLights.Stop();
        fxDissolveLights.Clear();
        artObject.SetActive(false);
        FMODUnity.RuntimeManager.PlayOneShot(sfx_Explosion, transform.position);
        CameraShake.main.LargeShake(player.transform);
        yield return new WaitForSeconds(1.8f);


        CameraView.main.RemoveCameraTarget(transform);
        CameraSystemManager.main.GetActiveCamera().EndShot();
        GameMaster.main.StaticPlayer = false;
        GameMaster.main.HidePlayer = false;
        afterBossDeathEvent.Invoke();
    }

    /// <summary>
    /// Only the kind is checked; the damage amount and direction are ignored, so every accepted hit
    /// counts once in TakeDamage.
    /// </summary>
    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if((kind & receiveDamageFrom) == 0) { return; }
        TakeDamage();
    }

    /// <summary>
    /// A stomp registers only in vulnerableState, by setting its hit flag; the return value reports
    /// whether it did.
    /// </summary>
    public bool Press(IKillable attackOwner)
    {
        if(currentState == vulnerableState)
        {
            vulnerableState.hit = true;
            return true;
        }
        return false;
    }

    public void Press()
    {
        if(currentState == vulnerableState)
        {
            vulnerableState.hit = true;
        }
    }

    /// <summary>
    /// IRestorable entry point, which CheckBossDefeat also subscribes to checkpoint reloads.
    /// </summary>
    public void Restore()
    {
        Debug.Log("Boss01: Restore()");
        RestartBoss();
    }

}
