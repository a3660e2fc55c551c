/*
 * Drives the secondary playable bird character as a state machine: Start registers eight cached
 * states plus input, checkpoint and GameMaster hooks, Update runs the current state's per-frame
 * tick and then the stamina and sinking checks, and FixedUpdate runs the state's physics step
 * before sc.SC_Update. The states call Move and Glide, which build up a shared force vector. Flaps
 * spend stamina, which regenerates after a delay. Running dry sets noStaminaPenalty and holds the
 * no-stamina state until the smoothed bar refills. TogglePlaying hands control between this
 * character and GameMaster.main.player, and checkpoints copy a small SavedData snapshot out and
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.Events;

public class PlayerPru : StateMachine<PlayerPru>, IKillable, IRestorable
{
  #region Variables

  #region Public & Serialized
  /// <summary>
  /// Hit points. AddHealth caps them at 3 and the damage state removes one per hit, moving to the
  /// dead state at zero or below.
  /// </summary>
  [Header("•Health")]
  [SerializeField] internal int health = 3;
  /// <summary>
  /// How far, in world units, Pru may sink below the height where it entered a Water trigger before
  /// Update kills it; with 0.7 and an entry at y = 5, death comes once y drops under 4.3.
  /// </summary>
  [SerializeField]
  internal float maxWaterLevel = 0.7f;

  /// <summary>
  /// moveAccel scales stick input each physics step, flyingForce is passed to sc.AddGravityAccel
  /// while gliding, and forwardPush is the forward nudge added per flap.
  /// </summary>
  [Header("•Flying and Move")]
  [SerializeField] private float
    moveAccel = 1f,
    flyingForce = 18f;
  [SerializeField] internal float
    forwardPush = 1f;
  /// <summary>
  /// Multipliers applied to force on every Move call: 0.95 on the ground and 0.98 in the air bleed
  /// speed off, while groundedAccelDamp scales only the input added while grounded.
  /// </summary>
  [SerializeField] private float
    groundedForceDamp = 0.95f,
    flyingForceDamp = 0.98f,
    groundedAccelDamp = 0.3f;

  /// <summary>
  /// Recovery rates are stamina per second on a 0..1 scale; a flap costs staminaPerFlap, and
  /// staminaRecoverDelay is how long after a flap regeneration stays off.
  /// </summary>
  [Header("•Stamina")]
  [SerializeField] private float
    staminaGroundedRecover = 0.7f,
    staminaFlyingRecover = 0.35f,
    staminaDizzyRecover = 0.55f,
    staminaPerFlap = 0.25f;
  [SerializeField] private float
    staminaRecoverDelay = 0.4f;
  /// <summary>
  /// Evaluated with the real stamina rather than the smoothed bar, so the counter colour tracks the
  /// exact value.
  /// </summary>
  [SerializeField] private Gradient
    staminaGrad;

  [Header("•Camera Control")]
  [SerializeField] internal CameraPoint cam;

  [Header("•UI Configuration")]
  [SerializeField] internal PlayerPruCanvas
    pruCanvas;

  [Header("•Sounds")]
  [EventRef][SerializeField] internal string
    sfxFlap = "";
  [EventRef][SerializeField] internal string
    sfxWind = "";
  /// <summary>
  /// Looping wind instance created in Start, started and stopped by the flying state, and released
  /// in OnDestroy.
  /// </summary>
  internal EventInstance eSfxWind;
  [EventRef][SerializeField] internal string
    sfxLand = "";
  [EventRef][SerializeField] internal string
    sfxSwap = "",
    sfxUISwapIcon = "",
    sfxGetTired = "";
  [EventRef][SerializeField] internal string sfxTiredBreathing = "";
  /// <summary>
  /// Started by the no-stamina state on landing and stopped when that state exits.
  /// </summary>
  internal EventInstance eSfxTiredBreathing;
  [EventRef][SerializeField] internal string
    sfxDamage = "";

  [Header("•FXs")]
  [SerializeField] internal ParticleSystem fxFeathers;
  [SerializeField] internal ParticleSystem fxFeathersGliding;
  [SerializeField] internal ParticleSystem fxLanding;
  [SerializeField] private GameObject swapEffectPrefab;

  [Header("•Others")]
  [SerializeField]
  private AnimationCurve walkingSpeedCurve = new AnimationCurve
  (
    new Keyframe(0, 0),
    new Keyframe(1, 1)
  );

  [Header("•Events")]
  [SerializeField] private UnityEvent
    onActivateUniqueEvent;
  [SerializeField] private UnityEvent
    onActivateEvent;

  [Header("•Private vars (Debug)")]
  [Space(32)]
  [SerializeField] internal SeventhController sc;
  [SerializeField] internal PlayerDamageFlicker flick;

  /// <summary>
  /// Time.time before which ApplyDamage ignores hits; the damage state sets it 1.4 seconds ahead.
  /// </summary>
  [SerializeField] internal float nextDamage;
  /// <summary>
  /// Time.time after which stamina may regenerate, pushed forward by each flap.
  /// </summary>
  [SerializeField] internal float m_flapRecover;
  /// <summary>
  /// m_realStamina is the gameplay value, kept in [-staminaPerFlap, 1]; m_visualStamina eases
  /// toward it for the UI and also decides when a penalty ends.
  /// </summary>
  [SerializeField] internal float m_realStamina = 1f;
  [SerializeField] internal float m_visualStamina = 1f;
  /// <summary>
  /// World y recorded on entering water, used as the reference for the sinking check.
  /// </summary>
  [SerializeField] private float startWaterLevel;
  [SerializeField] private bool isShowingTimer;
  /// <summary>
  /// Set when stamina runs out; it blocks flapping and keeps Pru stunned until the displayed bar is
  /// back at 0.99.
  /// </summary>
  [SerializeField] internal bool noStaminaPenalty;

  /// <summary>
  /// isPlaying means Pru is the controlled character; isAvailable and canSwap must both be true for
  /// the B button to switch.
  /// </summary>
  [SerializeField] internal bool isPlaying;
  [SerializeField] private bool isAvailable;
  [SerializeField] private bool canSwap;
  [SerializeField] private bool onWater;
  [SerializeField] internal bool isFlaping;

  [SerializeField] private bool playerIsFreeze;
  /// <summary>
  /// Saved in checkpoints, so the unique activation event does not replay after a reload.
  /// </summary>
  [SerializeField] private bool wasTriggered;
  [SerializeField] private Transform mainCameraTransform;
  [SerializeField] internal Animator anim;
  /// <summary>
  /// Accumulated velocity shared by Move, Flap and the no-stamina state; it is handed to sc.Move,
  /// and its direction drives rotation in Update.
  /// </summary>
  [SerializeField] internal Vector3
    force;
  [SerializeField] private Vector3 moveDir;

  [SerializeField] internal CameraView myCameraView;
  [SerializeField] internal SavedData savedData;
  [SerializeField] internal SwapPlayerEffect swapEffect;

  #endregion
  #region States cached

  /// <summary>
  /// Each state has one instance for the object's lifetime, registered in Start, so a state keeps
  /// its fields between visits.
  /// </summary>
  internal PruInactiveState
    inactiveState = new PruInactiveState();
  internal PruIdleState
    idleState = new PruIdleState();
  internal PruWalkingState
    walkingState = new PruWalkingState();
  internal PruFlyingState
    flyingState = new PruFlyingState();
  internal PruNoStaminaState
    noStaminaState = new PruNoStaminaState();
  internal PruDamageState
    damageState = new PruDamageState();
  internal PruDeadState
    deadState = new PruDeadState();
  internal PruStaticState
    staticState = new PruStaticState();

  #endregion

  #endregion
  #region Data Structs

  /// <summary>
  /// Checkpoint snapshot; stamina, the penalty flag and the water fields are not part of it.
  /// </summary>
  [Serializable]
  internal struct SavedData
  {
    public bool sCanSwap;
    public bool sIsAvailable;
    public Vector3 sPosition;
    public Quaternion sRotation;
    public int sHealth;
    public bool sWasTriggered;
  }

  #endregion

  private void Start()
  {
    // B switches between characters. A (flapping) is hooked only by the idle, walking and flying
    // states, and only while they are active.
    InputControl.current.Main.BButton.started += SwapAction;

    UIPruStamina.mainFill = 1f;

    eSfxWind = RuntimeManager.CreateInstance(sfxWind);
    eSfxTiredBreathing = RuntimeManager.CreateInstance(sfxTiredBreathing);

    sc = GetComponent<SeventhController>();
    mainCameraTransform = Camera.main.transform;
    anim = GetComponent<Animator>();

    myCameraView = GameObject.FindGameObjectWithTag("SecPlayerCameraView").GetComponent<CameraView>();
    flick = GetComponent<PlayerDamageFlicker>();

    // Pru starts in the inactive state, which hooks no fly input and only mirrors grounded changes
    // in the animator.
    SetupStates(this,
      inactiveState,
      idleState,
      walkingState,
      flyingState,
      noStaminaState,
      damageState,
      deadState,
      staticState
      );
    ChangeState(inactiveState);

    if (pruCanvas == null)
    {
      Debug.LogError("[PruPlayer] You need to configure Pru Canvas");
    }

    // Reload restores the snapshot and CheckForActives takes a new one; all five hooks are removed
    // again in OnDestroy.
    CheckpointManager.main.OnReload_Durable += Restore;
    CheckpointManager.main.CheckForActives += SaveCheckpointData;
    GameMaster.OnFreezePlayer += FreezePru;
    GameMaster.OnUnfreezePlayer += UnfreezePru;
    GameMaster.GameOverDelegate += OnGameOver;

    // Taking a snapshot here means a reload before any checkpoint returns Pru to its spawn pose
    // and flags.
    SaveCheckpointData();

    // The swap effect is parented to this object's parent at its local origin, so it sits outside
    // Pru's own transform.
    GameObject swapEffectInstance = Instantiate(swapEffectPrefab, transform.parent);
    swapEffectInstance.transform.localPosition = Vector3.zero;
    swapEffectInstance.transform.localRotation = Quaternion.identity;
    swapEffect = swapEffectInstance.GetComponent<SwapPlayerEffect>();

    // Added to the shared player list; DisableAndHide removes it.
    SharedManager.players.Add(transform);

    sc.OnLandCallback += OnLandCallback;
  }

  /// <summary>
  /// Undoes every subscription from Start, plus the A-button hook an active state may hold, and
  /// releases both FMOD instances; DisableAndHide also calls it directly.
  /// </summary>
  private void OnDestroy()
  {
    InputControl.current.Main.BButton.started -= SwapAction;
    InputControl.current.Main.AButton.started -= FlyAction;
    CheckpointManager.main.OnReload_Durable -= Restore;
    CheckpointManager.main.CheckForActives -= SaveCheckpointData;
    GameMaster.OnFreezePlayer -= FreezePru;
    GameMaster.OnUnfreezePlayer -= UnfreezePru;
    GameMaster.GameOverDelegate -= OnGameOver;

    sc.OnLandCallback -= OnLandCallback;

    eSfxWind.release();
    eSfxTiredBreathing.release();
  }

  private void Update()
  {
    // Paused or dead frames skip stamina regeneration and the water check as well. FixedUpdate
    // still runs in the dead state.
    if (GameMaster.main.isPaused) return;
    if (currentState == deadState) return;

    //Manage state
    if (!inTransition) currentState.UpdateState();
    // The 1e-6 squared threshold (a speed of about 0.001) avoids turning toward a near-zero,
    // unstable direction.
    if (force.sqrMagnitude > 1e-6f)
    {
      sc.Rotate(force.normalized);
    }

    #region Handle stamina

    if (!noStaminaPenalty)
    {
      // A flap can leave stamina below zero, down to -staminaPerFlap. Reaching zero or less starts
      // the penalty and snaps the value to 0, so recovery starts from empty.
      if (m_realStamina <= 0f)
      {
        noStaminaPenalty = true;
        m_realStamina = 0f;

        // While inactive the penalty is only recorded; TogglePlaying picks noStaminaState when
        // control returns.
        if(currentState != inactiveState)
        ChangeState(noStaminaState);
      }
    }

    //Handle UI
    UpdateUIStamina();

    #endregion

    if (!onWater) return;

    // Only checked while inside water; OnTriggerEnter records startWaterLevel.
    if (startWaterLevel - transform.position.y > maxWaterLevel)
    {
      onWater = false;
      ChangeState(deadState);
    }
  }

  private void FixedUpdate()
  {
    if (GameMaster.main.isPaused) return;
    
    //Fixed call's to state's
    if (!inTransition) currentState.FixedUpdateState();
    sc.SC_Update();
  }

  /// <summary>
  /// Called once per frame from Update: eases the bar, ends the penalty, shows or hides the timer,
  /// regenerates and clamps real stamina, and recolours the counter.
  /// </summary>
  private void UpdateUIStamina()
  {
    // The rate is a fixed 0.2 per frame. Going from 0 toward 1, the bar needs about 21 frames to
    // pass 0.99 (0.8^21 is under 0.01), whatever the frame time.
    m_visualStamina = Mathf.Lerp(m_visualStamina, m_realStamina, 0.2f);

    UIPruStamina.mainFill = m_visualStamina;

    if (isShowingTimer || noStaminaPenalty)
    {
      // The penalty ends on the smoothed value, so after stamina refills control returns only once
      // the bar has caught up.
      if (m_visualStamina >= 0.99f)
      {
        isShowingTimer = false;
        UIPruStamina.HideTimer();

        if (noStaminaPenalty)
        {
          //Recovered
          pruCanvas.staminaBar.PopUp();
          noStaminaPenalty = false;

          // Recovering while inactive leaves Pru inactive.
          if (currentState != inactiveState)
          ChangeState(idleState);
        }
      }
    }

    if (!isShowingTimer)
    {
      // The timer appears as soon as stamina is below full, unless Pru is not being controlled.
      if (m_realStamina < 1f)
      {
        if (currentState != inactiveState)
        {
          isShowingTimer = true;
          UIPruStamina.ShowTimer();
        }
      }
    }

    // Regeneration waits staminaRecoverDelay after the last flap. Under penalty, stamina refills
    // at staminaDizzyRecover on the ground and not at all in the air; otherwise the grounded or
    // flying rate applies. For example, a grounded penalty from 0 at 0.55 per second takes about
    // 1.8 seconds.
    if (m_flapRecover < Time.time)
    {
      m_realStamina +=
        noStaminaPenalty ?
        sc.isGrounded ? staminaDizzyRecover * Time.deltaTime : 0f
        : sc.isGrounded ? staminaGroundedRecover * Time.deltaTime : staminaFlyingRecover * Time.deltaTime;
    }

    // The lower bound equals one flap's cost, the most a single flap made just above zero can
    // overshoot.
    m_realStamina = Mathf.Clamp(m_realStamina, -staminaPerFlap, 1f);

    //Update color
    pruCanvas.staminaBar.counter.color = staminaGrad.Evaluate(m_realStamina);
  }

  #region Inputs & Movement

  /// <summary>
  /// Ignored outside the play and secPlayer game states or when dead; switching needs both canSwap
  /// and isAvailable.
  /// </summary>
  internal void SwapAction(InputAction.CallbackContext callback)
  {
    if (Singleton<GameMaster>.main.state != _GameState.play && Singleton<GameMaster>.main.state != _GameState.secPlayer)
      return;
    if (currentState == deadState) return;

    if (canSwap && isAvailable) TogglePlaying();
  }

  /// <summary>
  /// Flaps only while the penalty is off and some stamina is left, so one flap's cost may push
  /// stamina below zero.
  /// </summary>
  internal void FlyAction(InputAction.CallbackContext callback)
  {
    if (GameMaster.main.isPaused) return;
    if (currentState == deadState) return;

    if (!noStaminaPenalty)
    {
      if (m_realStamina > 0f)
        Flap(moveDir);
    }
  }

  /// <summary>
  /// Called from the idle, walking, flying and no-stamina physics steps, where Time.deltaTime
  /// equals the fixed step. The backwards value maps the dot product of input and current force
  /// from [-1, 1] to [0, 1]: input opposite the motion gives 0, input along it gives 1.
  /// </summary>
  internal void Move()
  {
    moveDir = GetMoveVector();

    float backDot = Vector3.Dot(moveDir.normalized, force.normalized);
    anim.SetFloat("backwards", (backDot + 1f) * 0.5f);

    moveDir *= Time.deltaTime * moveAccel;
    force += moveDir * (sc.isGrounded ? groundedAccelDamp : 1f);

    force *= sc.isGrounded ? groundedForceDamp : flyingForceDamp;

    sc.Move(force);
  }

  internal void Glide()
  {
    sc.AddGravityAccel(flyingForce * Time.deltaTime);
  }

  /// <summary>
  /// Spends one flap of stamina, adds a small push along the facing direction, and holds off
  /// regeneration until staminaRecoverDelay from now.
  /// </summary>
  private void Flap(Vector3 dir)
  {
    force += Time.deltaTime * forwardPush * transform.forward;

    m_realStamina -= staminaPerFlap;

    sc.Jump();
    anim.SetTrigger("flap");
    fxFeathers.Play();
    RuntimeManager.PlayOneShot(sfxFlap, transform.position);

    m_flapRecover = Time.time + staminaRecoverDelay;
  }

  //Just Read the value, Singleton Controlled.
  internal Vector3 GetMoveVector()
  {
    Vector3 fwd;
    Vector3 move;

    var stick = InputControl.current.Main.Move.ReadValue<Vector2>();

    // The squared stick length feeds walkingSpeedCurve; a diagonal (1, 1) gives 2, past the
    // default curve's last key, which evaluates to 1.
    float stickSqrMagnitude = stick.x * stick.x + stick.y * stick.y;
    anim.SetFloat("speed", walkingSpeedCurve.Evaluate(stickSqrMagnitude));

    // Camera forward is flattened and renormalized, so pushing the stick up moves Pru along the
    // ground in the view direction.
    fwd = mainCameraTransform.forward;
    fwd.y = 0;
    fwd.Normalize();
    move = Quaternion.LookRotation(fwd, Vector3.up) * new Vector3(stick.x, 0, stick.y);

    // Clamping stops diagonals from being faster: (1, 1) becomes length 1.
    return Vector3.ClampMagnitude(move, 1.0f);
  }

  #endregion

  /// <summary>
  /// Flips which character is controlled and tells GameMaster. Taking control enters idle, or the
  /// no-stamina state if the penalty is still on, and shows Pru's health bar instead of the main
  /// one. Releasing control goes inactive and restores the main UI.
  /// </summary>
  private void TogglePlaying()
  {
    isPlaying = !isPlaying;

    GameMaster.main.SecondaryPlayer = isPlaying;

    RuntimeManager.PlayOneShot(sfxSwap, Vector3.zero);
    if (isPlaying)
    {
      cam.StartShot();

      if (!noStaminaPenalty)
        ChangeState(idleState);
      else
        ChangeState(noStaminaState);

      pruCanvas.healthBar.remoteValue = health;
      pruCanvas.healthBar.UpdateValue();
      GameMaster.main.healthBar.HideImmediately();
    }
    else
    {
      cam.EndShot(false);
      ChangeState(inactiveState);

      pruCanvas.healthBar.HideImmediately();
      UIPruStamina.HideTimerImmediately();
      isShowingTimer = false;
      GameMaster.main.healthBar.UpdateValue();
    }

    // The swap effect travels from the character losing control to the one gaining it, over 0.25.
    swapEffect.MoveFromTo(isPlaying ? GameMaster.main.player.transform : transform, isPlaying ? transform : GameMaster.main.player.transform, 0.25f);
  }

  private void OnTriggerEnter(Collider other)
  {
    // Dead zones kill at once, even in the inactive state.
    if (other.CompareTag("DeadZone"))
    {
      ChangeState(deadState);
      return;
    }

    // Only the first Water trigger sets the entry height. Overlapping volumes keep that height,
    // and leaving any of them clears onWater.
    if (!onWater)
    {
      if (other.CompareTag("Water"))
      {
        startWaterLevel = transform.position.y;
        onWater = true;
      }
    }
  }

  private void OnTriggerExit(Collider other)
  {
    if (onWater)
    {
      if (other.CompareTag("Water"))
      {
        onWater = false;
      }
    }
  }

  private void FreezePru()
  {
    playerIsFreeze = true;
    // The flag is always set and blocks damage; the state changes only while GameMaster reports
    // the secondary player in control.
    if (GameMaster.main.state == _GameState.secPlayer)
    ChangeState(staticState);
  }

  private void UnfreezePru()
  {
    playerIsFreeze = false;
    if (GameMaster.main.state == _GameState.secPlayer)
    ChangeState(idleState);
  }

  /// <summary>
  /// Hides the swap icon and puts a controlled, living Pru in the static state.
  /// </summary>
  private void OnGameOver()
  {
    pruCanvas.swapIcon.Hide();

    if (isPlaying && currentState != deadState && currentState != staticState)
      ChangeState(staticState);
  }

  /// <summary>
  /// Landing on an object with an IReceiveJumpCallback component notifies it with this transform
  /// and player.
  /// </summary>
  private void OnLandCallback(RaycastHit _hit)
  {
    //Check if they are for me
    IReceiveJumpCallback _receiveJump = _hit.transform.GetComponent<IReceiveJumpCallback>();
    if (_receiveJump != null)
    {
      _receiveJump.OnReceiveJump(transform, this);
    }
  }

  #region Methods of Interfaces

  #region IKillable

  public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
  {
    // A frozen Pru takes no hits, and hits inside the nextDamage window are dropped. Health drops
    // when the damage state is entered, so a hit arriving while already in that state changes
    // nothing.
    if (playerIsFreeze) return;

    if (nextDamage > Time.time) return;

    if (currentState != damageState && currentState != deadState)
      ChangeState(damageState);
  }

  #endregion

  #region IRestorable

  /// <summary>
  /// Returns false with no change at the cap of 3; otherwise adds and clamps, so health 2 plus 5
  /// becomes 3 and returns true.
  /// </summary>
  public bool AddHealth(int value)
  {
    if (health >= 3)
    {
      pruCanvas.healthBar.UpdateValue();
      GameMaster.main.sfx.PlayHealFull();
      return false;
    }

    health += value;
    health = Mathf.Clamp(health, 0, 3);
    pruCanvas.healthBar.remoteValue = health;

    pruCanvas.healthBar.UpdateValue();
    GameMaster.main.sfx.PlayHeal();
    return true;
  }

  #endregion

  #endregion

  #region Public Methods

  /// <summary>
  /// Toggles only when the value differs, so repeated calls with the same value have no effect.
  /// </summary>
  public void SetPlayerAsPru(bool value)
  {
    if (isPlaying != value)
    {
      TogglePlaying();
    }
  }

  /// <summary>
  /// Leaves the no-stamina state for idle and refills real stamina; noStaminaPenalty stays set
  /// until UpdateUIStamina sees the bar back at 0.99.
  /// </summary>
  public void ResetStamina()
  {
    if (currentState == noStaminaState)
      ChangeState(idleState);

    m_realStamina = 1f;
    pruCanvas.fxStaminaCircle.SetActive(true);
    pruCanvas.staminaBar.UpdateValue();
  }

  #region Modify UI Swap Button

  /// <summary>
  /// The icon and the hi reaction change only while available; canSwap is stored either way.
  /// </summary>
  public void SetSwap(bool value)
  {
    canSwap = value;
    if (isAvailable)
    {
      if (canSwap)
      {
        pruCanvas.swapIcon.UpdateValue();
        RuntimeManager.PlayOneShot(sfxUISwapIcon, Vector3.zero);
        SayHi();
      }
      else
      {
        pruCanvas.swapIcon.Hide();
      }
    }
  }

  #endregion

  #region Availability of Secondary player

  public void SetAvailable(bool value)
  {
    isAvailable = value;
    // Re-applies canSwap so the swap icon follows the new availability.
    SetSwap(canSwap);

    if (value)
    {
      onActivateEvent.Invoke();

      if (!wasTriggered)
      {
        wasTriggered = true;
        onActivateUniqueEvent.Invoke();
      }
    }

    if (!value)
    {
      // Losing availability while Pru is in control hands control back.
      if (GameMaster.main.state == _GameState.secPlayer)
        TogglePlaying();

      if (canSwap)
        pruCanvas.swapIcon.Hide();
    }
  }

  #endregion

  /// <summary>
  /// Waves only from idle or inactive, and not again while the hi animation is already playing.
  /// </summary>
  public void SayHi()
  {
    if (currentState == idleState || currentState == inactiveState)
    {
      if (!anim.GetCurrentAnimatorStateInfo(0).IsTag("hi"))
      {
        anim.SetTrigger("hi");
      }
    }
  }

  /// <summary>
  /// Removes Pru from the shared list, runs the OnDestroy unsubscriptions, and hides both the
  /// character and its camera view.
  /// </summary>
  public void DisableAndHide()
  {
    SharedManager.players.Remove(transform);

    OnDestroy();

    myCameraView.gameObject.SetActive(false);
    gameObject.SetActive(false);
  }

  #region Restore

  public void Restore()
  {
    LoadCheckpointData();
  }

  /// <summary>
  /// Called once from Start and again whenever CheckpointManager fires CheckForActives.
  /// </summary>
  private void SaveCheckpointData()
  {
    savedData.sCanSwap = canSwap;
    savedData.sHealth = health;
    savedData.sIsAvailable = isAvailable;
    savedData.sPosition = transform.position;
    savedData.sRotation = transform.rotation;
    savedData.sWasTriggered = wasTriggered;
  }

  /// <summary>
  /// First resets to an uncontrolled, inactive Pru, with the camera snapped and the animator
  /// rebound, then copies the snapshot back; the swap icon returns only if both saved flags allow
  /// swapping.
  /// </summary>
  private void LoadCheckpointData()
  {
    isPlaying = false;
    GameMaster.main.SecondaryPlayer = false;
    cam.EndShot(false);
    CameraSystemManager.main.ForceFinalPosition();
    ChangeState(inactiveState);
    pruCanvas.healthBar.HideImmediately();
    UIPruStamina.HideTimerImmediately();
    anim.Rebind();

    canSwap = savedData.sCanSwap;
    health = savedData.sHealth;
    isAvailable = savedData.sIsAvailable;
    transform.position = savedData.sPosition;
    transform.rotation = savedData.sRotation;
    wasTriggered = savedData.sWasTriggered;

    if (canSwap && isAvailable)
      pruCanvas.swapIcon.UpdateValue();
  }

  #endregion

  #endregion
}
