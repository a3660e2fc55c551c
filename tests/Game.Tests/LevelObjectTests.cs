/*
 * Exercises level objects in a small level from Build: level 0 with a 40 by 40 ground and a
 * checkpoint at the origin. Piece creates a component on an inactive object and wires it with
 * Level.Wire. Each test then sets private fields through Set and activates the object itself, so
 * Unity runs the component's Awake and OnEnable only after it is configured. Player actions come
 * from InputControl through Press and Pound, time passes through Host.Step and Host.Run, and
 * events are counted with Count. Checkpoint loads check that objects return to their first state.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    // Gates, breakables, the circular beam, the barn's ball dispenser and the cutscene hooks.
    public class LevelObjectTests : GameTest
    {
        static Level Build()
        {
            Level level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));
            level.Checkpoint(Vector3.zero);
            return level;
        }

        /// <summary>
        /// Returns a one-element array rather than an int so the listener and the test share one
        /// counter; the test reads n[0] after the event has fired.
        /// </summary>
        static int[] Count(Component c, string field)
        {
            int[] n = new int[1];
            Get<UnityEvent>(c, field).AddListener(() => n[0]++);
            return n;
        }

        // An object of the scene: made inactive, its component's references wired, then activated by the caller.
        static T Piece<T>(string name, Vector3 at, int layer = 0) where T : MonoBehaviour
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.layer = layer;
            go.transform.position = at;
            T c = go.AddComponent<T>();
            Level.Wire(c);
            return c;
        }

        /// <summary>
        /// Holds the button down for exactly one 1/60 s frame, so the input is seen as pressed
        /// once.
        /// </summary>
        static void Press(UnityEngine.InputSystem.InputAction button)
        {
            button.Press();
            Host.Step(1 / 60f);
            button.Release();
        }

        /// <summary>
        /// Presses A, then X a quarter second later, then runs 1.2 s more; W17 uses it to hit the
        /// rock and the floor under the player.
        /// </summary>
        static void Pound()
        {
            Press(InputControl.current.Main.AButton);
            Host.Run(.25f);
            Press(InputControl.current.Main.XButton);
            Host.Run(1.2f);
        }

        [Fact]
        public void W16_Gates()
        {
            Level level = Build();
            GridJail jail = Piece<GridJail>("GridJail", new Vector3(5, 0, 0));
            // A linear curve from 0 to 1; with isTimed and a 1 s timer the jail closes by itself
            // after opening.
            Set(jail, "moveCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Set(jail, "isTimed", true);
            Set(jail, "timer", 1f);
            jail.gameObject.SetActive(true);
            // collliderObj is used as it stands; the asserts expect this object off while the jail
            // is open.
            GameObject bars = Get<GameObject>(jail, "collliderObj");

            ControlPoint point = Piece<ControlPoint>("ControlPoint", Vector3.zero);
            point.boolToCheck = GameBools01.table;
            int[] yes = Count(point, "onTrueEvent"), no = Count(point, "onFalseEvent");
            point.gameObject.SetActive(true);
            Host.Run(.5f);

            // table is not yet saved, so the first Check fires onFalseEvent. After SaveBool the
            // second Check fires onTrueEvent, and the bit is in the save slot's gamebools_01.
            point.Check();
            Assert.Equal(1, no[0]);
            point.SaveBool();
            point.Check();
            Assert.Equal(1, yes[0]);
            Assert.True((SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).gamebools_01 & (uint)GameBools01.table) != 0);

            // Within 0.1 s the jail is open with its bars disabled. 2 s later the art is at y
            // -1.5, and 3 s after that the timer has closed it with the bars back and the art at
            // 0.
            jail.Open();
            Host.Run(.1f);
            Assert.True(jail.isOpen);
            Assert.False(bars.activeSelf);
            Host.Run(2f);
            Assert.Equal(-1.5f, jail.artObj.transform.localPosition.y, 2);
            Host.Run(3f);
            Assert.False(jail.isOpen);
            Assert.True(bars.activeSelf);
            Assert.Equal(0f, jail.artObj.transform.localPosition.y, 2);

            jail.Open();
            Host.Run(1f);
            // Loading the checkpoint in mid-opening puts the jail back closed, bars on, art
            // exactly at the origin.
            level.checkpoints.Load();
            Assert.False(jail.isOpen);
            Assert.True(bars.activeSelf);
            Assert.Equal(Vector3.zero, jail.artObj.transform.localPosition);

            // opened again while opening, it goes on opening
            jail.Open();
            Host.Run(.5f);
            // The second Open half a second in must not restart the move: 2.5 s after the first
            // Open the art is at -1.5, as in a single opening.
            jail.Open();
            Host.Run(2f);
            Assert.Equal(-1.5f, jail.artObj.transform.localPosition.y, 2);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void W17_Breakables()
        {
            Level level = Build();
            // The floor sits just under the origin on the ground layer, its 2 by 2 box under the
            // player; the rock at x 0.3 has a trigger box and 3 health.
            BreakableGround floor = Piece<BreakableGround>("BreakableGround", new Vector3(0, -.05f, 0), Level.GroundLayer);
            floor.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, .1f, 2);
            floor.gameObject.SetActive(true);
            int[] broken = Count(floor, "onDestroyEvent");
            DestructibleObject rock = Piece<DestructibleObject>("Rock", new Vector3(.3f, 0, 0));
            BoxCollider rockBox = rock.gameObject.AddComponent<BoxCollider>();
            rockBox.isTrigger = true;
            Set(rock, "health", 3);
            rock.gameObject.SetActive(true);
            int[] gone = Count(rock, "onDestroyEvent"), back = Count(rock, "onRestoreEvent");
            Host.Run(.5f);

            // After one enemy-kind hit, one mushroom-kind hit and two pounds, the rock's destroy
            // event has fired once while the floor holds.
            rock.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            rock.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Pound();
            Pound();
            Assert.Equal(1, gone[0]);
            Assert.Equal(0, broken[0]);
            // The third pound breaks the floor: its artObject is deactivated and onDestroyEvent
            // has fired once.
            Pound();
            Host.Run(1.2f);
            Transform art = Get<Transform>(floor, "artObject");
            Assert.False(art.gameObject.activeSelf);
            Assert.Equal(1, broken[0]);

            // Loading the checkpoint shows the floor's art again and fires the rock's restore
            // event once.
            level.checkpoints.Load();
            Assert.True(art.gameObject.activeSelf);
            Assert.Equal(1, back[0]);
            Assert.Empty(Host.errors);
        }

        static CircularBeam Beam(Vector3 at)
        {
            CircularBeam beam = Piece<CircularBeam>("CircularBeam", at);
            // The beam gets an Animator and a MeshRenderer wired as rend; autoPlay is off, so the
            // rings counted here come from the test's ShootRing calls.
            beam.gameObject.AddComponent<Animator>();
            Set(beam, "rend", beam.gameObject.AddComponent<MeshRenderer>());
            Set(beam, "autoPlay", false);
            beam.gameObject.SetActive(true);
            return beam;
        }

        [Fact]
        public void W18_CircularBeam()
        {
            Level level = Build();
            CircularBeam beam = Beam(new Vector3(3, 0, 0));
            Host.Run(.5f);
            // The beam stands 3 units from the player at the origin.
            int health = level.game.Health;

            // Two rings a second apart cost only one health 2.6 s after the first. By then the
            // line's first point lies between 3 and 4 from the origin, around the player's
            // distance.
            beam.ShootRing();
            Host.Run(1f);
            beam.ShootRing();
            Host.Run(1.6f);
            Assert.Equal(health - 1, level.game.Health);
            Assert.InRange(Get<LineRenderer>(beam, "line").GetPosition(0).magnitude, 3f, 4f);
            Host.Run(1.4f);
            Assert.Equal(health - 1, level.game.Health);
            // 1.4 s later health has not dropped again; a third ring costs one more point.
            beam.ShootRing();
            Host.Run(3f);
            Assert.Equal(health - 2, level.game.Health);

            // A mushroom-kind hit sets the material's _IsActive to 0, and a ring shot then does no
            // damage; 10 s later _IsActive is back to 1.
            beam.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.Equal(0f, beam.GetComponent<Renderer>().material.GetFloat("_IsActive"));
            beam.ShootRing();
            Host.Run(4f);
            Assert.Equal(health - 2, level.game.Health);
            Host.Run(6f);
            Assert.Equal(1f, beam.GetComponent<Renderer>().material.GetFloat("_IsActive"));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void W19_BarnBalls()
        {
            Level level = Build();
            BarnBalls barn = Piece<BarnBalls>("BarnBalls", new Vector3(0, 0, 1f));
            // The ball prefab is tagged Fruits, kinematic and grabbable; ballsAmount 2 shows as
            // "02" on the counter.
            GameObject ball = level.Prefab("Ball");
            ball.tag = "Fruits";
            ball.AddComponent<SphereCollider>().radius = .25f;
            ball.AddComponent<Rigidbody>().isKinematic = true;
            Level.Wire(ball.AddComponent<GrabbableObject>());
            Set(barn, "ballPrefab", ball);
            Set(barn, "ballsAmount", 2);
            Set(barn, "ballsCounter", Level.Child("Counter", barn.transform).AddComponent<UnityEngine.UI.Text>());
            barn.gameObject.SetActive(true);
            int grabs = 0, outs = 0;
            barn.onFirstBallGrab = () => grabs++;
            barn.onOutOfBalls = () => outs++;
            Host.Run(.5f);

            barn.StartGivingBalls();
            Host.Run(1.2f);
            Assert.Equal("02", Get<UnityEngine.UI.Text>(barn, "ballsCounter").text);
            for (int i = 0; i < 2; i++)
            {
                // Each round puts the player at the origin and steps toward the barn at z 1 before
                // pressing X to grab.
                level.player.transform.position = Vector3.zero;
                InputControl.current.Main.Move.Set(new Vector2(0, .3f));
                Host.Step(1 / 60f);
                Press(InputControl.current.Main.XButton);
                // The grab and throw handlers are invoked by SendMessage right after each X press;
                // TrowGrabbedObj is used as it stands.
                level.player.SendMessage("ParentGrabbedObj");
                Host.Run(.6f);
                // grabs stays 1 over both rounds, so onFirstBallGrab fires only for the first
                // ball; the invisible wall is up while a ball is held.
                Assert.Equal(1, grabs);
                Assert.True(Get<GameObject>(barn, "invisibleWall").activeSelf);
                Press(InputControl.current.Main.XButton);
                level.player.SendMessage("TrowGrabbedObj");
                InputControl.current.Main.Move.Set(Vector2.zero);
                Host.Run(2f);
            }
            // After both balls are thrown the counter reads "00", onOutOfBalls has fired once, the
            // wall is down and the fence is back at identity rotation.
            Assert.Equal("00", Get<UnityEngine.UI.Text>(barn, "ballsCounter").text);
            Assert.Equal(1, outs);
            Assert.False(Get<GameObject>(barn, "invisibleWall").activeSelf);
            Assert.Equal(Quaternion.identity, Get<GameObject>(barn, "fence").transform.localRotation);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void W20_CutsceneHooks()
        {
            Level level = Build();
            Game_CutsceneIntro intro = Piece<Game_CutsceneIntro>("CutsceneIntro", Vector3.zero);
            intro.gameObject.AddComponent<FMODUnity.StudioEventEmitter>().Event = "event:/Music/Intro";
            intro.gameObject.SetActive(true);
            bool done = false;
            intro.SetupCallback(() => done = true);
            // StartTheme, Finish and DisableGameObject are sent in turn: the callback runs, the
            // emitter's event is played and the object is disabled.
            intro.SendMessage("StartTheme");
            intro.SendMessage("Finish");
            intro.SendMessage("DisableGameObject");
            Assert.True(done);
            Assert.True(FMODUnity.RuntimeManager.WasPlayed("event:/Music/Intro"));
            Assert.False(intro.gameObject.activeSelf);

            FindBraceletMove bracelet = Piece<FindBraceletMove>("Bracelet", Vector3.zero);
            bracelet.gameObject.SetActive(true);
            int[] moved = Count(bracelet, "onFinishMoveEvent");
            Host.Run(.5f);
            // StartMove puts the player in staticState and sets the animator's bracelet bool;
            // FinishMove fires onFinishMoveEvent once and frees the player.
            bracelet.StartMove();
            Host.Run(.5f);
            Assert.Same(level.player.staticState, level.player.currentState);
            Assert.True(level.player.anim.GetBool("bracelet"));
            bracelet.SendMessage("FinishMove");
            Host.Run(.2f);
            Assert.Equal(1, moved[0]);
            Assert.NotSame(level.player.staticState, level.player.currentState);

            ButtonInteractTrigger button = Piece<ButtonInteractTrigger>("Button", new Vector3(4, 0, 0));
            BoxCollider area = button.gameObject.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(2, 2, 2);
            Set(button, "actionStart", ActionTag.toTalk);
            Set(button, "actionEnd", ActionTag.toDrop);
            CameraPoint shot = Level.Child("Shot", button.transform).AddComponent<CameraPoint>();
            Set(button, "cameraPoint", shot);
            button.gameObject.SetActive(true);
            // The player stands inside the button's 2 by 2 by 2 trigger at x 4. A switches the
            // camera to the shot and freezes the player; B undoes both.
            level.player.transform.position = new Vector3(4, 0, 0);
            Host.Run(.3f);
            Press(InputControl.current.Main.AButton);
            Host.Run(.3f);
            Assert.Equal(shot.myId, CameraSystemManager.activeId);
            Assert.Same(level.player.staticState, level.player.currentState);
            Press(InputControl.current.Main.BButton);
            Host.Run(.3f);
            Assert.NotEqual(shot.myId, CameraSystemManager.activeId);
            Assert.NotSame(level.player.staticState, level.player.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void GateAndBreakableRules()
        {
            // Before any control point is enabled, the save holds only the bracelet bit.
            Make<CheckpointManager>();
            GameData saved = new GameData();
            saved.gamebools_01 = (uint)GameBools01.bracelet;
            SaveLoad.Save(saved, Utils.ActiveSaveSlot());
            ControlPoint[] points = new ControlPoint[2];
            int[][] yes = new int[2][];
            for (int i = 0; i < 2; i++)
            {
                points[i] = Piece<ControlPoint>("ControlPoint", Vector3.zero);
                points[i].boolToCheck = i == 0 ? GameBools01.bracelet : GameBools01.table;
                // Enum.ToObject turns 1 into a value of the field's own enum type, read by
                // reflection. With it, each point checks as it is activated, as the counts right
                // after show: bracelet fires and table does not.
                Set(points[i], "checkWhen", Enum.ToObject(typeof(ControlPoint).GetField("checkWhen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, 1));
                yes[i] = Count(points[i], "onTrueEvent");
                points[i].gameObject.SetActive(true);
            }
            Assert.Equal(1, yes[0][0]);
            Assert.Equal(0, yes[1][0]);

            GridJail jail = Piece<GridJail>("GridJail", Vector3.zero);
            // With startOpened, after 0.2 s the jail is open, its bars off and its art exactly at
            // -1.5.
            Set(jail, "startOpened", true);
            jail.gameObject.SetActive(true);
            BreakableGround bare = Piece<BreakableGround>("BreakableGround", Vector3.zero);
            // Without an artObject, the breakable ground disables itself.
            Set(bare, "artObject", null);
            bare.gameObject.SetActive(true);
            DestructibleObject rock = Piece<DestructibleObject>("Rock", Vector3.zero);
            // With both receive flags off, Press and mushroom damage of 5 leave the rock whole;
            // only the one-argument ApplyDamage(1) destroys it.
            Set(rock, "receiveIPressable", false);
            Set(rock, "receiveIKillable", false);
            rock.gameObject.SetActive(true);
            int[] gone = Count(rock, "onDestroyEvent");
            Host.Run(.2f);

            Assert.True(jail.isOpen);
            Assert.False(Get<GameObject>(jail, "collliderObj").activeSelf);
            Assert.Equal(-1.5f, jail.artObj.transform.localPosition.y);
            Assert.False(bare.enabled);
            rock.Press(null);
            rock.ApplyDamage(5, Vector3.zero, ObjectKind.mushroom);
            Assert.Equal(0, gone[0]);
            rock.ApplyDamage(1);
            Assert.Equal(1, gone[0]);
            Assert.Empty(Host.errors);
        }
    }
}
