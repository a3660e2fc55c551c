using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

// One level of the game as its Unity scene holds it: the game's own components on their objects, their fields set
// as the scene sets them. Build makes the managers, the HUD, the camera rig and the player; Ground, Checkpoint, Coin,
// Page, Enemy and DeadZone add the level's pieces. Objects are made inactive, filled in, then activated, so each
// Awake finds what the scene would give it.
public class Level
{
    // Layers the game's masks use (a scene's layer numbers; 4 is Unity's built-in Water layer)
    public const int DefaultLayer = 0;
    public const int WaterLayer = 4;
    public const int GroundLayer = 8;
    public const int EnemyLayer = 9;
    public const int PlayerLayer = 10;
    public const int BounceLayer = 11;

    public const int GroundMask = 1 << GroundLayer;
    public const int WaterMask = 1 << WaterLayer;
    public const int EnemyMask = 1 << EnemyLayer;
    public const int PlayerMask = 1 << PlayerLayer;
    public const int BounceMask = 1 << BounceLayer;

    // Managers
    public GameMaster game;
    public MasterSFX sfx;
    public PowerUpManager powerUps;
    public CheckpointManager checkpoints;
    public SharedManager shared;
    public DialogueManager dialogue;
    public ContextControl context;
    public AudioManager audio;
    public UISoundsManager uiSounds;
    public RumbleManager rumble;
    public SteamManager steam;
    public SteamAchievementsManager achievements;

    // HUD
    public Transform hud;
    public HealthBar healthBar;
    public BreathBar breathBar;
    public PowerUpContainer powerUpContainer;
    public ChessTilesManager chessTiles;
    public UICongratsPanel congratsPanel;
    public SparksCounter coinsCounter;
    public UIPagesCounter pagesCounter;
    public UIComboHit hitCounter;
    public UITupleKill tupleKill;
    public GameObject pausePanel, optionsPanel, confirmQuitPanel, gameOverPanel, retryPanel, revivePanel, finishPanel;

    // Camera rig
    public CameraView cameraView;
    public CameraPointDefault cameraPoint;
    public Camera camera;
    public CameraShake cameraShake;
    public CameraEffectCutoff cutoff;
    public CameraSystemManager cameraSystem;

    // Player
    public PlayerMaster player;
    public SeventhController controller;
    public CharacterController characterController;

    // Level pieces, in the order they were added
    public readonly List<BoxCollider> grounds = new List<BoxCollider>();
    public readonly List<CheckpointObject> checkpointObjects = new List<CheckpointObject>();
    public readonly List<PickupableObject> coins = new List<PickupableObject>();
    public readonly List<DiaryPage> pages = new List<DiaryPage>();
    public readonly List<Enemy01> enemies = new List<Enemy01>();
    public readonly List<BoxCollider> deadZones = new List<BoxCollider>();

    // Prefabs (assets, not scene objects): kept under an inactive root, instantiated by the game
    Transform assets;
    readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    // Roots made inactive while Build fills them in, activated in this order at its end
    readonly List<GameObject> pending = new List<GameObject>();
    bool built;

    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Managers, HUD, camera and the player standing at playerPosition, for the level levelId (-1: no level data)
    public static Level Build(int levelId = 0, Vector3 playerPosition = default)
    {
        Level level = new Level();
        GameObject assetsRoot = new GameObject("Assets");
        assetsRoot.SetActive(false);
        level.assets = assetsRoot.transform;

        level.BuildManagers();
        level.BuildPlayer(playerPosition);
        level.BuildCamera(playerPosition);
        level.BuildHud();
        level.BuildGameMaster(levelId);

        level.built = true;
        foreach (GameObject go in level.pending)
            go.SetActive(true);
        level.pending.Clear();
        return level;
    }

    // ---------- managers ----------

    void BuildManagers()
    {
        steam = Root("SteamManager").AddComponent<SteamManager>();
        achievements = Root("SteamAchievementsManager").AddComponent<SteamAchievementsManager>();
        shared = Root("SharedManager").AddComponent<SharedManager>();
        checkpoints = Root("CheckpointManager").AddComponent<CheckpointManager>();
        rumble = Root("RumbleManager").AddComponent<RumbleManager>();

        audio = Root("AudioManager").AddComponent<AudioManager>();
        uiSounds = Root("UISoundsManager").AddComponent<UISoundsManager>();
    }

    // ---------- player ----------

    void BuildPlayer(Vector3 position)
    {
        GameObject go = Root("Raccoo", position, "Player", PlayerLayer);

        controller = RaccooBody(go);
        characterController = go.GetComponent<CharacterController>();

        StepSounds steps = go.AddComponent<StepSounds>();
        Set(steps, "groundLayer", (LayerMask)GroundMask);
        Set(steps, "sfx_playerFootsteps", "event:/Raccoo/Footsteps");
        Set(steps, "sfx_playerSwimMove", "event:/Raccoo/SwimMove");
        Set(steps, "sfx_playerSwimIdle", "event:/Raccoo/SwimIdle");
        Set(steps, "sfx_playerDiveMove", "event:/Raccoo/DiveMove");

        PlayerDamageFlicker flicker = go.AddComponent<PlayerDamageFlicker>();
        Wire(flicker);
        Wire(go.AddComponent<PlayerBlink>());

        player = go.AddComponent<PlayerMaster>();
        player.debug = false;
        player.floatOffset = .25f;
        player.waterDamp = 15f;
        player.receiveDamageFrom = ObjectKind.enemy | ObjectKind.counterAttack;
        player.enemyLayer = EnemyMask;
        player.groundLayer = GroundMask | BounceMask;
        player.bouncingLandLayer = BounceMask;
        player.waterLayer = WaterMask;
        player.groundPoundLayer = GroundMask | BounceMask | EnemyMask;
        Set(player, "defaultCollider", characterController);

        GameObject art = Child("Art", go.transform);
        player.playerVisibleArt = art;
        Set(player, "playerObject", Child("RaccooModel", art.transform));
        player.playerShadow = Child("Shadow", go.transform);

        Set(player, "standingColliderObj", Child("StandingCollider", go.transform));
        GameObject grabbing = Child("GrabbingCollider", go.transform);
        grabbing.SetActive(false);
        Set(player, "grabbingColliderObj", grabbing);
        GameObject diving = Child("DivingCollider", go.transform);
        diving.SetActive(false);
        Set(player, "divingColliderObj", diving);

        Transform anchor = Child("GrabAnchor", go.transform).transform;
        anchor.localPosition = new Vector3(0, .65f, .3f);
        Set(player, "grabAnchor", anchor);

        // one miniature per collectable kind, shown over the head when a prize is received
        GameObject miniatures = Child("Miniatures", go.transform);
        miniatures.transform.localPosition = new Vector3(0, 1.2f, 0);
        foreach (string m in new[] { "Tile", "Page", "Piece", "Orb", "Skin" })
            Child("Miniature" + m, miniatures.transform);
        player.miniaturesHolder = miniatures;

        Set(player, "sfx_playerOuch", "event:/Raccoo/Ouch");
        Set(player, "sfx_playerJump", "event:/Raccoo/Jump");
        Set(player, "sfx_playerThrow", "event:/Raccoo/Throw");
        Set(player, "sfx_playerGroundPound", "event:/Raccoo/GroundPound");

        // particles, shadow and the other art references
        Wire(player);
    }

    // Raccoo's body, the player's and his clones': the CharacterController, the motor that moves it, the Animator
    static SeventhController RaccooBody(GameObject go)
    {
        CharacterController cc = go.AddComponent<CharacterController>();
        cc.height = .9f;
        cc.radius = .3f;
        cc.center = new Vector3(0, .45f, 0);
        cc.skinWidth = .05f;
        cc.stepOffset = .25f;

        SeventhController sc = go.AddComponent<SeventhController>();
        sc.jumpPower = 7f;
        Set(sc, "groundLayer", (LayerMask)(GroundMask | BounceMask | EnemyMask | 1 << DefaultLayer));

        go.AddComponent<Animator>();
        return sc;
    }

    // ---------- camera rig ----------

    void BuildCamera(Vector3 playerPosition)
    {
        GameObject rig = Root("CameraRig", playerPosition);
        rig.transform.rotation = Quaternion.Euler(25f, 0f, 0f);
        cameraView = rig.AddComponent<CameraView>();

        GameObject holder = Child("CameraHolder", rig.transform);
        holder.transform.localPosition = new Vector3(0, 0, -12f);

        GameObject point = Child("DefaultCameraPoint", holder.transform);
        cameraPoint = point.AddComponent<CameraPointDefault>();

        GameObject pivot = Child("CameraPivot", point.transform);
        pivot.tag = "CameraPivot";

        GameObject cam = Child("Main Camera", pivot.transform);
        cam.tag = "MainCamera";
        camera = cam.AddComponent<Camera>();
        camera.fieldOfView = 40f;
        cutoff = cam.AddComponent<CameraEffectCutoff>();
        Wire(cutoff);
        cameraShake = cam.AddComponent<CameraShake>();
        Set(cameraShake, "distanceInfluence", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)));
        Set(cameraShake, "smallShake", new Shake { duration = .2f, amplitude = .1f, speed = 30f });
        Set(cameraShake, "mediumShake", new Shake { duration = .35f, amplitude = .25f, speed = 30f });
        Set(cameraShake, "largeShake", new Shake { duration = .6f, amplitude = .5f, speed = 25f });

        GameObject listener = Child("AudioListener", cam.transform);
        listener.transform.localPosition = new Vector3(0, 0, 12f);

        GameObject system = Root("CameraSystemManager");
        cameraSystem = system.AddComponent<CameraSystemManager>();
        cameraSystem.defaultPoint = cameraPoint;
        cameraSystem.activeProfile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        cameraSystem.audioListener = listener.transform;
    }

    // ---------- HUD ----------

    void BuildHud()
    {
        hud = Root("HUD").transform;

        healthBar = Child("HealthBar", hud).AddComponent<HealthBar>();
        Set(healthBar, "units", Units<Image>("Heart", healthBar.transform, 6));

        breathBar = Child("BreathBar", hud).AddComponent<BreathBar>();
        Set(breathBar, "units", Units<Image>("Bubble", breathBar.transform, 10));

        powerUpContainer = Child("PowerUpContainer", hud).AddComponent<PowerUpContainer>();
        Wire(powerUpContainer);

        chessTiles = Child("ChessTiles", hud).AddComponent<ChessTilesManager>();
        GameObject[] tileIcons = new GameObject[4];
        string[] sides = { "Top", "Left", "Bottom", "Right" };
        for (int i = 0; i < 4; i++)
            tileIcons[i] = Child("Tile" + sides[i], chessTiles.transform);
        Set(chessTiles, "tileIcons", tileIcons);
        Set(chessTiles, "iconsPack", ScriptableObject.CreateInstance<PieceIconsPack>());
        Wire(chessTiles);

        congratsPanel = Child("CongratsPanel", hud).AddComponent<UICongratsPanel>();
        Wire(congratsPanel);

        coinsCounter = Child("SparksCounter", hud).AddComponent<SparksCounter>();
        Wire(coinsCounter);

        GameObject pagesGo = Child("PagesCounter", hud);
        pagesGo.AddComponent<Animator>();
        pagesCounter = pagesGo.AddComponent<UIPagesCounter>();
        Wire(pagesCounter);

        // the hit counter and the multi-kill banner stay hidden until the game shows them
        hitCounter = Child("ComboHit", hud).AddComponent<UIComboHit>();
        Wire(hitCounter);
        Get<GameObject>(hitCounter, "hitPanel").SetActive(false);

        tupleKill = Child("TupleKill", hud).AddComponent<UITupleKill>();
        Wire(tupleKill);
        Get<GameObject>(tupleKill, "panel").SetActive(false);

        // context prompts, one per button in the order of inButton
        context = Child("ContextControl", hud).AddComponent<ContextControl>();
        string[] buttons = Enum.GetNames(typeof(inButton));
        GameObject[] prompts = new GameObject[buttons.Length];
        Text[] labels = new Text[buttons.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            prompts[i] = Child("Prompt" + buttons[i], context.transform);
            prompts[i].AddComponent<Image>();
            prompts[i].SetActive(false);
            labels[i] = Child("Label", prompts[i].transform).AddComponent<Text>();
        }
        Set(context, "prompts", prompts);
        Set(context, "labels", labels);

        dialogue = Child("DialogueManager", hud).AddComponent<DialogueManager>();
        GameObject dialoguePanel = Child("DialoguePanel", hud);
        Set(dialogue, "panel", dialoguePanel);
        Set(dialogue, "sentenceLabel", Child("Sentence", dialoguePanel.transform).AddComponent<Text>());

        // panels the game opens and closes; their Animators play the "exit"/"close" clips
        pausePanel = Panel("PausePanel", true);
        pausePanel.SetActive(false);
        UIPauseScreen pause = pausePanel.AddComponent<UIPauseScreen>();
        GameObject icon = Prefab("PieceIcon");
        Child("Icon", icon.transform).AddComponent<Image>();
        Set(pause, "iconPrefab", icon);
        Wire(pause);

        optionsPanel = Panel("OptionsPanel", true);
        confirmQuitPanel = Panel("ConfirmQuitPanel", true);
        gameOverPanel = Panel("GameOverPanel", true);
        retryPanel = Panel("RetryPanel", true);
        revivePanel = Panel("RevivePanel", true);
        finishPanel = Panel("FinishPanel", false);
    }

    GameObject Panel(string name, bool animated)
    {
        GameObject go = Child(name, hud);
        if (animated) go.AddComponent<Animator>();
        return go;
    }

    // ---------- GameMaster ----------

    void BuildGameMaster(int levelId)
    {
        GameObject go = Root("GameMaster");
        sfx = go.AddComponent<MasterSFX>();
        Set(sfx, "coinSfx", "event:/Collectables/Coin");
        Set(sfx, "healSfx", "event:/Collectables/Heal");
        Set(sfx, "healFullSfx", "event:/Collectables/HealFull");
        Set(sfx, "gameOverSfx", "event:/Music/GameOver");
        Set(sfx, "victorySfx", "event:/Music/Victory");
        Set(sfx, "foundDiarySfx", "event:/Collectables/DiaryPage");
        Set(sfx, "foundPieceSfx", "event:/Collectables/Piece");
        Set(sfx, "revealPieceSfx", "event:/Collectables/RevealPiece");
        Set(sfx, "waterSplashSfx", "event:/World/WaterSplash");
        Set(sfx, "breathbarUnitSfx", "event:/UI/BreathUnit");
        Set(sfx, "breathbarRecoverSfx", "event:/UI/BreathRecover");
        Set(sfx, "breathbarIncrementSfx", "event:/UI/BreathIncrement");
        Set(sfx, "airBubbleSfx", "event:/Collectables/AirBubble");
        Set(sfx, "powerup_VisionSfx", "event:/PowerUps/Vision");
        Set(sfx, "pruSeedPickup", "event:/Collectables/PruSeed");

        powerUps = go.AddComponent<PowerUpManager>();
        Set(powerUps, "powerUpContainer", powerUpContainer);
        Set(powerUps, "powerup_InvisibleLoopSfx", "event:/PowerUps/InvisibleLoop");
        Wire(powerUps, hud);

        game = go.AddComponent<GameMaster>();
        game.levelId = levelId;
        Set(game, "mainMenuScene", "MainMenu");
        Set(game, "starterSkins", SkinID.skin_00);
        Set(game, "earlyAcessSkins", SkinID.skin_01);
        game.breathBar = breathBar;
        game.healthBar = healthBar;
        game.powerUpContainer = powerUpContainer;
        game.chessTilesManager = chessTiles;
        game.congratsPanel = congratsPanel;
        game.coinsCounter = coinsCounter;
        game.pagesCounter = pagesCounter;
        game.hitCounter = hitCounter;
        game.tupleKill = tupleKill;
        game.cutoff = cutoff;

        Set(game, "pausePanel", pausePanel);
        Set(game, "optionsPanel", optionsPanel);
        Set(game, "confirmQuitPanel", confirmQuitPanel);
        Set(game, "gameOverPanel", gameOverPanel);
        Set(game, "retryPanel", retryPanel);
        Set(game, "revivePanel", revivePanel);
        Set(game, "finishPanel", finishPanel);
        Set(game, "optionsButton", Child("OptionsButton", pausePanel.transform).AddComponent<Button>());
        Set(game, "quitButton", Child("QuitButton", pausePanel.transform).AddComponent<Button>());
        Set(game, "deathCounterPauseMenu", Child("DeathCounter", pausePanel.transform).AddComponent<Text>());
        Set(game, "timePlayedCounter", Child("TimePlayed", pausePanel.transform).AddComponent<Text>());
        GameObject deaths = Child("DeathCounterGameOver", gameOverPanel.transform);
        deaths.AddComponent<Animator>();
        Set(game, "deathCounterGameOverScreen", deaths.AddComponent<Text>());
        Set(game, "reviveCounter", Child("ReviveCounter", revivePanel.transform).AddComponent<Text>());
        // the penalty text sits in a feedback box of its own that the game shows and hides
        GameObject feedback = Child("PenaltyFeedback", revivePanel.transform);
        Set(game, "penaltyFeedback", Child("PenaltyText", feedback.transform).AddComponent<Text>());
        GameObject title = Child("ScreenTitlePanel", hud);
        Set(game, "screenTitlePanel", title);
        Set(game, "screenTitleText", Child("ScreenTitle", title.transform).AddComponent<Text>());
        Set(game, "tileTutorialtext", Dialogue("tutorial_tiles"));
        Wire(game, hud);
    }

    // ---------- level pieces ----------

    // Solid ground: a box whose top is at center.y + size.y / 2
    public BoxCollider Ground(Vector3 center, Vector3 size, int layer = GroundLayer)
    {
        GameObject go = Root("Ground", center, "Untagged", layer);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        go.AddComponent<MeshRenderer>();
        grounds.Add(box);
        Done(go);
        return box;
    }

    // A checkpoint standing at position: its trigger activates it when the player walks in, and the player respawns on it
    public CheckpointObject Checkpoint(Vector3 position)
    {
        GameObject go = Root("Checkpoint", position);
        BoxCollider trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(1.5f, 2f, 3f);
        trigger.center = new Vector3(0, 1f, 0);

        CheckpointObject checkpoint = go.AddComponent<CheckpointObject>();
        checkpoint.spawnPosition = Child("SpawnPosition", go.transform).transform;
        Set(checkpoint, "inactiveObj", Child("FlagDown", go.transform));
        Set(checkpoint, "activeObj", Child("FlagUp", go.transform));
        Set(checkpoint, "vfxParticles", Particles("Activate", go.transform));
        Set(checkpoint, "vfxResaveParticles", Particles("Resave", go.transform));
        checkpoint.vfxRespawnParticles = Particles("Respawn", go.transform);
        Set(checkpoint, "sfx_Checkpoint", "event:/World/Checkpoint");
        Set(checkpoint, "sfx_CheckpointResave", "event:/World/CheckpointResave");
        checkpointObjects.Add(checkpoint);
        Done(go);
        return checkpoint;
    }

    // A coin (spark) floating at position; picked up by walking through it
    public PickupableObject Coin(Vector3 position, int value = 1)
    {
        GameObject go = Root("Coin", position);
        SphereCollider trigger = go.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = .4f;

        PickupableObject coin = go.AddComponent<PickupableObject>();
        FieldInfo kind = Field(coin, "pickupKind");
        kind.SetValue(coin, Enum.Parse(kind.FieldType, "coin"));
        Set(coin, "objectValue", value);
        Set(coin, "fxParticlePrefab", ParticlePrefab("FX_CoinPickup"));

        // the scene's event listeners: the coin's art and trigger switch off when taken and on again when restored
        GameObject art = Child("CoinArt", go.transform);
        art.AddComponent<MeshRenderer>();
        Get<UnityEngine.Events.UnityEvent>(coin, "onPickupEvent").AddListener(() => { art.SetActive(false); trigger.enabled = false; });
        Get<UnityEngine.Events.UnityEvent>(coin, "onRestoreEvent").AddListener(() => { art.SetActive(true); trigger.enabled = true; });
        coins.Add(coin);
        Done(go);
        return coin;
    }

    // A diary page at position: taking it plays the prize (camera shot, dialogue) and saves its bit in GameData.drPag
    public DiaryPage Page(Vector3 position, DiaryPageID id)
    {
        GameObject go = Root("DiaryPage_" + id, position);
        SphereCollider trigger = go.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = .5f;
        go.AddComponent<Animator>();

        GameObject shot = Child("PageCameraPoint", go.transform);
        shot.transform.localPosition = new Vector3(0, 1f, -3f);
        shot.transform.localRotation = Quaternion.Euler(10f, 0, 0);
        CameraPoint point = shot.AddComponent<CameraPoint>();
        point.fov = 35f;

        DiaryPage page = go.AddComponent<DiaryPage>();
        Set(page, "pageID", id);
        Set(page, "pageDialogueRoot", Dialogue("diary_" + id));
        Set(page, "cameraPoint", point);
        Set(page, "miniatureIndex", 1);
        Set(page, "collectObj", Child("PageArt", go.transform));
        Set(page, "ghostObj", Child("PageGhost", go.transform));
        Set(page, "vfxNewCollectPrefab", ParticlePrefab("FX_NewCollect"));
        Set(page, "vfxOldCollectPrefab", ParticlePrefab("FX_OldCollect"));
        pages.Add(page);
        Done(go);
        return page;
    }

    // An Enemy01 (Tatu) standing at position, facing yaw degrees, guarding its place (NavMeshAgent + fixed-position patrol)
    public Enemy01 Enemy(Vector3 position, float yaw = 0f)
    {
        return Enemy<Enemy01>(position, yaw);
    }

    // The same body with another enemy script (Enemy02, Enemy03, EnemyGuard, EnemyArcher, BadMoodilloEnemy...);
    // setup sets the scene's other fields on it before it awakes
    public T Enemy<T>(Vector3 position, float yaw = 0f, Action<T> setup = null) where T : EnemyMachine
    {
        GameObject go = Root(typeof(T).Name, position, "Enemy", EnemyLayer);
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);

        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.radius = .35f;
        body.height = .7f;
        body.center = new Vector3(0, .35f, 0);

        go.AddComponent<NavMeshAgent>();
        go.AddComponent<PatrolPatternFixedPosition>();

        T enemy = go.AddComponent<T>();
        enemy.debug = false;
        enemy.Health = 1;
        enemy.receiveDamageFrom = ObjectKind.mushroom | ObjectKind.counterAttack;
        Set(enemy, "attackLayer", (LayerMask)PlayerMask);
        Set(enemy, "sightObstacleLayer", (LayerMask)GroundMask);

        GameObject model = Child("TatuModel", go.transform);
        enemy.anim = model.AddComponent<Animator>();
        Set(enemy, "headBone", Child("Head", model.transform).transform);
        Set(enemy, "fxHitParticlePrefab", ParticlePrefab("FX_EnemyHit"));
        Set(enemy, "fxResidualParticlePrefab", ParticlePrefab("FX_EnemyResidual"));
        Set(enemy, "fxDefendHitParticlePrefab", ParticlePrefab("FX_EnemyDefendHit"));
        enemy.fxDizzy = Child("FX_Dizzy", go.transform);
        enemy.fxDizzy.SetActive(false);
        Set(enemy, "sfx_Vanish", "event:/Enemies/Vanish");
        Set(enemy, "sfx_Attack", "event:/Enemies/Tatu/Attack");
        if (enemy is Enemy01 e01) enemies.Add(e01);
        setup?.Invoke(enemy);
        Done(go);
        return enemy;
    }

    // A deadly fall: a trigger tagged DeadZone; the player who enters it dies and retries from the last checkpoint
    public BoxCollider DeadZone(Vector3 center, Vector3 size)
    {
        GameObject go = Root("DeadZone", center, "DeadZone", DefaultLayer);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        deadZones.Add(box);
        Done(go);
        return box;
    }

    // Raccoo's white clone (or the black, mirrored one), waiting unseen until a crystal calls it
    // (RaccooCloneMaster.OnActivateWhiteClone/OnActivateBlackClone); its life bar is on the HUD
    public RaccooCloneMaster Clone(bool mirrored)
    {
        string kind = mirrored ? "BlackRaccoo" : "WhiteRaccoo";
        GameObject go = Root(kind, default, kind, PlayerLayer);
        RaccooBody(go);

        GameObject lifeGo = Child(kind + "UILifeTime", hud);
        lifeGo.tag = kind + "UILifeTime";
        lifeGo.AddComponent<Animator>();
        UICloneLifeTime life = lifeGo.AddComponent<UICloneLifeTime>();
        Set(life, "stayTime", 0f);   // on screen until the clone breaks
        Wire(life);

        RaccooCloneMaster clone = go.AddComponent<RaccooCloneMaster>();
        clone.debug = false;
        clone.receiveDamageFrom = ObjectKind.enemy | ObjectKind.counterAttack;
        Set(clone, "isMirrored", mirrored);
        Set(clone, "enemyLayer", (LayerMask)EnemyMask);
        Set(clone, "groundLayer", (LayerMask)(GroundMask | BounceMask));
        Set(clone, "bouncingLandLayer", (LayerMask)BounceMask);
        Set(clone, "waterLayer", (LayerMask)WaterMask);
        Set(clone, "groundPoundLayer", (LayerMask)(GroundMask | BounceMask | EnemyMask));
        Set(clone, "sfx_playerJump", "event:/Raccoo/Jump");
        Set(clone, "sfx_cloneBreak", "event:/Raccoo/CloneBreak");
        Wire(clone);
        Done(go);
        return clone;
    }

    // Pru, the second player, standing at position: tagged SecPlayer, her own camera view (tagged SecPlayerCameraView)
    // and camera point, her canvas (health, stamina, swap icon) on the HUD. The level's events make her available
    // (SetAvailable) and let the player swap (SetSwap).
    public PlayerPru Pru(Vector3 position)
    {
        GameObject rig = Root("PruRig", position);
        GameObject go = Child("Pru", rig.transform);
        go.tag = "SecPlayer";
        go.layer = PlayerLayer;
        CharacterController cc = go.AddComponent<CharacterController>();
        cc.height = .6f;
        cc.radius = .25f;
        cc.center = new Vector3(0, .3f, 0);
        cc.skinWidth = .05f;
        SeventhController sc = go.AddComponent<SeventhController>();
        sc.jumpPower = 5f;
        Set(sc, "groundLayer", (LayerMask)(GroundMask | BounceMask | 1 << DefaultLayer));
        go.AddComponent<Animator>();
        Wire(go.AddComponent<PlayerDamageFlicker>());

        GameObject view = Root("PruCameraView", position, "SecPlayerCameraView");
        view.transform.rotation = Quaternion.Euler(25f, 0f, 0f);
        CameraView cameraView = view.AddComponent<CameraView>();
        Set(cameraView, "isMain", false);
        Set(cameraView, "target", go.transform);
        GameObject holder = Child("CameraHolder", view.transform);
        holder.transform.localPosition = new Vector3(0, 0, -12f);
        CameraPoint point = Child("PruCameraPoint", holder.transform).AddComponent<CameraPoint>();

        GameObject canvasGo = Child("PruCanvas", hud);
        PlayerPruCanvas canvas = canvasGo.AddComponent<PlayerPruCanvas>();
        HealthBar health = Child("PruHealthBar", canvasGo.transform).AddComponent<HealthBar>();
        Set(health, "units", Units<Image>("Heart", health.transform, 3));
        GameObject staminaGo = Child("PruStamina", canvasGo.transform);
        staminaGo.AddComponent<Animator>();
        UIPruStamina stamina = staminaGo.AddComponent<UIPruStamina>();
        Set(stamina, "stayTime", 0f);   // on screen until she has recovered
        Wire(stamina);
        GameObject iconGo = Child("SwapIcon", canvasGo.transform);
        iconGo.AddComponent<Animator>();
        Set(canvas, "healthBar", health);
        Set(canvas, "staminaBar", stamina);
        Set(canvas, "swapIcon", iconGo.AddComponent<UISwapIcon>());
        Wire(canvas);

        GameObject swap = Prefab("FX_SwapPlayer");
        if (swap.GetComponent<SwapPlayerEffect>() == null) Wire(swap.AddComponent<SwapPlayerEffect>());

        PlayerPru pru = go.AddComponent<PlayerPru>();
        Set(pru, "cam", point);
        Set(pru, "pruCanvas", canvas);
        Set(pru, "swapEffectPrefab", swap);
        Set(pru, "sfxFlap", "event:/Pru/Flap");
        Set(pru, "sfxSwap", "event:/Pru/Swap");
        Set(pru, "sfxDamage", "event:/Pru/Damage");
        Wire(pru);
        Done(rig);
        Done(view);
        return pru;
    }

    // Water: a trigger tagged Water on the water layer whose object sits at the surface (the player reads the water
    // level from its position), the volume going size.y down from it
    public BoxCollider Water(Vector3 surfaceCenter, Vector3 size)
    {
        GameObject go = Root("Water", surfaceCenter, "Water", WaterLayer);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        box.center = new Vector3(0, -size.y / 2f, 0);
        Done(go);
        return box;
    }

    // ---------- wiring ----------

    // Fills every unset serialized reference of an engine type on c with a new child object (of c's object) holding
    // that component, as the scene would have it wired: GameObject, Transform, the stand-in's components (Text,
    // Image, ParticleSystem, Animator, renderers, Selectable...), a Material. Colliders, Rigidbodies, cameras and the
    // game's own types are left to the builder; [HideInInspector] fields are the script's own to set.
    public static void Wire(Component c)
    {
        Wire(c, c.transform);
    }

    // The same, the new objects made children of parent
    public static void Wire(Component c, Transform parent)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(f)) continue;
                object value = f.GetValue(c);
                if (value != null && !(value is UnityEngine.Object o && o == null)) continue;
                object made = Make(f.FieldType, f.Name, parent);
                if (made != null) f.SetValue(c, made);
            }
        }
    }

    static bool IsSerialized(FieldInfo f)
    {
        if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
        if (f.IsDefined(typeof(HideInInspector))) return false;
        return f.IsPublic || f.IsDefined(typeof(SerializeField));
    }

    static object Make(Type type, string name, Transform parent)
    {
        Assembly engine = typeof(GameObject).Assembly;
        if (type == typeof(GameObject)) return Child(name, parent);
        if (type == typeof(Transform)) return Child(name, parent).transform;
        if (type == typeof(Material)) return new Material((Shader)null) { name = name };
        if (type.Assembly != engine || type.IsAbstract) return null;
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (typeof(Collider).IsAssignableFrom(type) || typeof(Rigidbody).IsAssignableFrom(type) || typeof(Camera).IsAssignableFrom(type))
                return null;
            return Child(name, parent).AddComponent(type);
        }
        if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
        return null;
    }

    // ---------- helpers ----------

    // A root object: inactive until Build ends (or Done is called), as a scene's objects before they awake
    GameObject Root(string name, Vector3 position = default, string tag = "Untagged", int layer = DefaultLayer)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.tag = tag;
        go.layer = layer;
        pending.Add(go);
        return go;
    }

    // Pieces added after Build are activated as soon as they are filled in
    void Done(GameObject go)
    {
        if (!built) return;
        pending.Remove(go);
        go.SetActive(true);
    }

    public static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.layer = parent.gameObject.layer;
        go.transform.SetParent(parent, false);
        return go;
    }

    static T[] Units<T>(string name, Transform parent, int count) where T : Component
    {
        T[] units = new T[count];
        for (int i = 0; i < count; i++)
            units[i] = Child(name + i, parent).AddComponent<T>();
        return units;
    }

    // A prefab asset: it lives under the inactive assets root; Instantiate makes active copies of it
    public GameObject Prefab(string name)
    {
        if (prefabs.TryGetValue(name, out GameObject prefab)) return prefab;
        prefab = Child(name, assets);
        prefabs[name] = prefab;
        return prefab;
    }

    GameObject ParticlePrefab(string name)
    {
        bool made = prefabs.ContainsKey(name);
        GameObject prefab = Prefab(name);
        if (!made) prefab.AddComponent<ParticleSystem>();
        return prefab;
    }

    static ParticleSystem Particles(string name, Transform parent)
    {
        return Child("FX_" + name, parent).AddComponent<ParticleSystem>();
    }

    // A dialogue asset of one sentence (a Lang key)
    static DialogueRoot Dialogue(string key)
    {
        DialogueRoot root = ScriptableObject.CreateInstance<DialogueRoot>();
        root.name = key;
        root.sentences.Add(new DialogueRoot.Sentence { text = key, trigger = "" });
        return root;
    }

    // Sets a field as the scene does, private [SerializeField] ones included
    public static void Set(object target, string field, object value)
    {
        FieldInfo f = Field(target, field);
        f.SetValue(f.IsStatic ? null : target, value);
    }

    public static T Get<T>(object target, string field)
    {
        FieldInfo f = Field(target, field);
        return (T)f.GetValue(f.IsStatic ? null : target);
    }

    // The field of that name on the target's class or the nearest base class that declares it
    static FieldInfo Field(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, AnyInstance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
