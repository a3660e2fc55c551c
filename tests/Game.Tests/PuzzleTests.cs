/*
 * Tests the level puzzle components by building each from bare GameObjects and trigger colliders,
 * then moving the player, tagged bodies or fruit into and out of their volumes and counting the
 * UnityEvents they fire. Most helpers follow one pattern: create the object inactive, add
 * colliders and the component, fill its fields, and activate it last so it is enabled with
 * everything set. Count returns a one-element array that a listener increments, so a test reads
 * the latest count after running the host. Some tests also save and load checkpoints to check what
 * puzzle state survives a reload.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    // Level puzzles: QBert floors, fruit pads, balance plate, cauldron, run laps, chain, solar pad.
    public class PuzzleTests : GameTest
    {
        static Level Build()
        {
            // A 40 by 40 ground slab with its top face at y = 0 for level 0.
            Level level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));
            return level;
        }

        // Counts how often an event of the component fired.
        static int[] Count(Component c, string field)
        {
            // An int would be copied out of Count, so a one-element array is returned instead; the
            // listener and the caller share it, and n[0] always shows the current count.
            int[] n = new int[1];
            Get<UnityEvent>(c, field).AddListener(() => n[0]++);
            return n;
        }

        static void Teleport(Level level, Vector3 at)
        {
            // Moves the player and runs 0.3 s so trigger enters and exits are processed before the
            // next check.
            level.player.transform.position = at;
            Host.Run(.3f);
        }

        static T Floor<T>(Transform master, Vector3 at) where T : MonoBehaviour
        {
            // The floor component sits on the root under the master, and a child named Trigger
            // carries the trigger box.
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(master, false);
            go.transform.position = at;
            T floor = go.AddComponent<T>();
            Level.Wire(floor);
            floor.gameObject.AddComponent<MeshRenderer>();
            // Only the timed floor is handed its renderer through the rend field.
            if (floor is QBertFloorTimed) Set(floor, "rend", go.GetComponent<MeshRenderer>());
            GameObject pad = Level.Child("Trigger", go.transform);
            BoxCollider box = pad.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(1.5f, 1, 1.5f);
            // A 1.5 by 1 by 1.5 box centred half a unit up, so it spans y = 0 to 1 above the tile.
            box.center = new Vector3(0, .5f, 0);
            pad.AddComponent<ChildTrigger>();
            go.SetActive(true);
            return floor;
        }

        static QBertMaster QBert(out QBertFloor a, out QBertFloorTimed b)
        {
            GameObject go = new GameObject("QBert");
            // The master stays inactive while a floor at x = 4 and a timed floor at x = 8 are
            // created under it, so it is enabled with both children already present.
            go.SetActive(false);
            QBertMaster master = go.AddComponent<QBertMaster>();
            a = Floor<QBertFloor>(go.transform, new Vector3(4, 0, 0));
            b = Floor<QBertFloorTimed>(go.transform, new Vector3(8, 0, 0));
            go.SetActive(true);
            return master;
        }

        [Fact]
        public void W11_QBertFloorPuzzle()
        {
            Level level = Build();
            level.Checkpoint(Vector3.zero);
            QBertMaster master = QBert(out QBertFloor a, out QBertFloorTimed b);
            int[] one = Count(master, "onOneStateEvent"), finish = Count(master, "onFinishEvent"), zero = Count(master, "onZeroStateEvent");
            Host.Run(.5f);
            // After half a second the checkpoint at the origin is the last checkpoint, so later
            // Load calls return to it.
            Assert.Same(level.checkpointObjects[0], level.checkpoints.lastCheckpoint);

            // a body tagged PlayerCollider crosses the floor; Raccoo can toggle it after that
            Rigidbody body = Make<Rigidbody>("Body", new Vector3(4, 0, 0), "PlayerCollider");
            body.isKinematic = true;
            body.gameObject.AddComponent<SphereCollider>().radius = .3f;
            Host.Run(.3f);
            Assert.True(a.GetState());
            body.transform.position = new Vector3(-10, 0, 0);
            level.checkpoints.Load();
            Host.Run(.3f);
            Assert.False(a.GetState());

            // Raccoo himself also turns a on, and loading resets it.
            Teleport(level, new Vector3(4, 0, 0));
            Assert.True(a.GetState());
            level.checkpoints.Load();
            Host.Run(.2f);
            Assert.False(a.GetState());

            // The timed floor turns on when stepped on and, with Raccoo away, turns itself off
            // again within the 5 s run, firing onZeroStateEvent once.
            Teleport(level, new Vector3(8, 0, 0));
            Assert.True(b.GetState());
            Teleport(level, new Vector3(12, 0, 0));
            Host.Run(5f);
            Assert.False(b.GetState());
            Assert.Equal(1, zero[0]);

            // Stepping on a and then b fires onOneStateEvent and onFinishEvent once each and marks
            // both floors finished; stepping on a afterwards leaves its state true.
            Teleport(level, new Vector3(4, 0, 0));
            Teleport(level, new Vector3(8, 0, 0));
            Assert.Equal(1, one[0]);
            Assert.Equal(1, finish[0]);
            Assert.True(a.finished && b.finished);
            Teleport(level, new Vector3(4, 0, 0));
            Assert.True(a.GetState());
            Assert.Empty(Host.errors);
        }

        static GrabbableObject Fruit(Vector3 at, ObjectKind kind)
        {
            // A kinematic fruit tagged Fruits with a 0.3-radius sphere and the given kind,
            // activated only after it is wired.
            GameObject go = new GameObject("Fruit");
            go.SetActive(false);
            go.tag = "Fruits";
            go.transform.position = at;
            go.AddComponent<SphereCollider>().radius = .3f;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            GrabbableObject fruit = go.AddComponent<GrabbableObject>();
            Level.Wire(fruit);
            fruit.kind = kind;
            go.SetActive(true);
            return fruit;
        }

        static T Pad<T>(string name, Vector3 at, Transform parent = null) where T : Component
        {
            // Makes a one-unit trigger cube carrying T, parented when a parent is given; unlike
            // the other helpers it returns the object still inactive, so each caller sets the
            // remaining fields and activates it.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.transform.position = at;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one;
            T c = go.AddComponent<T>();
            Level.Wire(c);
            return c;
        }

        [Fact]
        public void W12_FruitPuzzles()
        {
            Level level = Build();
            // sequence pads
            GameObject checker = new GameObject("SeqChecker");
            checker.SetActive(false);
            ObjectSeqChecker seq = checker.AddComponent<ObjectSeqChecker>();
            var pads = new List<ObjectSeqComponent>();
            for (int i = 0; i < 2; i++)
            {
                // Two pads at x = 10 and 12 under the checker, each accepting only white crystals.
                ObjectSeqComponent pad = Pad<ObjectSeqComponent>("Pad" + i, new Vector3(10 + 2 * i, 0, 10), checker.transform);
                pad.acceptedObjects = ObjectKind.crystalWhite;
                pad.gameObject.SetActive(true);
                pads.Add(pad);
            }
            checker.SetActive(true);
            int[] solved = Count(seq, "onActivateEvent");
            // A white fruit on the first pad activates it but does not solve the sequence;
            // white-kind damage on the second pad then completes it, firing onActivateEvent once
            // and finishing that pad.
            Fruit(new Vector3(10, 0, 10), ObjectKind.crystalWhite);
            Host.Run(1f);
            Assert.True(pads[0].activated);
            Assert.Equal(0, solved[0]);
            pads[1].ApplyDamage(1, Vector3.zero, ObjectKind.crystalWhite);
            Host.Run(.3f);
            Assert.Equal(1, solved[0]);
            Assert.True(pads[1].finished);

            // balance plate
            BalanceMechanism plate = Pad<BalanceMechanism>("Plate", new Vector3(-10, 0, 10));
            plate.interactWith = ObjectKind.crystalBlack;
            Set(plate, "sfxOnSolve", new SfxClip());
            plate.gameObject.AddComponent<AudioSource>();
            Set(plate, "sfxSource", plate.GetComponent<AudioSource>());
            plate.gameObject.SetActive(true);
            int[] press = Count(plate, "onInteractEvent"), release = Count(plate, "onReleaseEvent");
            // The black fruit starts 3 units above the plate, outside its cube, and is lowered
            // into it; press fires on entry and release on leaving.
            GrabbableObject black = Fruit(new Vector3(-10, 3, 10), ObjectKind.crystalBlack);
            Host.Run(.2f);
            black.transform.position = new Vector3(-10, 0, 10);
            Host.Run(.2f);
            Assert.Equal(1, press[0]);
            black.transform.position = new Vector3(-10, 3, 10);
            Host.Run(.2f);
            Assert.Equal(1, release[0]);
            // reloaded with the fruit on it, the plate releases again the next time the fruit leaves
            level.checkpoints.Save(level.Checkpoint(new Vector3(30, 0, 30)));
            black.transform.position = new Vector3(-10, 0, 10);
            Host.Run(.2f);
            level.checkpoints.Load();
            Host.Run(.2f);
            black.transform.position = new Vector3(-10, 0, 10);
            Host.Run(.2f);
            black.transform.position = new Vector3(-10, 3, 10);
            Host.Run(.2f);
            Assert.Equal((3, 2), (press[0], release[0]));

            // cauldron: the right fruit cooks and solves it
            MagicCaldron cauldron = Cauldron(level, out Color white);
            int[] cooked = Count(cauldron, "onSolveEvent");
            // The cauldron sits at (0, 0, 20); the white fruit starts 3 units above it and is then
            // lowered in.
            GrabbableObject fruit = Fruit(new Vector3(0, 3, 20), ObjectKind.crystalWhite);
            Host.Run(.2f);
            fruit.transform.position = new Vector3(0, 0, 20);
            Host.Run(.2f);
            // fruitsCooked holds the kind as a uint flag value, checked both in memory and in the
            // save read back for the active slot; the fruit object is then disabled.
            Assert.Equal((uint)ObjectKind.crystalWhite, level.game.LocalGameData.fruitsCooked);
            Assert.Equal((uint)ObjectKind.crystalWhite, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).fruitsCooked);
            Assert.False(fruit.gameObject.activeSelf);
            Host.Run(1f);
            // After 1 s the puff particles take the colour mapped to white by Cauldron; 3 s later
            // the solve event has fired once and the smoke circle is off.
            Assert.Equal(white, Get<ParticleSystem>(cauldron, "fxPuffParticle").main.startColor.color);
            Host.Run(3f);
            Assert.Equal(1, cooked[0]);
            Assert.False(Get<GameObject>(cauldron, "circleSmoke").activeSelf);
            // A single cook must bring the Steam cook counter to 1.
            Steamworks.SteamUserStats.GetStat("stat_cookTimes", out int cooks);
            Assert.Equal(1, cooks);
            Assert.Empty(Host.errors);
        }

        static MagicCaldron Cauldron(Level level, out Color white)
        {
            MagicCaldron cauldron = Pad<MagicCaldron>("Cauldron", new Vector3(0, 0, 20));
            cauldron.gameObject.AddComponent<Animator>();
            // interactWith accepts both crystal kinds as combined flags while activateWith is
            // white alone, so a black fruit is taken in but does not solve it, as FruitPadRules
            // checks.
            cauldron.interactWith = ObjectKind.crystalWhite | ObjectKind.crystalBlack;
            cauldron.activateWith = ObjectKind.crystalWhite;
            white = new Color(.9f, .9f, .8f, 1);
            FruitColorSet colors = ScriptableObject.CreateInstance<FruitColorSet>();
            colors.colorSet = new List<ColorSet> { new ColorSet { kind = ObjectKind.crystalWhite, color = white }, new ColorSet { kind = ObjectKind.crystalBlack, color = Color.black } };
            Set(cauldron, "colorSet", colors);
            Get<GameObject>(cauldron, "circleSmoke").AddComponent<MeshRenderer>();
            Set(cauldron, "cameraInteract", Level.Child("Interact", cauldron.transform).AddComponent<CameraPoint>());
            Set(cauldron, "cameraZoom", Level.Child("Zoom", cauldron.transform).AddComponent<CameraPointTimed>());
            cauldron.gameObject.SetActive(true);
            return cauldron;
        }

        [Fact]
        public void W13_RunLaps()
        {
            Level level = Build();
            PlayerPathChecker checker = Make<PlayerPathChecker>("PathChecker");
            Transform path = new GameObject("Path").transform;
            // Three points forming an L around the origin, each a trigger cube under the path
            // object.
            Vector3[] points = { new Vector3(5, 0, 0), new Vector3(5, 0, 5), new Vector3(0, 0, 5) };
            foreach (Vector3 p in points) Pad<PlayerPathPoint>("Point", p, path).gameObject.SetActive(true);
            // The checker is deactivated before pathGroup and lapsToSolve are set, so it is
            // re-enabled with the path and a target of two laps.
            checker.gameObject.SetActive(false);
            Set(checker, "pathGroup", path);
            Set(checker, "lapsToSolve", 2);
            checker.gameObject.SetActive(true);
            int[] done = Count(checker, "onFinishEvent");
            Host.Run(.3f);
            // Each lap visits the three points in order, returning to the origin after each so
            // every visit is a fresh entry; done must stay 0 until the last point of the second
            // lap.
            for (int lap = 0; lap < 2; lap++)
                foreach (Vector3 p in points) { Assert.Equal(0, done[0]); Teleport(level, p); Teleport(level, Vector3.zero); }
            Assert.Equal(1, done[0]);
            // Once solved, the points are switched off, checked here on the first child.
            Assert.False(path.GetChild(0).gameObject.activeSelf);
            Assert.Empty(Host.errors);
        }

        static Chain Node(Vector3 at, Chain.ChainNode kind)
        {
            // A kinematic trigger sphere of radius 0.6 tagged ChainNode, so two nodes overlap when
            // their centres are closer than 1.2 units.
            GameObject go = new GameObject("Node");
            go.SetActive(false);
            go.tag = "ChainNode";
            go.transform.position = at;
            SphereCollider s = go.AddComponent<SphereCollider>();
            s.isTrigger = true;
            s.radius = .6f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            Chain c = go.AddComponent<Chain>();
            Set(c, "thisNode", kind);
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void W14_ChainLinks()
        {
            // Start at the origin and end at x = 2 are 2 units apart, too far to touch, and the
            // link at z = 10 touches neither.
            Chain start = Node(Vector3.zero, Chain.ChainNode.start);
            Chain link = Node(new Vector3(0, 0, 10), Chain.ChainNode.node);
            Chain end = Node(new Vector3(2, 0, 0), Chain.ChainNode.end);
            int[] lit = Count(link, "onActivateEvent"), finish = Count(end, "onFinishEvent");
            Host.Run(1f);
            Assert.Equal(0, finish[0]);
            // At x = 1 the link is 1 unit from both start and end, within 1.2, so it lights and
            // then the end finishes.
            link.transform.position = new Vector3(1, 0, 0);
            Host.Run(.2f);
            Assert.Equal(1, lit[0]);
            Host.Run(1f);
            Assert.Equal(1, finish[0]);

            // three links touching each other in a ring, then the start touching one of them: all three light
            Chain[] ring = { Node(new Vector3(-10, 0, 0), Chain.ChainNode.node), Node(new Vector3(-9, 0, 0), Chain.ChainNode.node), Node(new Vector3(-9.5f, 0, .8f), Chain.ChainNode.node) };
            Host.Run(.2f);
            start.transform.position = new Vector3(-11, 0, 0);
            Host.Run(.2f);
            Assert.All(ring, n => Assert.True(Get<bool>(n, "isActive")));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void W15_SolarPad()
        {
            SolarPad pad = Make<SolarPad>("SolarPad");
            pad.gameObject.SetActive(false);
            // The renderer is given a material so the test can read the colour set on it.
            pad.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            Transform sun = new GameObject("Sun").transform;
            // The light point is turned 90 degrees about x and the cloud sits 5 units above the
            // pad on the ground layer that the pad treats as occluding.
            sun.rotation = Quaternion.Euler(90, 0, 0);
            Set(pad, "lightPoint", sun);
            Set(pad, "occludingLayer", (LayerMask)Level.GroundMask);
            Set(pad, "onColor", Color.yellow);
            pad.gameObject.SetActive(true);
            int[] on = Count(pad, "onActivateEvent"), off = Count(pad, "onDeactivateEvent");
            GameObject cloud = new GameObject("Cloud");
            cloud.layer = Level.GroundLayer;
            cloud.transform.position = new Vector3(0, 5, 0);
            cloud.AddComponent<BoxCollider>().size = new Vector3(3, 1, 3);

            // With the cloud overhead the pad stays off; after the cloud moves away it needs more
            // than 0.2 s and at most 0.5 s to activate, and its material turns onColor.
            Host.Run(1f);
            Assert.Equal(0, on[0]);
            cloud.transform.position = new Vector3(10, 5, 0);
            Host.Run(.2f);
            Assert.Equal(0, on[0]);
            Host.Run(.3f);
            Assert.Equal(1, on[0]);
            Assert.Equal(Color.yellow, pad.GetComponent<Renderer>().materials[0].color);
            // Takes a baseline so only the deactivation caused by covering the pad again is
            // counted.
            int offs = off[0];
            cloud.transform.position = new Vector3(0, 5, 0);
            Host.Run(.2f);
            Assert.Equal(offs + 1, off[0]);
            Assert.Empty(Host.errors);
        }

        // A body tagged as the scene tags it that trigger volumes notice (a CharacterController, as the player's).
        static Transform Body(string tag)
        {
            GameObject go = new GameObject(tag);
            go.tag = tag;
            go.AddComponent<CharacterController>();
            // Starts 20 units back along z, away from every volume these tests place.
            go.transform.position = new Vector3(0, 0, -20);
            return go.transform;
        }

        static void Move(Transform body, Vector3 at, float seconds = .3f)
        {
            // Moves the body and runs the host, 0.3 s by default, so trigger callbacks for the new
            // place are processed.
            body.position = at;
            Host.Run(seconds);
        }

        [Fact]
        public void QBertFloorRules()
        {
            // Only a CheckpointManager is made, with no level, so the floors are driven by the
            // bodies made below.
            Make<CheckpointManager>();
            QBertMaster master = QBert(out QBertFloor a, out QBertFloorTimed b);
            // With isPushButton set, floor a turns off again when the player steps away.
            Set(a, "isPushButton", true);
            int[] zero = Count(master, "onZeroStateEvent"), middle = Count(master, "onMiddleStateEvent");
            Transform player = Body("Player"), crate = Body("Untagged");
            Host.Run(.2f);

            // An untagged body does not toggle the floor; a body tagged Player does, firing the
            // middle-state event, and leaving fires the zero-state event.
            Move(crate, new Vector3(4, 0, 0));
            Assert.False(a.GetState());
            Move(player, new Vector3(4, 0, 0));
            Assert.True(a.GetState());
            Assert.Equal(1, middle[0]);
            Move(player, Vector3.zero);
            Assert.False(a.GetState());
            Assert.Equal(1, zero[0]);

            // On, off and on again on the timed floor with 1 s waits; after 4.5 s more it is off
            // and master.actives reads -2.
            Move(player, new Vector3(8, 0, 0), 1f);
            Move(player, Vector3.zero, 1f);
            Move(player, new Vector3(8, 0, 0), 1f);
            Assert.True(b.GetState());
            Host.Run(4.5f);
            Assert.False(b.GetState());
            Assert.Equal(-2, master.actives);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void FruitPadRules()
        {
            Level level = Build();
            ObjectSeqComponent pad = Pad<ObjectSeqComponent>("Pad", new Vector3(10, 0, 10));
            pad.acceptedObjects = ObjectKind.crystalWhite;
            pad.gameObject.SetActive(true);
            // The pad stays off through a black fruit on it, black-kind damage, a white fruit that
            // enters and leaves, and white-kind damage while it is the only pad.
            GrabbableObject black = Fruit(new Vector3(10, 3, 10), ObjectKind.crystalBlack), white = Fruit(new Vector3(12, 3, 10), ObjectKind.crystalWhite);
            Host.Run(.2f);
            black.transform.position = new Vector3(10, 0, 10);
            Host.Run(1f);
            Assert.False(pad.activated);
            pad.ApplyDamage(1, Vector3.zero, ObjectKind.crystalBlack);
            Host.Run(.5f);
            Assert.False(pad.activated);
            white.transform.position = new Vector3(10, 0, 10);
            Host.Run(.3f);
            white.transform.position = new Vector3(12, 3, 10);
            Host.Run(1f);
            Assert.False(pad.activated);
            pad.ApplyDamage(1, Vector3.zero, ObjectKind.crystalWhite);
            Host.Run(.3f);
            Assert.False(pad.activated);

            // A black fruit is taken by the cauldron without solving it: no solve event, the error
            // sound plays, the kind is still stored in fruitsCooked and the smoke circle stays on.
            MagicCaldron cauldron = Cauldron(level, out Color white_);
            int[] cooked = Count(cauldron, "onSolveEvent");
            black.transform.position = new Vector3(0, 0, 20);
            Host.Run(4f);
            Assert.Equal(0, cooked[0]);
            Assert.True(FMODUnity.RuntimeManager.WasPlayed(Get<string>(cauldron, "sfx_Error")));
            Assert.Equal((uint)ObjectKind.crystalBlack, level.game.LocalGameData.fruitsCooked);
            Assert.True(Get<GameObject>(cauldron, "circleSmoke").activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void RunLapRules()
        {
            PlayerPathChecker checker = Make<PlayerPathChecker>("PathChecker");
            Transform path = new GameObject("Path").transform;
            // Four points; no lap count is set, so the checker keeps its starting value.
            Vector3[] points = { new Vector3(5, 0, 0), new Vector3(5, 0, 5), new Vector3(0, 0, 5), new Vector3(-5, 0, 5) };
            foreach (Vector3 p in points) Pad<PlayerPathPoint>("Point", p, path).gameObject.SetActive(true);
            checker.gameObject.SetActive(false);
            Set(checker, "pathGroup", path);
            checker.gameObject.SetActive(true);
            int[] done = Count(checker, "onFinishEvent");
            Transform player = Body("Player");
            Host.Run(.3f);

            // Skipping from point 0 to point 2 leaves pathDoneLenght at 0, visiting 1 and then 0
            // brings it to -2, and 4 s of waiting brings it back to 0.
            Move(player, points[0]);
            Move(player, points[2]);
            Assert.Equal(0, checker.pathDoneLenght);
            Move(player, points[1]);
            Move(player, points[0]);
            Assert.Equal(-2, checker.pathDoneLenght);
            Host.Run(4f);
            Assert.Equal(0, checker.pathDoneLenght);
            // Visiting 0, 3, 2, 1 runs the path the other way round; the finish event fires only
            // on the return to point 0.
            foreach (int p in new[] { 0, 3, 2, 1 }) Move(player, points[p]);
            Assert.Equal(0, done[0]);
            Move(player, points[0]);
            Assert.Equal(1, done[0]);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ChainBreaksWhenALinkLeaves()
        {
            // Start and link are 1 unit apart; the end moved to x = 2 is 1 unit from the link and
            // 2 from the start, so it is reached only through the link.
            Chain start = Node(Vector3.zero, Chain.ChainNode.start);
            Chain link = Node(new Vector3(1, 0, 0), Chain.ChainNode.node);
            Chain end = Node(new Vector3(0, 0, 10), Chain.ChainNode.end);
            int[] off = Count(end, "onDeactivateEvent"), finish = Count(end, "onFinishEvent");
            Host.Run(.5f);
            end.transform.position = new Vector3(2, 0, 0);
            Host.Run(.2f);
            // Pulling the link away to z = 10 must deactivate the end, and the finish event never
            // fires.
            link.transform.position = new Vector3(1, 0, 10);
            Host.Run(1f);
            Assert.NotEqual(0, off[0]);
            Assert.False(Get<bool>(end, "isActive"));
            Assert.Equal(0, finish[0]);
            Assert.Empty(Host.errors);
        }
    }
}
