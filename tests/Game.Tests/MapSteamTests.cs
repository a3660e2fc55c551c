/*
 * Tests the level-select map, the sacis shown on a level and Steam's achievements and stats
 * against a fake Steam layer that keeps stats and achievements in dictionaries. BuildMap assembles
 * the map scene from inactive objects and activates them together, and each map test first saves a
 * GameData so the map reads that progress when it starts. Progress gives the baseline save, and
 * tests change single fields of it. Steam tests read the fake dictionaries through Stat and
 * Achieved. ReadPurchaseAgain clears PurchaseGiftManager's static cache so each read of the
 * purchase kind starts over.
 */
using System.Collections.Generic;
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The level-select map and Steam's achievements and stats.
    public class MapSteamTests : GameTest
    {
        /// <summary>
        /// One step of a 60 Hz frame, used with Host.Step where a test needs exactly one update.
        /// </summary>
        const float Frame = 1f / 60f;

        // The map scene: managers, camera, the map's player, two pins 6 m apart, a crossing at (0, 0, 6)
        internal class Map
        {
            public LevelSelectManager manager;
            public PlayerLevelSelect player;
            public LevelPin3D[] pins = new LevelPin3D[2];
            public WorldMapObstacle obstacle;
            public Transform rune;
        }

        /// <summary>
        /// Builds the full map scene and returns handles to the parts the tests inspect.
        /// </summary>
        internal static Map BuildMap()
        {
            Map map = new Map();
            var roots = new List<GameObject>();
            // Every root is created inactive, so no component's Awake or OnEnable runs until all
            // fields are set and the final loop activates the roots.
            GameObject Root(string name, Vector3 position = default)
            {
                GameObject go = new GameObject(name);
                go.SetActive(false);
                go.transform.position = position;
                roots.Add(go);
                return go;
            }
            GameObject managers = Root("Managers");
            managers.AddComponent<SteamManager>();
            managers.AddComponent<SteamAchievementsManager>();
            managers.AddComponent<AudioManager>();
            managers.AddComponent<UISoundsManager>();
            managers.AddComponent<RumbleManager>();

            GameObject cam = Root("Main Camera", new Vector3(0, 10, -10));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(45, 0, 0);
            cam.AddComponent<Camera>();
            // Level.Wire runs only after AddComponent, so it fills the component's references
            // before activation.
            Level.Wire(cam.AddComponent<CameraEffectCutoff>());
            cam.AddComponent<CameraShake>();

            GameObject player = Root("Raccoo");
            player.tag = "Player";
            player.AddComponent<Rigidbody>().isKinematic = true;
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<Animator>();
            map.player = player.AddComponent<PlayerLevelSelect>();
            Level.Wire(map.player);

            for (int i = 0; i < 2; i++)
            {
                // Pins stand at x = 0 and x = 6, and their scenes are named Level_00 and Level_01,
                // matching the keys 0 and 1 in Progress.
                GameObject pinGo = Root("Pin" + i, new Vector3(6 * i, 0, 0));
                pinGo.AddComponent<BoxCollider>().isTrigger = true;
                LevelPin3D pin = map.pins[i] = pinGo.AddComponent<LevelPin3D>();
                pin.sceneName = "Level_0" + i;
                Set(pin, "levelName", "level_name_0" + i);
                // Each pin gets two tiles and two pieces as child objects, and the map shows or
                // hides them from that level's saved masks.
                Set(pin, "tiles", new[] { Level.Child("TileA", pinGo.transform), Level.Child("TileB", pinGo.transform) });
                Set(pin, "pieces", new[] { Level.Child("PieceA", pinGo.transform), Level.Child("PieceB", pinGo.transform) });
                Level.Wire(pin);
            }

            GameObject obstacleGo = Root("Crossing", new Vector3(0, 0, 6));
            BoxCollider trigger = obstacleGo.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            map.obstacle = obstacleGo.AddComponent<WorldMapObstacle>();
            map.obstacle.myID = Crossings.crossing_02;
            // The crossing asks for 2 pieces and 3 tiles, and the crossing test moves the save
            // below and then onto the tile threshold.
            Set(map.obstacle, "minPieces", 2);
            Set(map.obstacle, "minTiles", 3);
            Set(map.obstacle, "m_trigger", trigger);
            Set(map.obstacle, "totalEventTime", 1f);
            Level.Wire(map.obstacle);
            PlatformRise rise = Level.Child("Rune", obstacleGo.transform).AddComponent<PlatformRise>();
            Set(rise, "moveCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Level.Wire(rise);
            // pointDown is set after Wire, which creates the points, so an unlocked crossing sinks
            // the rune to y = -2.
            rise.pointDown.localPosition = new Vector3(0, -2, 0);
            map.rune = Get<Transform>(rise, "platform");
            Set(map.obstacle, "obstacleRune", rise);

            GameObject managerGo = Root("LevelSelectManager");
            map.manager = managerGo.AddComponent<LevelSelectManager>();
            Set(map.manager, "levels", new List<LevelPin3D>(map.pins));
            Set(map.manager, "mainMenuScene", "MainMenu");
            Set(map.manager, "homeScene", "Home");
            // The panels are fetched from the manager after Wire has filled them, and an Animator
            // is added to each because the manager animates them.
            Level.Wire(map.manager);
            foreach (string panel in new[] { "panel_levelSelect", "panel_levelName", "panel_gameStats", "panel_regionName", "panel_achievements", "panel_quitConfirm", "panel_loading", "panel_obstacle" })
                Get<GameObject>(map.manager, panel).AddComponent<Animator>();

            // Activation happens only here, in creation order, after every field is set.
            foreach (GameObject go in roots) go.SetActive(true);
            return map;
        }

        /// <summary>
        /// Writes and reads the slot the game itself uses, so a save made here is what the map
        /// loads.
        /// </summary>
        static void Save(GameData gd) => SaveLoad.Save(gd, Utils.ActiveSaveSlot());

        static GameData Saved() => SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());

        // Level 0 finished with tiles 0 and 1 and one piece, level 1 new, last played level 0
        static GameData Progress()
        {
            GameData gd = new GameData();
            // Level 0's tiles mask 0b01 lights the first of its pin's two tiles.
            gd.levels.Add(0, new LevelData { id = 0, fnsh = true, tiles = 0b01, pieces = 0b100 });
            gd.levels.Add(1, new LevelData { id = 1 });
            gd.newLv = true;
            // Globally there are three pieces and three tile sides (two white, one black). That
            // meets the crossing's 2 pieces and, by the crossing test's count, its 3 tiles.
            gd.pieces = 0b111;
            gd.tiles_w = 0b11;
            gd.tiles_b = 0b1;
            return gd;
        }

        [Fact]
        public void F09_LevelSelectMap()
        {
            // The save must exist before BuildMap, because the map reads it on its first frame.
            Save(Progress());
            Map map = BuildMap();
            Host.Step(Frame);
            LevelPin3D done = map.pins[0], fresh = map.pins[1];
            Assert.True(Get<GameObject>(done, "finishedObject").activeSelf);
            Assert.Equal(new[] { true, false }, System.Array.ConvertAll(Get<GameObject[]>(done, "tiles"), t => t.activeSelf));
            Assert.Equal(new[] { true, false }, System.Array.ConvertAll(Get<GameObject[]>(done, "pieces"), t => t.activeSelf));
            Assert.False(Get<GameObject>(fresh, "pinObject").activeSelf);   // the new pin appears after its reveal
            // With level 0 last played, the player starts on pin 0 at the origin.
            Assert.Equal(Vector3.zero, map.player.transform.position);
            // The map clears the new-level flag in the save once it starts the reveal, so the
            // reveal is not repeated on the next visit.
            Assert.False(Saved().newLv);
            // Three seconds covers the new pin's reveal animation.
            Host.Run(3f);
            Assert.True(Get<GameObject>(fresh, "pinObject").activeSelf);

            // walk to the new pin with the stick, its name shows, A loads its scene
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            // Walks right for at most 300 frames (5 s) and stops once the player nears pin 1 at x
            // = 6.
            for (int i = 0; i < 300 && map.player.transform.position.x < 5.8f; i++) Host.Step(Frame);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Run(.5f);
            Assert.True(Get<GameObject>(map.manager, "panel_levelName").activeSelf);
            // The label is expected upper-cased from the pin's level_name_01.
            Assert.Equal("LEVEL_NAME_01", Get<Text>(map.manager, "label_levelName").text);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal("Level_01", SceneManager.GetActiveScene().name);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SaciLevelShowerPlacesTheFoundSacis()
        {
            // newLv is cleared so no reveal plays during this test.
            GameData gd = Progress();
            gd.newLv = false;
            // Found sacis are saci_01 and saci_03 in the first mask and saci_34 in the second.
            gd.gnomes = (uint)(GnomeID.saci_01 | GnomeID.saci_03);
            gd.gnomes2 = (uint)Gnome2ID.saci_34;
            Save(gd);
            BuildMap();
            GameObject go = new GameObject("SaciShower");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, -4);
            SaciLevelShower shower = go.AddComponent<SaciLevelShower>();
            // Of this level's sacis, saci_01 and saci_34 are found, so exactly two figures are
            // expected.
            shower.saciID = GnomeID.saci_01 | GnomeID.saci_02;     // this level's sacis: one of them found
            shower.saci2ID = Gnome2ID.saci_34;
            Level.Wire(shower);
            // The radius is set before activation so placement uses 2 m.
            Set(shower, "radius", 2f);
            go.SetActive(true);
            Host.Step(Frame);
            Transform pivot = Get<Transform>(shower, "pivot");
            Assert.Equal(2, pivot.childCount);
            // The two figures sit on opposite sides of the shower's centre at z = -4, one at -4 +
            // 2 = -2 and the other at -4 - 2 = -6.
            Assert.Equal(new Vector3(0, 0, -2), pivot.GetChild(0).position);
            Assert.Equal(0f, pivot.GetChild(1).position.x, 3);
            Assert.Equal(-6f, pivot.GetChild(1).position.z, 3);
            // The prefab stays inactive because only its copies are placed.
            Assert.False(Get<GameObject>(shower, "saciPrefab").activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void CrossingUnlocksWhenMetAndStays()
        {
            // The test runs in three phases with a Host.Reset between them. The first phase falls
            // short of the threshold, the second unlocks the crossing, and the third only reloads.
            GameData gd = Progress();
            gd.newLv = false;
            gd.tiles_b = 0;          // two tiles: short of the three the crossing asks
            Save(gd);
            Map map = BuildMap();
            Host.Run(.5f);
            // The player is moved onto the crossing's trigger at (0, 0, 6) rather than walked
            // there.
            map.player.transform.position = new Vector3(0, 0, 6);
            Host.Run(.2f);
            Assert.True(Get<GameObject>(map.manager, "warningText").activeSelf);
            Tap(InputControl.current.Main.AButton);
            // Pressing A below the threshold saves no crossing and loads no scene.
            Assert.Equal(0u, Saved().crossings);
            // The ?? guards against a null scene name, so an unchanged scene compares as empty.
            Assert.Equal("", SceneManager.GetActiveScene().name ?? "");
            map.player.transform.position = Vector3.zero;
            Host.Run(.2f);
            Host.Reset();

            // One black tile brings the counted tiles to three, meeting minTiles.
            gd.tiles_b = 1;
            Save(gd);
            map = BuildMap();
            bool unlocked = false;
            Get<UnityEvent>(map.obstacle, "OnAlreadyUnlockedEvent").AddListener(() => unlocked = true);
            Host.Run(.5f);
            map.player.transform.position = new Vector3(0, 0, 6);
            Host.Run(.2f);
            Assert.True(Get<GameObject>(map.manager, "activateButton").activeSelf);
            Tap(InputControl.current.Main.AButton);
            // The crossing's flag is written to the save as soon as A is pressed.
            Assert.Equal((uint)Crossings.crossing_02, Saved().crossings);
            // The 2.5 s outlasts the 1 s event time, so by then the rune has sunk and the
            // already-unlocked event has fired.
            Host.Run(2.5f);
            Assert.True(unlocked);
            Assert.Equal(-2f, map.rune.position.y, 3);
            Assert.True(RuntimeManager.WasPlayed("event:/UI/CrossingActivation"));
            Host.Reset();

            // Nothing is saved before this rebuild, so the map reloads the save from the unlock
            // above and the crossing reports itself unlocked at start.
            map = BuildMap();
            unlocked = false;
            Get<UnityEvent>(map.obstacle, "OnAlreadyUnlockedEvent").AddListener(() => unlocked = true);
            Host.Run(.1f);
            Assert.True(unlocked);
            Assert.Empty(Host.errors);
        }

        // The purchase kind is read once per run of the game; a test reads it as a new run would
        static void ReadPurchaseAgain()
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(PurchaseGiftManager).GetField("m_isInitialized", flags).SetValue(null, false);
            typeof(PurchaseGiftManager).GetField("m_value", flags).SetValue(null, 0);
        }

        /// <summary>
        /// Stats and achievements are keyed by the enum's name, and a missing entry reads as 0 or
        /// false.
        /// </summary>
        static int Stat(SteamStats_APIname stat) => SteamUserStats.stats.TryGetValue(stat.ToString(), out int v) ? v : 0;

        static bool Achieved(Achivevement_SKU sku) => SteamUserStats.achievements.TryGetValue(sku.ToString(), out bool v) && v;

        [Fact]
        public void F10_SteamAchievementsAndStats()
        {
            Level level = Level.Build();
            Enemy01 enemy = level.Enemy(new Vector3(5, 0, 0));
            Host.Run(.2f);
            Assert.True(SteamManager.Initialized);

            AchievementTrigger trigger = Make<AchievementTrigger>();
            Set(trigger, "achivevement", Achivevement_SKU.sku_17_saciDiscover);
            Set(trigger, "stat_name", SteamStats_APIname.stat_cookTimes);
            Set(trigger, "stat_value", 2);
            // stat_value 2 is added by each increment, so two calls give 2 + 2 = 4, and
            // SetStatValue then overwrites the stat with 2.
            trigger.SetAchievement();
            trigger.IncrementStatValue();
            trigger.IncrementStatValue();
            Assert.True(Achieved(Achivevement_SKU.sku_17_saciDiscover));
            Assert.Equal(4, Stat(SteamStats_APIname.stat_cookTimes));
            trigger.SetStatValue();
            Assert.Equal(2, Stat(SteamStats_APIname.stat_cookTimes));

            level.game.AddCoins(999);
            // 999 coins leave stat_maxCoins untouched, while reaching 1001 records the new
            // maximum.
            Assert.Equal(0, Stat(SteamStats_APIname.stat_maxCoins));
            level.game.AddCoins(2);
            Assert.Equal(1001, Stat(SteamStats_APIname.stat_maxCoins));

            while (!enemy.isDead) enemy.OnReceiveDamageFromIKillable(ObjectKind.mushroom);
            Host.Run(3f);
            Assert.Equal(1, Stat(SteamStats_APIname.stat_killedTatus));

            // the achievements screen: one entry per achievement, a progressive one with its stat's share
            GameObject assets = new GameObject("Assets");
            assets.SetActive(false);
            GameObject entry = Level.Child("AchievementEntry", assets.transform);
            Level.Wire(entry.AddComponent<SteamAchievementObject>());
            GameObject screen = new GameObject("AchievementsScreen");
            screen.SetActive(false);
            SteamAchievementsLoader loader = screen.AddComponent<SteamAchievementsLoader>();
            Set(loader, "container", Level.Child("Container", screen.transform));
            Set(loader, "UIAchivementObjPrefab", entry);
            // One entry is plain and already achieved. The other is progressive on stat_cookTimes,
            // whose value is 2 from above.
            Set(loader, "allAchievements", new List<AchievementObject> {
                new AchievementObject { sku = Achivevement_SKU.sku_17_saciDiscover },
                new AchievementObject { sku = Achivevement_SKU.sku_05_aurora, isProgressive = true, stat = SteamStats_APIname.stat_cookTimes, maxValue = 8 } });
            screen.SetActive(true);
            Host.Run(.1f);
            Transform container = Get<GameObject>(loader, "container").transform;
            Assert.Equal(2, container.childCount);
            Assert.Equal("sku_05_aurora", Get<Text>(container.GetChild(1).GetComponent<SteamAchievementObject>(), "a_name").text);
            // The progress bar fills to stat over maximum, 2 / 8 = 0.25.
            Assert.Equal(.25f, Get<Image>(container.GetChild(1).GetComponent<SteamAchievementObject>(), "a_progressBar").fillAmount);
            Assert.Equal(1f, Get<Image>(container.GetChild(0).GetComponent<SteamAchievementObject>(), "a_progressBar").fillAmount);   // achieved

            // the overlay pauses the game
            Make<SteamGameExtras>();
            Host.Step(Frame);
            SteamAPI.Post(new GameOverlayActivated_t { m_bActive = 1 });
            Host.Step(Frame);
            Assert.True(level.pausePanel.activeSelf);

            // nothing bought: the purchase gifts stay off
            ReadPurchaseAgain();
            // With no stat_pKind set, the purchase value reads as 0.
            Assert.Equal(0, PurchaseGiftManager.Value);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SteamRegionsAndPurchaseKinds()
        {
            // a region counts when all its pieces and both sides of all its tiles are found
            GameData gd = Progress();
            // These pieces and tile sides complete only the region checked by aurora.
            gd.pieces = (uint)(ChessPiece.Pawn_Black_1 | ChessPiece.Pawn_White_2 | ChessPiece.Knight_L_White | ChessPiece.Rook_L_Black | ChessPiece.Pawn_Black_2);
            gd.tiles_w = gd.tiles_b = (uint)(Tiles.tA1 | Tiles.tA2 | Tiles.tA3 | Tiles.tA4 | Tiles.tB1);
            // Clearing tB1 from the black side leaves that tile one-sided, so it does not count
            // toward any region.
            gd.tiles_b &= ~(uint)Tiles.tB1;
            Save(gd);
            // The checker is added after the map is built, and it evaluates the saved masks within
            // the next 0.1 s.
            BuildMap().manager.gameObject.AddComponent<PiecesAchievChecker>();
            Host.Run(.1f);
            Assert.True(Achieved(Achivevement_SKU.sku_05_aurora));
            Assert.False(Achieved(Achivevement_SKU.sku_06_luma));
            Assert.False(Achieved(Achivevement_SKU.sku_07_central));

            // the purchase kind is read once from stat_pKind; a negative one (reset) reads as early access
            foreach (var (kind, value) in new[] { (4, 4), (-1, 1) })
            {
                SteamUserStats.SetStat("stat_pKind", kind);
                ReadPurchaseAgain();
                Assert.Equal(value, PurchaseGiftManager.Value);
            }
            // Reading a negative kind also writes 1 back into the stat.
            Assert.Equal(1, SteamUserStats.stats["stat_pKind"]);
            // The static cache is cleared once more so no purchase value carries over into later
            // tests.
            ReadPurchaseAgain();
            Assert.Empty(Host.errors);
        }
    }
}
