/*
 * Runs the third boss fight as a state machine. Start waits one frame for the shared player list,
 * then builds pooled projectiles, shields, barriers and minions under folder objects, registers
 * the eleven states, and subscribes to clone, player, game-over and checkpoint events. Only after
 * that does Update drive the current state. The state objects call back into the helpers here to
 * move, flee, trap players, cast minions, and fire the three ball attacks and the ring beam.
 * Health drops only through Press in the vulnerable state, and Restore resets the fight when a
 * checkpoint reloads before defeat.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using FMODUnity;
using FMOD.Studio;

public class Boss_03 : StateMachine<Boss_03>, IKillable, IPressable
{
    [Header("•General")]
    [SerializeField] float moveTimeMin = 1.5f;
    /// <summary>
    /// Starting and reset value of actualHealth, and the divisor in GetDifficultyFactor.
    /// </summary>
    [SerializeField] int initialHealth = 6;

    [Header("•Movement")]
    [SerializeField] float fleeSecureDistance = 8f;
    [SerializeField] float fleeMoveSpeed = 2f;
    /// <summary>
    /// If the first player is closer than this to the arena center, Flee attacks instead of moving.
    /// </summary>
    [SerializeField] float fleeMinTargetDistCenter = 3f;

    [HeaderAttribute("•Center Explosion")]
    [SerializeField] internal float explosionRadius = 3f;

    [SerializeField] internal Transform arenaCenter;

    [SerializeField] internal float minionsCastRadius = 10f;

    [SerializeField] internal Transform leftUpPoint;
    [SerializeField] internal Transform leftBottomPoint;
    [SerializeField] internal Transform rightUpPoint;
    [SerializeField] internal Transform rightBottomPoint;
    [SerializeField] internal Transform safePoint;
    [SerializeField] internal Transform defeatPoint;

    // References And Properties
    [SerializeField] GameObject artObject;
    [SerializeField] internal Vector2 vulnerableTime;
    [SerializeField] internal Collider col;
    [SerializeField] internal Collider damageTrigger;
    [SerializeField] internal Collider poundReceiver;
    [SerializeField] internal Collider arenaCollider;
    [SerializeField] internal Collider startBattleTrigger;

    [HeaderAttribute("•Dialogue")]
    [SerializeField] internal DialogueRoot introDialogue;
    [SerializeField] internal CameraPoint introCamera;
    [SerializeField] internal DialogueRoot defeatDialogue;
    [SerializeField] internal CameraPoint defeatCamera;
    [SerializeField] internal CameraPoint prizeCamera;

    [SerializeField] internal ParticleSystem fxCenterExplosionAlert;
    [SerializeField] internal ParticleSystem fxCenterExplosion;
    [SerializeField] internal LayerMask damageLayer;

    [HeaderAttribute("•Minions")]
    [SerializeField] internal GameObject minionsPrefab;
    [SerializeField] internal Vector2 minionsCastInterval;
    [SerializeField] internal ParticleSystem fxMinionsSummon;

    [HeaderAttribute("•Attack 01 - Straight Balls")]
    [SerializeField] GameObject atk1Prefab;
    [SerializeField] int atk1Waves = 3;
    [SerializeField] int atk1BallsQuantity = 8;
    [SerializeField] float atk1Angle = 15f;
    [SerializeField] float atk1StartDistance = 1.8f;
    /// <summary>
    /// Speed range handed to Utils.Lerp together with the difficulty factor, so ball speed changes
    /// as health drops.
    /// </summary>
    [SerializeField] Vector2 atk1MoveSpeed = new Vector2(7f, 11f);

    [HeaderAttribute("Attack 02 - Seeking Balls")]
    [SerializeField] GameObject atk2Prefab;
    [SerializeField] int atk2Quantity = 2;
    [SerializeField] float atk2StartDistance = 1.5f;
    [SerializeField] Vector2 atk2MoveSpeed = new Vector2(14f, 18f);
    [SerializeField] float atk2Offset = 0.4f;

    [HeaderAttribute("•Attack 03 - From Sky")]
    [SerializeField] GameObject atk3Prefab;
    [SerializeField] int atk3Quantity = 8;
    /// <summary>
    /// Per-ball delay step range for the sky attack; ball i waits i times the interpolated value.
    /// </summary>
    [SerializeField] Vector2 atk3Interval = new Vector2(0.04f, 0.022f);
    /// <summary>
    /// Radii of the ring around the arena center where sky balls can land; both are squared before
    /// comparing them with grid distances.
    /// </summary>
    [SerializeField] float atk3MinRangeRadius = 2.5f;
    [SerializeField] float atk3MaxRangeRadius = 11f;


    [SerializeField] GameObject shieldPrefab;
    [SerializeField] GameObject barrierPrefab;
    [HeaderAttribute("•Shield")]
    [SerializeField] internal Vector2 trapStateExitTime = new Vector2(5f, 3f);

    [SerializeField] internal LineRenderer fxShieldHandR;
    [SerializeField] internal LineRenderer fxShieldHandL;
    [SerializeField] internal ParticleSystem fxHandR;
    [SerializeField] internal ParticleSystem fxHandL;
    [SerializeField] Transform handPositionR;
    [SerializeField] Transform handPositionL;

    [HeaderAttribute("•Circular Beam")]
    [SerializeField] CircularBeam circularBeam;

    [HeaderAttribute("•Sound Effects")]
    [EventRef, SerializeField] internal string sfxOuch = "";
    [EventRef, SerializeField] internal string sfxSpeech = "";
    [EventRef, SerializeField] internal string sfxCenterExplosion = "";
    [EventRef, SerializeField] internal string sfxPuff = "";
    [EventRef, SerializeField] internal string sfxCharging = "";
    [EventRef] [SerializeField] internal string sfxAttack01 = "";
    [EventRef] [SerializeField] internal string sfxAttack02 = "";
    [EventRef] [SerializeField] internal string sfxLevitating = "";
    [EventRef] [SerializeField] internal string bossMusic = "";

    [HeaderAttribute("•FXs")]
    [SerializeField] internal ParticleSystem fxVanish;
    [SerializeField] internal ParticleSystem fxVortexDust;
    [SerializeField] internal Material vortexMat;
    [SerializeField] internal GameObject vfx_attack01;
    [SerializeField] internal GameObject vfx_stun;
    [SerializeField] internal ParticleSystem vfxDissolveLights;
    [SerializeField] internal ParticleSystem vfxDissolveExplosion;
    
    internal bool isMoving;
    internal bool isVisible;
    internal bool wasIntroduced;
    internal bool isFighiting;

    // Atk01
    internal Transform atk1Folder;

    // Atk02
    internal Transform atk2Folder;

    // Atk03
    internal Transform atk3Folder;

    // Shield & Barrier
    internal Transform shieldFolder;
    internal Transform barrierFolder;

    // Minions
    internal Transform minionsFolder;

    // Runtime
    [SerializeField] internal List<Transform> targets = new List<Transform>();
    internal List<Transform> atk1Balls = new List<Transform>();
    internal List<Transform> atk2Balls = new List<Transform>();
    internal List<Boss03Bullet03> atk3Balls = new List<Boss03Bullet03>();
    internal List<Transform> shields = new List<Transform>();
    internal List<Transform> barriers = new List<Transform>();
    internal List<EnemyMachine> minions = new List<EnemyMachine>();
    /// <summary>
    /// Filled in Start with the four arena corner points; Attack01Wave teleports to one of them at
    /// random.
    /// </summary>
    internal List<Transform> corners = new List<Transform>();
    /// <summary>
    /// At most two entries; trappedTargets[i] is kept aligned with shields[i] by PlaceShield and
    /// CheckInvalidShields.
    /// </summary>
    internal List<Transform> trappedTargets = new List<Transform>();
    private List<Vector3> atk3AvailablePoints = new List<Vector3>();
    [SerializeField] internal Transform activeTarget;
    internal int shieldsActives = 0;
    internal int atk1Cadence = 0;
    internal int actualHealth;
    internal float nextCast = 0;
    internal float firstCast = 2f;
    internal bool isDefeated = false;
    internal bool pressed = false;
    internal Vector3 startPosition;
    internal Quaternion startRotation;

    // Coroutines Holder
    internal Coroutine coMove;
    private Coroutine coMush;
    private Coroutine coCast;

    // References
    internal Animator anim;
    internal StraightArms arms;

    // Last Attack holder
    internal State<Boss_03> lastAttack;

    // Sound Variables
    internal EventInstance eLevitating;
    internal EventInstance eBossMusic;

    /// <summary>
    /// Stays false until Start finishes, so Update does not touch currentState before SetupStates
    /// has run.
    /// </summary>
    private bool isInitialized;

    // States
    internal Boss03StaticState staticState = new Boss03StaticState();
    internal Boss03IntroState introState = new Boss03IntroState();
    internal Boss03FleeState fleeState = new Boss03FleeState();
    internal Boss03StraightBallsState straightBallsState = new Boss03StraightBallsState();
    internal Boss03SeekingBallsState seekingBallsState = new Boss03SeekingBallsState();
    internal Boss03CenterArenaState centerArenaState = new Boss03CenterArenaState();
    internal Boss03SkyBallsState skyBallsState = new Boss03SkyBallsState();
    internal Boss03TrapState trapState = new Boss03TrapState();
    internal Boss03DamageState damageState = new Boss03DamageState();
    internal Boss03VulnerableState vulnerableState = new Boss03VulnerableState();
    internal Boss03DeadState deadState = new Boss03DeadState();

    IEnumerator Start()
    {
        actualHealth = initialHealth;
        poundReceiver.enabled = false;
        startPosition = transform.position;
        startRotation = transform.rotation;

        // Waits one frame before reading SharedManager.players and the components that depend on
        // it.
        yield return null;

        targets = SharedManager.players;

        anim = GetComponent<Animator>();
        arms = GetComponent<StraightArms>();

        // Assumes at least one player exists by now; an empty list throws here and leaves
        // isInitialized false.
        activeTarget = targets[0];

        arms.SetLookTo(activeTarget);

        // Instantiate sound instaces
        eBossMusic = RuntimeManager.CreateInstance(bossMusic);
        eLevitating = RuntimeManager.CreateInstance(sfxLevitating);
        // The levitating sound follows the boss, while the music instance is not attached to any
        // object.
        RuntimeManager.AttachInstanceToGameObject(eLevitating, transform);

        corners.Clear();
        corners.Add(leftBottomPoint);
        corners.Add(leftUpPoint);
        corners.Add(rightUpPoint);
        corners.Add(rightBottomPoint);

        vfx_stun.SetActive(false);

        // Pool sizes are fixed here; only the straight-ball pool can grow later, through
        // GetBall01. With the defaults the straight pool holds 8 × 9 = 72 balls.
        InstantiateObject(ref minionsFolder, "_MinionsFolder", minionsPrefab, 10, minions);
        InstantiateObject(ref atk1Folder, "_Attack01Folder", atk1Prefab, atk1BallsQuantity * 9, atk1Balls);
        InstantiateObject(ref atk2Folder, "_Attack02Folder", atk2Prefab, atk2Quantity, atk2Balls);
        InstantiateObject(ref atk3Folder, "_Attack03Folder", atk3Prefab, atk3Quantity, atk3Balls);
        InstantiateObject(ref shieldFolder, "_ShieldsFolder", shieldPrefab, 2, shields);
        InstantiateObject(ref barrierFolder, "_BarrierFolder", barrierPrefab, 2, barriers);

        SetupStates(this, new State<Boss_03>[] {
            staticState,
            introState, fleeState, trapState,
            straightBallsState, seekingBallsState, centerArenaState, skyBallsState,
            damageState, vulnerableState, deadState});

        // Starts idle; the intro or battle begins only when StartIntro or StartBattle is called
        // from outside.
        this.ChangeState(staticState);

        RaccooCloneMaster.OnActivateBlackClone += new RaccooCloneMaster.MyDelegate(OnSpawCloneCallback);
        RaccooCloneMaster.OnActivateWhiteClone += new RaccooCloneMaster.MyDelegate(OnSpawCloneCallback);
        RaccooCloneMaster.OnDestroyBlackClone += new RaccooCloneMaster.MyTransfDelegate(OnDestroyCloneCallback);
        RaccooCloneMaster.OnDestroyWhiteClone += new RaccooCloneMaster.MyTransfDelegate(OnDestroyCloneCallback);
        RaccooCloneMaster.OnGrabCallback += new RaccooCloneMaster.MyTransfDelegate(OnPlayerGrabCallback);
        RaccooCloneMaster.OnThrowCallback += new RaccooCloneMaster.MyTransfDelegate(OnPlayerThrowCallback);

        PlayerMaster.OnDamageCallback += new PlayerMaster.MyDelegate(OnDamagePlayerCallback);
        PlayerMaster.OnGrabCallback += new PlayerMaster.MyTransfDelegate(OnPlayerGrabCallback);
        PlayerMaster.OnThrowCallback += new PlayerMaster.MyTransfDelegate(OnPlayerThrowCallback);

        GameMaster.GameOverDelegate += new GameMaster.MyDelegate(OnGameOver);

        CheckpointManager.main.CheckForActives += new CheckpointManager.MyDelegate(CheckBossDefeat);

        isInitialized = true;
    }

    /// <summary>
    /// Creates a folder under the boss's parent at local origin and fills holder with
    /// instanceQuantity inactive clones. T must be a component on the prefab root, because
    /// GetComponent&lt;T&gt; on each clone is what gets stored.
    /// </summary>
    private void InstantiateObject<T>(ref Transform folder, string folderName, GameObject objPrefab, int instanceQuantity, List<T> holder)
    {
        folder = new GameObject(folderName).transform;
        folder.SetParent(transform.parent);
        folder.localPosition = Vector3.zero;
        // An active template is switched off, so clones start inactive and the template itself
        // does nothing in the scene.
        if (objPrefab.activeInHierarchy)
        {
            objPrefab.SetActive(false);
        }

        for (int i = 0; i < instanceQuantity; i++)
        {
            GameObject newObj = Instantiate(objPrefab, folder);
            newObj.transform.localPosition = Vector3.zero;
            newObj.SetActive(false);
            holder.Add(newObj.GetComponent<T>());
        }
    }

    /// <summary>
    /// Removes every subscription made in Start, plus the Restore handler that CheckBossDefeat may
    /// have added, and releases both FMOD instances. FinishBattle also calls this directly.
    /// </summary>
    void OnDestroy()
    {
        RaccooCloneMaster.OnActivateBlackClone -= new RaccooCloneMaster.MyDelegate(OnSpawCloneCallback);
        RaccooCloneMaster.OnActivateWhiteClone -= new RaccooCloneMaster.MyDelegate(OnSpawCloneCallback);
        RaccooCloneMaster.OnDestroyBlackClone -= new RaccooCloneMaster.MyTransfDelegate(OnDestroyCloneCallback);
        RaccooCloneMaster.OnDestroyWhiteClone -= new RaccooCloneMaster.MyTransfDelegate(OnDestroyCloneCallback);
        RaccooCloneMaster.OnGrabCallback -= new RaccooCloneMaster.MyTransfDelegate(OnPlayerGrabCallback);
        RaccooCloneMaster.OnThrowCallback -= new RaccooCloneMaster.MyTransfDelegate(OnPlayerThrowCallback);

        PlayerMaster.OnDamageCallback -= new PlayerMaster.MyDelegate(OnDamagePlayerCallback);
        PlayerMaster.OnGrabCallback -= new PlayerMaster.MyTransfDelegate(OnPlayerGrabCallback);
        PlayerMaster.OnThrowCallback -= new PlayerMaster.MyTransfDelegate(OnPlayerThrowCallback);

        GameMaster.GameOverDelegate -= new GameMaster.MyDelegate(OnGameOver);

        CheckpointManager.main.CheckForActives -= new CheckpointManager.MyDelegate(CheckBossDefeat);
        CheckpointManager.main.OnReload_Temporary -= new CheckpointManager.MyDelegate(Restore);

        eBossMusic.release();
        eLevitating.release();
    }

    /// <summary>
    /// Returns 0 at full health and grows as health drops. For example, with 6 initial and 3 left
    /// it returns 1 − 3/6 = 0.5. Used to tune speeds, delays and cast intervals.
    /// </summary>
    internal float GetDifficultyFactor()
    {
        return 1f - (float)actualHealth / initialHealth;
    }

    internal void LookToCenter()
    {
        Vector3 dir = arenaCenter.position - transform.position;
        // Flattening y keeps the boss upright when the center is above or below it.
        dir.y = 0f;
        transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
    }

    void Update()
    {
        if (!isInitialized) { return; }

        currentState.UpdateState();
    }

    private void TestingInputs()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            VanishActiveMinions();
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            ChangeState(deadState);
        }
    }

    /// <summary>
    /// Moves to a point fleeSecureDistance beyond the first player, on the line from the player
    /// through the center. For example, a player 5 units from the center with a distance of 8 gives
    /// a point 3 units past the center on the far side. If the player is within
    /// fleeMinTargetDistCenter of the center, it switches to the straight-balls attack instead.
    /// </summary>
    internal void Flee()
    {
        Vector3 dirToCenter = arenaCenter.position - targets[0].position;
        dirToCenter.y = 0f;

        if (dirToCenter.sqrMagnitude < (fleeMinTargetDistCenter * fleeMinTargetDistCenter))
        {
            ChangeState(straightBallsState);
        }
        else
        {
            Vector3 securePoint = targets[0].position + dirToCenter.normalized * fleeSecureDistance;

            MoveTo(securePoint, fleeMoveSpeed);
        }
    }

    /// <summary>
    /// Moves at most speed × deltaTime per frame on the boss's own height. Lerp clamps the squared
    /// distance to 1, so within one unit the step shrinks. For example, 0.5 units away gives a
    /// factor of 0.25.
    /// </summary>
    private void MoveTo(Vector3 position, float speed)
    {
        position.y = transform.position.y;

        Vector3 vel = (position - transform.position);
        float velFactor = Mathf.Lerp(0f, 1f, vel.sqrMagnitude);

        transform.Translate(vel.normalized * (Time.deltaTime * speed * velFactor), Space.World);
    }

    /// <summary>
    /// A second call after the intro has played skips straight to the battle.
    /// </summary>
    public void StartIntro()
    {
        if (wasIntroduced)
        {
            StartBattle();
            return;
        }

        this.ChangeState(introState);
    }

    public void StartBattle()
    {
        arenaCollider.enabled = true;
        this.ChangeState(this.fleeState);
        Singleton<CameraView>.main.AddCameraTarget(transform);
        Singleton<CameraView>.main.SetValues(30f, 3f);
        Singleton<GameMaster>.main.ShowScreenTitle(Lang.GetString("boss03_name").ToUpper(), 3.5f);
        SetBossMusic(true);
    }

    private void SetBossMusic(bool value)
    {
        Singleton<AudioManager>.main.SetBattleSnapshot(value);
        if (value)
        {
            eBossMusic.start();
            return;
        }

        eBossMusic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void FinishBattle()
    {
        artObject.SetActive(false);
        col.enabled = false;
        damageTrigger.enabled = false;
        poundReceiver.enabled = false;
        arenaCollider.enabled = false;
        // Sets one persistent flag bit in the saved game data and saves immediately.
        Singleton<GameMaster>.main.LocalGameData.gamebools_01 |= 0x4000;
        Singleton<GameMaster>.main.SaveGameData();
        // Calling OnDestroy here unsubscribes all event handlers and releases the sound instances
        // while the object stays alive.
        OnDestroy();
        SetBossMusic(false);

        if (Singleton<SteamAchievementsManager>.main != null)
            Singleton<SteamAchievementsManager>.main.SetAchievement(Achivevement_SKU.sku_51_boss03);
    }

    /// <summary>
    /// Runs on the checkpoint CheckForActives event. While the boss is not defeated, it registers
    /// Restore so a reload resets the fight.
    /// </summary>
    private void CheckBossDefeat()
    {
        if(!this.isDefeated)
        {
            CheckpointManager.main.OnReload_Temporary += new CheckpointManager.MyDelegate(Restore);
        }
    }

    /// <summary>
    /// Returns the boss to its pre-battle state: idle state, start pose, full health, no minions,
    /// default camera, music off. It also re-arms the start trigger so walking in again restarts
    /// the fight.
    /// </summary>
    public void Restore()
    {
        ChangeState(staticState);
        transform.position = startPosition;
        transform.rotation = startRotation;
        VanishActiveMinions();

        actualHealth = initialHealth;
        poundReceiver.enabled = false;
        arenaCollider.enabled = false;
        Singleton<CameraView>.main.RemoveCameraTarget(transform);
        Singleton<CameraView>.main.SetDefaultValues();
        arms.SetActive(false);

        // Rebind resets the Animator so no trigger or pose from the lost fight carries over.
        anim.Rebind();
        SetBossMusic(false);
        startBattleTrigger.enabled = true;
        startBattleTrigger.GetComponent<ColliderTrigger>().ResetTrigger();
    }

    internal void OnSpawCloneCallback(Vector3 v, float f)
    {
        if (debug)
        {
            Debug.Log("[Boss_03] Clone Spawned");
        }

        // Clones matter only while players are trapped. Each spawn extends the trap and makes the
        // boss look at the newest target.
        if (this.currentState == trapState)
        {
            StartCoroutine(FindTargetToLook());
            trapState.AddTime();
        }
    }

    /// <summary>
    /// Waits three frames, then picks the last entry of targets as it stands at that moment and
    /// points the arms at it.
    /// </summary>
    private IEnumerator FindTargetToLook()
    {
        yield return null; yield return null; yield return null;
        activeTarget = targets[targets.Count - 1];
        arms.SetLookTo(activeTarget);
    }

    internal void OnDestroyCloneCallback(Transform t)
    {
        // When a clone disappears, any shield on a transform no longer in targets is removed
        // before retargeting.
        if (this.currentState == trapState)
        {
            CheckInvalidShields();
            StartCoroutine(FindTargetToLook());
        }
    }

    internal void OnDamagePlayerCallback()
    {
    }

    internal void OnPlayerGrabCallback(Transform t)
    {
        // Grabbing during flee or trap puts a shield on the grabbed transform. Only the flee case
        // also switches into the trap state.
        if (this.currentState == fleeState || this.currentState == trapState)
        {
            this.PlaceShield(t);
            if (this.currentState == fleeState)
            {
                ChangeState(trapState);
            }
        }
    }

    internal void OnPlayerThrowCallback(Transform t)
    {
    }

    public void MushroomExplosionCallback()
    {
        // Each explosion restarts a one-second timer. If the boss is still trapping when it ends,
        // it switches to straight balls.
        if (this.currentState == trapState)
        {
            if (coMush != null)
            {
                StopCoroutine(coMush);
            }
            coMush = StartCoroutine(MushroomCheck());
        }
    }

    private void OnGameOver()
    {
        Debug.Log("Player has dead");
        ChangeState(staticState);
        // Stops a pending minion cast, so no minion appears after the game is over.
        if (coCast != null)
        {
            StopCoroutine(coCast);
        }
    }

    /// <summary>
    /// Only one movement runs at a time. Starting a new one stops the previous coroutine, so that
    /// movement's callback is never invoked.
    /// </summary>
    internal void GoToPoint(Transform point, Action callback = null, bool changeVisibility = true)
    {
        if (this.coMove != null)
        {
            StopCoroutine(coMove);
        }
        coMove = StartCoroutine(Movement(point, callback, changeVisibility));
    }

    internal void SetVisible(bool value)
    {
        artObject.SetActive(value);
        col.enabled = value;
        damageTrigger.enabled = value;

        if (debug)
        {
            Debug.Log("[Boss_03] Collider set: " + value);
        }
    }

    /// <summary>
    /// With zero or one trapped target it faces the first player. With two it faces their midpoint,
    /// (a − b)/2 + b = (a + b)/2. It turns a fraction of the way each frame, at a rate of 2 ×
    /// deltaTime.
    /// </summary>
    internal void LookToTarget()
    {
        Vector3 dir = Vector3.zero;
        if (trappedTargets.Count <= 1)
        {
            dir = targets[0].position - this.transform.position;
        }
        if (trappedTargets.Count == 2)
        {
            dir = ((trappedTargets[0].position - trappedTargets[1].position) / 2f + trappedTargets[1].position) - this.transform.position;
        }

        dir.y = 0f;

        Quaternion lookRot = Quaternion.LookRotation(dir, Vector3.up);
        this.transform.rotation = Quaternion.Lerp(this.transform.rotation, lookRot, 2f * Time.deltaTime);
    }

    /// <summary>
    /// When hide is true, the boss plays the vanish effect, waits 0.2 s, turns invisible, slides,
    /// then plays the effect again and reappears after another 0.2 s. When hide is false, only the
    /// isVisible flag changes and the art stays as it was.
    /// </summary>
    IEnumerator Movement(Transform destination, Action callback, bool hide)
    {
        this.isMoving = true;
        isVisible = false;
        var fxWait = new WaitForSeconds(0.2f);

        if (hide)
        {
            fxVanish.Play();
            RuntimeManager.PlayOneShot(sfxPuff, targets[0].position);
            yield return fxWait;
            SetVisible(isVisible);
        }

        Vector3 p0 = transform.position;
        float t = 0;
        float moveTime = moveTimeMin;
        while (t < 1f)
        {
            // SmoothStep eases t from 0 to 1, so the slide starts and ends slowly. The loop runs
            // for about moveTimeMin seconds.
            transform.position = Vector3.Lerp(p0, destination.position, Mathf.SmoothStep(0f, 1f, t));
            t += Time.deltaTime / moveTime;
            yield return null;
        }

        this.isMoving = false;
        isVisible = true;
        // Snaps to the exact destination, because the last lerp step can stop short of t = 1.
        transform.position = destination.position;

        if (hide)
        {
            fxVanish.Play();
            RuntimeManager.PlayOneShot(sfxPuff, targets[0].position);
            yield return fxWait;
            SetVisible(isVisible);
        }

        if (callback != null){
            callback();
        } 
    }

    internal void CastMinions()
    {
        // Acts as a cooldown: the next cast time is now plus an interval interpolated by
        // difficulty. Calls before that time do nothing.
        if (nextCast < Time.time)
        {
            this.nextCast = Time.time + Utils.Lerp(minionsCastInterval, this.GetDifficultyFactor());

            if (coCast != null)
            {
                StopCoroutine(coCast);
            }
            coCast = StartCoroutine(IECastMinion());
        }
    }

    /// <summary>
    /// Prefers a pooled minion that is inactive, then falls back to an active but dead one. It
    /// returns null when all ten are alive and active.
    /// </summary>
    internal EnemyMachine GetAvailableMinion()
    {
        for (int i = 0; i < minions.Count; i++)
        {
            if (!minions[i].gameObject.activeInHierarchy)
            {
                return minions[i];
            }
        }
        for (int i = 0; i < minions.Count; i++)
        {
            if (minions[i].isDead)
            {
                return minions[i];
            }
        }

        return null;
    }

    private IEnumerator IECastMinion()
    {
        if (debug)
        {
            Debug.Log("[Boss03] Casting minion...");
        }

        // Spawn point is 6 units from the center toward the active target, plus a random offset
        // inside a disk of minionsCastRadius. The 2D random point's y is moved into z so the
        // offset lies on the ground plane.
        Vector3 dir = (activeTarget.position - this.arenaCenter.position);
        dir.y = 0f;

        Vector3 pos = this.arenaCenter.position + dir.normalized * 6f;
        Vector3 rand = UnityEngine.Random.insideUnitCircle * this.minionsCastRadius;
        rand.z = rand.y; rand.y = 0f;
        pos += rand;

        Debug.DrawRay(pos, Vector3.up, Color.red, 5f);

        // The minion is chosen before the one-second summon effect. If none is free, the effect is
        // not played and nothing spawns.
        var minion = GetAvailableMinion();

        if (minion == null)
        {
            yield break;
        }

        this.fxMinionsSummon.transform.position = pos;
        fxMinionsSummon.Play();

        yield return new WaitForSeconds(1f);

        // A minion reused from the dead fallback is restored before it is moved and activated.
        if (minion.isDead)
        {
            minion.RestoreEnemy();
        }

        minion.transform.position = pos;
        minion.transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
        minion.CheckDeath();
        minion.gameObject.SetActive(true);
    }

    internal void VanishActiveMinions()
    {
        if (debug)
        {
            Debug.Log("Vanishing Minions");
        }

        for (int i = 0; i < minions.Count; i++)
        {
            if (minions[i].gameObject.activeInHierarchy)
            {
                minions[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fires one fan of straight balls centered on the direction to the arena center. The count
    /// cycles 8, 7, 6, 8 … because atk1Cadence wraps at 3. The start direction is rotated back by
    /// half the fan, so the balls are symmetric. For example, 8 balls at 15° span −52.5° to +52.5°.
    /// </summary>
    private void Attack01()
    {
        var remainingSequences = (atk1BallsQuantity - atk1Cadence++);
        atk1Cadence = atk1Cadence % 3;
        var angle = atk1Angle;
        Vector3 startDir = (this.arenaCenter.position - this.transform.position);
        startDir.y = 0f;
        startDir.Normalize();
        startDir = Quaternion.Euler(Vector3.up * (-(atk1Angle * (remainingSequences - 1)) / 2)) * startDir;
        Vector3 pos = this.transform.position;
        for (int i = 0; i < remainingSequences; i++)
        {
            var trans = GetBall01();
            Vector3 dir = Quaternion.Euler(Vector3.up * (angle * i)) * startDir;
            trans.position = pos + dir * atk1StartDistance;
            trans.gameObject.SetActive(true);
            trans.GetComponent<Boss03Bullet01>().PlaceAndSetup(dir, Utils.Lerp(this.atk1MoveSpeed, this.GetDifficultyFactor()), 0f);
        }
        if (debug)
        {
            Debug.Log("Atk 01 move speed: " + Utils.Lerp(this.atk1MoveSpeed, this.GetDifficultyFactor()));
        }
    }

    /// <summary>
    /// For each wave, the boss teleports to a random corner and waits for the move to finish
    /// through the done flag. It then faces the center and, after 0.6 s, fires three fans 0.32 s
    /// apart before the callback runs. Cadence resets only once per call, so with 3 waves the nine
    /// fans hold 8, 7, 6 balls repeated.
    /// </summary>
    internal IEnumerator Attack01Wave(Action callback = null)
    {
        // Movement 
        int wavesDone = 0;
        atk1Cadence = 0;
        var cooldown = new WaitForSeconds(0.32f);

        while (wavesDone++ < atk1Waves)
        {
            bool done = false;
            this.GoToPoint(Utils.GetRandomElement<Transform>(this.corners), () => { done = true; }, true);
            while (!done)
            {
                yield return null;
            }

            var remainingSequences = 3;

            LookToCenter();
            anim.SetTrigger("attack01");
            col.enabled = true;
            damageTrigger.enabled = true;
            yield return new WaitForSeconds(0.6f);

            RuntimeManager.PlayOneShot(sfxAttack01, transform.position);

            while (remainingSequences-- > 0)
            {
                Attack01();
                yield return cooldown;
            }
        }

        if (callback != null) { callback(); }
    }

    /// <summary>
    /// Returns the first inactive pooled ball. When all are in flight, it instantiates another one
    /// and adds it to the pool, so this never returns null.
    /// </summary>
    private Transform GetBall01()
    {
        for (int i = 0; i < atk1Balls.Count; i++)
        {
            if (!atk1Balls[i].gameObject.activeInHierarchy)
            {
                return atk1Balls[i];
            }
        }

        var newInstance = Instantiate(atk1Prefab).transform;
        newInstance.SetParent(atk1Folder);
        newInstance.localPosition = Vector3.zero;
        atk1Balls.Add(newInstance);
        return newInstance;
    }

    public void PlayAttack01Vfx()
    {
        this.vfx_attack01.SetActive(true);
    }

    /// <summary>
    /// Spreads quantity seeking balls evenly around the boss. The angle uses integer division of
    /// 360. With 2 balls the step is 180° and the start is rotated −90° from forward, so they leave
    /// to the boss's left and right. Indexing atk2Balls directly requires quantity to be no more
    /// than the pool size, atk2Quantity.
    /// </summary>
    internal void Attack02(int quantity)
    {
        float angle = 360 / quantity;
        Vector3 startDir = this.transform.forward;
        startDir.y = 0f;
        startDir.Normalize();
        startDir = Quaternion.Euler(Vector3.up * (-angle / 2f)) * startDir;
        Vector3 pos = this.transform.position + Vector3.up * -0.25f;

        for (int i = 0; i < quantity; i++)
        {
            Vector3 dir = Quaternion.Euler(Vector3.up * (angle * i)) * startDir;
            atk2Balls[i].position = pos + dir * atk2StartDistance;
            atk2Balls[i].gameObject.SetActive(true);
            var bullet = atk2Balls[i].GetComponent<Boss03Bullet02>();
            // Each ball gets a random speed jitter between −0.6 and +0.6 added to the difficulty
            // speed.
            var moveSpd = Utils.Lerp(this.atk2MoveSpeed, this.GetDifficultyFactor()) + (UnityEngine.Random.value - 0.5f) * 1.2f;
            bullet.Shot(dir, moveSpd, this.targets[0]);
        }
        if (debug)
        {
            Debug.Log("Difficulty factor: " + this.GetDifficultyFactor());
            Debug.Log("Atk 02 move speed: " + Utils.Lerp(this.atk2MoveSpeed, this.GetDifficultyFactor()));
        }
    }

    /// <summary>
    /// Builds candidate landing points on a 25 × 25 grid around the arena center, spaced 1.4 apart.
    /// It keeps only the checkerboard cells where i and j have different parity and that lie inside
    /// the min/max ring. For example, cell (3, 0) at 4.2 units is kept, while (1, 0) at 1.4 units
    /// falls inside the minimum radius and is dropped.
    /// </summary>
    internal void Attack03()
    {
        int amountSide = 12;
        int direction = 1;
        float separation = 1.4f;
        float minRange = atk3MinRangeRadius * atk3MinRangeRadius;
        float maxRange = atk3MaxRangeRadius * atk3MaxRangeRadius;

        atk3AvailablePoints.Clear();

        for (int i = -amountSide; i <= amountSide; i += direction)
        {
            float x = i * separation;
            for (int j = -amountSide; j <= amountSide; j += direction)
            {
                if (Mathf.Abs(i) % 2 != Mathf.Abs(j) % 2)
                {
                    float z = j * separation;
                    float distance = (x * x) + (z * z);
                    if (minRange <= distance && distance <= maxRange)
                    {
                        Vector3 pos = new Vector3(x, 0f, z);
                        atk3AvailablePoints.Add(this.arenaCenter.position + pos);
                    }
                }
            }
        }
        System.Random rnd = new System.Random();
        // Each point is drawn at random and removed, so no two balls share a point. Ball i is
        // delayed i × interval, so ball 0 lands first. When fewer points exist than balls, the
        // highest-index balls are skipped.
        for (int i = Mathf.Min(atk3Balls.Count, atk3AvailablePoints.Count) - 1; i >= 0; i--)
        {
            int r = rnd.Next(atk3AvailablePoints.Count);
            Vector3 point = atk3AvailablePoints[r];
            atk3AvailablePoints.RemoveAt(r);
            atk3Balls[i].Place(point, i * Utils.Lerp(atk3Interval, GetDifficultyFactor()));
        }
    }

    /// <summary>
    /// The active target is updated even when both shields are already in use. The shield index
    /// equals the trapped count before adding, so the first trapped player gets shields[0] and the
    /// second gets shields[1]. Each shield faces the boss.
    /// </summary>
    internal void PlaceShield(Transform t)
    {
        this.activeTarget = t;
        if (trappedTargets.Count >= 2)
        {
            return;
        }

        if (!trappedTargets.Contains(t))
        {
            Vector3 dir = transform.position - t.position;
            dir.y = 0f;
            shields[trappedTargets.Count].transform.position = t.position;
            shields[trappedTargets.Count].transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            shields[trappedTargets.Count].gameObject.SetActive(true);
            trappedTargets.Add(t);
            var handUsed = arms.SetTarget(t);

            RuntimeManager.PlayOneShot(sfxSpeech, transform.position);

            if (handUsed == (int)Hand.Right)
            {
                this.fxHandR.Play();
                return;
            }
            if (handUsed == (int)Hand.Left)
            {
                this.fxHandL.Play();
                return;
            }
        }
    }

    /// <summary>
    /// Walks backwards so removals keep the remaining indices valid. A removed target's shield is
    /// deactivated and moved to the end of the list to keep shields[i] paired with
    /// trappedTargets[i]. For example, trapped [A, B] with A gone turns shields [S0, S1] into [S1,
    /// S0] with trapped [B]. It stops after clearing the first hand it finds.
    /// </summary>
    internal void CheckInvalidShields()
    {
        for (int i = trappedTargets.Count - 1; i >= 0; i--)
        {
            if (!targets.Contains(trappedTargets[i]))
            {
                shields[i].gameObject.SetActive(false);
                shields.Add(shields[i]);
                shields.RemoveAt(i);
                var handUsed = arms.RemoveTarget(trappedTargets[i]);
                trappedTargets.RemoveAt(i);
                if (handUsed == (int)Hand.Right)
                {
                    this.fxHandR.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    return;
                }
                if (handUsed == (int)Hand.Left)
                {
                    this.fxHandL.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// With two trapped players it steers toward a point exactly fleeSecureDistance from both. Half
    /// the gap h gives a sideways offset of sqrt(d² − h²), taken on the side of the players' line
    /// the boss is already on. For example, d = 8 and players 8 apart give h = 4 and an offset of
    /// about 6.93. Players more than 2d apart leave no such point, so the boss stays put.
    /// </summary>
    internal void GetDistanceFromTraps()
    {
        if (this.trappedTargets.Count < 2)
        {
            return;
        }

        var playerA = shields[0].position;
        var playerB = shields[1].position;
        var desiredDistForMove = this.fleeSecureDistance;

        // PLAYERS TOO FAR

        var distance = (playerB - playerA);
        if (distance.magnitude > desiredDistForMove * 2f)
        {
            if (debug)
            {
                Debug.Log("Too Far");
            }
            return;
        }

        var playerMiddle = distance / 2f;
        var sqrMargin = playerMiddle.magnitude;
        var sideWinDist = Mathf.Sqrt((desiredDistForMove * desiredDistForMove) - (sqrMargin * sqrMargin));
        var turnDir = Vector3.Cross(distance.normalized, Vector3.up);
        var selfDirToPlayerA = transform.position - playerA;
        var dot = Vector3.Dot(turnDir, selfDirToPlayerA.normalized);
        var rot = dot > 0f ? 1f : -1f;

        // Resultado Final
        var targetPoint = playerA + playerMiddle + turnDir * (sideWinDist * rot);
        // Leaving 11 units from the arena center (121 = 11²) ends the trap and starts the
        // straight-balls attack instead of moving further.
        if ((this.arenaCenter.position - transform.position).sqrMagnitude > 121f)
        {
            ChangeState(straightBallsState);
            return;
        }
        MoveTo(targetPoint, fleeMoveSpeed);
        if (debug)
        {
            Debug.DrawLine(playerA, playerB, Color.yellow);
            Debug.DrawRay(playerA + playerMiddle, turnDir * sideWinDist, Color.green);
            Debug.DrawRay(targetPoint, Vector3.up, Color.magenta);
        }
    }

    /// <summary>
    /// Gives the mushroom explosion one second to play out. The switch happens only if the trap
    /// state is still current by then.
    /// </summary>
    IEnumerator MushroomCheck()
    {
        yield return new WaitForSeconds(1f);

         if (currentState == trapState) {
            ChangeState(straightBallsState);
        }
    }

    /// <summary>
    /// Hides every shield and clears all trap bookkeeping, then aims the arms back at the first
    /// player and stops both hand effects.
    /// </summary>
    internal void DestroyShields()
    {
        for (int i = 0; i < shields.Count; i++)
        {
            shields[i].gameObject.SetActive(false);
        }
        shieldsActives = 0;
        trappedTargets.Clear();
        arms.ClearTargets();

        activeTarget = targets[0];
        arms.SetLookTo(activeTarget);

        fxHandR.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        fxHandL.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    internal void ShotRing()
    {
        circularBeam.transform.position = transform.position;
        StartCoroutine(ShotRingCycle());
    }

    /// <summary>
    /// The first burst fires min(7 − health, 3) rings, 0.2 s apart. So 6 health gives 1 ring, 5
    /// gives 2, and 4 or less gives 3. After 0.6 s, two extra rings follow only when health is 3 or
    /// less.
    /// </summary>
    IEnumerator ShotRingCycle()
    {
        var shots = Mathf.Min(7 - actualHealth, 3);
        var wait = new WaitForSeconds(.2f);
        while (shots-- > 0)
        {
            circularBeam.ShootRing();
            yield return wait;
        }
        yield return new WaitForSeconds(.6f);
        shots = 2;
        while (actualHealth <= 3 && shots-- > 0)
        {
            circularBeam.ShootRing();
            yield return wait;
        }
    }

    /// <summary>
    /// Only mushroom hits count, and hits during the vulnerable state are ignored. This method
    /// never lowers health. Above 3 health it plays the damage state; otherwise it opens the
    /// vulnerable window where Press can hurt.
    /// </summary>
    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if (kind != ObjectKind.mushroom)
        {
            return;
        }

        if (currentState == vulnerableState)
        {
            return;
        }

        if (debug)
        {
            Debug.Log("[Boss03] ApplyDamage()");
        }

        if (actualHealth > 3)
        {
            ChangeState(damageState);
        }
        else
        {
            ChangeState(vulnerableState);
        }
    }

    /// <summary>
    /// Accepts a press only in the vulnerable state, and only while pressed is still false. It
    /// returns true when the hit counts.
    /// </summary>
    public bool Press(IKillable attackOwner)
    {
        if (!pressed && currentState == vulnerableState)
        {
            pressed = true;
            StartCoroutine(PressFeedback());
            return true;
        }
        return false;
    }

    private IEnumerator PressFeedback()
    {
        actualHealth--;
        if (debug)
        {
            Debug.Log("[Boss03] Press(). Left: " + actualHealth);
        }

        RuntimeManager.PlayOneShot(sfxOuch, transform.position);
        vfx_stun.SetActive(false);
        anim.SetTrigger("poundhit");

        // After the half-second hit reaction, zero health ends the fight. Otherwise the next
        // attack depends on lastAttack.
        yield return new WaitForSeconds(0.5f);

        if (actualHealth <= 0)
        {
            ChangeState(deadState);
            yield break;
        }

        if (lastAttack == straightBallsState || lastAttack == seekingBallsState)
        {
            ChangeState(centerArenaState);
        }
        else
        {
            ChangeState(straightBallsState);
        }
    }
}
