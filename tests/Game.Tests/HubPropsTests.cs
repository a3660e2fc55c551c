/*
 * Exercises the hub's props against a built level. Each prop is made on an inactive GameObject,
 * its serialized fields filled with Set, wired with Level.Wire and only then activated, so its
 * start-up code sees a finished setup. Input goes through InputControl.current as one-frame stick
 * pushes or button taps, while Host.Step and Host.Run advance time. Results are read from
 * LocalGameData, the coin total, private fields through Get, and the records in
 * RuntimeManager.played and SteamUserStats.achievements. Every test ends by asserting that
 * Host.errors is empty.
 */
using System.Collections.Generic;
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The hub's props: lottery, sacis, console, fruit basket, barracks, impulsers, save flags, sound and counters.
    public class HubPropsTests : GameTest
    {
        /// <summary>
        /// One frame at 60 fps, the step used by Stick and by the single-frame steps in the tests.
        /// </summary>
        const float Frame = 1f / 60f;

        static void Stick(float x, float y)
        {
            // Pushed for one frame and centred for the next, so each call gives one push followed
            // by a release.
            InputControl.current.Main.Move.Set(new Vector2(x, y));
            Host.Step(Frame);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Step(Frame);
        }

        static GameObject Panel(string name, Transform parent)
        {
            GameObject go = Level.Child(name, parent);
            go.AddComponent<Animator>();
            return go;
        }

        static UILottery Lottery(Level level)
        {
            UILottery lottery = Level.Child("Lottery", level.hud).AddComponent<UILottery>();
            var symbols = new List<Sprite>();
            // Four named sprites make up the symbol list the lottery's images draw from.
            for (int i = 0; i < 4; i++) symbols.Add(new Sprite { name = "symbol" + i });
            Set(lottery, "symbolsList", symbols);
            foreach (string list in new[] { "symbolsContainer", "resultsContainer", "betContainer" })
            {
                var images = new List<Image>();
                // Each container gets three images, one per digit of the three-digit bet, laid at
                // x = 0, 1 and 2 in that order.
                for (int i = 0; i < 3; i++)
                {
                    Image image = Level.Child(list + i, lottery.transform).AddComponent<Image>();
                    image.transform.position = new Vector3(i, 0, 0);
                    images.Add(image);
                }
                Set(lottery, list, images);
            }
            Set(lottery, "panelBet", Panel("Bet", lottery.transform));
            Set(lottery, "panelConfirm", Panel("Confirm", lottery.transform));
            Set(lottery, "panelResults", Panel("Results", lottery.transform));
            Level.Wire(lottery);
            return lottery;
        }

        [Fact]
        public void F12_LotteryBetAndPrize()
        {
            Level level = Level.Build();
            UILottery lottery = Lottery(level);
            Host.Run(.2f);
            bool betDone = false;
            // The callback runs once the bet is saved, which betDone records; the digits start at
            // zero.
            lottery.StartLottery(() => betDone = true);
            Stick(0, 1);            // hundreds digit 0 -> 1
            Stick(1, 0);            // to the tens digit
            Stick(0, 1);
            Stick(0, 1);            // tens 2
            // Each 0.8 s run lets a panel's transition finish so the next A is read by the new
            // panel.
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);   // confirm panel
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);   // saved
            Assert.True(betDone);
            Assert.Equal(120, level.game.LocalGameData.betnum);
            Assert.True(level.game.LocalGameData.hasbet);

            // Bet 120 against draw 123: hundreds 1 = 1 and tens 2 = 2 match, units 0 and 3 differ,
            // so two hits, which the test expects to pay 200 coins.
            Set(lottery, "sortedNumber", 123);        // the draw: two hits
            int hits = -1, coins = level.game.Coins;
            lottery.ShowResults(h => hits = h);
            // hasbet is cleared as soon as ShowResults is called, before the results panel is
            // confirmed.
            Assert.False(level.game.LocalGameData.hasbet);
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(2, hits);
            Assert.Equal(coins + 200, level.game.Coins);
            // After the prize the saved spks equals the live coin total.
            Assert.Equal(level.game.Coins, level.game.LocalGameData.spks);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void LotteryPrizesByHitsAndCancel()
        {
            Level level = Level.Build();
            UILottery lottery = Lottery(level);
            Host.Run(.2f);
            // B on the confirm panel goes back to the digits; stick left wraps from the last digit to the first
            lottery.StartLottery(null);
            Stick(-1, 0);           // actualSymbol 2 -> 3 wraps to 0 (units)
            Stick(0, -1);           // units 0 -> 3 (wraps down)
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);
            Host.Run(.8f);
            Tap(InputControl.current.Main.BButton);
            Assert.False(Get<bool>(lottery, "confirmScreen"));
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);
            Host.Run(.8f);
            Tap(InputControl.current.Main.AButton);
            // The saved bet is 3, read as the digits 0 0 3 after the units wrapped down from 0 to
            // 3.
            Assert.Equal(3, level.game.LocalGameData.betnum);
            // Each draw against bet 003, digit by digit: 3 (003) matches all three for 1000; 13
            // (013) matches hundreds and units for 200; 223 matches only units for 50; 111 matches
            // none for 0.
            foreach (var (draw, prize) in new[] { (3, 1000), (13, 200), (223, 50), (111, 0) })
            {
                // betnum is put back to 3 before each draw so every case is scored against the
                // same bet.
                level.game.LocalGameData.betnum = 3;
                Set(lottery, "sortedNumber", draw);
                int coins = level.game.Coins;
                lottery.ShowResults(null);
                Host.Run(.8f);
                Tap(InputControl.current.Main.AButton);
                Assert.Equal(coins + prize, level.game.Coins);
            }
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F13_SacisFoundAndCounted()
        {
            Level level = Level.Build();
            SacisManager sacis = Level.Child("Sacis", level.hud).AddComponent<SacisManager>();
            Set(sacis, "messages", new List<string> { "saci_msg_01", "saci_msg_02" });
            Set(sacis, "sfx_prize", "event:/UI/SaciPrize");
            Set(sacis, "panelSaci", Panel("SaciPanel", sacis.transform));
            Level.Wire(sacis);
            // gnomes has bits 0, 1 and 3 set and gnomes2 one bit, four sacis in all, which the
            // counter is expected to show as "04".
            level.game.LocalGameData.gnomes = 0b1011;
            level.game.LocalGameData.gnomes2 = (uint)Gnome2ID.saci_34;
            GameObject counterGo = Level.Child("SaciCounter", level.hud);
            counterGo.SetActive(false);
            UISaciCounter counter = counterGo.AddComponent<UISaciCounter>();
            // Wired while inactive, so the counter reads the save only when activated.
            Level.Wire(counter);
            counterGo.SetActive(true);
            Host.Run(.1f);

            bool closed = false;
            // ShowSaciPanel shows the count it is given: 3 is shown as "03" whatever the save
            // holds.
            sacis.ShowSaciPanel(3, () => closed = true);
            Assert.Equal("03", Get<Text>(sacis, "counterSaci").text);
            Tap(InputControl.current.Main.AButton);   // too soon: the arrow is not shown yet
            Assert.False(closed);
            // After 1.1 s A closes the panel, which also plays the prize sound and sets the Steam
            // achievement.
            Host.Run(1.1f);
            Tap(InputControl.current.Main.AButton);
            Assert.True(closed);
            Assert.True(RuntimeManager.WasPlayed("event:/UI/SaciPrize"));
            Assert.True(SteamUserStats.achievements["sku_17_saciDiscover"]);

            Assert.Equal("04", Get<Text>(counter, "counterLabel").text);

            // a book frame stamps the moment a found saci was first seen and keeps that stamp
            GameObject frameGo = Level.Child("Frame", level.hud);
            frameGo.AddComponent<Animator>();
            SacisBookFrame frame = frameGo.AddComponent<SacisBookFrame>();
            Level.Wire(frame);
            Get<Transform>(frame, "artHolder").gameObject.AddComponent<Image>();
            // Index 2 gives the label "02" and the timestamp key 1, one less than the index; the
            // check mark shows that saci as found.
            frame.Setup(null, 2);
            Assert.True(Get<GameObject>(frame, "checkMark").activeSelf);
            Assert.True(level.game.LocalGameData.saciTimestamp.ContainsKey(1));
            Assert.Equal("02", Get<Text>(frame, "indexLabel").text);
            Assert.Empty(Host.errors);
        }

        // A prop Raccoo uses with A where he stands: a trigger box around the origin
        static T Prop<T>(System.Action<T> fill, params string[] shots) where T : ButtonInteractable
        {
            GameObject go = new GameObject(typeof(T).Name);
            // The object stays inactive until fill has set its fields and Wire has run, so the
            // prop starts with its setup complete.
            go.SetActive(false);
            go.AddComponent<BoxCollider>().isTrigger = true;
            T prop = go.AddComponent<T>();
            Set(prop, "actionStart", ActionTag.toTalk);
            Set(prop, "actionEnd", ActionTag.toDrop);
            // Each name in shots is both the field that is set and the child's name, and each gets
            // its own CameraPoint.
            foreach (string shot in shots) Set(prop, shot, Level.Child(shot, go.transform).AddComponent<CameraPoint>());
            fill(prop);
            Level.Wire(prop);
            go.SetActive(true);
            return prop;
        }

        [Fact]
        public void SacisBookAndChestShowTheSave()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(20, 1, 20));
            // The save has saci_02 and saci_03 in gnomes and saci_33 in gnomes2, three sacis, the
            // number the chest shows later.
            level.game.LocalGameData.gnomes = (uint)(GnomeID.saci_02 | GnomeID.saci_03);
            level.game.LocalGameData.gnomes2 = (uint)Gnome2ID.saci_33;
            // without the pictures flag the book only tells its dialogue
            UISacisBook hidden = Prop<UISacisBook>(b => 
            {
                DialogueRoot root = ScriptableObject.CreateInstance<DialogueRoot>();
                root.sentences.Add(new DialogueRoot.Sentence { text = "saci_book_hidden" });
                Set(b, "dialogueHidden", root);
            }, "cameraPointHidden");
            Host.Run(.2f);
            Tap(InputControl.current.Main.AButton);
            Host.Step(Frame);
            // Without the pictures flag A opens the dialogue panel; the second A closes it before
            // the prop is destroyed.
            Assert.True(level.dialogue.transform.parent.Find("DialoguePanel").gameObject.activeSelf);
            Tap(InputControl.current.Main.AButton);
            Object.Destroy(hidden.gameObject);
            Host.Run(.2f);

            // gamebools_01 is set to just BookSaciPictures, which puts the next book into its
            // picture mode.
            level.game.LocalGameData.gamebools_01 = (uint)GameBools01.BookSaciPictures;
            // The frame prefab is built and wired like a live frame, with an Image on its art
            // holder, so the frames the book makes from it have the same parts.
            GameObject framePrefab = new GameObject("FramePrefab");
            framePrefab.AddComponent<Animator>();
            SacisBookFrame prefabFrame = framePrefab.AddComponent<SacisBookFrame>();
            Level.Wire(prefabFrame);
            Get<Transform>(prefabFrame, "artHolder").gameObject.AddComponent<Image>();
            UISacisBook book = Prop<UISacisBook>(b =>
            {
                Set(b, "framePrefab", framePrefab);
                Set(b, "sfx_flip", "event:/UI/PageFlip");
                Set(b, "frames", new List<SaciFrame> { new SaciFrame { saciID = GnomeID.saci_01 }, new SaciFrame { saciID = GnomeID.saci_02 } });
            }, "cameraPointShow");
            Host.Run(.2f);
            Transform holder = Get<Transform>(book, "framesHolder");
            Assert.Equal(2, holder.childCount);
            // Frame 0 is saci_01, absent from the save, so unchecked; frame 1 is saci_02, present,
            // so checked.
            Assert.False(Get<GameObject>(holder.GetChild(0).GetComponent<SacisBookFrame>(), "checkMark").activeSelf);
            Assert.True(Get<GameObject>(holder.GetChild(1).GetComponent<SacisBookFrame>(), "checkMark").activeSelf);
            Tap(InputControl.current.Main.AButton);
            book.ShowPanel(true);                 // the show camera's start event
            Assert.True(Get<GameObject>(book, "panel").activeSelf);
            // A one-frame push right turns a page, which plays the flip sound.
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            Host.Step(Frame);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Step(Frame);
            Assert.True(RuntimeManager.WasPlayed("event:/UI/PageFlip"));
            Tap(InputControl.current.Main.BButton);
            Object.Destroy(book.gameObject);
            Host.Run(.2f);

            // the chest counts three sacis: the 1 and 2 figures show, the mount does not
            SacisHomeCounter chest = Prop<SacisHomeCounter>(c => { }, "cameraPoint");
            Host.Run(.2f);
            Assert.True(Get<GameObject>(chest, "saci0001").activeSelf);
            Assert.True(Get<GameObject>(chest, "saci0010").activeSelf);
            Assert.False(Get<GameObject>(chest, "saci0100").activeSelf);
            Assert.False(Get<GameObject>(chest, "saciMount").activeSelf);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal("03/ ?", Get<Text>(chest, "sacisCounter").text);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F16_HubProps()
        {
            Level level = Level.Build();
            // FruitsCounter: a fruit taken out before the delay, two still in: the basket activates all the same
            int[] filled = new int[1];
            // The basket's activate event raises filled[0]; the array lets the static helper's
            // listener write back to the test.
            Basket(filled);
            var fruits = new[] { BasketFruit(ObjectKind.mushroom), BasketFruit(ObjectKind.mushroom), BasketFruit(ObjectKind.mushroom) };
            Host.Run(.2f);
            // All three mushrooms land in the basket's trigger at (10, 0, 0); half a second later
            // one is moved out, before the activation delay ends, leaving two, which still meets
            // the count of two.
            foreach (var f in fruits) f.transform.position = new Vector3(10, 0, 0);
            Host.Run(.5f);
            fruits[0].transform.position = new Vector3(10, 0, 5);
            Host.Run(1.5f);
            Assert.Equal(1, filled[0]);

            // GameboolsSaver
            GameboolsSaver saver = Make<GameboolsSaver>();
            Set(saver, "gameBoolToSave", GameBools01.BookSaciPictures);
            saver.SaveGameBool();
            // After SaveGameBool the chosen bit is set in gamebools_01.
            Assert.NotEqual(0u, level.game.LocalGameData.gamebools_01 & (uint)GameBools01.BookSaciPictures);

            // Impulser
            Impulser impulser = Make<Impulser>("Crate", new Vector3(0, 5, 0));
            Rigidbody rb = impulser.gameObject.AddComponent<Rigidbody>();
            Set(impulser, "force", new Vector3(0, 0, 4));
            // One frame runs before Play, letting the new component go through its start-up first.
            Host.Step(Frame);
            impulser.Play();
            Host.Run(.5f);
            // A force of 4 along z must carry the crate past z = 1 in half a second; Restore then
            // puts it back at its start and leaves the body kinematic.
            Assert.True(impulser.transform.position.z > 1f);
            impulser.Restore();
            Assert.Equal(new Vector3(0, 5, 0), impulser.transform.position);
            Assert.True(rb.isKinematic);

            // Barracs: the agents come out one by one toward the player
            GameObject barracsGo = new GameObject("Barracs");
            barracsGo.SetActive(false);
            Barracs barracs = barracsGo.AddComponent<Barracs>();
            Set(barracs, "navmeshCollider", barracsGo.AddComponent<MeshRenderer>());
            GameObject group = Level.Child("Enemies", barracsGo.transform);
            for (int i = 0; i < 2; i++) Level.Child("Agent" + i, group.transform).AddComponent<NavMeshAgent>();
            GameObject trigger = Level.Child("Trigger", barracsGo.transform);
            trigger.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
            Set(barracs, "enemiesGroup", group.transform);
            Set(barracs, "triggerCollider", trigger);
            barracsGo.transform.position = new Vector3(20, 0, 0);
            barracsGo.SetActive(true);
            Host.Run(.1f);
            // Before the player enters, the agents stay hidden.
            Assert.False(group.transform.GetChild(0).gameObject.activeSelf);
            level.player.transform.position = new Vector3(20, 0, 0);
            // The trigger enter is sent with the player's character controller, so Barracs reacts
            // as if the player had walked in.
            barracsGo.SendMessage("OnTriggerEnter", level.characterController, SendMessageOptions.DontRequireReceiver);
            Host.Run(1.1f);
            Assert.Equal(2, barracs.enemiesOut);
            // Both agents are out after 1.1 s, and the second heads for x = 20, where the player
            // stands.
            Assert.Equal(20f, group.transform.GetChild(1).GetComponent<NavMeshAgent>().destination.x);

            // N64: A poses Raccoo at the console, the TV and its sound come on; B turns them off
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(20, 1, 20));
            level.player.transform.position = Vector3.zero;
            GameObject n64Go = new GameObject("N64");
            n64Go.SetActive(false);
            n64Go.AddComponent<BoxCollider>().isTrigger = true;
            N64Interact n64 = n64Go.AddComponent<N64Interact>();
            Set(n64, "actionStart", ActionTag.toTalk);
            Set(n64, "actionEnd", ActionTag.toDrop);
            Set(n64, "videos", new List<UnityEngine.Video.VideoClip> { new UnityEngine.Video.VideoClip() });
            Set(n64, "tvGameBG", "event:/Home/TvGame");
            Set(n64, "tvTurnOff", "event:/Home/TvOff");
            Set(n64, "introCameraPoint", Level.Child("Intro", n64Go.transform).AddComponent<CameraPoint>());
            Set(n64, "outroCameraPoint", Level.Child("Outro", n64Go.transform).AddComponent<CameraPoint>());
            Level.Wire(n64);
            // playerActionPosition is moved to (0.5, 0, 0.5) so the pose after A can be checked by
            // position alone.
            Get<Transform>(n64, "playerActionPosition").position = new Vector3(.5f, 0, .5f);
            n64Go.SetActive(true);
            Host.Run(.2f);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal(new Vector3(.5f, 0, .5f), level.player.transform.position);
            Host.Run(2f);
            var video = Get<UnityEngine.Video.VideoPlayer>(n64, "videoPlayer");
            Assert.True(video.isPlaying);
            // The TV game event must still be in the PLAYING state, not only have been started.
            Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, RuntimeManager.played.Find(e => e.path == "event:/Home/TvGame").state);
            // B stops the video, and within a second the turn-off event has been played.
            Tap(InputControl.current.Main.BButton);
            Host.Run(1f);
            Assert.False(video.isPlaying);
            Assert.True(RuntimeManager.WasPlayed("event:/Home/TvOff"));
            Assert.Empty(Host.errors);
        }

        // A basket at (10, 0, 0) that activates with two mushrooms; activated[0] counts its activations
        static FruitsCounter Basket(int[] activated)
        {
            GameObject basketGo = new GameObject("Basket");
            basketGo.SetActive(false);
            basketGo.transform.position = new Vector3(10, 0, 0);
            basketGo.AddComponent<BoxCollider>().isTrigger = true;
            FruitsCounter basket = basketGo.AddComponent<FruitsCounter>();
            basket.acceptedObjects = ObjectKind.mushroom;
            // Activation needs two objects of the accepted kind; the listener is added after Wire
            // and before activation.
            Set(basket, "objectsToActivate", 2);
            Level.Wire(basket);
            Get<UnityEvent>(basket, "onActivateEvent").AddListener(() => activated[0]++);
            basketGo.SetActive(true);
            return basket;
        }

        static GrabbableObject BasketFruit(ObjectKind kind)
        {
            GameObject go = new GameObject("Fruit");
            go.SetActive(false);
            go.tag = "Fruits";
            go.AddComponent<SphereCollider>();
            // Kinematic, so the fruit stays where the test puts it instead of falling.
            go.AddComponent<Rigidbody>().isKinematic = true;
            // SurfaceFriction is read back later: a basket that has finished sets the friction of
            // its fruits to 0.3.
            go.AddComponent<SurfaceFriction>();
            GrabbableObject fruit = go.AddComponent<GrabbableObject>();
            fruit.kind = kind;
            Level.Wire(fruit);
            go.SetActive(true);
            return fruit;
        }

        [Fact]
        public void FruitBasketCountsAcceptedFruitsAndLocks()
        {
            Level level = Level.Build();
            int[] activated = new int[1];
            FruitsCounter basket = Basket(activated);
            // Two mushrooms and one enemy: only the two mushrooms are accepted, just enough to
            // activate.
            var fruits = new[] { BasketFruit(ObjectKind.mushroom), BasketFruit(ObjectKind.enemy), BasketFruit(ObjectKind.mushroom) };
            Host.Run(.2f);
            foreach (var f in fruits) f.transform.position = new Vector3(10, 0, 0);
            Host.Run(.5f);
            Assert.Equal(0, activated[0]);          // the delay has not passed yet
            Host.Run(1f);
            Assert.Equal(1, activated[0]);
            Assert.Equal(2, basket.GetObjectsCount());     // the enemy kind is not counted
            Assert.True(Get<bool>(basket, "finished"));
            Assert.Equal(.3f, fruits[0].GetComponent<SurfaceFriction>().friction);
            // With finished set the basket is locked, so moving a counted fruit away leaves the
            // count at 2.
            fruits[0].transform.position = Vector3.zero;     // locked: taking one out changes nothing
            Host.Run(.2f);
            Assert.Equal(2, basket.GetObjectsCount());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F17_SoundsAndCounters()
        {
            Level level = Level.Build();
            Host.Step(Frame);
            // Sounds from the first frame are cleared so played holds only the four calls below,
            // in call order.
            RuntimeManager.ClearPlayed();
            level.sfx.PlayCoin();
            level.sfx.PlayVictory();
            level.sfx.PlayWaterSplash(new Vector3(1, 2, 3));
            level.sfx.PlayBreathBarDamage();
            Assert.Equal(new[] { "event:/Collectables/Coin", "event:/Music/Victory", "event:/World/WaterSplash", "event:/UI/BreathUnit" },
                RuntimeManager.played.ConvertAll(e => e.path));
            Assert.Equal(new Vector3(1, 2, 3), RuntimeManager.played[2].position);
            // The breath bar sound carries a damage parameter of 1.
            Assert.Equal(1f, RuntimeManager.played[3].parameters["damage"]);

            // A player added to the static list beforehand is gone once a SharedManager is
            // created, so the new manager starts with an empty list.
            SharedManager.players.Add(level.player.transform);
            new GameObject("Shared").AddComponent<SharedManager>();
            Assert.Empty(SharedManager.players);

            FPSCounter fps = Make<FPSCounter>();
            Level.Wire(fps);
            Host.Run(2f);
            Assert.Equal("60", Get<Text>(fps, "fpsDisplay").text);

            // drPag = 0b101 has two bits set, so OnUpdateValue writes "02"; the counter is
            // refreshed by a direct call here.
            level.game.LocalGameData.drPag = 0b101;
            level.pagesCounter.OnUpdateValue();
            Assert.Equal("02", Get<Text>(level.pagesCounter, "textLabel").text);
            Assert.Empty(Host.errors);
        }
    }
}
