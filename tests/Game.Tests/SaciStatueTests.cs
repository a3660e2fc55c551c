using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaciStatueTests : GameTest
    {
        [Fact]
        public void W07_SaciStatueSavesAndShowsPanel()
        {
            Level lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            GameObject panel = Level.Child("SaciPanel", lv.hud);
            panel.AddComponent<Animator>();
            SacisManager sacis = Level.Child("SacisManager", lv.hud).AddComponent<SacisManager>();
            Set(sacis, "panelSaci", panel);
            Get<System.Collections.Generic.List<string>>(sacis, "messages").Add("saci_message_01");
            Level.Wire(sacis);

            GameObject go = new GameObject("SaciStatue");
            go.SetActive(false);
            go.transform.position = new Vector3(6, 0, 0);
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            go.AddComponent<Animator>();
            SaciStatue statue = go.AddComponent<SaciStatue>();
            Set(statue, "uniqueID", GnomeID.saci_02);
            Set(statue, "collectObj", Level.Child("Statue", go.transform));
            Set(statue, "ghostObj", Level.Child("Ghost", go.transform));
            lv.Prefab("FX_New").AddComponent<ParticleSystem>();
            lv.Prefab("FX_Old").AddComponent<ParticleSystem>();
            Set(statue, "vfxNewCollectPrefab", lv.Prefab("FX_New"));
            Set(statue, "vfxOldCollectPrefab", lv.Prefab("FX_Old"));
            CameraPoint shot = Level.Child("SaciShot", go.transform).AddComponent<CameraPoint>();
            Set(statue, "gamemasterCamera", shot);
            go.SetActive(true);
            Host.Run(.5f);

            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(.5f);
            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            Assert.Equal((uint)GnomeID.saci_02, saved.gnomes);
            Assert.True(saved.saciTimestamp.ContainsKey(1));
            Assert.True(panel.activeSelf);
            Assert.Equal("01", Get<UnityEngine.UI.Text>(sacis, "counterSaci").text);
            Assert.Equal(shot.transform, lv.camera.transform.parent.parent);
            Host.Run(5f);
            InputControl.current.Main.AButton.Press();
            Host.Run(1.5f);
            InputControl.current.Main.AButton.Release();
            Assert.Equal(lv.cameraPoint.transform, lv.camera.transform.parent.parent);
            Assert.Empty(Host.errors);
        }
    }
}
