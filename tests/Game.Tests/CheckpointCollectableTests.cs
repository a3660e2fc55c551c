/*
 * Checks checkpoints and collectables on a flat 60 by 60 level. Rig builds the level and lets it
 * settle, and Walk teleports the player and runs time so that triggers fire. Collectables are
 * assembled by Item while inactive: it adds a trigger, an animator, effect prefabs and timed
 * camera points, wires and configures the item, then activates it so its start-up sees the
 * finished setup. Progress is checked both in the live game data and in what SaveLoad reads back
 * from the active slot, as bit flags per item ID. Private fields are read with Get and written
 * with Set.
 */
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

        /// <summary>
        /// The default 0.3 s is enough for a trigger enter to run; callers pass longer waits when a
        /// pickup's camera shots must finish.
        /// </summary>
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
            // Reaching the checkpoint must make it the last one, show its active art, and show the
            // title panel with the text CHECKPOINT.
            Assert.Equal(checkpoint, lv.checkpoints.lastCheckpoint);
            Assert.True(Get<GameObject>(checkpoint, "activeObj").activeSelf);
            Assert.True(Get<GameObject>(lv.game, "screenTitlePanel").activeSelf);
            Assert.Equal("CHECKPOINT", Get<UnityEngine.UI.Text>(lv.game, "screenTitleText").text);

            // Stepping off the coin and back onto it must not count the coin twice.
            Walk(lv, new Vector3(10, 0, 0));
            Walk(lv, new Vector3(7, 0, 0));
            Walk(lv, new Vector3(10, 0, 0));
            Assert.Equal(1, lv.game.Coins);   // a taken coin counts once
            Assert.False(coin.transform.Find("CoinArt").gameObject.activeSelf);
            // Load is expected to respawn the player at the checkpoint's spawn point and undo the
            // coin taken after the save: the count returns to 0, the art shows again, and the
            // respawn particles play.
            lv.checkpoints.Load();
            Host.Run(.5f);
            Assert.True(Vector3.Distance(checkpoint.spawnPosition.position, lv.player.transform.position) < .1f);
            Assert.Equal(0, lv.game.Coins);
            Assert.True(coin.transform.Find("CoinArt").gameObject.activeSelf);
            Assert.True(checkpoint.vfxRespawnParticles.isPlaying);
            Walk(lv, new Vector3(10, 0, 0));
            Assert.Equal(1, lv.game.Coins);   // the reload put it back
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ManualResaveWithYOnlyWhenAllowedAndAfterLeaving()
        {
            Level lv = Rig();
            CheckpointObject checkpoint = lv.Checkpoint(new Vector3(4, 0, 0));
            GameObject button = Level.Child("ContextButton", checkpoint.transform);
            button.AddComponent<Animator>();
            // A context button with an animator is attached, and manual saving is turned on; one
            // step runs start-up with both set.
            Set(checkpoint, "contextButton", button);
            Set(checkpoint, "canSaveManually", true);
            Host.Step(1 / 60f);
            // On the first arrival, the button stays hidden and pressing Y must not play the
            // resave particles.
            Walk(lv, new Vector3(4, 0, 0));
            Assert.False(button.activeSelf);
            ParticleSystem resave = Get<ParticleSystem>(checkpoint, "vfxResaveParticles");
            InputControl.current.Main.YButton.Press();
            Host.Run(.1f);
            InputControl.current.Main.YButton.Release();
            Assert.False(resave.isPlaying);

            // After leaving and coming back, the button shows. lastCheckpoint is cleared so that
            // the Y press can be seen to set it again and play the resave effect.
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
            // The page bit is checked in both the live data and the saved slot; a nonzero AND
            // means the bit is set.
            Assert.NotEqual(0u, lv.game.LocalGameData.drPag & (uint)DiaryPageID.page_01);
            Assert.NotEqual(0u, SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).drPag & (uint)DiaryPageID.page_01);
            Assert.Equal(1, lv.game.Pages);
            // Running 8 s lets the whole pickup sequence finish, so any error it logs fails the
            // test.
            Host.Run(8f);
            Assert.Empty(Host.errors);
        }
    
        [Fact]
        public void PageTakenAfterCheckpointComesBackAsGhostThatGivesCoins()
        {
            Level lv = Rig();
            // The checkpoint at x -4 is reached before the page at x 6 is taken, so the page
            // counts as progress made after the save.
            lv.Checkpoint(new Vector3(-4, 0, 0));
            DiaryPage page = lv.Page(new Vector3(6, .5f, 0), DiaryPageID.page_01);
            Walk(lv, new Vector3(-4, 0, 0));
            Walk(lv, new Vector3(6, 0, 0), 8f);
            Assert.False(Get<GameObject>(page, "collectObj").activeSelf);
            // After Load, the page comes back as a ghost with its collider enabled. Taking it
            // again adds 5 coins and leaves Pages at 1.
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

        /// <summary>
        /// Reuses the level's prefab of that name and adds a ParticleSystem only when it has none,
        /// so repeated calls never add a second one.
        /// </summary>
        static GameObject Fx(Level lv, string name)
        {
            GameObject prefab = lv.Prefab(name);
            if (prefab.GetComponent<ParticleSystem>() == null) prefab.AddComponent<ParticleSystem>();
            return prefab;
        }

        // A collectable as the scene holds it: trigger, animator, art, particles and timed camera shots, woken after setup
        static T Item<T>(Level lv, float x, System.Action<T> setup = null, params string[] shots) where T : Collectable
        {
            GameObject go = new GameObject(typeof(T).Name);
            // Unity does not run a component's start-up on an inactive object, so the item waits
            // until every field below is set.
            go.SetActive(false);
            go.transform.position = new Vector3(x, .5f, 0);
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<Animator>();
            T item = go.AddComponent<T>();
            Set(item, "vfxNewCollectPrefab", Fx(lv, "FX_NewCollect"));
            Set(item, "vfxOldCollectPrefab", Fx(lv, "FX_OldCollect"));
            foreach (string shot in shots)
            {
                // Each shot name becomes a child timed camera point with freezePlayer off, stored
                // in the item's field of the same name; the names passed must match real field
                // names.
                CameraPointTimed point = Level.Child(shot, go.transform).AddComponent<CameraPointTimed>();
                Set(point, "freezePlayer", false);
                Set(item, shot, point);
            }
            Level.Wire(item);
            setup?.Invoke(item);
            go.SetActive(true);
            return item;
        }

        /// <summary>
        /// Reflection finds the private nested enum m_kind and parses the kind by member name;
        /// Enum.Parse throws if the string matches no member.
        /// </summary>
        static void Kind(Collectable item, string kind) =>
            Set(item, "kind", System.Enum.Parse(typeof(Collectable).GetNestedType("m_kind", System.Reflection.BindingFlags.NonPublic), kind));

        [Fact]
        public void FourthTileUnhidesTheMajorPieceAndBothSave()
        {
            Level lv = Rig();
            // Three white tiles are already owned, so picking up the fourth completes the set.
            lv.game.LocalGameData.tiles_w = (uint)(Tiles.tA1 | Tiles.tA2 | Tiles.tA3);
            ChessMajorPiece king = Item<ChessMajorPiece>(lv, -6, k =>
            {
                Set(k, "pieceUniqueID", ChessPiece.King_White);
                Set(k, "vfxRevealPrefab", Fx(lv, "FX_Reveal"));
            }, "introducingCameraPoint", "collectingCameraPoint");
            Tiles[] ids = { Tiles.tA1, Tiles.tA2, Tiles.tA3, Tiles.tA4 };
            // Tiles are placed at x 66, 46, 26 and 6 for i 0 to 3, so only the fourth tile sits at
            // x 6 where the player walks. Its HUD ID is 1 << 3. The setup lambda captures the loop
            // variable i, which works only because Item calls it before the loop advances.
            for (int i = 0; i < 4; i++)
                Item<ChessTileCollectable>(lv, 6 + 20 * (3 - i), t =>
                {
                    Kind(t, "chessTile_white");
                    Set(t, "tileUniqueID", ids[i]);
                    Set(t, "hudLocalID", (TileLocalID)(1u << i));
                }, "collectingCameraPoint");
            Host.Run(.5f);
            GameObject[] icons = Get<GameObject[]>(lv.chessTiles, "tileIcons");
            // At start-up, icons show for the three owned tiles only, and the major piece is still
            // hidden.
            Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(icons, t => t.activeSelf));
            Assert.False(king.gameObject.activeSelf);

            Walk(lv, new Vector3(6, 0, 0));
            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            // The global white-tile mask now holds all four tiles. The level record holds only
            // this pickup's HUD ID, because the three earlier tiles were placed in the global mask
            // alone.
            Assert.Equal(0b1111u, saved.tiles_w);
            Assert.Equal((uint)TileLocalID.right, saved.levels[0].tiles);
            Assert.Equal(lv.player.prizeState, lv.player.currentState);
            Assert.True(Get<GameObject>(lv.congratsPanel, "panel").activeSelf);
            // After 3 s, the fourth icon shows, the congrats panel has closed, and the king is
            // revealed with its introducing shot active.
            Host.Run(3f);
            Assert.True(icons[3].activeSelf);
            Assert.False(Get<GameObject>(lv.congratsPanel, "panel").activeSelf);
            Assert.True(king.gameObject.activeSelf);
            Assert.Equal(Get<CameraPoint>(king, "introducingCameraPoint").transform, lv.camera.transform.parent.parent);

            Host.Run(3f);
            // Walking to the king at x -6 and waiting 3.5 s collects it; the piece is then saved
            // in both the global and level records.
            Walk(lv, new Vector3(-6, 0, 0), 3.5f);
            saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            Assert.Equal((uint)ChessPiece.King_White, saved.pieces);
            Assert.Equal((uint)ChessPiece.King_White, saved.levels[0].pieces);
            Assert.True(Get<UnityEngine.UI.Image>(lv.chessTiles, "majorPieceIcon").gameObject.activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void PieceOrbBraceletTableAndPileSaveTheirBitsOnFirstPickup()
        {
            Level lv = Rig();
            int breath = lv.game.Breath;
            Item<ChessMinorPiece>(lv, 4, p => Set(p, "pieceUniqueID", ChessPiece.Pawn_Black_2), "congratCamera");
            Item<BreathOrb>(lv, 8, o => Set(o, "uniqueID", BreathOrbID.orb_03), "congratCamera");
            Item<BraceletCollectable>(lv, 12, null, "congratCamera");
            DialogueRoot found = ScriptableObject.CreateInstance<DialogueRoot>();
            found.sentences.Add(new DialogueRoot.Sentence { text = "found_table", trigger = "" });
            CollectableTable table = Item<CollectableTable>(lv, 16, t =>
            {
                Kind(t, "table");
                Set(t, "dialogueFoundTable", found);
            }, "congratCamera");
            Item<CoinsPile>(lv, 20, p => Set(p, "uniqueID", CoinsPileID.pile_02));
            Host.Run(.5f);
            // The minor piece, orb and bracelet are walked to in turn, 4 s each so that their
            // congrat shots can finish.
            foreach (float x in new[] { 4f, 8f, 12f })
                Walk(lv, new Vector3(x, 0, 0), 4f);
            Assert.True(Get<UnityEngine.UI.Image>(lv.chessTiles, "pawnIcon").gameObject.activeSelf);
            Assert.Equal(breath + 1, lv.game.Breath);
            Walk(lv, new Vector3(16, 0, 0), 4f);
            // Holding A at the table is expected to bring it to its found state: the found-chess
            // object shows and the other is hidden.
            InputControl.current.Main.AButton.Press();
            Host.Run(.5f);
            InputControl.current.Main.AButton.Release();
            Host.Run(1f);
            Assert.True(Get<GameObject>(table, "showWhenFindChess").activeSelf);
            Assert.False(Get<GameObject>(table, "hideWhenFindChess").activeSelf);
            Walk(lv, new Vector3(20, 0, 0), 1f);
            // The test expects a coin total of exactly 100 at this point, after the pile.
            Assert.Equal(100, lv.game.Coins);

            GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
            Assert.Equal((uint)ChessPiece.Pawn_Black_2, saved.pieces);
            Assert.Equal((uint)ChessPiece.Pawn_Black_2, saved.levels[0].pieces);
            Assert.Equal((uint)BreathOrbID.orb_03, saved.brOrb);
            // Only bits 1 and 4 of gamebools_01 are checked, the ones the bracelet and table
            // pickups set here.
            Assert.Equal(0b10010u, saved.gamebools_01 & 0b10010u);
            Assert.Equal((uint)CoinsPileID.pile_02, saved.piles);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ItemsFoundBeforeGiveCoinsInstead()
        {
            Level lv = Rig();
            GameData data = lv.game.LocalGameData;
            // Every item is marked as already found, including both gamebools bits, so each pickup
            // below takes the found-before path.
            data.tiles_b = (uint)Tiles.tB1;
            data.pieces = (uint)ChessPiece.Pawn_White_1;
            data.brOrb = (uint)BreathOrbID.orb_01;
            data.gamebools_01 |= 0b10010;
            data.piles = (uint)CoinsPileID.pile_01;
            Item<ChessMajorPiece>(lv, -6, k => Set(k, "vfxRevealPrefab", Fx(lv, "FX_Reveal")), "introducingCameraPoint", "collectingCameraPoint");
            ChessTileCollectable tile = Item<ChessTileCollectable>(lv, 4, t =>
            {
                Kind(t, "chessTile_black");
                Set(t, "tileUniqueID", Tiles.tB1);
                Set(t, "hudLocalID", TileLocalID.left);
            }, "collectingCameraPoint");
            Item<ChessMinorPiece>(lv, 8, p => Set(p, "pieceUniqueID", ChessPiece.Pawn_White_1), "congratCamera");
            Item<BreathOrb>(lv, 12, o => Set(o, "uniqueID", BreathOrbID.orb_01), "congratCamera");
            Item<BraceletCollectable>(lv, 16, null, "congratCamera");
            Item<CollectableTable>(lv, 20, t => Kind(t, "table"), "congratCamera");
            Item<CoinsPile>(lv, 24, p => Set(p, "uniqueID", CoinsPileID.pile_01));
            Host.Run(.5f);
            // An owned tile shows its ghost art instead of its collect art.
            Assert.True(Get<GameObject>(tile, "ghostObj").activeSelf);
            Assert.False(Get<GameObject>(tile, "collectObj").activeSelf);
            // Walks x 4 to 24 in steps of 4, reaching the tile, minor piece, orb, bracelet, table
            // and pile in that order; none of them may put the player in the prize state.
            for (int x = 4; x <= 24; x += 4)
            {
                Walk(lv, new Vector3(x, 0, 0));
                Assert.NotEqual(lv.player.prizeState, lv.player.currentState);
            }
            // The sum follows that order: 5 coins each for the tile, piece, orb and bracelet, 0
            // for the table and 1 for the pile. The king at x -6 is never reached.
            Assert.Equal(5 + 5 + 5 + 5 + 0 + 1, lv.game.Coins);
            // Nothing found before may be written into the level record.
            Assert.Equal(0u, lv.game.LocalLevelData.tiles | lv.game.LocalLevelData.pieces);
            Assert.Empty(Host.errors);
        }
    }
}
