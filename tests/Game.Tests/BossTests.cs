/*
 * Plays the boss fights through the test host frame by frame, then checks the bosses' state names,
 * health, saved flags, achievements, cameras and dialogue. The builders (Arena, BombPrefab,
 * Boss01, Boss03, Bike, Projectile) each make GameObjects while they are inactive, fill private
 * fields by name with Set, and link references with Level.Wire. Only then do they activate the
 * objects and run a tenth of a second, so start-up code sees every field filled. Arena must come
 * first in each test, because BombPrefab, Blast and the builders read the level it stores. Tests
 * stand in for animation events by sending messages by name, and each test ends by requiring
 * Host.errors to be empty.
 */
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    // Boss 01 (the biker) with its bike, Boss 03 (the wizard) with its intro cutscene and its projectiles.
    public class BossTests : GameTest
    {
        /// <summary>
        /// One step of a 60 Hz frame; Until turns seconds into steps with the same rate, so 1.5 s
        /// becomes 90 steps.
        /// </summary>
        const float Frame = 1f / 60f;
        /// <summary>
        /// Set by Arena and read by the helpers below, so any helper that uses it is only valid
        /// after Arena has run in the same test.
        /// </summary>
        Level level;

        /// <summary>
        /// Builds level 3 with the player at playerPosition and lays a 60 by 60 slab centred at y
        /// -0.5 with height 1, so its top face sits at y 0. It then runs 0.1 s so the player lands
        /// before the test acts.
        /// </summary>
        Level Arena(Vector3 playerPosition = default)
        {
            level = Level.Build(3, playerPosition);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            Host.Run(.1f);
            return level;
        }

        /// <summary>
        /// Makes one sentence per trigger, with text "line_" plus the trigger, in the given order.
        /// E09 relies on this to check the shown text through Lang.GetString("line_reply").
        /// </summary>
        static DialogueRoot Dialogue(params string[] triggers)
        {
            DialogueRoot root = ScriptableObject.CreateInstance<DialogueRoot>();
            foreach (string t in triggers)
                root.sentences.Add(new DialogueRoot.Sentence { text = "line_" + t, trigger = t });
            return root;
        }

        /// <summary>
        /// Named camera points at fixed positions; tests compare them with Assert.Same against the
        /// camera system's active camera.
        /// </summary>
        static CameraPoint Shot(string name, Vector3 position)
        {
            return Make<CameraPoint>(name, position);
        }

        // one press of A: the dialogue shows its next sentence
        static void PressA()
        {
            // The button is held for one frame and released for one, so input sees a press edge
            // and the dialogue advances once; each call moves time on by 2/60 s.
            InputControl.current.Main.AButton.Press();
            Host.Step(Frame);
            InputControl.current.Main.AButton.Release();
            Host.Step(Frame);
        }

        /// <summary>
        /// Loads the stored save of the active slot rather than the in-memory game data, so a
        /// passing check shows the flag actually reached the save; E07 reads LocalGameData instead.
        /// </summary>
        static uint SavedFlags()
        {
            return SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).gamebools_01;
        }

        static bool Achieved(Achivevement_SKU sku)
        {
            // The achievement is looked up by the enum member's name, and the out value is what
            // the test sees.
            SteamUserStats.GetAchievement(sku.ToString(), out bool achieved);
            return achieved;
        }

        // the mushroom bomb the boss throws: a grabbable time bomb that explodes on a hard impact
        GameObject BombPrefab()
        {
            // Registers the prefab under "MushroomBomb" in the level, which is the name Blast and
            // E08 instantiate from and the prefab Boss01 gives the boss as its bomb. The rigidbody
            // starts kinematic, and the sphere radius is 0.3.
            GameObject prefab = level.Prefab("MushroomBomb");
            prefab.tag = "Fruits";
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            prefab.AddComponent<SphereCollider>().radius = .3f;
            GrabbableTimeBomb bomb = prefab.AddComponent<GrabbableTimeBomb>();
            bomb.kind = ObjectKind.mushroom;
            bomb.turnInKinect = false;
            Set(bomb, "fxParticlePrefab", level.Prefab("FX_Explosion"));
            // The check keeps a repeated call (E08 and later tests call BombPrefab before Boss03)
            // from adding a second ParticleSystem when level.Prefab hands back the same explosion
            // object.
            if (level.Prefab("FX_Explosion").GetComponent<ParticleSystem>() == null) level.Prefab("FX_Explosion").AddComponent<ParticleSystem>();
            Level.Wire(bomb);
            return prefab;
        }

        // the engine's hard contact of a flying bomb
        static void Hit(GameObject go, Collider other, float speed = 12f)
        {
            // Builds the collision as the physics step would report it: contact at the bomb's
            // centre with an upward normal, and relative velocity straight down at speed (12 by
            // default). DontRequireReceiver lets the message pass even when no component handles
            // OnCollisionEnter.
            var contact = new ContactPoint(go.transform.position, Vector3.up, go.GetComponent<Collider>(), other);
            go.SendMessage("OnCollisionEnter", new Collision(other, Vector3.down * speed, contact), SendMessageOptions.DontRequireReceiver);
        }

        static string Name<T>(StateMachine<T> machine)
        {
            // Returns null while the machine has no current state, so a comparison with a state
            // name fails instead of throwing.
            return machine.currentState?.GetType().Name;
        }

        static GrabbableTimeBomb Thrown(Boss_01 boss)
        {
            // Reads the boss's private bomb pool and row counter; the modulo wraps the row into
            // the pool, so row 5 in a pool of 4 gives slot 1. The tests take that slot to be the
            // bomb just thrown.
            var ammo = Get<System.Collections.Generic.List<GameObject>>(boss, "ammo");
            return ammo[Get<int>(boss, "ammoRow") % ammo.Count].GetComponent<GrabbableTimeBomb>();
        }

        /// <summary>
        /// The arena anchor sits at z 6 and the boss at z 8, rotated 180 degrees to face -z toward
        /// the player near the origin. Pre-health and health of 1 each mean one bomb blast, then
        /// one more blast and a pound, finish the fight. useExtra picks the second-fight variant
        /// checked in the checkpoint test.
        /// </summary>
        Boss_01 Boss01(bool useExtra)
        {
            GameObject arena = new GameObject("Boss01Arena");
            arena.transform.position = new Vector3(0, 0, 6);
            GameObject go = new GameObject("Boss_01");
            go.SetActive(false);
            go.tag = "Enemy";
            go.layer = Level.EnemyLayer;
            go.transform.SetParent(arena.transform);
            go.transform.position = new Vector3(0, 0, 8);
            go.transform.rotation = Quaternion.Euler(0, 180, 0);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<Animator>();
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            body.radius = .8f;
            body.height = 2.4f;
            body.center = new Vector3(0, 1.2f, 0);
            SphereCollider claws = Level.Child("DamageTrigger", go.transform).AddComponent<SphereCollider>();
            claws.isTrigger = true;

            Boss_01 boss = go.AddComponent<Boss_01>();
            boss.debug = false;
            boss.receiveDamageFrom = ObjectKind.mushroom;
            boss.defaultCollider = body;
            Set(boss, "damageCollider", claws);
            Set(boss, "useExtra", useExtra);
            Set(boss, "groundLayer", (LayerMask)Level.GroundMask);
            boss.startPreHealth = 1;
            Set(boss, "startHealth", 1);
            boss.arenaMidPoint = arena.transform;
            Set(boss, "mushroomPrefab", BombPrefab());
            Set(boss, "cameraIntro", Shot("Boss01IntroShot", new Vector3(0, 2, 2)));
            Set(boss, "cameraDefeat", Shot("Boss01DefeatShot", new Vector3(0, 2, 4)));
            Set(boss, "dialogueIntro", Dialogue("intro"));
            Set(boss, "dialogueDefeat", Dialogue("defeat"));
            boss.bgm_BossMusic = "event:/Music/Boss01";
            boss.sfx_Attack = "event:/Boss01/Attack";
            Level.Wire(boss);
            // throwPoint is only set once Level.Wire has run, so this line has to come after it.
            boss.throwPoint.localPosition = new Vector3(0, 2, .5f);
            go.SetActive(true);
            Host.Run(.1f);
            return boss;
        }

        [Fact]
        public void E06_Boss01FightToDefeat()
        {
            Arena();
            Boss_01 boss = Boss01(false);
            // Before StartFight the boss idles in its static state; nothing in the build starts
            // the fight.
            Assert.Equal("Boss01_StaticState", Name(boss));

            // the arena's trigger starts the fight: intro shot and dialogue, then the run
            boss.StartFight();
            // StartFight with wasIntroduced still false goes through the intro; the 0.2 s run lets
            // the dialogue open before A is pressed.
            Assert.Equal("Boss01_IntroState", Name(boss));
            Host.Run(.2f);
            PressA();
            Assert.True(boss.isFighting);
            Assert.Equal("Boss01_RunState", Name(boss));
            Assert.Contains(RuntimeManager.played, e => e.path == "event:/Music/Boss01");

            // it runs at Raccoo and claws him when in reach
            int health = level.game.Health;
            // Waits at most 300 frames (5 s) for the claw attack. The z check then shows the boss
            // ran at least 4 units from z 8 toward the player.
            for (int i = 0; i < 300 && Name(boss) != "Boss01_Attack01"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack01", Name(boss));
            Assert.True(boss.transform.position.z < 4f);
            Host.Step(Frame);
            // Stands in for the animation event of the claw swipe; a frame later the player's
            // health must have dropped by exactly one.
            boss.gameObject.SendMessage("Attack");
            Host.Step(Frame);
            Assert.Equal(health - 1, level.game.Health);

            // then it jumps back and throws bombs from its pool
            Host.Run(1.2f);
            Assert.Equal("Boss01_Attack02", Name(boss));
            Host.Run(1.3f);
            boss.gameObject.SendMessage("ThrowMushroom");
            GrabbableTimeBomb bomb = Thrown(boss);
            // thrown from above Raccoo, it comes down on the point aimed at
            Vector3 p = bomb.transform.position, v = bomb.GetComponent<Rigidbody>().velocity, aim = Get<Vector3>(boss, "targetPoint");
            // Solves p.y + v.y·t − g·t²/2 = aim.y for the later root, t = (v.y + √(v.y² + 2g(p.y −
            // aim.y)))/g. For example, v.y 0, a drop of 2 and g 9.81 give t ≈ 0.64 s. The
            // horizontal landing point at that time must lie within 0.1 of targetPoint.
            float g = -Physics.gravity.y, t = (v.y + Mathf.Sqrt(v.y * v.y + 2 * g * (p.y - aim.y))) / g;
            Assert.InRange(Vector3.Distance(new Vector3(p.x + v.x * t, aim.y, p.z + v.z * t), aim), 0f, .1f);
            Host.Step(Frame);
            // One frame later the bomb still moves up, so the throw launched it upward rather than
            // only placing it.
            Assert.True(bomb.GetComponent<Rigidbody>().velocity.y > 0f);

            // a bomb that blows up at its feet: pre-health first
            bomb.transform.position = boss.transform.position + Vector3.up;
            Hit(bomb.gameObject, level.grounds[0]);
            Assert.Equal("Boss01_DamageState", Name(boss));
            // The first blast takes the single pre-health point, down to 0, and puts the boss in
            // its damage state.
            Assert.Equal(0, boss.dynPreHealth);

            // then it falls vulnerable and a ground pound on it takes its health
            Host.Run(4.4f);
            Assert.Equal("Boss01_Attack02", Name(boss));
            boss.gameObject.SendMessage("ThrowMushroom");
            Host.Run(.5f);
            bomb = Thrown(boss);
            bomb.transform.position = boss.transform.position + Vector3.up;
            Hit(bomb.gameObject, level.grounds[0]);
            Assert.Equal("Boss01_VulnerableState", Name(boss));
            // A pound cast at the top of the boss; two seconds on, health is 0, the fight has
            // ended and a bit of gamebools_01 is set in the stored save.
            level.player.CastForPressables(boss.transform.position + Vector3.up);
            Host.Run(2f);
            Assert.Equal("Boss01_DeathState", Name(boss));
            Assert.Equal(0, boss.dynHealth);
            Assert.False(boss.isFighting);
            Assert.Equal(0x200u, SavedFlags() & 0x200u);

            // the defeat dialogue, then it leaves laughing
            int after = 0;
            // Counts invocations so the assert can require the after-death event to fire exactly
            // once after the defeat dialogue closes.
            boss.afterBossDeathEvent.AddListener(() => after++);
            PressA();
            Host.Run(2.5f);
            Assert.Equal(1, after);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void Boss01SecondFightStompsRollsAndDiesForGood_CheckpointRestoresTheFight()
        {
            Arena();
            // The checkpoint is saved after the boss is built and before the fight starts, so
            // loading it must bring back the pre-fight boss.
            level.Checkpoint(new Vector3(0, 0, -10));
            Boss_01 boss = Boss01(true);
            level.checkpoints.Save(level.checkpointObjects[0]);
            // Marking the boss introduced makes StartFight skip the intro and go straight to
            // running, as the next assert shows.
            boss.wasIntroduced = true;
            boss.StartFight();
            Assert.Equal("Boss01_RunState", Name(boss));

            // claws, then a stomp on Raccoo's place, then a roll, then bombs
            for (int i = 0; i < 300 && Name(boss) != "Boss01_Attack01"; i++) Host.Step(Frame);
            boss.gameObject.SendMessage("Attack");
            Host.Run(1.2f);
            Assert.Equal("Boss01_Attack03", Name(boss));
            // Raccoo runs from the stomp, which lands where he was
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            for (int i = 0; i < 600 && Name(boss) == "Boss01_Attack03"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack04", Name(boss));
            InputControl.current.Main.Move.Set(Vector2.zero);
            for (int i = 0; i < 1500 && Name(boss) == "Boss01_Attack04"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack02", Name(boss));

            // the checkpoint restore puts the boss back where the fight began
            level.checkpoints.Load();
            Host.Step(Frame);
            Assert.Equal("Boss01_StaticState", Name(boss));
            Assert.False(boss.isFighting);
            Assert.Equal(new Vector3(0, 0, 8), boss.transform.position);

            // damage from a kind it doesn't take does nothing; a bomb does
            boss.StartFight();
            // Damage of kind enemy leaves the state unchanged because receiveDamageFrom was set to
            // mushroom. The two mushroom hits then take the restored pre-health and reach the
            // vulnerable state.
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            Assert.Equal("Boss01_RunState", Name(boss));
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.Equal("Boss01_VulnerableState", Name(boss));
            // Press returns true when the pound lands on the vulnerable boss; the death follows
            // within 3 s.
            Assert.True(boss.Press(level.player));
            Host.Run(3f);
            Assert.Equal("Boss01_DeathState", Name(boss));
            // With useExtra the defeat sets a different bit from the first fight and leaves the
            // first fight's bit clear in the stored save.
            Assert.Equal(0x2000u, SavedFlags() & 0x2000u);
            Assert.Equal(0u, SavedFlags() & 0x200u);
            Assert.True(Achieved(Achivevement_SKU.sku_50_boss02));
            Assert.Empty(Host.errors);
        }

        // ---------- Boss 03 ----------

        static Transform Point(string name, Transform parent, Vector3 position)
        {
            // Creates a named child of parent and puts it at a world position; used for the
            // arena's corner and reference points.
            Transform t = Level.Child(name, parent).transform;
            t.position = position;
            return t;
        }

        // a projectile kept in the arena as the scene holds it: the boss copies it into its pools
        static T Projectile<T>(string name, Transform parent) where T : Component
        {
            // The projectile is built inactive and only enabled after Wire, like the scene copy
            // the boss clones into its pools. Its rigidbody is kinematic and its sphere is a
            // trigger.
            GameObject go = Level.Child(name, parent);
            go.SetActive(false);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<SphereCollider>().isTrigger = true;
            T bullet = go.AddComponent<T>();
            Level.Wire(bullet);
            go.SetActive(true);
            return bullet;
        }

        /// <summary>
        /// initialHealth sets how many pound hits the boss takes: E08 uses 3 (one in the first
        /// phase, two in the loop), while the checkpoint test uses 6 and then checks that the
        /// restore gives back 6.
        /// </summary>
        Boss_03 Boss03(int initialHealth)
        {
            Transform arena = new GameObject("Boss03Arena").transform;
            GameObject go = new GameObject("Boss_03");
            go.SetActive(false);
            go.tag = "Enemy";
            go.layer = Level.EnemyLayer;
            go.transform.SetParent(arena);
            // The boss starts at (0, 0, 6) facing -z; the four corners sit at ±8 on x and z around
            // the arena centre at the origin.
            go.transform.position = new Vector3(0, 0, 6);
            go.transform.rotation = Quaternion.Euler(0, 180, 0);
            go.AddComponent<Animator>();
            Level.Wire(go.AddComponent<StraightArms>());
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0, 1, 0);

            Boss_03 boss = go.AddComponent<Boss_03>();
            boss.debug = false;
            Set(boss, "initialHealth", initialHealth);
            Set(boss, "vulnerableTime", new Vector2(6, 4));
            Set(boss, "minionsCastInterval", new Vector2(6, 4));
            Set(boss, "damageLayer", (LayerMask)Level.PlayerMask);
            Set(boss, "col", body);
            Set(boss, "arenaCenter", Point("ArenaCenter", arena, Vector3.zero));
            Set(boss, "leftUpPoint", Point("LeftUp", arena, new Vector3(-8, 0, 8)));
            Set(boss, "leftBottomPoint", Point("LeftBottom", arena, new Vector3(-8, 0, -8)));
            Set(boss, "rightUpPoint", Point("RightUp", arena, new Vector3(8, 0, 8)));
            Set(boss, "rightBottomPoint", Point("RightBottom", arena, new Vector3(8, 0, -8)));
            Set(boss, "safePoint", Point("SafePoint", arena, new Vector3(0, 0, 11)));
            Set(boss, "defeatPoint", Point("DefeatPoint", arena, new Vector3(0, 0, 5)));
            Set(boss, "damageTrigger", Level.Child("DamageTrigger", go.transform).AddComponent<SphereCollider>());
            Set(boss, "poundReceiver", go.AddComponent<BoxCollider>());
            BoxCollider walls = Level.Child("ArenaWalls", arena).AddComponent<BoxCollider>();
            // The walls start disabled; E08 checks that the battle turns them on and the defeat
            // turns them off again.
            walls.enabled = false;
            Set(boss, "arenaCollider", walls);
            BoxCollider start = Level.Child("StartBattleTrigger", arena).AddComponent<BoxCollider>();
            // The 4 by 2 by 2 trigger centred at z -3 spans z -4 to -2, so a player starting at z
            // -6 and walking +z enters it. Its onTriggerEvent calls StartIntro.
            start.transform.position = new Vector3(0, 1, -3);
            start.isTrigger = true;
            start.size = new Vector3(4, 2, 2);
            Get<UnityEvent>(start.gameObject.AddComponent<ColliderTrigger>(), "onTriggerEvent").AddListener(boss.StartIntro);
            Set(boss, "startBattleTrigger", start);
            Set(boss, "introDialogue", Dialogue("intro"));
            Set(boss, "defeatDialogue", Dialogue("defeat"));
            Set(boss, "introCamera", Shot("Boss03IntroShot", new Vector3(0, 2, 2)));
            Set(boss, "defeatCamera", Shot("Boss03DefeatShot", new Vector3(0, 2, 2)));
            Set(boss, "prizeCamera", Shot("Boss03PrizeShot", new Vector3(0, 3, 0)));
            Set(boss, "bossMusic", "event:/Music/Boss03");

            // An ordinary enemy placed far off at (20, 0, 20) serves as the prefab the boss
            // summons its minions from.
            Set(boss, "minionsPrefab", level.Enemy(new Vector3(20, 0, 20)).gameObject);
            Set(boss, "atk1Prefab", Projectile<Boss03Bullet01>("Bullet01", arena).gameObject);
            Set(boss, "atk2Prefab", Projectile<Boss03Bullet02>("Bullet02", arena).gameObject);
            Set(boss, "atk3Prefab", Projectile<Boss03Bullet03>("Bullet03", arena).gameObject);
            CircularBeam beam = Level.Child("CircularBeam", arena).AddComponent<CircularBeam>();
            beam.gameObject.AddComponent<Animator>();
            // autoPlay is turned off so the beam only runs when the boss starts it.
            Set(beam, "autoPlay", false);
            Level.Wire(beam);
            Set(boss, "circularBeam", beam);
            Level.Wire(boss);
            go.SetActive(true);
            Host.Run(.1f);
            return boss;
        }

        // a mushroom bomb that goes off at position (one the player threw)
        GrabbableTimeBomb Blast(Vector3 position)
        {
            // Spawns a bomb from the registered prefab with canReborn turned off. One frame lets
            // the new bomb start up before Hit sets it off at once.
            GrabbableTimeBomb bomb = Object.Instantiate(level.Prefab("MushroomBomb"), position, Quaternion.identity).GetComponent<GrabbableTimeBomb>();
            bomb.canReborn = false;
            Host.Step(Frame);
            Hit(bomb.gameObject, level.grounds[0]);
            return bomb;
        }

        static void Until(Boss_03 boss, string state, float seconds)
        {
            // Steps at most seconds·60 frames and stops as soon as the named state is reached. The
            // assert afterwards reports the state actually reached when time runs out.
            for (int i = 0; i < seconds * 60 && Name(boss) != state; i++) Host.Step(Frame);
            Assert.Equal(state, Name(boss));
        }

        [Fact]
        public void E08_Boss03FightToDefeat()
        {
            // The player starts at z -6, behind the start trigger, so walking forward triggers the
            // intro.
            Arena(new Vector3(0, 0, -6));
            // Only registers the "MushroomBomb" prefab that this test instantiates; the return
            // value is not needed.
            BombPrefab();
            Boss_03 boss = Boss03(3);
            StraightArms arms = boss.GetComponent<StraightArms>();

            // Raccoo walks into the start trigger: intro dialogue, then the battle
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            Until(boss, "Boss03IntroState", 2f);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Run(.2f);
            PressA();
            Assert.Equal("Boss03FleeState", Name(boss));
            Assert.True(Get<Collider>(boss, "arenaCollider").enabled);
            Assert.Contains(boss.transform, Get<System.Collections.Generic.List<Transform>>(level.cameraView, "targets"));
            Assert.Contains(RuntimeManager.played, e => e.path == "event:/Music/Boss03");

            // a bomb grabbed: the boss traps Raccoo in a shield and reaches for him
            GrabbableTimeBomb bomb = Object.Instantiate(level.Prefab("MushroomBomb"), level.player.transform.position + new Vector3(0, .3f, .6f), Quaternion.identity).GetComponent<GrabbableTimeBomb>();
            // Links this bomb's destruction to the boss, as the scene would, so its explosion
            // reaches MushroomExplosionCallback.
            Get<UnityEvent>(bomb, "onDestroyEvent").AddListener(boss.MushroomExplosionCallback);
            Host.Run(.2f);
            InputControl.current.Main.XButton.Press();
            Host.Run(.1f);
            InputControl.current.Main.XButton.Release();
            Assert.Equal("Boss03TrapState", Name(boss));
            // While trapping, the boss's right arm targets the player's transform, and the first
            // shield of its pool is shown.
            Assert.Same(level.player.transform, Get<Transform>(arms, "rightTarget"));
            Transform shield = Get<System.Collections.Generic.List<Transform>>(boss, "shields")[0];
            Assert.True(shield.gameObject.activeSelf);

            // the bomb goes off: the shields fall and the straight balls come
            Hit(bomb.gameObject, level.grounds[0]);
            // The blast leads into the straight-ball attack within 1.5 s and hides the shield; 3.5
            // s later at least one straight ball is moving.
            Until(boss, "Boss03StraightBallsState", 1.5f);
            Assert.False(shield.gameObject.activeSelf);
            Host.Run(3.5f);
            Assert.Contains(Object.FindObjectsOfType<Boss03Bullet01>(), b => b.speed > 0f);

            // a blast at its feet stuns it; a ground pound takes a life, then the centre explosion and the sky balls
            Blast(boss.transform.position);
            Assert.Equal("Boss03VulnerableState", Name(boss));
            // The pound leads, through the centre-arena state, to the sky balls; after 2 s of that
            // attack eight Boss03Bullet03 exist.
            level.player.CastForPressables(boss.transform.position);
            Until(boss, "Boss03CenterArenaState", 1f);
            Until(boss, "Boss03SkyBallsState", 5f);
            Host.Run(2f);
            Assert.Equal(8, Object.FindObjectsOfType<Boss03Bullet03>().Length);
            Until(boss, "Boss03FleeState", 6f);

            // Repeats for the two remaining lives. Each turn waits up to 300 frames for the boss's
            // capsule collider to come back on, then blasts, pounds and runs 0.6 s.
            for (int life = 2; life > 0; life--)
            {
                for (int i = 0; i < 300 && !boss.GetComponent<CapsuleCollider>().enabled; i++) Host.Step(Frame);
                Blast(boss.transform.position);
                Assert.Equal("Boss03VulnerableState", Name(boss));
                Assert.True(level.player.CastForPressables(boss.transform.position));
                Host.Run(.6f);
            }
            Assert.Equal("Boss03DeadState", Name(boss));

            // the defeat dialogue, the dissolve, then the save and the achievement
            Host.Run(.2f);
            // The defeat dialogue's press and 2.5 s of dissolve come before the saved bit, the
            // achievement and the disabled walls are checked.
            PressA();
            Host.Run(2.5f);
            Assert.Equal(0x4000u, SavedFlags() & 0x4000u);
            Assert.True(Achieved(Achivevement_SKU.sku_51_boss03));
            Assert.False(Get<Collider>(boss, "arenaCollider").enabled);

            // two trapped, the first gone: the next one trapped takes the free shield, not the other's
            var shields = Get<System.Collections.Generic.List<Transform>>(boss, "shields");
            // Two extra transforms added to SharedManager.players get shields first. The first is
            // then removed, so CheckInvalidShields can free its shield before the real player is
            // trapped. Exactly two shields must end up active.
            Transform a = new GameObject("CloneA").transform, b = new GameObject("CloneB").transform;
            SharedManager.players.Add(a);
            SharedManager.players.Add(b);
            Call(boss, "PlaceShield", a);
            Call(boss, "PlaceShield", b);
            SharedManager.players.Remove(a);
            Call(boss, "CheckInvalidShields");
            Call(boss, "PlaceShield", level.player.transform);
            Assert.Equal(2, shields.FindAll(s => s.gameObject.activeSelf).Count);

            // the start trigger, reset, is armed again
            ColliderTrigger start = Get<Collider>(boss, "startBattleTrigger").GetComponent<ColliderTrigger>();
            // ResetTrigger must turn the trigger's collider back on after the fight used it.
            start.ResetTrigger();
            Assert.True(start.GetComponent<Collider>().enabled);
            Assert.Empty(Host.errors);
        }

        Boss_01_Bike Bike()
        {
            GameObject go = new GameObject("Boss01_Bike");
            go.SetActive(false);
            // The bike stands at (4, 0, 4) with a 1 by 1 by 2 box; tests reach it through its
            // private bikeArt, prizeObject and canDestroy fields.
            go.transform.position = new Vector3(4, 0, 4);
            go.AddComponent<Animator>();
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1, 1, 2);
            Boss_01_Bike bike = go.AddComponent<Boss_01_Bike>();
            Set(bike, "bikeCollider", box);
            Level.Wire(bike);
            go.SetActive(true);
            Host.Run(.1f);
            return bike;
        }

        [Fact]
        public void E07_Boss01BikeBlownUpAfterTheFight()
        {
            Arena();
            BombPrefab();
            Boss_01_Bike bike = Bike();
            GameObject prize = Get<GameObject>(bike, "prizeObject");
            // The prize stays hidden until the bike is destroyed.
            Assert.False(prize.activeSelf);

            // the boss's defeat lets it be destroyed; a bomb blows it up and leaves the prize
            bike.SetDestroy(true);
            // With destruction allowed, a blast 1 unit above the bike hides its art and collider,
            // shows the prize and sets a bit in the in-memory game data.
            Blast(bike.transform.position + Vector3.up);
            Assert.True(prize.activeSelf);
            Assert.False(Get<GameObject>(bike, "bikeArt").activeSelf);
            Assert.False(bike.GetComponent<BoxCollider>().enabled);
            Assert.Equal(0x20000u, level.game.LocalGameData.gamebools_01 & 0x20000u);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void Boss01BikeKeepsUntilAllowed_CheckpointRestoresIt_SavedFlagRemovesIt()
        {
            Arena();
            level.Checkpoint(new Vector3(0, 0, -10));
            Boss_01_Bike bike = Bike();
            GameObject art = Get<GameObject>(bike, "bikeArt");
            // Before SetDestroy(true), mushroom damage leaves the bike's art shown.
            bike.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.True(art.activeSelf);

            // destroyed after the checkpoint: the restore brings it back, still destroyable
            bike.SetDestroy(true);
            // Saved after SetDestroy, so the load brings back a whole bike that is still
            // destroyable and has its prize hidden.
            level.checkpoints.Save(level.checkpointObjects[0]);
            bike.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.False(art.activeSelf);
            level.checkpoints.Load();
            Assert.True(art.activeSelf);
            Assert.False(Get<GameObject>(bike, "prizeObject").activeSelf);
            Assert.True(Get<bool>(bike, "canDestroy"));

            // once its flag is saved the bike is gone when the level starts
            bike.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            // The third hit destroys the bike again and its flag is saved. Host.Reset and a
            // rebuilt arena then stand for a fresh level start, where the bike must already be
            // hidden.
            level.game.SaveGameData();
            Host.Reset();
            Arena();
            bike = Bike();
            Assert.False(Get<GameObject>(bike, "bikeArt").activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E09_Boss03IntroCutscene()
        {
            Arena();
            GameObject go = new GameObject("Boss03Intro");
            go.SetActive(false);
            Boss_03_Intro intro = go.AddComponent<Boss_03_Intro>();
            // Five sentences whose triggers decide, press by press, the camera, vortex, bag and
            // panorama steps checked below.
            Set(intro, "dialogueRoot", Dialogue("", "great_in", "great_out", "bag_close", "panorama"));
            Set(intro, "raccooReply", Dialogue("reply"));
            CameraPoint start = Shot("StartShot", new Vector3(0, 2, -4)), great = Shot("GreatShot", new Vector3(0, 4, 8)), bagShot = Shot("BagShot", new Vector3(2, 1, 2));
            Set(intro, "startCamera", start);
            Set(intro, "greatCamera", great);
            Set(intro, "bagCamera", bagShot);
            Set(intro, "player", level.player.transform);
            Level.Wire(intro);
            // bag, playerPosition and vortexMaterial only exist once Wire has run, so they are
            // read after it and before activation.
            Transform bag = Get<Transform>(intro, "bag");
            Get<Transform>(intro, "playerPosition").position = new Vector3(1, 0, 3);
            Material vortex = Get<Material>(intro, "vortexMaterial");
            go.SetActive(true);
            Host.Step(Frame);

            // the cutscene hides Raccoo and puts him in place
            intro.StartDialogue();
            Host.Step(Frame);
            Assert.Same(start, level.cameraSystem.GetActiveCamera());
            Assert.False(level.player.playerVisibleArt.activeSelf);
            Assert.True(level.controller.isKinematic);
            Assert.Equal(new Vector3(1, 0, 3), level.player.transform.position);

            // each sentence's tag: the great one appears in the vortex, the vortex stays, the bag rises, the panorama
            PressA();
            Assert.Same(great, level.cameraSystem.GetActiveCamera());
            Assert.True(Get<GameObject>(intro, "vortexMesh").activeSelf);
            // After 1.6 s the vortex material's _Opacity has reached exactly 1.
            Host.Run(1.6f);
            Assert.Equal(1f, vortex.GetFloat("_Opacity"));
            PressA();
            Assert.True(Get<ParticleSystem>(intro, "fx_vortex").isPlaying);
            PressA();
            Assert.Same(bagShot, level.cameraSystem.GetActiveCamera());
            // Records the bag's height so the check can require a rise of more than 0.4 over the
            // next 1.5 s.
            float y = bag.localPosition.y;
            Host.Run(1.5f);
            Assert.True(bag.localPosition.y > y + .4f);
            PressA();
            Assert.NotSame(bagShot, level.cameraSystem.GetActiveCamera());

            // the end: Raccoo shows again, free to move, and replies
            PressA();
            Host.Step(Frame);
            Assert.True(level.player.playerVisibleArt.activeSelf);
            Assert.False(level.controller.isKinematic);
            Assert.Equal(Lang.GetString("line_reply"), Get<UnityEngine.UI.Text>(level.dialogue, "sentenceLabel").text);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E10_Boss03ProjectilesMoveHomeAndExplode()
        {
            // The player stands at (-8, 0, -8), away from the enemies at (0, 0, 0) and (6, 0, 0)
            // that the projectiles are aimed at.
            Arena(new Vector3(-8, 0, -8));
            Transform holder = new GameObject("Projectiles").transform;
            Enemy01 near = level.Enemy(new Vector3(0, 0, 0)), far = level.Enemy(new Vector3(6, 0, 0));

            // straight ball: snaps onto the ground, waits its delay, runs and blows up on the enemy it meets
            Boss03Bullet01 straight = Projectile<Boss03Bullet01>("Bullet01", holder);
            Set(straight, "groundLayer", (LayerMask)Level.GroundMask);
            straight.transform.position = new Vector3(0, 3, 5);
            // Called from 3 units up; after 0.3 s the ball must sit exactly at (0, 0.5, 5) on the
            // ground, and 0.4 s later it has moved toward -z.
            straight.PlaceAndSetup(Vector3.back, 6f, .5f);
            Host.Run(.3f);
            Assert.Equal(new Vector3(0, .5f, 5), straight.transform.position);
            Host.Run(.4f);
            Assert.True(straight.transform.position.z < 5f);
            Host.Run(1f);
            // Within one more second the ball has reached the near enemy at the origin, killed it
            // and been deactivated.
            Assert.False(straight.gameObject.activeSelf);
            Assert.True(near.isDead);

            // seeking ball: starts its own way, curves and homes on Raccoo, and is gone when it reaches him
            Boss03Bullet02 seeking = Projectile<Boss03Bullet02>("Bullet02", holder);
            seeking.transform.position = new Vector3(0, .3f, 8);
            // Fired along +x at first, it must still have x > 0 after 1.3 s, then get more than 1
            // unit closer to the player over 1.5 s, and be inactive within 3 s more.
            seeking.Shot(Vector3.right, 6f, level.player.transform);
            Host.Run(1.3f);
            Assert.True(seeking.transform.position.x > 0f);
            float before = Vector3.Distance(seeking.transform.position, level.player.transform.position);
            Host.Run(1.5f);
            Assert.True(Vector3.Distance(seeking.transform.position, level.player.transform.position) < before - 1f);
            Host.Run(3f);
            Assert.False(seeking.gameObject.activeSelf);

            // sky ball: charges after its delay and explodes, hitting what is in its radius only
            Boss03Bullet03 sky = Projectile<Boss03Bullet03>("Bullet03", holder);
            // damageLayer is set to the enemy mask, so the explosion can hit the far enemy it is
            // placed on.
            Set(sky, "damageLayer", (LayerMask)Level.EnemyMask);
            sky.Place(far.transform.position, .3f);
            // At 1.5 s the shot effect is playing but the far enemy is still alive; by 1.8 s it is
            // dead.
            Host.Run(1.5f);
            Assert.True(Get<ParticleSystem>(sky, "fxShot").isPlaying);
            Assert.False(far.isDead);
            Host.Run(.3f);
            Assert.True(far.isDead);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void Boss03AttackOrderFollowsItsHealth_MinionsWhileFleeing_CheckpointRestoresTheFight()
        {
            // Six lives leave room to check two health thresholds. The checkpoint is saved after
            // the boss is built, so loading it undoes the whole fight.
            Arena(new Vector3(0, 0, -6));
            BombPrefab();
            level.Checkpoint(new Vector3(0, 0, -12));
            Boss_03 boss = Boss03(6);
            level.checkpoints.Save(level.checkpointObjects[0]);
            boss.StartIntro();
            Host.Run(.2f);
            PressA();
            Assert.Equal("Boss03FleeState", Name(boss));

            // only mushroom blasts hurt it; hurt while healthy it recovers into the straight balls, then the centre
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            Assert.Equal("Boss03FleeState", Name(boss));
            Blast(boss.transform.position);
            Assert.Equal("Boss03DamageState", Name(boss));
            Until(boss, "Boss03StraightBallsState", 1f);
            Until(boss, "Boss03CenterArenaState", 12f);
            Until(boss, "Boss03FleeState", 5f);

            // fleeing long enough it summons a minion
            Host.Run(4.5f);
            Assert.Contains(Get<System.Collections.Generic.List<EnemyMachine>>(boss, "minions"), m => m.gameObject.activeSelf);
            Call(boss, "VanishActiveMinions");

            // weaker, the straight balls are followed by the seeking balls (from one corner: balls of an earlier
            // wave can't fly into it)
            Get<System.Collections.Generic.List<Transform>>(boss, "corners").RemoveRange(1, 3);
            Blast(boss.transform.position);
            Until(boss, "Boss03StraightBallsState", 1f);
            Until(boss, "Boss03SeekingBallsState", 12f);
            Host.Run(5f);
            Assert.Equal(2, Object.FindObjectsOfType<Boss03Bullet02>().Length);

            // the checkpoint restore: back in place, full health, no minions, the start trigger armed again
            level.checkpoints.Load();
            Assert.Equal("Boss03StaticState", Name(boss));
            Assert.Equal(new Vector3(0, 0, 6), boss.transform.position);
            Assert.Equal(6, Get<int>(boss, "actualHealth"));
            Assert.DoesNotContain(Get<System.Collections.Generic.List<EnemyMachine>>(boss, "minions"), m => m.gameObject.activeSelf);
            Assert.True(Get<Collider>(boss, "startBattleTrigger").enabled);
            Assert.DoesNotContain(boss.transform, Get<System.Collections.Generic.List<Transform>>(level.cameraView, "targets"));
            Assert.Empty(Host.errors);
        }
    }
}
