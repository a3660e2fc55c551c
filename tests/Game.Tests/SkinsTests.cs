/*
 * Tests the player's skins in several places: SkinManager's list of available skins, cycling, and
 * saving the worn skin; SkinChecker events; the hub show room that opens the skin-changer scene;
 * the SkinChanger scene itself; and SkinCollectable prizes. Skins sets up a save that owns skin_01
 * and cangaco, and a manager whose allSkins lists three skins, including the unowned skin_02.
 * Inactive GameObjects are filled in with Set before they are activated, so the components start
 * up with every reference in place. The tests check the results through the saved slot, the active
 * scene and the art objects that are switched on or off.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // Raccoo's skins: the player's SkinManager, the hub's show room, the skin-changer scene, checkers and skin prizes.
    public class SkinsTests : GameTest
    {
        const float Frame = 1f / 60f;
        static readonly SkinID[] Owned = { SkinID.skin_01, SkinID.cangaco };

        // A level whose save owns skin_01 and cangaco (active), the player with a SkinManager over three skins
        static SkinManager Skins(Level level, uint active = (uint)SkinID.cangaco)
        {
            // The slot's owned and active skins are written before the manager starts, so its
            // first frame builds the available list from these values.
            level.game.LocalGameData.skins = (uint)(SkinID.skin_01 | SkinID.cangaco);
            level.game.LocalGameData.activeSkin = active;
            SkinManager manager = level.player.gameObject.AddComponent<SkinManager>();
            var all = new List<Skin>();
            foreach (SkinID id in new[] { SkinID.skin_01, SkinID.skin_02, SkinID.cangaco })
                all.Add(new Skin { name = "skin_" + id, id = id, artObject = Level.Child("Art_" + id, level.player.transform), hidePlayerBaseArt = id == SkinID.cangaco, flickerMaterial = new Material((Shader)null) });
            Set(manager, "allSkins", all);
            Set(manager, "baseMesh", level.player.playerVisibleArt);
            return manager;
        }

        static SkinHanger Hanger(SkinID id, Transform parent, int position)
        {
            SkinHanger hanger = Level.Child("Hanger_" + id, parent).AddComponent<SkinHanger>();
            hanger.id = id;
            hanger.indexPosition = position;
            return hanger;
        }

        [Fact]
        public void F11_SkinsChooseAndSave()
        {
            Level level = Level.Build();
            SkinManager skins = Skins(level);
            Host.Step(Frame);
            // The available list is the default skin (id 0) followed by the owned skins in
            // allSkins order. skin_02 is left out because the slot does not own it.
            Assert.Equal(new SkinID[] { 0, SkinID.skin_01, SkinID.cangaco }, skins.availableSkins.ConvertAll(s => s.id));
            Assert.Equal(SkinID.cangaco, SkinManager.activeSkin.id);
            Assert.False(level.player.playerVisibleArt.activeSelf);
            // cangaco is the last skin in the list, so NextSkin goes back to the default skin,
            // which shows the base art again.
            skins.NextSkin();                                   // wraps to the default skin
            Assert.Equal((SkinID)0, SkinManager.activeSkin.id);
            Assert.True(level.player.playerVisibleArt.activeSelf);
            skins.NextSkin();
            Assert.True(skins.availableSkins[1].artObject.activeSelf);
            Assert.False(skins.availableSkins[2].artObject.activeSelf);
            skins.SaveActiveSkin();
            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            Assert.Equal((uint)SkinID.skin_01, saved.activeSkin);
            // Saving writes both the worn skin and the skins used, and sets stat_changedSkins to
            // 1.
            Assert.Equal((uint)SkinID.skin_01, saved.skinsUsed);
            Assert.Equal(1, SteamUserStats.stats["stat_changedSkins"]);

            // a checker compares the skin worn
            int yes = 0, no = 0;
            SkinChecker checker = Make<SkinChecker>();
            Set(checker, "compareSkin", SkinID.cangaco);
            Get<UnityEvent>(checker, "onTrueEvent").AddListener(() => yes++);
            Get<UnityEvent>(checker, "onFalseEvent").AddListener(() => no++);
            Host.Step(Frame);
            checker.CompareSkin();
            skins.NextSkin();
            checker.CompareSkin();
            // The first check runs while skin_01 is worn and fires onFalse. After switching to
            // cangaco the second check fires onTrue, and the third fires nothing, leaving the
            // count at (1, 1).
            checker.CompareSkin();                              // once matched it stays done
            Assert.Equal((1, 1), (yes, no));

            // the show room in the hub: A opens the skin changer, flagging the return to its spawn point
            GameObject roomGo = new GameObject("SkinShowRoom");
            roomGo.SetActive(false);
            roomGo.transform.position = level.player.transform.position;
            BoxCollider box = roomGo.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(2, 2, 2);
            SkinShowRoom room = roomGo.AddComponent<SkinShowRoom>();
            Set(room, "actionStart", ActionTag.toTalk);
            Set(room, "sceneSkinChangerName", "SkinChanger");
            Set(room, "returnToLevel00", true);
            Set(room, "cameraPoint", Level.Child("RoomShot", roomGo.transform).AddComponent<CameraPoint>());
            // The hangers are created after the RoomShot child, so they are children 1 and 2 of
            // the room.
            Set(room, "hangers", new List<SkinHanger> { Hanger(SkinID.skin_01, roomGo.transform, 0), Hanger(SkinID.cangaco, roomGo.transform, 1) });
            Level.Wire(room);
            Get<Transform>(room, "spawnPoint").localPosition = new Vector3(3, 0, 0);
            roomGo.SetActive(true);
            Host.Run(.1f);
            // The hanger of the skin currently worn is hidden; skin_01 is worn because it was
            // saved above.
            Assert.False(room.transform.GetChild(1).gameObject.activeSelf);    // skin_01 is the one saved as worn
            Assert.True(room.transform.GetChild(2).gameObject.activeSelf);     // cangaco owned, on its hanger
            Tap(InputControl.current.Main.AButton);
            // Pressing A inside the room's trigger loads SkinChanger after about a second. Before
            // leaving, the room saves the flag that sends the player back to its spawn point.
            Host.Run(1.1f);
            Assert.Equal("SkinChanger", SceneManager.GetActiveScene().name);
            Assert.NotEqual(0u, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).gamebools_01 & (uint)GameBools01.spawnPoint_skinChangerReturn);

            // in a scene without a game master the skins come from the slot and the chosen one is saved to it
            Host.Reset();
            GameObject playerGo = new GameObject("Player");
            playerGo.SetActive(false);
            SkinManager slotSkins = playerGo.AddComponent<SkinManager>();
            // Reset removes the level and its GameMaster, so this manager has only the slot to
            // read owned skins from and to save the chosen one into.
            Set(slotSkins, "allSkins", new List<Skin> { new Skin { id = SkinID.cangaco, artObject = Level.Child("Art", playerGo.transform) } });
            Set(slotSkins, "baseMesh", Level.Child("Base", playerGo.transform));
            playerGo.SetActive(true);
            Host.Step(Frame);
            // From the default skin, NextSkin moves to cangaco, the only other entry.
            slotSkins.NextSkin();
            slotSkins.SaveActiveSkin();
            Assert.Equal((uint)SkinID.cangaco, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).activeSkin);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SkinChangerBrowsesConfirmsAndReturns()
        {
            // the skin-changer scene: hangers of the owned skins, the stick browses, A confirms twice, back to level 00
            Level level = Level.Build();
            // The return flag is set in advance, as the show room would have left it, so the
            // changer's exit and then the show room can both act on it.
            level.game.LocalGameData.gamebools_01 = (uint)GameBools01.spawnPoint_skinChangerReturn;
            SkinManager skins = Skins(level, (uint)SkinID.skin_01);
            GameObject roomGo = new GameObject("SkinChanger");
            roomGo.SetActive(false);
            SkinChanger changer = roomGo.AddComponent<SkinChanger>();
            Set(changer, "levelHomeSceneName", "Home");
            Set(changer, "level00SceneName", "Level_00");
            Set(changer, "playerSkinManager", skins);
            Set(changer, "returnRotationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Level.Wire(changer);
            // The changer plays animations on these panels, the podium and the label, so each one
            // gets an Animator or a CanvasGroup.
            foreach (string panel in new[] { "panel_blackBG", "panel_choice", "panel_confirm" }) Get<GameObject>(changer, panel).AddComponent<Animator>();
            Get<Transform>(changer, "podiumTransform").gameObject.AddComponent<Animator>();
            Get<UnityEngine.UI.Text>(changer, "skinLabel").gameObject.AddComponent<CanvasGroup>();
            Set(changer, "confirmCamera", Level.Child("ConfirmShot", roomGo.transform).AddComponent<CameraPoint>());
            Transform slider = Get<GameObject>(changer, "hangersSlider").transform;
            Set(changer, "hangers", new List<SkinHanger> { Hanger(SkinID.skin_01, slider, 0), Hanger(SkinID.skin_02, slider, 1), Hanger(SkinID.cangaco, slider, 2) });
            roomGo.SetActive(true);
            Host.Run(.2f);
            // Only owned skins get active hangers, so skin_02 is left out, and browsing starts at
            // index 0 on skin_01, the worn skin.
            Assert.Equal(2, changer.activeHangers.Count);                     // skin_02 is not owned
            Assert.Equal(0, Get<int>(changer, "index"));
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            // Pushing the stick right for one frame moves one hanger along. After the 0.6 second
            // slide, cangaco is the skin worn.
            Host.Step(Frame);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Run(.6f);
            Assert.Equal(SkinID.cangaco, SkinManager.activeSkin.id);
            Tap(InputControl.current.Main.AButton);
            Host.Run(1.2f);
            Assert.True(Get<GameObject>(changer, "panel_confirm").activeSelf);
            // The first A opens the confirm panel and the second one saves cangaco and loads
            // Level_00.
            Tap(InputControl.current.Main.AButton);
            Host.Run(1.3f);
            Assert.Equal((uint)SkinID.cangaco, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).activeSkin);
            Assert.Equal("Level_00", SceneManager.GetActiveScene().name);
            Host.Reset();

            // back in level 00 the show room puts the player on its spawn point and clears the flag
            level = Level.Build();
            GameObject roomGo2 = new GameObject("SkinShowRoom");
            roomGo2.SetActive(false);
            roomGo2.AddComponent<BoxCollider>().isTrigger = true;
            SkinShowRoom room = roomGo2.AddComponent<SkinShowRoom>();
            Level.Wire(room);
            Get<Transform>(room, "spawnPoint").position = new Vector3(3, 0, 4);
            roomGo2.SetActive(true);
            Host.Step(Frame);
            // Two frames are needed before the show room has moved the player to its spawn point
            // and cleared the return flag.
            Host.Step(Frame);
            Assert.Equal(new Vector3(3, 0, 4), level.player.transform.position);
            Assert.Equal(0u, level.game.LocalGameData.gamebools_01 & (uint)GameBools01.spawnPoint_skinChangerReturn);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SkinCollectableAddsTheSkinOnce()
        {
            Level level = Level.Build();
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(20, 1, 20));
            GameObject go = new GameObject("SkinPrize");
            go.SetActive(false);
            go.transform.position = new Vector3(0, .5f, 3);
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<Animator>();
            SkinCollectable prize = go.AddComponent<SkinCollectable>();
            Set(prize, "skinID", SkinID.skin_02);
            Set(prize, "skinTutorialDialogue", ScriptableObject.CreateInstance<DialogueRoot>());
            Set(prize, "congratCamera", Level.Child("PrizeShot", go.transform).AddComponent<CameraPoint>());
            GameObject fx = level.Prefab("FX_Collect");
            fx.AddComponent<ParticleSystem>();
            // The same prefab serves for both the first collection and any later one.
            Set(prize, "vfxNewCollectPrefab", fx);
            Set(prize, "vfxOldCollectPrefab", fx);
            Level.Wire(prize);
            go.SetActive(true);
            Host.Run(.3f);
            // The player is placed inside the prize's trigger, and 0.2 seconds later the skin_02
            // bit is in the saved slot.
            level.player.transform.position = new Vector3(0, 0, 3);
            Host.Run(.2f);
            Assert.NotEqual(0u, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).skins & (uint)SkinID.skin_02);
            int coins = level.game.Coins;
            // RemoteCollect on a skin the slot already owns pays 5 coins instead.
            prize.RemoteCollect();                                 // taken before: five coins instead
            Assert.Equal(coins + 5, level.game.Coins);
            Assert.Empty(Host.errors);
        }
    }
}
