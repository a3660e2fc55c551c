/*
 * Checks the saci statue in two settings. In a level, stepping onto its trigger saves the found
 * saci, shows the HUD panel and switches to the statue's camera until A is held. On the
 * level-select map, the same touch saves through the map's counter and player states. Sacis builds
 * the HUD panel and its manager, and Statue builds a statue with its camera point; both must run
 * before the player is moved onto the statue. Each test ends by requiring that no errors were
 * logged.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaciStatueTests : GameTest
    {
        // The HUD's saci panel with one message
        static SacisManager Sacis(Transform hud, out GameObject panel)
        {
            panel = Level.Child("SaciPanel", hud);
            panel.AddComponent<Animator>();
            SacisManager sacis = Level.Child("SacisManager", hud).AddComponent<SacisManager>();
            // panelSaci is private, so it is set by reflection; the one message added below is the
            // only entry in the messages list.
            Set(sacis, "panelSaci", panel);
            Get<System.Collections.Generic.List<string>>(sacis, "messages").Add("saci_message_01");
            Level.Wire(sacis);
            return sacis;
        }

        // A statue at x whose camera shot is the field shotField, woken after setup
        static SaciStatue Statue(float x, GnomeID id, string shotField, out CameraPoint shot, bool onMap = false)
        {
            GameObject assets = new GameObject("Assets");
            // The two effect objects sit under this inactive parent, so their particle systems do
            // not run in the scene.
            assets.SetActive(false);
            GameObject go = new GameObject("SaciStatue");
            // Components added to an inactive object defer Awake until SetActive(true) at the end,
            // so the statue wakes with every field below already assigned.
            go.SetActive(false);
            go.transform.position = new Vector3(x, 0, 0);
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            go.AddComponent<Animator>();
            SaciStatue statue = go.AddComponent<SaciStatue>();
            Set(statue, "uniqueID", id);
            // RunAt is a private nested enum, so its LevelSelect value is found by reflection and
            // parsed from its name; without onMap the field keeps its default.
            if (onMap) Set(statue, "runningAt", System.Enum.Parse(typeof(SaciStatue).GetNestedType("RunAt", System.Reflection.BindingFlags.NonPublic), "LevelSelect"));
            Set(statue, "collectObj", Level.Child("Statue", go.transform));
            Set(statue, "ghostObj", Level.Child("Ghost", go.transform));
            Set(statue, "vfxNewCollectPrefab", Level.Child("FX_New", assets.transform).AddComponent<ParticleSystem>().gameObject);
            Set(statue, "vfxOldCollectPrefab", Level.Child("FX_Old", assets.transform).AddComponent<ParticleSystem>().gameObject);
            shot = Level.Child("SaciShot", go.transform).AddComponent<CameraPoint>();
            Set(statue, shotField, shot);
            go.SetActive(true);
            return statue;
        }

        [Fact]
        public void W07_SaciStatueSavesAndShowsPanel()
        {
            Level lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            SacisManager sacis = Sacis(lv.hud, out GameObject panel);
            // The statue stands 6 units along x from the player start, so it is not touched until
            // the player is moved there.
            Statue(6, GnomeID.saci_02, "gamemasterCamera", out CameraPoint shot);
            Host.Run(.5f);

            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(.5f);
            // Within half a second the statue has written the active slot: gnomes holds only the
            // saci_02 flag, saciTimestamp has key 1 for it, and the counter shows one saci as
            // "01".
            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            Assert.Equal((uint)GnomeID.saci_02, saved.gnomes);
            Assert.True(saved.saciTimestamp.ContainsKey(1));
            Assert.True(panel.activeSelf);
            Assert.Equal("01", Get<UnityEngine.UI.Text>(sacis, "counterSaci").text);
            // The active camera point is read as the camera's grandparent, so a match means the
            // statue's gamemasterCamera shot has taken over.
            Assert.Equal(shot.transform, lv.camera.transform.parent.parent);
            // After the 5 s wait, A is held for 1.5 s; the test expects this to close the shot and
            // make the level's own camera point the grandparent again.
            Host.Run(5f);
            InputControl.current.Main.AButton.Press();
            Host.Run(1.5f);
            InputControl.current.Main.AButton.Release();
            Assert.Equal(lv.cameraPoint.transform, lv.camera.transform.parent.parent);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void OnTheMapTheStatueSavesThroughLevelSelect()
        {
            // The slot starts with saci_01 already found, so the OR checked later shows that the
            // statue adds its flag instead of replacing the field.
            SaveLoad.Save(new GameData { gnomes = (uint)GnomeID.saci_01 }, Utils.ActiveSaveSlot());
            MapSteamTests.Map map = MapSteamTests.BuildMap();
            GameObject point = new GameObject("DefaultCameraPoint");
            Level.Child("CameraPivot", point.transform).tag = "CameraPivot";
            // The camera system is built inactive and switched on only after its default point,
            // profile and listener are set, so it wakes with all three.
            GameObject system = new GameObject("CameraSystemManager");
            system.SetActive(false);
            CameraSystemManager cameras = system.AddComponent<CameraSystemManager>();
            cameras.defaultPoint = point.AddComponent<CameraPointDefault>();
            cameras.activeProfile = ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>();
            cameras.audioListener = Level.Child("Listener", point.transform).transform;
            system.SetActive(true);
            Sacis(new GameObject("HUD").transform, out GameObject panel);
            SaciStatue statue = Statue(-3, GnomeID.saci_03, "levelselectCamera", out CameraPoint shot, true);
            Host.Run(3f);
            // On the map the test expects the ghost field to be cleared within the 3 s after
            // setup.
            Assert.Null(Get<GameObject>(statue, "ghostObj"));

            map.player.transform.position = new Vector3(-3, 0, 0);
            Host.Run(1.5f);
            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            // Two flags are now set, so the map's counter reads "02"; saci_03 is expected under
            // key 2.
            Assert.Equal((uint)(GnomeID.saci_01 | GnomeID.saci_03), saved.gnomes);
            Assert.True(saved.saciTimestamp.ContainsKey(2));
            Assert.True(panel.activeSelf);
            Assert.Equal("02", Get<UnityEngine.UI.Text>(map.manager, "label_saciCounter").text);
            // While the shot plays, the map player stays in the static state; holding A returns it
            // to idle and returns the camera system to its default point.
            Assert.IsType<PlayerSelectStaticState>(map.player.currentState);
            Assert.Equal(shot, cameras.GetActiveCamera());
            InputControl.current.Main.AButton.Press();
            Host.Run(1.5f);
            InputControl.current.Main.AButton.Release();
            Assert.IsType<PlayerSelectIdleState>(map.player.currentState);
            Assert.Equal(cameras.defaultPoint, cameras.GetActiveCamera());
            Assert.Empty(Host.errors);
        }
    }
}
