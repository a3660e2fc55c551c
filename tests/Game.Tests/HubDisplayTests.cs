/*
 * Drives the hub's display props (chess table, orbs counter, chess showroom and a plain button
 * trigger) through a built level. Each test sets save bits in LocalGameData, builds the displays
 * with Display, runs the host so they read the save, then checks which child objects show and what
 * the counter labels say. It then moves the player into a display's trigger, presses A to enter
 * its camera shot and B to leave, checking where the camera rig hangs and the player's state.
 * Display parents panels under lv.hud, so lv must be built first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HubDisplayTests : GameTest
    {
        /// <summary>
        /// Assigned by each test from Level.Build before any call to Display, which puts every
        /// panel under this level's hud.
        /// </summary>
        Level lv;

        // A display standing at x with its trigger, camera shot and panel, wired before it wakes
        T Display<T>(float x, out CameraPoint shot, out GameObject panel) where T : ButtonInteractable
        {
            GameObject go = new GameObject(typeof(T).Name);
            // The object stays inactive while its components and fields are added, so the
            // display's Awake and OnEnable run only when the test activates it, with every field
            // already in place.
            go.SetActive(false);
            go.transform.position = new Vector3(x, 0, 0);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(2, 2, 2);
            T display = go.AddComponent<T>();
            Set(display, "actionStart", ActionTag.toGrab);
            Set(display, "actionEnd", ActionTag.toDrop);
            // The shot is a child of the display; while the display is in use the camera rig's
            // grandparent must be this transform.
            shot = Level.Child("Shot", go.transform).AddComponent<CameraPoint>();
            Set(display, "cameraPoint", shot);
            panel = Level.Child("Panel", lv.hud);
            panel.AddComponent<Animator>();
            // ButtonInteractTrigger is given no panel field; its panel object is still made under
            // the hud but never handed to it.
            if (!(display is ButtonInteractTrigger)) Set(display, "panel", panel);
            Level.Wire(display);
            return display;
        }

        void Press(UnityEngine.InputSystem.InputAction button)
        {
            // Holds the button for a tenth of a second, then lets a further 0.9 s run so the
            // camera move and panel change have finished before the next assertion.
            button.Press();
            Host.Run(.1f);
            button.Release();
            Host.Run(.9f);
        }

        [Fact]
        public void W09_ChessTableShowsTilesAndOpensWithA()
        {
            lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            // Bit 0b10 of gamebools_01 is the flag the table needs to stay visible; the second
            // test leaves it unset and expects the table hidden. tiles_w has bits 0 and 2 set and
            // tiles_b bit 0, three in all, hence "03/64".
            lv.game.LocalGameData.gamebools_01 |= 0b10;
            lv.game.LocalGameData.tiles_w = 0b101;
            lv.game.LocalGameData.tiles_b = 0b1;
            ChessTable table = Display<ChessTable>(6, out CameraPoint shot, out GameObject panel);
            var tiles = new List<GameObject>();
            // Three white tile objects stand for bits 0 to 2 of tiles_w = 0b101, so the first and
            // third are expected shown and the middle one hidden.
            for (int i = 0; i < 3; i++) tiles.Add(Level.Child("TileW" + i, table.transform));
            Set(table, "tiles_w", tiles);
            table.gameObject.SetActive(true);
            Host.Run(.3f);
            Assert.Equal("03/64", Get<Text>(table, "counter").text);
            Assert.Equal(new[] { true, false, true }, tiles.ConvertAll(t => t.activeSelf));

            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(.2f);
            Press(InputControl.current.Main.AButton);
            Assert.True(panel.activeSelf);
            Assert.Equal(shot.transform, lv.camera.transform.parent.parent);
            // While the display is in use the player is held in staticState; after B he must be in
            // some other state.
            Assert.Equal(lv.player.staticState, lv.player.currentState);
            Press(InputControl.current.Main.BButton);
            Assert.Equal(lv.cameraPoint.transform, lv.camera.transform.parent.parent);
            Assert.NotEqual(lv.player.staticState, lv.player.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void TableHidesWithoutItsFlagOrbsCountAndButtonTriggerShoots()
        {
            lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            // brOrb = 0b1001 sets bits 0 and 3, so orb objects 0 and 3 are expected shown, and the
            // two set bits give "02/10".
            lv.game.LocalGameData.brOrb = 0b1001;
            ChessTable table = Display<ChessTable>(-6, out _, out _);
            table.gameObject.SetActive(true);
            OrbsHomeCounter orbs = Display<OrbsHomeCounter>(6, out CameraPoint orbShot, out GameObject orbPanel);
            var orbObjs = new List<GameObject>();
            for (int i = 0; i < 4; i++) orbObjs.Add(Level.Child("Orb" + i, orbs.transform));
            Set(orbs, "orbs", orbObjs);
            orbs.gameObject.SetActive(true);
            ButtonInteractTrigger button = Display<ButtonInteractTrigger>(12, out CameraPoint buttonShot, out _);
            button.gameObject.SetActive(true);
            Host.Run(.3f);
            Assert.False(table.gameObject.activeSelf);
            Assert.Equal(new[] { true, false, false, true }, orbObjs.ConvertAll(o => o.activeSelf));

            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(.2f);
            Press(InputControl.current.Main.AButton);
            Assert.Equal("02/10", Get<Text>(orbs, "orbsCounter").text);
            Assert.True(orbPanel.activeSelf);
            Assert.Equal(orbShot.transform, lv.camera.transform.parent.parent);
            Press(InputControl.current.Main.BButton);

            lv.player.transform.position = new Vector3(12, 0, 0);
            Host.Run(.2f);
            Press(InputControl.current.Main.AButton);
            Assert.Equal(buttonShot.transform, lv.camera.transform.parent.parent);
            Press(InputControl.current.Main.BButton);
            Assert.Equal(lv.cameraPoint.transform, lv.camera.transform.parent.parent);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ChessPiecesShowroomShowsTheSavedPieces()
        {
            lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            // The save holds two white pieces, Pawn_White_1 and Queen_White, and one black,
            // King_Black, hence "02/16" and "01/16".
            lv.game.LocalGameData.pieces = (uint)(ChessPiece.Pawn_White_1 | ChessPiece.Queen_White | ChessPiece.King_Black);
            ChessPiecesShowroom room = Display<ChessPiecesShowroom>(6, out CameraPoint shot, out GameObject panel);
            var pieces = new List<ShowroomPiece>();
            // Of the three showroom entries only Pawn_White_2 is absent from the save, so the
            // middle object is expected hidden; Queen_White has no entry yet still counts.
            foreach (ChessPiece kind in new[] { ChessPiece.Pawn_White_1, ChessPiece.Pawn_White_2, ChessPiece.King_Black })
                pieces.Add(new ShowroomPiece { pieceObj = Level.Child(kind.ToString(), room.transform), pieceKind = kind });
            Set(room, "pieces", pieces);
            room.gameObject.SetActive(true);
            Host.Run(.3f);
            Assert.Equal(new[] { true, false, true }, pieces.ConvertAll(p => p.pieceObj.activeSelf));
            Assert.Equal("02/16", Get<Text>(room, "whiteCounter").text);
            Assert.Equal("01/16", Get<Text>(room, "blackCounter").text);
            Assert.False(panel.activeSelf);

            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(.2f);
            Press(InputControl.current.Main.AButton);
            Assert.True(panel.activeSelf);
            Assert.Equal(shot.transform, lv.camera.transform.parent.parent);
            Press(InputControl.current.Main.BButton);
            Assert.Equal(lv.cameraPoint.transform, lv.camera.transform.parent.parent);
            Assert.Empty(Host.errors);
        }
    }
}
