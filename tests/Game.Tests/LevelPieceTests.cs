/*
 * Exercises hazards, relays, revealers, intros, the final point, the healer and fruit colours in a
 * level 0 that the constructor builds at the origin on a 40 by 40 ground. Piece here takes a setup
 * callback that runs while the object is still inactive and then activates the object itself, so
 * the component starts with its private fields already set. Trigger adds a cubic trigger box, and
 * Shot places a camera point at (0, 3, -6), giving timed ones a 1 s timer. Each test moves the
 * player and the Host clock and checks health, game state, active camera, counters and events.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    // Hazards, relays, the arena revealer, the intros, the final point, the healer and the fruit colours
    public class LevelPieceTests : GameTest
    {
        /// <summary>
        /// Built fresh by the constructor for each test, since xUnit makes a new instance per test.
        /// </summary>
        readonly Level level;

        public LevelPieceTests()
        {
            level = Level.Build(0, Vector3.zero);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));
        }

        static T Piece<T>(string name, Vector3 at, System.Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            T c = go.AddComponent<T>();
            // setup runs between AddComponent and activation; a null setup is skipped.
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        static BoxCollider Trigger(GameObject go, float size)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * size;
            return box;
        }

        T Shot<T>(string name) where T : CameraPoint
        {
            // Timed points get a 1 s timer, which is how long E16's reveal shot holds the cutscene
            // state.
            return Piece<T>(name, new Vector3(0, 3, -6), p => { if (p is CameraPointTimed) Set(p, "timer", 1f); });
        }

        [Fact]
        public void E15_HazardsAndRelays()
        {
            int hp = level.game.Health, called = 0;
            // The spikes at z 4 use a 1.5 trigger and damageKind enemy; moving the player into
            // them costs exactly one health and fires callbackEvent once.
            DamageTrigger spikes = Piece<DamageTrigger>("Spikes", new Vector3(0, 0, 4), d => { Trigger(d.gameObject, 1.5f); d.damageKind = ObjectKind.enemy; });
            Get<UnityEvent>(spikes, "callbackEvent").AddListener(() => called++);
            Host.Run(.1f);
            level.player.transform.position = new Vector3(0, 0, 4);
            Host.Run(.1f);
            Assert.Equal(hp - 1, level.game.Health);
            Assert.Equal(1, called);

            GameObject main = new GameObject("Main"), hurt = new GameObject("Hurt");
            // main and hurt are set as the trap's colliders, with openedTime 1 s and closedTime 2
            // s.
            Trap01 trap = Piece<Trap01>("Trap", new Vector3(8, 0, 0), t =>
            {
                t.gameObject.AddComponent<Animator>();
                Set(t, "mainCollider", main); Set(t, "damageCollider", hurt);
                Set(t, "openedTime", 1f); Set(t, "closedTime", 2f);
            });
            Animator anim = trap.GetComponent<Animator>();
            Host.Step(.01f);
            Assert.Empty(Host.errors);
            // At start the damage collider is off; after about 1.1 s the trap has set its attack
            // bool.
            Assert.False(hurt.activeSelf);
            Host.Run(1.1f);
            Assert.True(anim.GetBool("attack"));
            // SetClosed turns on both the damage and the main collider.
            trap.SendMessage("SetClosed", 1);
            Assert.True(hurt.activeSelf && main.activeSelf);
            Host.Run(1.5f);   // shut closedTime (2 s), then open openedTime (1 s)
            Assert.False(anim.GetBool("release"));
            // release is set 2 s after closing, and attack 1 s after that: still false at 0.8 s,
            // true at 1 s.
            Host.Run(.5f);
            Assert.True(anim.GetBool("release"));
            anim.ResetTrigger("attack");
            Host.Run(.8f);
            Assert.False(anim.GetBool("attack"));
            Host.Run(.2f);
            Assert.True(anim.GetBool("attack"));
            // Without the cast, the literal 0 would convert to SendMessageOptions and pick the
            // SendMessage(string, SendMessageOptions) overload. Boxed, it reaches SetClosed as its
            // argument, and the damage collider turns off.
            trap.SendMessage("SetClosed", (object)0);
            Assert.False(hurt.activeSelf);

            DamageReceiverEvent receiver = Make<DamageReceiverEvent>("Barrel");
            int got = 0;
            receiver.onReceiveDamage.AddListener(() => got++);
            IKillableReceiver relay = Make<IKillableReceiver>("Relay");
            relay.LinkedIKillable = receiver.gameObject;
            relay.receiveDamageFrom = ObjectKind.counterAttack;
            int relayed = 0;
            relay.onReceiveDamage.AddListener(() => relayed++);
            // The relay takes counterAttack itself. A mushroom hit goes to the linked barrel (got
            // 1, relayed 0), and a counterAttack hit fires only the relay's own event (got 1,
            // relayed 1).
            relay.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.Equal((1, 0), (got, relayed));
            relay.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);
            Assert.Equal((1, 1), (got, relayed));

            CapsuleCollider cap = Make<CapsuleCollider>("Body");
            CapsuleColliderMover mover = cap.gameObject.AddComponent<CapsuleColliderMover>();
            Set(mover, "optionalHeight", .4f); Set(mover, "optionalCenter", new Vector3(0, .2f, 0)); Set(mover, "optionalDirection", 2);
            // The optional shape is not applied at once; after 0.15 s height, center y and
            // direction are 0.4, 0.2 and 2. SetOriginalCollider brings back 1, 0.5 and 1 after the
            // same delay.
            mover.SetOptionalCollider();
            Assert.NotEqual(.4f, cap.height);
            Host.Run(.15f);
            Assert.Equal((.4f, .2f, 2), (cap.height, cap.center.y, cap.direction));
            mover.SetOriginalCollider();
            Host.Run(.15f);
            Assert.Equal((1f, .5f, 1), (cap.height, cap.center.y, cap.direction));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E16_ArenaRevealAfterEnemiesDefeated()
        {
            CameraPointTimed shot = Shot<CameraPointTimed>("RevealShot");
            // The shot itself does not freeze the player, so the static state asserted below comes
            // from the revealer.
            Set(shot, "freezePlayer", false);
            int revealed = 0;
            OnDefeatEnemiesRevealer r = Piece<OnDefeatEnemiesRevealer>("Revealer", Vector3.zero, x =>
            {
                Set(x, "enemiesToDefeat", 3);
                Set(x, "cameraPoint", shot);
                Set(x, "sfx_solve", "event:/World/Solve");
            });
            Get<UnityEvent>(r, "OnDefeatAllEvent").AddListener(() => revealed++);
            Host.Run(.1f);
            // Two of three removals do nothing. The third fires OnDefeatAllEvent, enters the
            // cutscene state, freezes the player and activates the shot; a fourth is ignored.
            r.RemoveEnemy();
            r.RemoveEnemy();
            Assert.Equal(0, revealed);
            Assert.Equal(_GameState.play, level.game.state);
            r.RemoveEnemy();
            Assert.Equal(1, revealed);
            Assert.Equal(_GameState.cutscene, level.game.state);
            Assert.Same(level.player.staticState, level.player.currentState);
            Assert.Same(shot, level.cameraSystem.GetActiveCamera());
            r.RemoveEnemy();
            Assert.Equal(1, revealed);
            // The shot's 1 s timer runs out within 1.2 s, and the game is back in play.
            Host.Run(1.2f);
            Assert.Equal(_GameState.play, level.game.state);

            // with no camera shot to play, the player is not frozen
            OnDefeatEnemiesRevealer bare = Piece<OnDefeatEnemiesRevealer>("BareRevealer", Vector3.zero, x => Set(x, "enemiesToDefeat", 1));
            Host.Run(.1f);
            bare.RemoveEnemy();
            Host.Run(.5f);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E17_IntroOnceCutsceneEnemyIntroFinalPoint()
        {
            // The sleeper and the cutscene start inactive; GameIntro activates both and makes
            // start the active camera.
            GameObject sleeper = new GameObject("SleepingRaccoo");
            sleeper.AddComponent<Animator>();
            sleeper.SetActive(false);
            Game_CutsceneIntro cutscene = Piece<Game_CutsceneIntro>("Cutscene", Vector3.zero);
            cutscene.gameObject.SetActive(false);
            DialogueRoot talk = ScriptableObject.CreateInstance<DialogueRoot>();
            // With two sentences, two A presses end the dialogue: onDialogueEndEvent fires once,
            // the awake camera shows and the sleeper's awake bool is set.
            talk.sentences.Add(new DialogueRoot.Sentence { text = "intro_1", trigger = "StartZoom" });
            talk.sentences.Add(new DialogueRoot.Sentence { text = "intro_2", trigger = "" });
            CameraPoint start = Shot<CameraPoint>("Start"), end = Shot<CameraPoint>("End"), wake = Shot<CameraPoint>("Awake");
            int ended = 0;
            GameIntro intro = Piece<GameIntro>("GameIntro", Vector3.zero, g =>
            {
                Set(g, "cutsceneIntro", cutscene); Set(g, "sleepingPlayerPrefab", sleeper); Set(g, "dialogueRoot", talk);
                Set(g, "startCamera", start); Set(g, "endCamera", end); Set(g, "awakeCamera", wake);
                Get<UnityEvent>(g, "onDialogueEndEvent").AddListener(() => ended++);
            });
            Host.Run(.1f);
            Assert.True(sleeper.activeSelf && cutscene.gameObject.activeSelf);
            Assert.Same(start, level.cameraSystem.GetActiveCamera());
            cutscene.SendMessage("Finish");
            Host.Run(.1f);
            Assert.Same(end, level.cameraSystem.GetActiveCamera());
            for (int i = 0; i < 2; i++)
            {
                InputControl.current.Main.AButton.Press();
                Host.Run(.1f);
                InputControl.current.Main.AButton.Release();
                Host.Run(.1f);
            }
            Assert.Equal(1, ended);
            Assert.Same(wake, level.cameraSystem.GetActiveCamera());
            Assert.True(sleeper.GetComponent<Animator>().GetBool("awake"));
            // FinishIntro hides the sleeper and sets isIntroDone in the local game data.
            intro.FinishIntro();
            Assert.False(sleeper.activeSelf);
            Assert.NotEqual(0u, level.game.LocalGameData.gamebools_01 & (uint)GameBools01.isIntroDone);

            // the enemy's intro: the chess table drops, its save flag is kept, the collectable takes its place
            GameObject table = new GameObject("ChessTable"), prize = new GameObject("ChessCollectible");
            // The table starts parented to the boss with a kinematic body; ReleaseChess unparents
            // it and sets bit 64 in gamebools_01.
            table.AddComponent<Rigidbody>().isKinematic = true;
            prize.SetActive(false);
            int done = 0;
            IntroEnemy boss = Piece<IntroEnemy>("IntroEnemy", new Vector3(4, 0, 4), b =>
            {
                b.gameObject.AddComponent<Animator>();
                table.transform.SetParent(b.transform);
                Set(b, "chesstableToDrop", table); Set(b, "chesstableCollectible", prize); Set(b, "swapDelay", .5f);
                Level.Wire(b);
                Get<UnityEvent>(b, "onFinishIntroEvent").AddListener(() => done++);
            });
            Host.Step(.02f);
            boss.StartTalkingAnimation();
            boss.SendMessage("ReleaseChess");
            Assert.Null(table.transform.parent);
            Assert.NotEqual(0u, level.game.LocalGameData.gamebools_01 & 64u);
            // With swapDelay 0.5, after 0.6 s the collectable is shown, the table is hidden and
            // onFinishIntroEvent has fired once.
            Host.Run(.6f);
            Assert.True(prize.activeSelf && !table.activeSelf);
            Assert.Equal(1, done);

            // the final point finishes the level
            CameraPoint finalShot = Shot<CameraPoint>("FinalShot");
            Transform center = new GameObject("Center").transform;
            center.position = new Vector3(0, 0, 9);
            Piece<FinalPointLevel>("FinalPoint", new Vector3(0, 0, 8), f =>
            {
                Trigger(f.gameObject, 2f);
                Set(f, "cameraPoint", finalShot); Set(f, "centerPosition", center);
                Level.Wire(f);
            });
            // Standing in the final point's trigger, within 0.5 s the game is finished, the player
            // is in finishState and has been moved to within 0.1 of center.
            level.player.transform.position = new Vector3(0, 0, 8);
            Host.Run(.5f);
            Assert.Equal(_GameState.finished, level.game.state);
            Assert.Same(level.player.finishState, level.player.currentState);
            Assert.True(Vector3.Distance(level.player.transform.position, center.position) < .1f);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E18_HealerHoversAndFruitColours()
        {
            HealerMove healer = Piece<HealerMove>("Healer", new Vector3(2, 1, 2), h =>
            {
                // The healer starts 1 below its placed position, at y about 0, and rises along a
                // linear curve; after 1.5 s it is within 0.25 of (2, 1, 2) and still moving.
                Set(h, "startOffset", new Vector3(0, -1, 0));
                Set(h, "moveCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            });
            Host.Run(.1f);
            Assert.True(healer.transform.position.y < .5f);
            Vector3 seen = healer.transform.position;
            Host.Run(1.5f);
            Assert.InRange(Vector3.Distance(healer.transform.position, new Vector3(2, 1, 2)), 0f, .25f);
            Assert.NotEqual(seen, healer.transform.position);

            FruitColorSet colours = ScriptableObject.CreateInstance<FruitColorSet>();
            colours.colorSet = new System.Collections.Generic.List<ColorSet>
            {
                new ColorSet { name = "mushroom", kind = ObjectKind.mushroom, color = Color.red },
                new ColorSet { name = "crystal", kind = ObjectKind.crystalWhite | ObjectKind.crystalBlack, color = Color.green },
            };
            // crystalBlack alone finds the entry set to crystalWhite | crystalBlack, and enemy, in
            // no entry, gets white.
            Assert.Equal(Color.red, colours.GetFruitColor(ObjectKind.mushroom));
            Assert.Equal(Color.green, colours.GetFruitColor(ObjectKind.crystalBlack));
            Assert.Equal(Color.white, colours.GetFruitColor(ObjectKind.enemy));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void IntroSkippedRevealerRestoredTriggerKinds()
        {
            // isIntroDone is set before GameIntro wakes, so GameIntro leaves the sleeper and the
            // cutscene inactive, though both were active when made.
            level.game.LocalGameData.gamebools_01 |= (uint)GameBools01.isIntroDone;
            GameObject sleeper = new GameObject("SleepingRaccoo");
            Game_CutsceneIntro cutscene = Piece<Game_CutsceneIntro>("Cutscene", Vector3.zero);
            Piece<GameIntro>("GameIntro", Vector3.zero, g => { Set(g, "cutsceneIntro", cutscene); Set(g, "sleepingPlayerPrefab", sleeper); });

            int revealed = 0, restored = 0;
            OnDefeatEnemiesRevealer r = Piece<OnDefeatEnemiesRevealer>("Revealer", Vector3.zero, x => Set(x, "enemiesToDefeat", 2));
            Get<UnityEvent>(r, "OnDefeatAllEvent").AddListener(() => revealed++);
            Get<UnityEvent>(r, "OnRestoreEvent").AddListener(() => restored++);
            CheckpointObject flag = level.Checkpoint(new Vector3(0, 0, -4));

            int hp = level.game.Health;
            // These spikes use mushroom kind instead of enemy; at the end, standing in them must
            // leave health unchanged.
            Piece<DamageTrigger>("Spikes", new Vector3(0, 0, 4), d => { Trigger(d.gameObject, 1.5f); d.damageKind = ObjectKind.mushroom; });
            Host.Run(.1f);
            Assert.False(sleeper.activeSelf || cutscene.gameObject.activeSelf);

            // The checkpoint is saved before both enemies are removed. Loading it fires
            // OnRestoreEvent once and starts the count again at 2, so two more removals are needed
            // for the second reveal.
            level.checkpoints.Save(flag);
            r.RemoveEnemies(2);
            Assert.Equal(1, revealed);
            level.game.StaticPlayer = false;
            level.checkpoints.Load();
            Assert.Equal(1, restored);
            r.RemoveEnemy();
            Assert.Equal(1, revealed);
            r.RemoveEnemy();
            Assert.Equal(2, revealed);

            level.player.transform.position = new Vector3(0, 0, 4);         // a kind Raccoo doesn't take
            Host.Run(.1f);
            Assert.Equal(hp, level.game.Health);
            Assert.Empty(Host.errors);
        }
    }
}
