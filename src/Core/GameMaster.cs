/*
 * Runs one play scene: it loads or creates the save record in Awake and keeps the run's health,
 * coins, sunflakes and breath. It routes controller buttons to pause, options, quit and
 * level-finish actions according to the current _GameState. The player-control setters switch the
 * PlayerMaster state machine and the game state together. Game over starts a coroutine that takes
 * a revive cost from coins, saves, and then either reloads the last checkpoint or leaves a retry
 * panel up. Awake must run first, since every other method reads localGameData and player. Static
 * delegates let other objects react to freezing, unfreezing, enemy vanishing and game over.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameMaster : Singleton<GameMaster>
{
    #region Variables

    // Local Data
    GameData localGameData;
    /// <summary>
    /// This level's entry in localGameData.levels. It stays null when levelId is negative, and
    /// SaveGameData writes it back into the dictionary before each save.
    /// </summary>
    LevelData localLevelData;
    public GameData LocalGameData => localGameData;
    public LevelData LocalLevelData => localLevelData;

    [Header("•Scene Configuration")]
    public int levelId;
    [SerializeField] CursorLockMode cursorMode = CursorLockMode.Locked;
    public ChessMajorPiece hiddenMajorPiece;
    public bool canPause = true;
    public bool isPaused;
    public bool wait;
    [SerializeField] string mainMenuScene;

    /// <summary>
    /// This is set-only. True freezes the player and false releases them. While a secondary player
    /// is active, only the freeze and unfreeze delegates fire; the player state and the game state
    /// are left untouched.
    /// </summary>
    public bool StaticPlayer
    {
        set
        {
            if (value)
            {
                if (OnFreezePlayer != null)
                    OnFreezePlayer();
                if (state != _GameState.secPlayer)
                {
                    player.ChangeState(player.staticState);
                    state = _GameState.cutscene;
                }
            }
            else
            {
                if (OnUnfreezePlayer != null)
                    OnUnfreezePlayer();
                if (state != _GameState.secPlayer)
                {
                    // lastState is the state the player was in before the freeze; if that was
                    // already static, nothing further is changed.
                    if (player.lastState == player.staticState)
                        return;
                    // Jump, drop, throw, damage, ground-pound or no earlier state are not resumed;
                    // the player is sent to idle instead. For example, freezing in mid-jump and
                    // then releasing lands the player in idle, not jumping.
                    if (player.lastState == player.jumpingState ||
                        player.lastState == player.droppingState ||
                        player.lastState == player.throwingState ||
                        player.lastState == player.damageState ||
                        player.lastState == player.grounPoundState ||
                        player.lastState == null)
                    {
                        player.ChangeState(player.idleState);
                    }
                    else
                        player.ChangeState(player.lastState);
                    state = _GameState.play;
                }
            }
        }
    }
    /// <summary>
    /// Unlike StaticPlayer, this ignores the secondary-player state and always returns the player
    /// to idle on release, whatever state came before.
    /// </summary>
    public bool PrizingPlayer
    {
        set
        {
            if (value)
            {
                player.ChangeState(player.prizeState);
                if (OnFreezePlayer != null)
                    OnFreezePlayer();
                state = _GameState.cutscene;
            }
            else
            {
                player.ChangeState(player.idleState);
                if (OnUnfreezePlayer != null)
                    OnUnfreezePlayer();
                state = _GameState.play;
            }
        }
    }
    /// <summary>
    /// Freezing happens before the art is hidden. On release the art is reactivated and the
    /// animator is rebound to its defaults before the player is unfrozen, so animation restarts
    /// from a fresh binding.
    /// </summary>
    public bool HidePlayer
    {
        set
        {
            if (value)
            {
                StaticPlayer = true;
                player.playerVisibleArt.SetActive(false);
            }
            else
            {
                player.playerVisibleArt.SetActive(true);
                player.anim.Rebind();
                StaticPlayer = false;
            }
        }
    }
    /// <summary>
    /// Moves control away from the player and sets the secPlayer state, which StaticPlayer then
    /// leaves alone. No freeze delegates fire here.
    /// </summary>
    public bool SecondaryPlayer
    {
        set
        {
            if (value)
            {
                player.ChangeState(player.staticState);
                state = _GameState.secPlayer;
            }
            else
            {
                // Release is skipped when the player was static or dead before the switch. Unlike
                // StaticPlayer, ground pound is resumed here rather than mapped to idle.
                if (player.lastState == player.staticState ||
                    player.lastState == player.deadState)
                    return;
                if (player.lastState == player.jumpingState ||
                    player.lastState == player.droppingState ||
                    player.lastState == player.throwingState ||
                    player.lastState == null ||
                    player.lastState == player.damageState)
                {
                    player.ChangeState(player.idleState);
                }
                else
                    player.ChangeState(player.lastState);
                state = _GameState.play;
            }
        }
    }
    public PlayerMaster player;
    /// <summary>
    /// This sets the raw value with no clamp and no game-over check; AddHealth is the path that
    /// enforces the 0–6 range.
    /// </summary>
    public int Health
    {
        set => health = value;
        get => health;
    }
    [Header("•Player Configuration")]
    [SerializeField] int health = 3;
    public int Coins
    {
        set => coins = value;
        get => coins;
    }
    int coins;
    int sunflakes;
    /// <summary>
    /// Counts the set bits of the saved page mask, so a mask with three bits set reports 3 pages.
    /// </summary>
    public int Pages => Utils.BitCount(localGameData.drPag);
    [SerializeField] int initialBreath = 5;
    public int Breath => breath;
    int breath;
    bool jumpButtonOverridden;
    public bool JumpButtonOverridden
    {
        get => jumpButtonOverridden;
        set => jumpButtonOverridden = value;
    }
    [Header("Skins")]
    [SerializeField, BitFlag(typeof(SkinID))] SkinID starterSkins;
    [SerializeField, BitFlag(typeof(SkinID))] SkinID earlyAcessSkins;

    [Header("•UI Configuration")]
    public bool showUiOnStart = true;
    public BreathBar breathBar;
    public HealthBar healthBar;
    public PowerUpContainer powerUpContainer;
    public CameraEffectCutoff cutoff;
    public ChessTilesManager chessTilesManager;
    public UICongratsPanel congratsPanel;
    public SparksCounter coinsCounter;
    public UIPagesCounter pagesCounter;
    public UIComboHit hitCounter;
    public UITupleKill tupleKill;
    [SerializeField] Selectable optionsButton;
    [SerializeField] Selectable quitButton;
    [SerializeField] GameObject pausePanel;
    [SerializeField] GameObject optionsPanel;
    [SerializeField] GameObject confirmQuitPanel;
    public GameObject loadingPanel;
    [SerializeField] GameObject screenTitlePanel;
    [SerializeField] Text screenTitleText;
    [SerializeField] GameObject gameOverPanel;
    [SerializeField] GameObject retryPanel;
    [SerializeField] GameObject revivePanel;
    [SerializeField] Text reviveCounter;
    [SerializeField] Text penaltyFeedback;
    [SerializeField] Text timePlayedCounter;
    /// <summary>
    /// Coins taken on each game over by RetryTest; with fewer coins than this, the player ends at
    /// zero and must retry manually.
    /// </summary>
    int reviveCost = 50;
    [SerializeField] Text deathCounterGameOverScreen;
    [SerializeField] Text deathCounterPauseMenu;
    [SerializeField] GameObject deathCounterObj;

    [Header("•Finish Panel")]
    [SerializeField] GameObject finishPanel;
    [SerializeField] GameObject tileTop, tileLeft, tileBottom, tileRight;
    [SerializeField] Text tilesCounter;
    [SerializeField] Image minorPieceIcon;
    [SerializeField] Text minorCounter;
    [SerializeField] Image majorPieceIcon;
    [SerializeField] Text majorCounter;
    [SerializeField] Gradient statsColors;

    [Header("•World FXs")]
    [SerializeField] ParticleSystem fxWaterSplash;

    [Header("•General Tutorials")]
    [SerializeField] DialogueRoot tileTutorialtext;
    /// <summary>
    /// Seconds after a kill during which another kill extends the current multi-kill chain.
    /// </summary>
    float tupleInterval = .38f;
    [HideInInspector] public MasterSFX sfx;

    PowerUpManager powerUpManager;

    public UnityEvent onStartEvent;
    public UnityEvent onChangeHealthEvent;
    public UnityEvent onChangeSparksEvent;
    public UnityEvent onChangeSunflakesEvent;
    public UnityEvent onPauseEvent;
    public UnityEvent onResumeEvent;
    public UnityEvent onGameOverEvent;
    public UnityEvent onRestoreCheckpointEvent;
    public _GameState state;
    public _GameState lastState;

    #endregion

    void Awake()
    {
        // The static main reference is assigned in Awake so other components can reach this
        // instance from their own Start.
        main = this;

        // Load GameData
        if (SaveLoad.HasData(Utils.ActiveSaveSlot()))
        {
            Debug.Log("[GameMaster] Loading saved data...");
            // Coins and sunflakes start from the saved values, and breath is recomputed from the
            // saved orb mask.
            localGameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());

            coins = localGameData.spks;
            sunflakes = localGameData.flks;

            UpdateBreathPower();

            if (levelId >= 0)
            {
                // The level record is reused when the save has one; otherwise a new one is created
                // and added, so levels always holds an entry for this level.
                if (localGameData.levels.ContainsKey(levelId)) localLevelData = localGameData.levels[levelId];
                else
                {
                    localLevelData = new LevelData();
                    localLevelData.id = levelId;
                    localGameData.levels.Add(levelId, localLevelData);
                }
            }

            // A save loaded without these collections gets empty ones, so later code can add to
            // them without null checks.
            if (localGameData.betIds == null)
                localGameData.betIds = new List<int>();
            if (localGameData.saciTimestamp == null)
                localGameData.saciTimestamp = new Dictionary<int, System.DateTime>();
        }
        else
        {
            Debug.Log("[GameMaster] Creating new data...");
            // Fresh data leaves coins at their field default of zero; only sunflakes are read from
            // the new record.
            localGameData = new GameData();

            if (levelId >= 0)
            {
                localLevelData = new LevelData();
                localLevelData.id = levelId;
                localGameData.levels.Add(levelId, localLevelData);
            }

            sunflakes = localGameData.flks;

            UpdateBreathPower();

        }

        // Saving here writes lastPlayed and any newly created level record to disk at once, before
        // the level is finished.
        if (levelId >= 0)
        {
            localGameData.lastPlayed = levelId;
            SaveGameData();
        }

        // providing the base level skins
        localGameData.skins |= (uint)starterSkins;

        // provide early acess reward if noob starter pack
        if ((PurchaseGiftManager.Value & 1) != 0)
            localGameData.skins |= (uint)earlyAcessSkins;

        // Awake needs an object tagged Player with a PlayerMaster component in the scene; every
        // player-control setter dereferences this.
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMaster>();

        // The start event is reported only while the 32 bit of gamebools_01 is clear.
        if (levelId >= 0 && (localGameData.gamebools_01 & 32) == 0)
            Utils.ReportCustomEvent("start_level_" + levelId);

        // The "00" format pads to two digits: 7 shows as "07" and 123 as "123". The pause-menu
        // counter is hidden until the first death.
        deathCounterPauseMenu.text = localGameData.totalDeaths.ToString("00");
        deathCounterObj.SetActive(localGameData.totalDeaths > 0);

        Debug.Log("[GameMaster] Done!");
    }

    void Start()
    {
        // The six handlers subscribed here are removed one by one in OnDestroy; each += needs its
        // matching -= there.
        InputControl.current.Enable();
        InputControl.current.Main.Start.performed += StartButtonAction;
        InputControl.current.Main.Back.performed += BackButtonAction;
        InputControl.current.Main.AButton.performed += AButtonAction;
        InputControl.current.Main.BButton.performed += BButtonAction;
        InputControl.current.Main.XButton.performed += XButtonAction;
        InputControl.current.Main.YButton.performed += YButtonAction;

        sfx = GetComponent<MasterSFX>();
        powerUpManager = GetComponent<PowerUpManager>();

        // Every overlay panel starts hidden. The pause screen is set up while its panel is
        // inactive, before it is ever shown.
        confirmQuitPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        retryPanel.SetActive(false);
        finishPanel.SetActive(false);
        pausePanel.SetActive(false);
        optionsPanel.SetActive(false);
        screenTitlePanel.SetActive(false);
        pausePanel.GetComponent<UIPauseScreen>().Setup();

        // This replaces any inspector value with the main camera's component, so the scene needs a
        // main camera that has CameraEffectCutoff.
        cutoff = Camera.main.GetComponent<CameraEffectCutoff>();
        cutoff.CutIn(0.2f);

        Cursor.lockState = cursorMode;
        Cursor.visible = false;

        onStartEvent.Invoke();
        if (showUiOnStart)
            StartCoroutine(ShowUIFirst());
    }

    void OnDestroy()
    {
        InputControl.current.Main.Start.performed -= StartButtonAction;
        InputControl.current.Main.Back.performed -= BackButtonAction;
        InputControl.current.Main.AButton.performed -= AButtonAction;
        InputControl.current.Main.BButton.performed -= BButtonAction;
        InputControl.current.Main.XButton.performed -= XButtonAction;
        InputControl.current.Main.YButton.performed -= YButtonAction;
    }

    /// <summary>
    /// The wait uses scaled time, so it does not finish while Time.timeScale is 0.
    /// </summary>
    IEnumerator ShowUIFirst()
    {
        yield return new WaitForSeconds(1f);

        if (UIAnimated.showOnInitialize)
            UIAnimated.QuickView.Invoke();
    }

    /// <summary>
    /// Adds sum and clamps the result to 0–6. For example, with health 2 and sum -3: health becomes
    /// -1, OnGameOver runs while health is still -1, health is then set to 0, and the bar is not
    /// refreshed because the state is now gameover. The heal sound plays only for positive sums.
    /// </summary>
    public void AddHealth(int sum)
    {
        health += sum;

        if (health > 6) health = 6;

        if (health <= 0)
        {
            OnGameOver();
            health = 0;
        }

        // The health bar and its event update only in the play state, so changes during cutscenes
        // or pause are not shown until a later call.
        if (state == _GameState.play)
        {
            healthBar.UpdateValue();
            onChangeHealthEvent.Invoke();
        }

        if (sum > 0)
            sfx.PlayHeal();
    }

    /// <summary>
    /// This has no clamp, and a negative sum still plays the coin sound. Each threshold pushes the
    /// max-coins stat once per GameMaster lifetime: going from 900 to 6000 in one call passes both
    /// the 1k and 5k checks and sends the stat twice.
    /// </summary>
    public void AddCoins(int sum)
    {
        coins += sum;

        onChangeSparksEvent.Invoke();
        sfx.PlayCoin();

        if (SteamAchievementsManager.main != null)
        {
            if (!mark1kCoin && coins >= 1000)
            {
                mark1kCoin = true;
                SteamAchievementsManager.main.SetStatValue(SteamStats_APIname.stat_maxCoins, coins);
            }
            if (!mark5kCoin && coins >= 5000)
            {
                mark5kCoin = true;
                SteamAchievementsManager.main.SetStatValue(SteamStats_APIname.stat_maxCoins, coins);
            }
            if (!mark10kCoin && coins >= 10000)
            {
                mark10kCoin = true;
                SteamAchievementsManager.main.SetStatValue(SteamStats_APIname.stat_maxCoins, coins);
            }
        }
    }

    /// <summary>
    /// These flags are instance fields and are not saved, so they reset whenever the scene loads
    /// again.
    /// </summary>
    bool mark1kCoin, mark5kCoin, mark10kCoin;

    /// <summary>
    /// A new unlock saves first and tells the piece it is new; an old unlock (hideMode true) only
    /// reveals the piece without saving.
    /// </summary>
    public void UnlockChess(bool hideMode = false)
    {
        if (hideMode == false)
        {
            Debug.Log("[GameMaster] New unlock");
            SaveGameData();
            hiddenMajorPiece.OnUnhidePiece(true);
        }
        else
        {
            Debug.Log("[GameMaster] Old unlock");
            hiddenMajorPiece.OnUnhidePiece(false);
        }
    }

    /// <summary>
    /// The tile tutorial is shown at most once per save: the flag is set and saved right after the
    /// dialogue starts.
    /// </summary>
    public void ShowTileTutorial()
    {
        if ((localGameData.tutors & (uint)Tutorials.tile) > 0)
            return;

        DialogueManager.main.StartDialogue(tileTutorialtext);
        localGameData.tutors |= (uint)Tutorials.tile;
        //auto save after reading
        SaveGameData();
    }

    /// <summary>
    /// Breath is initialBreath plus one per set bit in brOrb; with 5 and three bits set it is 8.
    /// Call this again after brOrb changes.
    /// </summary>
    public void UpdateBreathPower()
    {
        breath = initialBreath + Utils.BitCount(LocalGameData.brOrb);
    }

    #region PowerUps

    /// <summary>
    /// powerUpManager is fetched in Start, so this works only after Start has run.
    /// </summary>
    public void UsePowerUp(PowerUp _powerUp, GameObject _owner, float value)
    {
        powerUpManager.UsePowerUp(_powerUp, _owner, value);
    }

    [SerializeField] PowerUp storedPowerUp;
    /// <summary>
    /// True when no PowerUp is assigned; GetPowerUpIcon returns null in that case.
    /// </summary>
    public bool NoPowerUp => !storedPowerUp;
    public Sprite GetPowerUpIcon() => storedPowerUp ? storedPowerUp.powerUpIcon : null;

    #endregion

    /// <summary>
    /// The game-over screen first shows the death count from before this death; RetryTest later
    /// shows the incremented value with a pop animation. The pause menu gets the new value right
    /// away. totalDeaths reaches disk through RetryTest's save.
    /// </summary>
    public void OnGameOver()
    {
        state = _GameState.gameover;
        gameOverPanel.SetActive(true);
        onGameOverEvent.Invoke();
        GameOverDelegate?.Invoke();
        CameraView.main.SetGameOverCamera(true);
        AudioManager.main.SetNoMusicSnapshot(true);
        sfx.PlayGameOver();
        StartCoroutine(RetryTest());

        // A player who is dead or diving keeps that state, so its animation can finish; any other
        // state is frozen.
        if (player.currentState != player.deadState && player.currentState != player.diveState)
            player.ChangeState(player.staticState);

        deathCounterGameOverScreen.text = localGameData.totalDeaths.ToString("00");
        localGameData.totalDeaths++;
        deathCounterPauseMenu.text = localGameData.totalDeaths.ToString("00");
        deathCounterObj.SetActive(true);
    }

    /// <summary>
    /// Holds the game-over screen for 2 s, then drains coins by 2 every two physics steps. With 120
    /// coins, the loop takes 25 steps down to 70, the result is saved, and the checkpoint reloads.
    /// With 30 coins, it reaches 0, saves, and leaves the retry panel for the player. With 0 coins,
    /// no penalty text shows and the first step hits zero.
    /// </summary>
    IEnumerator RetryTest()
    {
        WaitForSeconds readTime = new WaitForSeconds(2f);
        GameObject feedback = penaltyFeedback.transform.parent.gameObject;
        feedback.SetActive(false);

        yield return readTime;

        gameOverPanel.GetComponent<Animator>().SetTrigger("exit");

        if (coins > 0)
        {
            // At exactly 50 coins both branches show "-50"; below that, the shown penalty is the
            // whole balance.
            penaltyFeedback.text = coins > reviveCost ? "-" + reviveCost.ToString("00") : "-" + coins;
            feedback.SetActive(true);
        }

        reviveCounter.text = coins.ToString("00");
        revivePanel.SetActive(true);

        yield return new WaitForSeconds(.8f);

        // c1 is the target balance and may be negative. Stepping by 2 from an odd start such as
        // 121 ends exactly on 71, and c1 is assigned again after the loop in any case.
        int c1 = coins - reviveCost;
        WaitForFixedUpdate wait = new WaitForFixedUpdate();
        int turn = 0;
        deathCounterGameOverScreen.text = localGameData.totalDeaths.ToString("00");
        deathCounterGameOverScreen.GetComponent<Animator>().SetTrigger("pop");

        if (coins > 0) sfx.PlayCoin();
        while (coins > c1)
        {
            coins -= 2;
            turn++;
            reviveCounter.text = coins.ToString("00");
            // Reaching zero saves and stops here; the checkpoint is not reloaded automatically,
            // and the Start button on the retry panel calls RetryFromLastCheckpoint.
            if (coins <= 0)
            {
                coins = 0;
                reviveCounter.text = coins.ToString("00");
                localGameData.spks = coins;
                SaveLoad.Save(localGameData, Utils.ActiveSaveSlot());
                yield return readTime;
                revivePanel.GetComponent<Animator>().SetTrigger("exit");
                retryPanel.SetActive(true);
                yield break;
            }

            if (turn % 3 == 0) sfx.PlayCoin();

            yield return wait;
            yield return wait;
        }

        coins = c1;
        localGameData.spks = coins;
        SaveLoad.Save(localGameData, Utils.ActiveSaveSlot());
        reviveCounter.text = coins.ToString("00");
        yield return readTime;
        revivePanel.GetComponent<Animator>().SetTrigger("exit");
        RetryFromLastCheckpoint();
    }

    /// <summary>
    /// Restores music, removes the retry panel if it is shown, fades the screen, and asks
    /// CheckpointManager to load; the game-over camera is switched off last.
    /// </summary>
    public void RetryFromLastCheckpoint()
    {
        AudioManager.main.SetNoMusicSnapshot(false);

        if (retryPanel.activeInHierarchy)
            retryPanel.GetComponent<Animator>().SetTrigger("exit");

        cutoff.CutOut(1.5f);
        CheckpointManager.main.Load();
        CameraView.main.SetGameOverCamera(false);
    }

    /// <summary>
    /// A snapshot of the current run values plus the camera rotation, taken for the checkpoint
    /// system.
    /// </summary>
    public CheckPointData GetCheckPointData()
    {
        return new CheckPointData
        {
            health = health,
            sparks = coins,
            sunflakes = sunflakes,
            storedPowerUp = storedPowerUp,
            cameraViewRotation = CameraView.main.transform.rotation
        };
    }

    /// <summary>
    /// Health 1 is restored as 2. Coins come from the saved spks rather than loadData.sparks, so
    /// coins spent by RetryTest are not refunded by the checkpoint. The state returns to play
    /// before listeners are notified.
    /// </summary>
    public void OnRestoreCheckpoint(CheckPointData loadData)
    {
        Debug.Log("[GameMaster] OnRestoreCheckpoint");

        health = loadData.health == 1 ? 2 : loadData.health;

        coins = localGameData.spks;

        coinsCounter.SetUIValue(coins);

        StartCoroutine(ShowUIFirst());
        state = _GameState.play;

        onRestoreCheckpointEvent.Invoke();
        cutoff.CutIn(0.4f);
    }

    /// <summary>
    /// Shows the title panel for _duration seconds of scaled time, then plays its exit animation.
    /// </summary>
    public void ShowScreenTitle(string _text, float _duration = 1.5f)
    {
        screenTitleText.text = _text;
        StartCoroutine(CheckPointLabel(_duration));
    }

    IEnumerator CheckPointLabel(float _duration)
    {
        screenTitlePanel.SetActive(true);
        yield return new WaitForSeconds(_duration);
        MenuUtils.AnimExit(screenTitlePanel);
    }

    /// <summary>
    /// Marks the level finished and blocks the A button for 3 seconds through lastAction. Coins are
    /// copied into the save before SaveGameData writes it. The next level's record is created and
    /// newLv is flagged only the first time it appears. The finish panel opens 2 s later through
    /// Invoke, which needs the method name string to match ShowFinishPanel.
    /// </summary>
    public void FinishLevel()
    {
        state = _GameState.finished;
        lastAction = Time.time + 3f;
        if (localLevelData != null)
            localLevelData.fnsh = true;

        SaveCoins();

        int nextLevel = levelId + 1;

        if (!localGameData.levels.ContainsKey(nextLevel))
        {
            LevelData data = new LevelData();
            data.id = nextLevel;
            localGameData.levels.Add(nextLevel, data);
            localGameData.newLv = true;
        }

        if (VanishAllEnemies != null) VanishAllEnemies();

        SaveGameData();
        player.ChangeState(player.finishState);
        AudioManager.main.SetNoMusicSnapshot(true);
        sfx.PlayVictory();
        SetupFinishPanel();
        Invoke("ShowFinishPanel", 2f);

        var eventData = new Dictionary<string, object>();
        eventData.Add("coins", coins);
        // The "lifes" key carries the sunflake count.
        eventData.Add("lifes", sunflakes);
        Utils.ReportCustomEvent("finish_level_" + levelId, eventData);
        Debug.Log("[GameMaster] Level Finished");
    }

    /// <summary>
    /// Fills the finish panel from the tile bit mask and the level's piece mask. Counters start at
    /// gradient position 0 and "0/1".
    /// </summary>
    void SetupFinishPanel()
    {
        // default setup
        tilesCounter.color = minorCounter.color = majorCounter.color = statsColors.Evaluate(0);
        minorCounter.text = majorCounter.text = "0/1";

        // chess tile setup
        uint tiles = chessTilesManager.FoundTiles;
        int tilesCount = 0;

        tileTop.SetActive((tiles & (uint)TileLocalID.top) != 0);
        tileLeft.SetActive((tiles & (uint)TileLocalID.left) != 0);
        tileBottom.SetActive((tiles & (uint)TileLocalID.bottom) != 0);
        tileRight.SetActive((tiles & (uint)TileLocalID.right) != 0);

        tilesCount = Utils.BitCount(tiles);
        tilesCounter.text = tilesCount + "/4";
        if (tilesCount > 0)
            tilesCounter.color = statsColors.Evaluate((Mathf.FloorToInt((float)tilesCount / 4) + 1f) / 2);

        // piece setup
        uint piece = localLevelData != null ? localLevelData.pieces : 0;

        // A piece in the low byte shows the white pawn icon; if that byte is empty, the third byte
        // shows the black pawn. The minor icon keeps its default when neither is set.
        if ((piece & 0X000000FF) > 0)
        {
            minorPieceIcon.sprite = chessTilesManager.GetPieceIconSprite(ChessPiece.Pawn_White_1);
            minorCounter.color = statsColors.Evaluate(1f);
            minorCounter.text = "1/1";
        }
        else if ((piece & 0X00FF0000) > 0)
        {
            minorPieceIcon.sprite = chessTilesManager.GetPieceIconSprite(ChessPiece.Pawn_Black_1);
            minorCounter.color = statsColors.Evaluate(1f);
            minorCounter.text = "1/1";
        }

        // The major piece uses the second and fourth bytes, and the masked value itself is cast to
        // ChessPiece to choose the icon.
        if ((piece & 0XFF00FF00) > 1)
        {
            majorCounter.color = statsColors.Evaluate(1f);
            majorCounter.text = "1/1";
            majorPieceIcon.sprite = chessTilesManager.GetPieceIconSprite((ChessPiece)(piece & 0XFF00FF00));
        }
    }

    void ShowFinishPanel()
    {
        finishPanel.SetActive(true);
    }

    /// <summary>
    /// Puts the level record back into levels and writes the whole save to the active slot. Coins
    /// are not copied here, so call SaveCoins first to persist them.
    /// </summary>
    public void SaveGameData()
    {
        if (levelId >= 0)
        {
            if (localGameData.levels.ContainsKey(levelId)) localGameData.levels[levelId] = localLevelData;
            else localGameData.levels.Add(levelId, localLevelData);

        }
        SaveLoad.Save(localGameData, Utils.ActiveSaveSlot());
    }

    /// <summary>
    /// Updates the in-memory save only; the value reaches disk on the next SaveGameData or
    /// RetryTest save.
    /// </summary>
    public void SaveCoins()
    {
        localGameData.spks = coins;
    }

    #region Pausation

    /// <summary>
    /// lastAction is the scaled time before which A is ignored on the finish screen.
    /// controlsCooldown uses unscaled time because timeScale is 0 while paused.
    /// </summary>
    float lastAction;
    float controlsCooldown;
    public bool lockActionButton;
    public bool LockActionButton
    {
        get => lockActionButton;
        set => lockActionButton = value;
    }
    /// <summary>
    /// A confirms quitting from the pause quit prompt. On the finish screen, once the 3 s block has
    /// passed, it leaves the level.
    /// </summary>
    void AButtonAction(InputAction.CallbackContext callback)
    {
        switch (state)
        {
            case _GameState.pause:
                if (confirmQuitPanel.activeInHierarchy)
                    QuitGame();
                break;
            case _GameState.finished:
                if (lastAction > Time.time)
                    break;

                NextLevel();
                UISoundsManager.main.PlayButtonConfirm();
                break;
        }
    }

    void XButtonAction(InputAction.CallbackContext callback)
    {
    }

    /// <summary>
    /// B backs out one layer at a time: it closes an open dropdown before the options panel, and
    /// the quit prompt before the pause menu. On the retry panel it opens the quit prompt.
    /// </summary>
    void BButtonAction(InputAction.CallbackContext callback)
    {
        switch (state)
        {
            case _GameState.pause:
                if (confirmQuitPanel.activeInHierarchy)
                {
                    CloseQuitConfirm();
                    break;
                }
                TogglePause();
                break;
            case _GameState.gameover:
                if (confirmQuitPanel.activeInHierarchy)
                {
                    CloseQuitConfirm();
                    break;
                }
                if (retryPanel.activeInHierarchy)
                    QuitConfirm();
                break;
            case _GameState.options:
                if (UISettingsManager.openedDropdown != null)
                {
                    //if a dropdown is opened we should close it first
                    UISettingsManager.openedDropdown.transform.parent.parent.parent.GetComponent<Dropdown>().Hide();
                    break;
                }
                ToggleOptions();
                break;
        }
    }

    /// <summary>
    /// Y opens the quick view only while the player or the secondary player is in control.
    /// </summary>
    void YButtonAction(InputAction.CallbackContext callback)
    {
        switch (state)
        {
            case _GameState.play:
                if (UIAnimated.QuickView != null)
                    UIAnimated.QuickView();
                break;
            case _GameState.secPlayer:
                if (UIAnimated.QuickView != null)
                    UIAnimated.QuickView();
                break;
        }
    }

    void StartButtonAction(InputAction.CallbackContext callback)
    {
        switch (state)
        {
            case _GameState.play:
                TogglePause();
                break;
            // In game over, Start confirms the quit prompt or the retry panel; the confirm sound
            // plays even if neither is open.
            case _GameState.gameover:
                if (confirmQuitPanel.activeInHierarchy)
                    QuitGame();
                else if (retryPanel.activeInHierarchy)
                    RetryFromLastCheckpoint();
                UISoundsManager.main.PlayButtonConfirm();
                break;
            case _GameState.secPlayer:
                TogglePause();
                break;
            case _GameState.options:
                if (confirmQuitPanel.activeInHierarchy)
                    QuitGame();
                break;
        }
    }

    /// <summary>
    /// Back mirrors B for pause and options, but it also opens the pause menu from play, and it
    /// does nothing in game over.
    /// </summary>
    private void BackButtonAction(InputAction.CallbackContext callback)
    {
        switch (state)
        {
            case _GameState.play:
                TogglePause();
                break;
            case _GameState.pause:
                if (confirmQuitPanel.activeInHierarchy)
                {
                    CloseQuitConfirm();
                    break;
                }
                TogglePause();
                break;
            case _GameState.secPlayer:
                TogglePause();
                break;
            case _GameState.options:
                if (UISettingsManager.openedDropdown != null)
                {
                    //if a dropdown is opened we should close it first
                    UISettingsManager.openedDropdown.transform.parent.parent.parent.GetComponent<Dropdown>().Hide();
                    break;
                }
                ToggleOptions();
                break;
        }
    }

    /// <summary>
    /// The finish screen returns to mainMenuScene; the sceneTransition state makes every button
    /// handler ignore input meanwhile.
    /// </summary>
    void NextLevel()
    {
        state = _GameState.sceneTransition;
        loadingPanel.SetActive(true);
        SceneManager.LoadScene(mainMenuScene);
    }

    /// <summary>
    /// This can only pause, and only from play or secondary-player control; false is ignored.
    /// </summary>
    public void ExternalPause(bool value)
    {
        switch (state)
        {
            case _GameState.play:
            case _GameState.secPlayer:
                if (value)
                    TogglePause();
                break;
        }
    }

    /// <summary>
    /// Presses closer together than 0.2 s of real time are ignored. The game-state change is
    /// deferred one frame, so the other input handlers in this frame still see the old state.
    /// Pausing records the previous state in lastState, and resuming restores it. Time scale
    /// switches last, between 0 and 1.
    /// </summary>
    private void TogglePause()
    {
        if (!canPause) return;
        if (controlsCooldown > Time.unscaledTime) return;
        controlsCooldown = Time.unscaledTime + .2f;

        isPaused = !isPaused;

        if (isPaused)
        {
            UIAnimated.ShowAll.Invoke();
            optionsPanel.SetActive(false);
            // The played time shown is the saved total plus the time since this scene loaded.
            timePlayedCounter.text = TotalPlayedTime.SecondsToTimeDate(localGameData.playedTime + Time.timeSinceLevelLoad);
            pausePanel.SetActive(true);
            onPauseEvent.Invoke();
            SafeChangeState(_GameState.pause, state);
            AudioManager.main.SetPauseSnapshot(true);
            UISoundsManager.main.PlayButtonConfirm();
        }
        else
        {
            UIAnimated.HideAll.Invoke();
            pausePanel.GetComponent<Animator>().SetTrigger("close");
            onResumeEvent.Invoke();
            Cursor.visible = false;
            player.IntervalAfterPause();
            SafeChangeState(lastState, _GameState.pause);
            AudioManager.main.SetPauseSnapshot(false);
        }

        Time.timeScale = isPaused ? 0 : 1;
    }

    /// <summary>
    /// The parameters shadow the fields, hence this. inside. yield return null waits one rendered
    /// frame, which still advances when timeScale is 0.
    /// </summary>
    internal void SafeChangeState(_GameState state, _GameState lastState)
    {
        StartCoroutine(IESafeChangeState(state, lastState));

        IEnumerator IESafeChangeState(_GameState state, _GameState lastState)
        {
            yield return null;
            this.state = state;
            this.lastState = lastState;
        }
    }

    /// <summary>
    /// From pause this opens options; from options it closes them and reselects the options button.
    /// OnSelect(null) is called as well so the button shows as selected at once.
    /// </summary>
    public void ToggleOptions()
    {
        switch (state)
        {
            case _GameState.pause:
                optionsPanel.SetActive(true);
                state = _GameState.options;
                UISoundsManager.main.PlayButtonChange();
                break;
            case _GameState.options:
                MenuUtils.AnimExit(optionsPanel);
                state = _GameState.pause;
                optionsButton.Select();
                optionsButton.OnSelect(null);
                break;
        }
    }

    /// <summary>
    /// Toggles the pause, so calling it while not paused pauses the game.
    /// </summary>
    public void ResumeGame()
    {
        TogglePause();
    }

    /// <summary>
    /// Loads the checkpoint and then toggles the pause, as when called from the pause menu.
    /// </summary>
    public void RestartLevel()
    {
        CheckpointManager.main.Load();
        TogglePause();

        if (levelId >= 0)
            Utils.ReportCustomEvent("restart_level_" + levelId);
    }

    /// <summary>
    /// timeScale is reset before the reload so the new scene does not start frozen from the pause.
    /// </summary>
    public void ReloadLevel()
    {
        Time.timeScale = 1;
        Utils.ReloadScene();
        AudioManager.main.ResetAllSnapshots();

        if (levelId >= 0)
            Utils.ReportCustomEvent("reload_level_" + levelId);
    }

    public void QuitConfirm()
    {
        confirmQuitPanel.SetActive(true);
        UISoundsManager.main.PlayButtonChange();
    }

    /// <summary>
    /// Plays the prompt's exit animation rather than deactivating it, and returns selection to the
    /// quit button.
    /// </summary>
    public void CloseQuitConfirm()
    {
        confirmQuitPanel.GetComponent<Animator>().SetTrigger("exit");
        UISoundsManager.main.PlayButtonChange();

        quitButton.Select();
        quitButton.OnSelect(null);
    }

    /// <summary>
    /// The loading panel is shown and timeScale reset before the main-menu scene loads.
    /// </summary>
    public void QuitGame()
    {
        loadingPanel.SetActive(true);
        Time.timeScale = 1;
        SceneManager.LoadScene(mainMenuScene);
        AudioManager.main.ResetAllSnapshots();
        Utils.ReportCustomEvent("quit_level_" + levelId);
    }

    #endregion

    #region Global FXs

    /// <summary>
    /// A single shared particle system is moved to the position, so a new splash moves the one that
    /// is playing.
    /// </summary>
    public void WaterSplash(Vector3 position)
    {
        fxWaterSplash.transform.position = position;
        fxWaterSplash.Play();
    }

    #endregion



    #region External Callbacks

    /// <summary>
    /// These static delegates outlive any one GameMaster, so subscribers must remove themselves
    /// when destroyed. Each is null-checked before it is called.
    /// </summary>
    public delegate void MyDelegate();
    public static MyDelegate OnFreezePlayer;
    public static MyDelegate OnUnfreezePlayer;
    public static MyDelegate VanishAllEnemies;
    public static MyDelegate GameOverDelegate;

    #endregion

    #region TupleKills

    /// <summary>
    /// A kill after the window resets the chain to 1 and starts the callback if none is running; a
    /// kill inside the window adds one and extends it. With kills at 10.0, 10.2 and 10.5 s, the
    /// window ends at 10.88 s and a triple kill is awarded.
    /// </summary>
    public void AddKill()
    {
        if (lastKill < Time.time)
        {
            tupleKills = 1;
            if (!tupleKillCallbackInvoked)
            {
                lastKill = Time.time + tupleInterval;
                tupleKillCallbackInvoked = true;
                tupleCo = StartCoroutine(TupleKillCallback());
            }
        }
        else
        {
            tupleKills++;
            lastKill = Time.time + tupleInterval;
        }
    }

    int tupleKills;
    float lastKill;
    bool tupleKillCallbackInvoked;
    Coroutine tupleCo;

    /// <summary>
    /// Polls each frame until the window closes, then maps the chain length to a bonus: 2 gives 2
    /// coins, 3 gives 5, 4 gives 8, 5 gives 15, 6 gives 30, more gives 50. Single kills end without
    /// a bonus.
    /// </summary>
    IEnumerator TupleKillCallback()
    {
        while (lastKill > Time.time)
            yield return null;

        string killName = "";
        int killBonus = 0;
        tupleKillCallbackInvoked = false;

        switch (tupleKills)
        {
            case 0:
            case 1:
                yield break;

            case 2:
                killName = Lang.GetString("double_kill").ToUpper();
                killBonus = 2;
                break;
            case 3:
                killName = Lang.GetString("triple_kill").ToUpper();
                killBonus = 5;
                break;
            case 4:
                killName = Lang.GetString("quad_kill").ToUpper();
                killBonus = 8;
                break;
            case 5:
                killName = Lang.GetString("quint_kill").ToUpper();
                killBonus = 15;
                break;
            case 6:
                killName = Lang.GetString("hexa_kill").ToUpper();
                killBonus = 30;
                break;
            default:
                killName = Lang.GetString("ultra_kill").ToUpper();
                killBonus = 50;
                break;
        }

        // No bonus is paid or shown once the run has ended in game over or a finished level.
        if (state != _GameState.gameover && state != _GameState.finished)
        {
            AddCoins(killBonus);
            tupleKill.SetTuple(killName, killBonus);
        }
    }

    #endregion
}
