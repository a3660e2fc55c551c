/*
 * Checks the game's services through their public calls: sounds MasterSFX sends to the audio
 * runtime, the purchase gift value when nothing was bought, and Lang lookups. It also covers the
 * Utils helpers for the save slot, bits, digits, progress, transforms, scenes and lists. Each test
 * stands alone and only reads results back.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The game's services: MasterSFX, the purchase check, Utils, Lang.
    public class ServicesTests : GameTest
    {
        [Fact]
        public void MasterSfxPlaysTheCoinAndBreathSoundsItIsGiven()
        {
            MasterSFX sfx = Make<MasterSFX>();
            Set(sfx, "coinSfx", "event:/Coin");
            Set(sfx, "breathbarUnitSfx", "event:/BreathUnit");
            // One frame lets the component wake with the event paths set above.
            Host.Step(1f / 60f);

            sfx.PlayCoin();
            sfx.PlayBreathBarDamage();

            Assert.True(RuntimeManager.WasPlayed("event:/Coin"));
            // The breath sound is a held instance, not a one-shot: the last breath event carries
            // damage 1 and is still playing.
            PlayedEvent breath = RuntimeManager.played.FindLast(e => e.path == "event:/BreathUnit");
            Assert.False(breath.oneShot);
            Assert.Equal(1f, breath.parameters["damage"]);
            Assert.Equal(PLAYBACK_STATE.PLAYING, breath.state);
        }

        [Fact]
        public void NothingBoughtGivesNoGift()
        {
            Make<SteamManager>();
            // m_isInitialized is set false through a new instance, and Value then reads 0.
            Set(new PurchaseGiftManager(), "m_isInitialized", false);

            Assert.Equal(0, PurchaseGiftManager.Value);
        }

        [Fact]
        public void UtilsKeepsTheSaveSlotAndCountsBitsAndDigits()
        {
            // The active slot is "data" until SetActiveSaveSlot changes it.
            Assert.Equal("data", Utils.ActiveSaveSlot());
            Utils.SetActiveSaveSlot("data2");
            Assert.Equal("data2", Utils.ActiveSaveSlot());

            // 0b1011 has three set bits, and the set bit of 0b10000 is at index 4 counting from
            // the right.
            Assert.Equal(3, 0b1011u.BitCount());
            Assert.Equal(4, Utils.BitIndex(0b10000u));
            // Digit indexes count from the right starting at 0: index 1 of 321 is 2, and writing 9
            // there gives 391.
            Assert.Equal(2, Utils.GetIntDigitAt(321, 1));
            Assert.Equal(391, Utils.ChangeDigitAtIndex(321, 9, 1));
            // Lerp reads the vector as a range, so halfway from 0 to 10 is 5.
            Assert.Equal(5f, Utils.Lerp(new Vector2(0, 10), 0.5f));
        }

        [Fact]
        public void ProgressIsTheShareOfWhatWasFound()
        {
            var data = new GameData();
            Assert.Equal(0f, Utils.GetProgress(data));

            // All 32 piece bits give a share strictly between 0 and 1, and filling both tile
            // fields raises it, so more than one kind of find feeds the total.
            data.pieces = 0xFFFFFFFF;
            float piecesOnly = Utils.GetProgress(data);
            data.tiles_w = data.tiles_b = 0xFFFFFFFF;
            Assert.InRange(piecesOnly, 0.01f, 0.99f);
            Assert.True(Utils.GetProgress(data) > piecesOnly);
        }

        [Fact]
        public void ObjectStateRestoresTheTransform()
        {
            Transform t = new GameObject("Box").transform;
            t.position = new Vector3(1, 0, 0);
            // The saved state keeps position and scale, so Load undoes both later changes.
            Utils.SaveObjectState(default, out ObjectState saved, t);
            t.position = new Vector3(5, 5, 5);
            t.localScale = Vector3.one * 2;

            Utils.Load(saved, t);

            Assert.Equal(new Vector3(1, 0, 0), t.position);
            Assert.Equal(Vector3.one, t.localScale);
        }

        [Fact]
        public void CallSceneLoadsItAndListsShuffleInPlace()
        {
            Utils.CallScene("Level_01");
            Assert.Equal("Level_01", SceneManager.GetActiveScene().name);

            var list = new List<int> { 1, 2, 3, 4, 5 };
            // Sorting after Shuffle gives back the same five values, so Shuffle only reorders the
            // list.
            list.Shuffle();
            list.Sort();
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, list);
            Assert.Contains(list.GetRandomElement(), list);
        }

        [Fact]
        public void LangReadsItsTableAndKnowsWhatItLacks()
        {
            Assert.Equal("A chess piece", Lang.GetString("a_chess_piece"));
            Assert.True(Lang.ContainsString("skin_default"));
            Assert.False(Lang.ContainsString("skin_default_subtitle"));
            // A missing key comes back unchanged as the result.
            Assert.Equal("no_such_key", Lang.GetString("no_such_key"));
        }
    }
}
