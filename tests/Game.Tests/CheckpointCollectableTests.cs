using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CheckpointCollectableTests : GameTest
    {
        Level Rig()
        {
            Level lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            Host.Run(.5f);
            return lv;
        }

        static void Walk(Level lv, Vector3 to, float seconds = .3f)
        {
            lv.player.transform.position = to;
            Host.Run(seconds);
        }

        [Fact]
        public void W05_CheckpointSavesAndLoadRestores()
        {
            Level lv = Rig();
            CheckpointObject checkpoint = lv.Checkpoint(new Vector3(4, 0, 0));
            PickupableObject coin = lv.Coin(new Vector3(10, .5f, 0));
            Walk(lv, new Vector3(4, 0, 0));
            Assert.Equal(checkpoint, lv.checkpoints.lastCheckpoint);
            Assert.True(Get<GameObject>(checkpoint, "activeObj").activeSelf);
            Assert.True(Get<GameObject>(lv.game, "screenTitlePanel").activeSelf);
            Assert.Equal("CHECKPOINT", Get<UnityEngine.UI.Text>(lv.game, "screenTitleText").text);

            Walk(lv, new Vector3(10, 0, 0));
            Assert.Equal(1, lv.game.Coins);
            Assert.False(coin.transform.Find("CoinArt").gameObject.activeSelf);
            lv.checkpoints.Load();
            Host.Run(.5f);
            Assert.True(Vector3.Distance(checkpoint.spawnPosition.position, lv.player.transform.position) < .1f);
            Assert.Equal(0, lv.game.Coins);
            Assert.True(coin.transform.Find("CoinArt").gameObject.activeSelf);
            Assert.True(checkpoint.vfxRespawnParticles.isPlaying);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ManualResaveWithYOnlyWhenAllowedAndAfterLeaving()
        {
            Level lv = Rig();
            CheckpointObject checkpoint = lv.Checkpoint(new Vector3(4, 0, 0));
            GameObject button = Level.Child("ContextButton", checkpoint.transform);
            button.AddComponent<Animator>();
            Set(checkpoint, "contextButton", button);
            Set(checkpoint, "canSaveManually", true);
            Host.Step(1 / 60f);
            Walk(lv, new Vector3(4, 0, 0));
            Assert.False(button.activeSelf);
            ParticleSystem resave = Get<ParticleSystem>(checkpoint, "vfxResaveParticles");
            InputControl.current.Main.YButton.Press();
            Host.Run(.1f);
            InputControl.current.Main.YButton.Release();
            Assert.False(resave.isPlaying);

            Walk(lv, Vector3.zero);
            Walk(lv, new Vector3(4, 0, 0));
            Assert.True(button.activeSelf);
            lv.checkpoints.lastCheckpoint = null;
            InputControl.current.Main.YButton.Press();
            Host.Run(.1f);
            InputControl.current.Main.YButton.Release();
            Assert.Equal(checkpoint, lv.checkpoints.lastCheckpoint);
            Assert.True(resave.isPlaying);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void W06_PageFirstPickupSavesItsBitThenGivesCoins()
        {
            Level lv = Rig();
            DiaryPage page = lv.Page(new Vector3(6, .5f, 0), DiaryPageID.page_01);
            Walk(lv, new Vector3(6, 0, 0), 1f);
            Assert.NotEqual(0u, lv.game.LocalGameData.drPag & (uint)DiaryPageID.page_01);
            Assert.NotEqual(0u, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).drPag & (uint)DiaryPageID.page_01);
            Assert.Equal(1, lv.game.Pages);
            Host.Run(8f);
            Assert.Empty(Host.errors);
        }
    
        [Fact]
        public void PageTakenAfterCheckpointComesBackAsGhostThatGivesCoins()
        {
            Level lv = Rig();
            lv.Checkpoint(new Vector3(-4, 0, 0));
            DiaryPage page = lv.Page(new Vector3(6, .5f, 0), DiaryPageID.page_01);
            Walk(lv, new Vector3(-4, 0, 0));
            Walk(lv, new Vector3(6, 0, 0), 8f);
            Assert.False(Get<GameObject>(page, "collectObj").activeSelf);
            lv.checkpoints.Load();
            Host.Run(1f);
            Assert.True(page.GetComponent<Collider>().enabled);
            Assert.True(Get<GameObject>(page, "ghostObj").activeSelf);
            int coins = lv.game.Coins;
            Walk(lv, new Vector3(6, 0, 0), 1f);
            Assert.Equal(coins + 5, lv.game.Coins);
            Assert.Equal(1, lv.game.Pages);
            Assert.Empty(Host.errors);
        }
    }
}
