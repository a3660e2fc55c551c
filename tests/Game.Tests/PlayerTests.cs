/*
 * Drives a level built in code through stepped frames and scripted stick and button input, then
 * checks the player's state object, position, game counters and private fields read through Get.
 * Each test builds its own Level and runs Host for a settling period so the player reaches idle or
 * swim before any input. It then presses inputs, steps frames and sends by SendMessage the
 * animation events that clips would raise. The helpers at the end share these sequences: Grabbable
 * and Crate build objects, Carry, Throw, Pound and Jump script the inputs, and Strike delivers a
 * collision. Every test ends by requiring Host.errors to be empty, so anything collected there
 * fails the test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Raccoo's jobs P01–P08 on a level built as its scene would be, driven by the input stand-in and the frame loop.
    public class PlayerTests : GameTest
    {

        /// <summary>
        /// The upper box spans z -3..3 with its top at 0, and the lower one spans z 3..13 with its
        /// top at -3. Once the player crosses z 4 he has passed the upper edge and is over the
        /// lower ground, so the stick can be released there.
        /// </summary>
        [Fact]
        public void P01_RunFallLand()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(4, 1, 6));     // top at 0, ends at z = 3
            level.Ground(new Vector3(0, -3.5f, 8), new Vector3(4, 1, 10));   // lower ground, top at -3
            PlayerMaster p = level.player;
            // lands only has to reach 1 by the end, so any extra landing reported during the first
            // settle does no harm.
            int lands = 0;
            level.controller.OnLandCallback += h => lands++;
            // Half a second lets the player settle into idle before input, which the first entry
            // of seen depends on.
            Host.Run(.5f);
            Assert.Same(p.idleState, p.currentState);

            // Holds each distinct state in order of first appearance, so a state that lasts many
            // frames, such as running, is recorded once.
            var seen = new List<object>();
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            // The loop is capped at 240 frames, 4 s at 60 fps, so a player who never reaches z 4
            // ends it and fails the assertions rather than hanging.
            for (int i = 0; i < 240 && p.transform.position.z < 4f; i++) { Host.Step(1 / 60f); if (!seen.Contains(p.currentState)) seen.Add(p.currentState); }
            InputControl.current.Main.Move.Set(Vector2.zero);
            // Gives the fall of about 3 units and the landing time to finish before anything is
            // checked.
            Host.Run(1.5f);

            // GetRange throws if fewer than three states were seen, so a run that never left the
            // ground also fails here.
            Assert.Equal(new object[] { p.idleState, p.runningState, p.fallingState }, seen.GetRange(0, 3));
            Assert.Same(p.idleState, p.currentState);
            // He must stand within 0.1 of y -3, the top of the lower box.
            Assert.True(System.Math.Abs(p.transform.position.y + 3f) < .1f, p.transform.position.ToString());
            // With precision 2, Assert.Equal rounds both values to two decimals, so drift in x
            // below about 0.005 still passes.
            Assert.Equal(0f, p.transform.position.x, 2);       // along the camera's forward
            Assert.True(lands >= 1);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P02_JumpCutDoubleAndCallback()
        {
            Level level = Level.Build();
            BoxCollider ground = level.Ground(new Vector3(0, -.5f, 0), new Vector3(6, 1, 6));
            // The rolling platform sits on the ground box itself, so the landing after the first
            // jump reaches it, and objectsOver records that landing.
            var platform = ground.gameObject.AddComponent<PlatformRolling>();
            PlayerMaster p = level.player;
            Host.Run(.5f);

            // Both jumps start from rest. A is held for 40 frames in the first and released after
            // frame 2 in the second, and the cut jump must peak below 70% of the held one. The
            // second call starts wherever the first one's 150 frames left him.
            float held = Jump(p, 40), cut = Jump(p, 2);
            Assert.True(cut < held * .7f, cut + " vs " + held);
            Assert.Same(p.idleState, p.currentState);
            Assert.Contains(p.transform, Get<List<Transform>>(platform, "objectsOver"));   // landed: OnReceiveJump

            // The power-up goes through GameMaster rather than setting canDoubleJump directly, so
            // the assertion checks that path.
            level.game.UsePowerUp(new PowerUp { powerUpKind = PowerUpKind.doubleJump }, null, 0);
            Assert.True(p.canDoubleJump);
            // Jump(p, 20, 25) releases A at frame 20, presses it again at 25 and releases it at
            // 27. The combined rise must beat 130% of the 40-frame jump.
            float twice = Jump(p, 20, 25);
            Assert.True(twice > held * 1.3f, twice + " vs " + held);
            Assert.Empty(Host.errors);
        }


        [Fact]
        public void P03_GroundPoundComboPaysCoins()
        {
            // Raccoo starts 1.5 above the ground with the enemy at the origin below him.
            Level level = Level.Build(playerPosition: new Vector3(0, 1.5f, 0));
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(6, 1, 6));
            Enemy01 enemy = level.Enemy(Vector3.zero);
            // A health of 3 means three pounds are needed, one for each pass of the loop below.
            enemy.Health = 3;
            PlayerMaster p = level.player;
            Host.Run(.5f);
            // Coins are read after settling, so only the rewards from the pounds are counted.
            int coins = level.game.Coins;

            // A stays pressed through all three pounds; each Pound call works only the X button.
            InputControl.current.Main.AButton.Press();
            for (int i = 0; i < 3; i++)
                Pound(p);       // each pound on the enemy bounces Raccoo up for the next one
            InputControl.current.Main.AButton.Release();
            Host.Run(2.5f);                                             // he stands on the body until it vanishes (dieDelayTime)
            Assert.Same(p.idleState, p.currentState);
            // The three hits that take Health from 3 to 0 must add exactly 3 coins in total.
            Assert.Equal(coins + 3, level.game.Coins);
            // rewardScore is a private Text on the hit counter, read by field name through Get.
            Assert.Equal("+3", Get<UnityEngine.UI.Text>(level.hitCounter, "rewardScore").text);
            Assert.Equal(0, enemy.Health);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P04_GrabCarryThrow()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(6, 1, 10));
            PlayerMaster p = level.player;
            // The crate sits 0.7 in front of the player, within reach for a grab.
            GrabbableObject crate = Crate(new Vector3(0, .25f, .7f));
            Host.Run(.5f);

            // One X press facing the crate has to enter grabIdleState before any animation event
            // is sent.
            Tap(InputControl.current.Main.XButton);
            Assert.Same(p.grabIdleState, p.currentState);
            p.SendMessage("ParentGrabbedObj");                          // the lift clip's event
            Assert.Same(Get<Transform>(p, "grabAnchor"), crate.transform.parent);
            // 1.2 s lets the lift end, so the next X press throws instead of grabbing again.
            Host.Run(1.2f);

            // The stick is pushed forward and one frame stepped before X, so the throw has forward
            // input; the velocity check on z depends on this.
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            Host.Step(1 / 60f);
            Tap(InputControl.current.Main.XButton);
            Assert.Same(p.throwingState, p.currentState);
            // SendMessage calls a method by exact name, so this string must stay as the receiver
            // spells it.
            p.SendMessage("TrowGrabbedObj");                            // the throw clip's event
            InputControl.current.Main.Move.Set(Vector2.zero);
            Assert.Same(p.idleState, p.currentState);
            Assert.Null(crate.transform.parent);
            // More than 5 units per second along z shows a forward throw rather than a drop.
            Assert.True(crate.GetComponent<Rigidbody>().velocity.z > 5f);
            // Once thrown, the crate must be grabbable again.
            Assert.True(crate.IsAvailable());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P05_ThrownGrabbableBreaksOnEnemyAndComesBack()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            // The enemy stands at z 4, on the forward line of the throw.
            Enemy01 enemy = level.Enemy(new Vector3(0, 0, 4));
            // breaks: true sets canDestroyOnCollision, so a hard hit destroys the mushroom instead
            // of bouncing it.
            GrabbableObject mushroom = Crate(new Vector3(0, .25f, .7f), breaks: true);
            Vector3 start = mushroom.transform.position;
            Host.Run(.5f);

            Tap(InputControl.current.Main.XButton);
            level.player.SendMessage("ParentGrabbedObj");
            Host.Run(1.2f);
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            Host.Step(1 / 60f);
            Tap(InputControl.current.Main.XButton);
            level.player.SendMessage("TrowGrabbedObj");
            InputControl.current.Main.Move.Set(Vector2.zero);
            // 0.2 s of flight, then the hit is delivered by hand.
            Host.Run(.2f);

            // it strikes the enemy hard, as the engine reports it
            Collider body = enemy.GetComponent<Collider>();
            // The contact is placed at the mushroom's current position with normal Vector3.back,
            // facing the thrower, and it carries the Rigidbody's live velocity.
            // DontRequireReceiver keeps SendMessage silent if no component handles
            // OnCollisionEnter.
            Vector3 hit = mushroom.transform.position;
            mushroom.SendMessage("OnCollisionEnter", new Collision(body, mushroom.GetComponent<Rigidbody>().velocity,
                new ContactPoint(hit, Vector3.back, body, mushroom.GetComponent<Collider>())), SendMessageOptions.DontRequireReceiver);
            Assert.Equal(0, enemy.Health);                              // a mushroom hurts a Tatu
            // When broken, the mushroom turns kinematic and plays its particles until it comes
            // back.
            Assert.True(mushroom.GetComponent<Rigidbody>().isKinematic);
            Assert.True(Get<ParticleSystem>(mushroom, "fxParticle").isPlaying);

            Host.Run(2.2f);                                             // rebornTime
            // It must return to exactly the position captured before the first frame.
            Assert.Equal(start, mushroom.transform.position);
            Assert.True(mushroom.IsAvailable());

            // a time bomb that blows up in the hands is no longer held
            mushroom.gameObject.SetActive(false);
            var bomb = Grabbable<GrabbableTimeBomb>(start, ObjectKind.mushroom);
            // isTimed is set, so the timer runs once the bomb is held.
            Set(bomb, "isTimed", true);
            Host.Run(.5f);
            Carry(level.player);
            // Carry has already used 1.2 s. Three more seconds must see the explosion, shown by
            // the particles, and leave grab false.
            Host.Run(3f);
            Assert.True(Get<ParticleSystem>(bomb, "fxParticle").isPlaying);
            Assert.False(Get<bool>(bomb, "grab"));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P06_SwimDiveDrown()
        {
            // Water centred at 0 with height 3 spans y -1.5..1.5. The floor's top is at -3, so
            // starting at y 0.5 puts him in the water and off the ground.
            Level level = Level.Build(playerPosition: new Vector3(0, .5f, 0));
            level.Ground(new Vector3(0, -3.5f, 0), new Vector3(10, 1, 10));
            level.Water(Vector3.zero, new Vector3(10, 3, 10));
            PlayerMaster p = level.player;
            Host.Run(1.5f);
            Assert.Same(p.swimState, p.currentState);
            Assert.Equal(5, level.game.Breath);                         // a new save's breath

            // X is pressed here and never released, so he keeps sinking until he drowns.
            InputControl.current.Main.XButton.Press();                  // dive, and keep sinking
            Host.Run(2f);
            Assert.Same(p.diveState, p.currentState);
            // breath is a private float on the breath bar. The 2.5..3.5 window leaves slack for
            // frame timing after two seconds under.
            Assert.InRange(Get<float>(level.breathBar, "breath"), 2.5f, 3.5f);
            // After 3.5 s more, 5.5 s under in all, he must be dead and the game in gameover.
            Host.Run(3.5f);
            Assert.Same(p.deadState, p.currentState);
            Assert.Equal(_GameState.gameover, level.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P07_DamageIFramesDeadZoneRevive()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(4, 1, 6));
            // The dead zone spans y -7..-5 and z 3..13, below the far edge of the ground at z 3.
            level.DeadZone(new Vector3(0, -6, 8), new Vector3(10, 2, 10));
            CheckpointObject checkpoint = level.Checkpoint(Vector3.zero);
            PlayerMaster p = level.player;
            Host.Run(.5f);
            // 60 coins are enough to pay the revive and leave 10 afterwards.
            level.game.AddCoins(60);
            int health = level.game.Health;

            p.ApplyDamage(1, Vector3.back, ObjectKind.mushroom);        // a kind it doesn't take
            Assert.Same(p.idleState, p.currentState);
            p.ApplyDamage(1, Vector3.back, ObjectKind.enemy);
            // An enemy hit switches to damageState at once, without a frame stepped.
            Assert.Same(p.damageState, p.currentState);
            Host.Run(.5f);
            p.ApplyDamage(1, Vector3.back, ObjectKind.enemy);           // within the i-frames
            // Two enemy hits landed but only one unit of health is lost, because the second came
            // inside the invulnerable window.
            Assert.Equal(health - 1, level.game.Health);
            Host.Run(.5f);
            Assert.Same(p.idleState, p.currentState);

            InputControl.current.Main.Move.Set(new Vector2(0, 1));      // run off the edge into the dead zone
            // Steps frames until death, up to 400 of them, about 6.7 s.
            for (int i = 0; i < 400 && p.currentState != p.deadState; i++) Host.Step(1 / 60f);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Assert.Same(p.deadState, p.currentState);
            Assert.Equal(_GameState.gameover, level.game.state);
            Host.Run(8f);                                               // game over, revive paid, back at the checkpoint
            Assert.Same(p.idleState, p.currentState);
            // He must be back within 0.5 of the checkpoint's spawnPosition.
            Assert.True(Vector3.Distance(checkpoint.spawnPosition.position, p.transform.position) < .5f, p.transform.position.ToString());
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Equal(10, level.game.Coins);                         // the revive costs 50

            p.ApplyDamage(1, Vector3.back, ObjectKind.enemy);           // hit just as a cutscene holds him
            // StaticPlayer is set in the same frame as the damage. After 0.6 s the hold must have
            // taken over from damageState.
            level.game.StaticPlayer = true;
            Host.Run(.6f);
            Assert.Same(p.staticState, p.currentState);

            p.gameObject.SetActive(false);                              // hidden, then gone with its scene
            UnityEngine.Object.Destroy(p.gameObject);
            // Unity defers Object.Destroy to the end of the frame, so one Step is needed before
            // the subscription check.
            Host.Step(1 / 60f);
            // OnReload_Durable is null when nothing subscribes, so ?. and ?? fall back to an empty
            // array. The cast to object makes == a reference comparison, which still matches a
            // destroyed player that Unity's overloaded == would treat as null.
            Assert.DoesNotContain(Get<System.Delegate>(level.checkpoints, "OnReload_Durable")?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == (object)p);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P08_CutscenePoses()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            GameMaster game = level.game;
            PlayerMaster p = level.player;
            Host.Run(.5f);

            // Each GameMaster flag is set and cleared in turn. The player's state and the game
            // state are checked with no frame stepped, so each switch must happen during the
            // assignment itself.
            game.StaticPlayer = true;
            Assert.Same(p.staticState, p.currentState);
            Assert.Equal(_GameState.cutscene, game.state);
            game.StaticPlayer = false;
            Assert.Same(p.idleState, p.currentState);
            Assert.Equal(_GameState.play, game.state);

            // A prize point of (2,1,1) over ground whose top is 0 must put him at (2,0,1). The
            // first argument, 1, matches the miniature child index checked below.
            p.PreparePrizeMove(1, new Vector3(2, 1, 1));               // the page's miniature, prize point on the ground below
            game.PrizingPlayer = true;
            Host.Run(.6f);
            Assert.Same(p.prizeState, p.currentState);
            Assert.Equal(new Vector3(2, 0, 1), p.transform.position);
            // The holder and its child at index 1 must both be active while prizing.
            Assert.True(p.miniaturesHolder.activeSelf && p.miniaturesHolder.transform.GetChild(1).gameObject.activeSelf);
            game.PrizingPlayer = false;
            Assert.Same(p.idleState, p.currentState);
            // Clearing PrizingPlayer hides the holder again.
            Assert.False(p.miniaturesHolder.activeSelf);

            game.HidePlayer = true;
            Assert.Same(p.staticState, p.currentState);
            // HidePlayer both holds the player and hides playerVisibleArt, and clearing it must
            // restore both.
            Assert.False(p.playerVisibleArt.activeSelf);
            game.HidePlayer = false;
            Assert.True(p.playerVisibleArt.activeSelf);
            Assert.Same(p.idleState, p.currentState);

            game.SecondaryPlayer = true;
            Assert.Same(p.staticState, p.currentState);
            Assert.Equal(_GameState.secPlayer, game.state);
            game.SecondaryPlayer = false;
            Assert.Same(p.idleState, p.currentState);
            Assert.Equal(_GameState.play, game.state);

            // FinishLevel switches the player and the game together. The extra second only has to
            // pass with no errors collected.
            game.FinishLevel();
            Assert.Same(p.finishState, p.currentState);
            Assert.Equal(_GameState.finished, game.state);
            Host.Run(1f);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void PoundOverDeepWaterDivesAndBounceLayerBounces()
        {
            // He starts at y 3, above the bouncy box whose top is at 2.
            Level level = Level.Build(playerPosition: new Vector3(0, 3f, 0));
            level.Ground(new Vector3(0, -3.5f, 0), new Vector3(10, 1, 10));
            level.Water(new Vector3(0, 0, 0), new Vector3(10, 3, 4));   // water for z in -2..2
            level.Ground(new Vector3(0, 1.5f, 0), new Vector3(2, 1, 2), Level.BounceLayer);  // a bouncy box above it, top at 2
            PlayerMaster p = level.player;
            bool rose = false;
            // rose is set if any single frame ends more than 0.001 above where it began. A plain
            // fall never sets it, so only an upward push from the bounce layer can.
            for (int i = 0; i < 60; i++) { float y = p.transform.position.y; Host.Step(1 / 60f); rose |= p.transform.position.y > y + .001f; }
            Assert.True(rose);                                          // landing on the bounce layer pushes up again

            // x 3 lies outside the bouncy box's x -1..1 but inside the water's x -5..5, so the
            // fall is over the water alone.
            p.transform.position = new Vector3(3, 4f, 0);               // in the air above the deep water
            Host.Run(.2f);
            Assert.Same(p.fallingState, p.currentState);
            // X pressed in the air over deep water must choose jumpDiveState.
            Tap(InputControl.current.Main.XButton);
            Assert.Same(p.jumpDiveState, p.currentState);               // not a ground pound
            // After one second he must have reached diveState in the water.
            Host.Run(1f);
            Assert.Same(p.diveState, p.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ThrowAtBalanceStartsItsShotAndPlacesTheFruit()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            PlayerMaster p = level.player;
            var fruit = Grabbable<GrabbableObject>(new Vector3(0, .25f, .7f), ObjectKind.mushroom);
            // The balance sits at x 0.8. Its 1 by 1.6 by 1 trigger covers x 0.3..1.3 and reaches
            // the fruit's spot.
            BalanceMechanism balance = Make<BalanceMechanism>("Balance", new Vector3(.8f, 0, 0));
            var box = balance.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(1, 1.6f, 1);
            balance.interactWith = ObjectKind.mushroom;
            // The private meshRenderer and cameraView fields are filled before Level.Wire runs.
            Set(balance, "meshRenderer", balance.gameObject.AddComponent<MeshRenderer>());
            Set(balance, "cameraView", Make<CameraPoint>("BalanceShot", new Vector3(0, 3, -4)));
            Level.Wire(balance);
            bool on = false;
            // on records whether onInteractEvent fired.
            Get<UnityEngine.Events.UnityEvent>(balance, "onInteractEvent").AddListener(() => on = true);
            Host.Run(.5f);

            Carry(p);
            // hand: false leaves TrowGrabbedObj unsent, because at the balance the throw must
            // start its camera shot and end in placing the fruit, not in releasing it.
            Throw(p, hand: false);
            Assert.Same(p.throwingState, p.currentState);
            // The balance's own camera point must be active as soon as the throw begins.
            Assert.Equal(Get<CameraPoint>(balance, "cameraView").myId, CameraSystemManager.activeId);
            p.SendMessage("MechInteract");                              // the place clip's event
            Assert.Same(p.staticState, p.currentState);
            Host.Run(.2f);
            Assert.True(on);
            // After 0.2 s the listener has run and the fruit is listed among objectsAbove.
            Assert.Contains(fruit.gameObject, balance.objectsAbove);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void DropIntoCaldronCooksTheFruitThenFreesRaccoo()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            PlayerMaster p = level.player;
            var fruit = Grabbable<GrabbableObject>(new Vector3(0, .25f, .7f), ObjectKind.mushroom);
            MagicCaldron caldron = Make<MagicCaldron>("Caldron", new Vector3(.8f, 0, 0));
            var box = caldron.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(1, 1.6f, 1);
            caldron.gameObject.AddComponent<Animator>();
            // The chained assignment gives both interactWith and activateWith the mushroom kind.
            caldron.interactWith = caldron.activateWith = ObjectKind.mushroom;
            var colors = ScriptableObject.CreateInstance<FruitColorSet>();
            // A single colour entry for the mushroom kind gives the cooked fruit a colour to look
            // up.
            colors.colorSet = new List<ColorSet> { new ColorSet { kind = ObjectKind.mushroom, color = Color.red } };
            Set(caldron, "colorSet", colors);
            Set(caldron, "circleSmoke", Level.Child("Smoke", caldron.transform).AddComponent<MeshRenderer>().gameObject);
            Set(caldron, "cameraInteract", Make<CameraPoint>("CaldronShot", new Vector3(0, 3, -4)));
            Set(caldron, "cameraZoom", Make<CameraPoint>("CaldronZoom", new Vector3(0, 2, -2)));
            Level.Wire(caldron);
            Host.Run(.5f);

            Carry(p);
            Tap(InputControl.current.Main.XButton);                     // stick released: drop
            // Dropping into the caldron must start the cutscene and the interact shot right away.
            Assert.Equal(_GameState.cutscene, level.game.state);
            Assert.Equal(Get<CameraPoint>(caldron, "cameraInteract").myId, CameraSystemManager.activeId);
            p.SendMessage("MechInteract");
            Host.Run(.2f);
            Assert.False(fruit.gameObject.activeSelf);                  // in the pot
            // fruitsCooked is compared as a uint; after one mushroom is cooked it must equal that
            // kind's value.
            Assert.Equal((uint)ObjectKind.mushroom, level.game.LocalGameData.fruitsCooked);
            // 1.2 s more frees Raccoo into idle and leaves the zoom camera active.
            Host.Run(1.2f);
            Assert.Same(p.idleState, p.currentState);
            Assert.Equal(Get<CameraPoint>(caldron, "cameraZoom").myId, CameraSystemManager.activeId);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void GrabbedTimeBombExplodesOnItsTimer()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            // The bomb will sit at z 0.7, so near is 0.8 away from it and far is 4.3 away.
            Enemy01 near = level.Enemy(new Vector3(0, 0, 1.5f)), far = level.Enemy(new Vector3(0, 0, 5));
            var bomb = Grabbable<GrabbableTimeBomb>(new Vector3(0, .25f, .7f), ObjectKind.mushroom);
            Set(bomb, "isTimed", true);
            Host.Run(.5f);

            Carry(level.player);                                        // the timer starts in the hands
            // The near enemy is still at 1 health right after the lift, before the timer has run.
            Assert.Equal(1, near.Health);
            Host.Run(3f);
            Assert.Equal(0, near.Health);
            // Only the near enemy is hurt; far keeps its health.
            Assert.Equal(1, far.Health);
            Assert.True(Get<ParticleSystem>(bomb, "fxParticle").isPlaying);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void BraceletCrystalBreaksIntoAClone()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(10, 1, 10));
            RaccooCloneMaster white = level.Clone(false);
            // |= sets only the bracelet bit and keeps any other flags already stored in
            // gamebools_01.
            level.game.LocalGameData.gamebools_01 |= (uint)GameBools01.bracelet;
            var crystal = Grabbable<GrabbableCrystal>(new Vector3(0, .25f, .7f), ObjectKind.crystalWhite);
            Set(crystal, "canDestroyOnCollision", true);
            Set(crystal, "value", 4f);
            Host.Run(.5f);

            Carry(level.player);
            // While the crystal is carried, its activateObject must show.
            Assert.True(Get<GameObject>(crystal, "activateObject").activeSelf);
            Throw(level.player);
            Host.Run(.2f);
            Vector3 at = crystal.transform.position;
            // The clone stays in its inactive state until the crystal breaks.
            Assert.Same(Get<object>(white, "inactiveState"), white.currentState);
            Assert.True(at.z > 1.5f);                                   // away from where the clone waits
            // A hit straight down at 8 units per second against the first ground box breaks the
            // crystal where it lies.
            Strike(crystal, level.grounds[0], Vector3.down * 8);
            Host.Run(1.2f);
            Assert.Same(Get<object>(white, "idleState"), white.currentState);
            // The clone must appear within 1 unit of where the crystal broke.
            Assert.True(Vector3.Distance(at, white.transform.position) < 1f, white.transform.position.ToString());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void PoundedTruffleDrawsEnemies()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(20, 1, 20));
            PlayerMaster p = level.player;
            Enemy01 enemy = level.Enemy(new Vector3(0, 0, 7));
            var truffle = Grabbable<GrabbableTruffle>(new Vector3(0, .15f, .7f), ObjectKind.mushroom);
            Host.Run(.5f);

            Carry(p);                                                   // harvested
            // X with the stick at rest drops the truffle, and DropGrabbedObj then releases it.
            Tap(InputControl.current.Main.XButton);
            p.SendMessage("DropGrabbedObj");                            // the drop clip's event
            Assert.Same(p.idleState, p.currentState);
            Host.Run(1f);
            // The truffle and the player are placed by hand: the truffle at z 3, the player 3 up
            // and half a unit before it.
            truffle.transform.position = new Vector3(0, .15f, 3);        // where it falls
            p.transform.position = new Vector3(0, 3f, 2.5f);
            Host.Run(.2f);
            // X pressed in the air after 0.2 s makes a ground pound beside the truffle.
            Tap(InputControl.current.Main.XButton);                     // ground pound beside it
            Host.Run(4f);                                               // surprised, then it goes to eat
            Assert.Same(Get<object>(enemy, "attractedState"), enemy.currentState);
            // The enemy starts 4 units from the truffle at z 3 and must end within 1.2 of it.
            Assert.True(Vector3.Distance(enemy.transform.position, truffle.transform.position) < 1.2f, enemy.transform.position.ToString());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SwimOutOfTheWaterJumps()
        {
            Level level = Level.Build(playerPosition: new Vector3(0, .5f, 0));
            level.Ground(new Vector3(0, -3.5f, 0), new Vector3(10, 1, 20));
            // The water covers z -2..2, while the floor runs from z -10 to 10 with its top at -3.
            level.Water(Vector3.zero, new Vector3(10, 3, 4));           // water for z in -2..2
            PlayerMaster p = level.player;
            Host.Run(1.5f);                                             // in, afloat
            Assert.Same(p.swimState, p.currentState);

            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            // Steps until he leaves swimState, up to 300 frames, 5 s.
            for (int i = 0; i < 300 && p.currentState == p.swimState; i++) Host.Step(1 / 60f);
            Assert.Same(p.jumpingState, p.currentState);
            // He must be jumping near the water's edge at z 2, anywhere from z 1.5 to 3.
            Assert.InRange(p.transform.position.z, 1.5f, 3f);
            Assert.Empty(Host.errors);
        }

        // A grabbable as the scene holds it: tagged Fruits, collider, Rigidbody (no gravity: the stand-in's bodies would
        // sink through the ground), context button, its particle prefabs, the rest wired
        static T Grabbable<T>(Vector3 position, ObjectKind kind) where T : MonoBehaviour
        {
            // The Rigidbody is made first, tagged Fruits, and every other component is added to
            // its object.
            Rigidbody rb = Make<Rigidbody>(typeof(T).Name, position, "Fruits");
            rb.useGravity = false;
            // The 0.3 box collider is what the grab and throw code find.
            rb.gameObject.AddComponent<BoxCollider>().size = Vector3.one * .3f;
            rb.gameObject.AddComponent<ShowContextButton>();
            T g = rb.gameObject.AddComponent<T>();
            Set(g, "kind", kind);
            // A GrabbableTruffle gets both fxParticlePrefab and fxDestroyParticlePrefab; every
            // other type gets only fxParticlePrefab. Each is a child object holding a
            // ParticleSystem.
            foreach (string fx in g is GrabbableTruffle ? new[] { "fxParticlePrefab", "fxDestroyParticlePrefab" } : new[] { "fxParticlePrefab" })
                Set(g, fx, Level.Child(fx, g.transform).AddComponent<ParticleSystem>().gameObject);
            // Wire runs after every field has been set.
            Level.Wire(g);
            return g;
        }

        // X facing a grabbable, the lift clip's event, carried until the lift ends
        static void Carry(PlayerMaster p)
        {
            // This is the grab sequence from P04: X, the lift event, then 1.2 s.
            Tap(InputControl.current.Main.XButton);
            p.SendMessage("ParentGrabbedObj");
            Host.Run(1.2f);
        }

        // X with the stick held forward; hand: the throw clip's event
        static void Throw(PlayerMaster p, bool hand = true)
        {
            // One frame with the stick forward before X aims the throw along z. The stick is
            // zeroed afterwards so later frames carry no input.
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            Host.Step(1 / 60f);
            Tap(InputControl.current.Main.XButton);
            if (hand) p.SendMessage("TrowGrabbedObj");
            InputControl.current.Main.Move.Set(Vector2.zero);
        }

        // The engine's report of a hard hit against other
        static void Strike(Component thing, Collider other, Vector3 velocity)
        {
            // The contact lies at the thing's own position with normal Vector3.up, and it lists
            // the thing's collider before other's. DontRequireReceiver keeps the call silent when
            // nothing handles it.
            thing.SendMessage("OnCollisionEnter", new Collision(other, velocity, new ContactPoint(thing.transform.position, Vector3.up,
                thing.GetComponent<Collider>(), other)), SendMessageOptions.DontRequireReceiver);
        }

        // A grabbable mushroom as the scene holds it: collider, Rigidbody (no gravity: the stand-in's bodies would sink through the ground)
        GrabbableObject Crate(Vector3 position, bool breaks = false)
        {
            // Unlike Grabbable, the object here carries only the collider and Rigidbody added
            // below, with no tag or context button.
            GrabbableObject g = Make<GrabbableObject>("Mushroom", position);
            g.gameObject.AddComponent<BoxCollider>().size = Vector3.one * .5f;
            g.gameObject.AddComponent<Rigidbody>().useGravity = false;
            g.artObject = Level.Child("MushroomArt", g.transform);
            g.kind = ObjectKind.mushroom;
            Set(g, "canDestroyOnCollision", breaks);
            Set(g, "fxParticlePrefab", Level.Child("FX_MushroomBreak", g.transform).AddComponent<ParticleSystem>().gameObject);
            // The cast makes the stored value a LayerMask rather than an int.
            Set(g, "playerLayer", (LayerMask)Level.PlayerMask);
            return g;
        }

        // X at the top of a jump: a ground pound down to what is below
        static void Pound(PlayerMaster p)
        {
            // The first Step starts the climb from the previous landing or bounce before the wait.
            Host.Step(1 / 60f);
            // Waits while p.sc.accel_gravity.y stays positive, capped at 60 frames so the X press
            // still happens if it never turns.
            for (int i = 0; i < 60 && p.sc.accel_gravity.y > 0; i++) Host.Step(1 / 60f);
            InputControl.current.Main.XButton.Press();
            Host.Step(1 / 60f);
            // A single frame with X down must already give grounPoundState.
            Assert.Same(p.grounPoundState, p.currentState);
            InputControl.current.Main.XButton.Release();
            // Steps until the pound ends, up to 120 frames, 2 s.
            for (int i = 0; i < 120 && p.currentState == p.grounPoundState; i++) Host.Step(1 / 60f);
        }

        // A held for holdFrames (A pressed again at frame again, if any); the highest point reached above the start
        static float Jump(PlayerMaster p, int holdFrames, int again = -1)
        {
            var a = InputControl.current.Main.AButton;
            // top starts at y0, so the returned height is never negative.
            float y0 = p.transform.position.y, top = y0;
            a.Press();
            for (int i = 0; i < 150; i++)
            {
                Host.Step(1 / 60f);
                // With again at its default of -1, i never equals again and again > 0 is false, so
                // only this release applies.
                if (i == holdFrames) a.Release();
                if (i == again) a.Press();
                // The second press lasts two frames: with again 25, press at 25, release at 27.
                if (again > 0 && i == again + 2) a.Release();
                top = Mathf.Max(top, p.transform.position.y);
            }
            return top - y0;
        }
    }
}
