/*
 * Tests how GameMaster runs one level session: startup and loading the save slot, cutscene states
 * that freeze the player, the pause and options menus, restart and reload, game over and revive,
 * finishing a level, and multi-kill bonuses. Each test builds a level through Play, which runs one
 * second of play so startup has finished and the player has landed on the origin checkpoint. The
 * tests then drive the game through input taps, direct GameMaster calls and simulated time from
 * Host. Each test ends by checking that Host logged no errors.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // A level's session as GameMaster runs it: start, cutscene states, pause, game over, finish, multi-kill.
    public class SessionTests : GameTest
    {
        // The level on its ground, the player standing on a checkpoint at the origin, a second of play
        static Level Play(int levelId = 0)
        {
            // Every caller except the second half of the slot test uses a fresh Host, so Build
            // sets up its own save slot and scene objects.
            Level level = Level.Build(levelId);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 6));
            level.Checkpoint(Vector3.zero);
            // One simulated second lets startup finish, including writing the slot and the
            // fade-in, before any assertion runs.
            Host.Run(1f);
            return level;
        }

        static void TapAndWait(UnityEngine.InputSystem.InputAction action)
        {
            Tap(action);
            // The 0.3 seconds give menu animations and input handling time to respond before the
            // next check.
            Host.Run(.3f);
        }

        // The level's end: a trigger with its camera shot and the spot the player is placed on
        static FinalPointLevel FinishPoint(Vector3 position)
        {
            // The object stays inactive until every reference is set, so Unity runs
            // FinalPointLevel's Awake and OnEnable only after cameraPoint, centerPosition and
            // fxParticles are filled in.
            var go = new GameObject("FinalPoint");
            go.SetActive(false);
            go.transform.position = position;
            BoxCollider trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(1, 2, 3);
            // The trigger is 2 high, so a center of 1 makes it reach from the ground up to 2 units
            // above the point.
            trigger.center = new Vector3(0, 1, 0);
            FinalPointLevel point = go.AddComponent<FinalPointLevel>();
            Set(point, "cameraPoint", Level.Child("Shot", go.transform).AddComponent<CameraPoint>());
            Set(point, "centerPosition", Level.Child("Center", go.transform).transform);
            Set(point, "fxParticles", Level.Child("FX", go.transform).AddComponent<ParticleSystem>());
            go.SetActive(true);
            return point;
        }

        static GameData Saved() => SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());

        /// <summary>
        /// A heart counts only when its image has some fill, so emptied units are skipped; a fresh
        /// level shows 3.
        /// </summary>
        static int Hearts(Level level) => System.Array.FindAll(Get<Image[]>(level.healthBar, "units"), u => u.fillAmount > 0).Length;

        [Fact]
        public void F03_LevelStartCreatesTheSlotAndFadesIn()
        {
            Level level = Play(3);
            GameData saved = Saved();
            Assert.Equal(3, saved.lastPlayed);
            Assert.Equal(3, saved.levels[3].id);
            // The level's LocalLevelData must be the same object held in the slot's level
            // dictionary, so changes made during play reach the save.
            Assert.Same(level.game.LocalLevelData, level.game.LocalGameData.levels[3]);
            Assert.Equal((uint)SkinID.skin_00, level.game.LocalGameData.skins);
            // Five is the breath value a fresh slot gets; the next test shows a saved slot raising
            // it.
            Assert.Equal(5, level.game.Breath);
            Assert.Same(level.player, level.game.player);
            Assert.False(level.pausePanel.activeSelf || level.finishPanel.activeSelf || level.gameOverPanel.activeSelf);
            Assert.Equal(_GameState.play, level.game.state);
            // Half a second on top of Play's second lets the HUD finish its first view, so the
            // health bar's alpha has reached 1.
            Host.Run(.5f);   // the HUD's first quick view
            Assert.Equal(1f, level.healthBar.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(3, Hearts(level));
            Assert.Equal("00", Get<Text>(level.pagesCounter, "textLabel").text);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void LevelStartOnAnExistingSlotLoadsCoinsBreathAndTheLevel()
        {
            // A slot is written before the level starts so that startup has to load it instead of
            // creating a new one.
            var data = new GameData { spks = 120, brOrb = 0b111, totalDeaths = 2 };
            data.levels.Add(0, new LevelData { id = 0, fnsh = true, tiles = 5 });
            SaveLoad.Save(data, Utils.ActiveSaveSlot());

            Level level = Play(0);
            Assert.Equal(120, level.game.Coins);
            // With brOrb set to 0b111, breath is expected to be 8, against 5 on a fresh slot.
            Assert.Equal(8, level.game.Breath);
            Assert.True(level.game.LocalLevelData.fnsh);
            Assert.Equal(5u, level.game.LocalLevelData.tiles);
            // The two saved deaths appear as "02" on the pause menu, and the death counter object
            // is switched on.
            Assert.Equal("02", Get<Text>(level.game, "deathCounterPauseMenu").text);
            Assert.True(Get<GameObject>(level.game, "deathCounterObj").activeSelf);
            // a level the slot has not seen yet gets its data; early access skins stay locked (nothing bought)
            Host.Reset();
            // Reset clears the running level while keeping the saved slot, so level 4 starts on a
            // slot that has no entry for it yet.
            level = Play(4);
            Assert.Equal(4, Saved().levels[4].id);
            // Only the skin_01 bit is checked, which shows that adding the new level does not
            // unlock that skin.
            Assert.Equal(0u, level.game.LocalGameData.skins & (uint)SkinID.skin_01);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F04_CutsceneStatesFreezeAndReleaseThePlayer()
        {
            Level level = Play();
            GameMaster game = level.game;
            PlayerMaster player = level.player;
            int frozen = 0, released = 0;
            // The freeze and unfreeze events are static, and each of the three flag pairs below
            // raises each event once, giving the 3 and 3 checked further down.
            GameMaster.OnFreezePlayer += () => frozen++;
            GameMaster.OnUnfreezePlayer += () => released++;

            game.StaticPlayer = true;
            Assert.Same(player.staticState, player.currentState);
            Assert.Equal(_GameState.cutscene, game.state);
            game.StaticPlayer = false;
            Assert.Same(player.idleState, player.currentState);
            Assert.Equal(_GameState.play, game.state);

            game.PrizingPlayer = true;
            Assert.Same(player.prizeState, player.currentState);
            Assert.Equal(_GameState.cutscene, game.state);
            game.PrizingPlayer = false;
            Assert.Same(player.idleState, player.currentState);

            game.HidePlayer = true;
            Assert.False(player.playerVisibleArt.activeSelf);
            game.HidePlayer = false;
            Assert.True(player.playerVisibleArt.activeSelf);
            Assert.Equal(3, frozen);
            Assert.Equal(3, released);

            game.SecondaryPlayer = true;
            Assert.Equal(_GameState.secPlayer, game.state);
            game.SecondaryPlayer = false;
            Assert.Same(player.idleState, player.currentState);
            Assert.Equal(_GameState.play, game.state);

            // SafeChangeState waits a frame before applying the change: the state is still play
            // right after the call and only becomes cutscene after one step.
            Call(game, "SafeChangeState", _GameState.cutscene, _GameState.play);
            Assert.Equal(_GameState.play, game.state);
            Host.Step(1 / 60f);
            Assert.Equal(_GameState.cutscene, game.state);
            // ExternalPause is ignored during a cutscene, but once the state is play it pauses the
            // game and sets timeScale to 0.
            game.ExternalPause(true);
            Assert.False(game.isPaused);

            game.state = _GameState.play;
            game.ExternalPause(true);
            Assert.True(game.isPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F05_PauseOptionsResumeAndQuitToTheMenu()
        {
            Level level = Play();
            GameMaster game = level.game;
            var controls = InputControl.current.Main;

            TapAndWait(controls.Start);
            Assert.True(game.isPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(level.pausePanel.activeSelf);
            Assert.Equal(_GameState.pause, game.state);

            // Options opens on top of pause, so the first B press returns to pause and triggers
            // the panel's exit animation, and a second B press resumes play.
            game.ToggleOptions();
            Assert.True(level.optionsPanel.activeSelf);
            Assert.Equal(_GameState.options, game.state);
            TapAndWait(controls.BButton);
            Assert.Equal(_GameState.pause, game.state);
            Assert.True(level.optionsPanel.GetComponent<Animator>().GetBool("exit"));

            TapAndWait(controls.BButton);
            Assert.False(game.isPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(_GameState.play, game.state);

            TapAndWait(controls.Back);
            // Back opens the quit prompt, QuitConfirm asks for confirmation, and A then loads
            // MainMenu with timeScale set back to 1.
            game.QuitConfirm();
            TapAndWait(controls.AButton);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void RestartGoesBackToTheCheckpointAndReloadReloadsTheScene()
        {
            Level level = Play();
            level.player.transform.position = new Vector3(8, 0, 0);
            // Restarting from a paused state checks that RestartLevel also unpauses the game and
            // restores timeScale.
            level.game.ExternalPause(true);
            Host.Run(.3f);
            level.game.RestartLevel();
            // The player was moved to x = 8, and the restart must put them back on the checkpoint
            // at x = 0.
            Assert.Equal(0f, level.player.transform.position.x, 2);
            Assert.False(level.game.isPaused);
            Assert.Equal(1f, Time.timeScale);
            Host.Step(1 / 60f);
            // The state goes back to play only after one frame, the same one-frame delay seen with
            // SafeChangeState.
            Assert.Equal(_GameState.play, level.game.state);

            SceneManager.LoadScene("Level_00");
            Level.Build(0).game.ReloadLevel();
            Assert.Equal("Level_00", SceneManager.GetActiveScene().name);
            Host.Step(1 / 60f);
            // After one frame no GameMaster is left, because the scene reload replaces the objects
            // that Build created.
            Assert.Null(Object.FindObjectOfType<GameMaster>());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F06_GameOverDrainsTheReviveCostAndRetriesAtTheCheckpoint()
        {
            Level level = Play();
            GameMaster game = level.game;
            game.Coins = 120;
            level.player.transform.position = new Vector3(8, 0, 0);
            int gameOvers = 0;
            GameMaster.GameOverDelegate += () => gameOvers++;

            // This lowers health to exactly one heart, whatever it started at, so the next hit of
            // -1 is the one that causes game over.
            game.AddHealth(1 - game.Health);
            Assert.Equal(1, Hearts(level));
            game.AddHealth(-1);
            Assert.Equal(_GameState.gameover, game.state);
            Assert.True(level.gameOverPanel.activeSelf);
            Assert.Equal(1, gameOvers);
            // The death is counted as soon as game over starts, and the save after the revive
            // keeps that count at 1.
            Assert.Equal(1, game.LocalGameData.totalDeaths);

            Host.Run(8f);
            // Eight seconds cover the game over sequence and the automatic revive: 120 coins minus
            // the revive cost leaves 70, which is saved. Health returns to 3 and the player goes
            // back to the checkpoint.
            Assert.Equal(70, game.Coins);
            Assert.Equal(70, Saved().spks);
            Assert.Equal(1, Saved().totalDeaths);
            Assert.Equal(_GameState.play, game.state);
            Assert.Equal(3, game.Health);
            Assert.Equal(3, Hearts(level));
            Assert.Equal(0f, level.player.transform.position.x, 1);
            Assert.False(level.retryPanel.activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void GameOverWithoutCoinsAsksForRetry()
        {
            Level level = Play();
            // The level starts with 0 coins, which is less than the revive cost, so instead of an
            // automatic revive the game stays in game over and shows the retry panel.
            level.game.AddHealth(-level.game.Health);
            Host.Run(8f);
            Assert.Equal(0, level.game.Coins);
            Assert.True(level.retryPanel.activeSelf);
            Assert.Equal(_GameState.gameover, level.game.state);

            // Pressing Start on the retry panel retries the level, and after one more second the
            // game is back in play.
            TapAndWait(InputControl.current.Main.Start);
            Host.Run(1f);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F07_FinishLevelSavesUnlocksTheNextAndShowsThePanel()
        {
            Level level = Play(2);
            FinishPoint(new Vector3(3, 0, 0));
            Enemy01 enemy = level.Enemy(new Vector3(6, 0, 0));
            Host.Run(.5f);
            level.game.Coins = 33;
            // The coins and pieces are set after startup so they are not overwritten by the slot
            // loading, and the saved result must reflect them.
            level.game.LocalLevelData.pieces = 0x1;

            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            // Holding right for 2.5 seconds walks the player into the trigger at x = 3, where
            // finishing locks them in place.
            Host.Run(2.5f);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Assert.Equal(_GameState.finished, level.game.state);
            Assert.Equal(3f, level.player.transform.position.x, 1);
            GameData saved = Saved();
            Assert.True(saved.levels[2].fnsh);
            Assert.Equal(33, saved.spks);
            // Finishing level 2 adds an entry for level 3 to the slot and sets newLv.
            Assert.Equal(3, saved.levels[3].id);
            Assert.True(saved.newLv);
            Assert.Same(level.player.finishState, level.player.currentState);

            Host.Run(1f);
            // The enemy left alive at x = 6 is expected to be dead one second after the finish.
            Assert.Same(enemy.deadState, enemy.currentState);
            Assert.True(level.finishPanel.activeSelf);
            // These are the finish panel's collectible counters, read as the texts produced by the
            // tiles and pieces values set above.
            Assert.Equal("0/4", Get<Text>(level.game, "tilesCounter").text);
            Assert.Equal("1/1", Get<Text>(level.game, "minorCounter").text);
            Assert.Equal("0/1", Get<Text>(level.game, "majorCounter").text);

            Host.Run(1f);
            TapAndWait(InputControl.current.Main.AButton);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void F08_TwoKillsInTheWindowMakeADoubleKill()
        {
            Level level = Play();
            // The kills are 0.2 seconds apart, which is inside the window, and the second kill
            // makes a double kill worth +2 coins. The panel is hidden again two seconds later.
            level.game.AddKill();
            Host.Run(.2f);
            level.game.AddKill();
            Host.Run(1f);
            Assert.Equal(2, level.game.Coins);
            Assert.Equal("+2", Get<Text>(level.tupleKill, "bonusLabel").text);
            Assert.Equal(Lang.GetString("double_kill").ToUpper(), Get<Text>(level.tupleKill, "killLabel").text);
            Assert.True(Get<GameObject>(level.tupleKill, "panel").activeSelf);
            Host.Run(2f);
            Assert.False(Get<GameObject>(level.tupleKill, "panel").activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void KillBonusGrowsWithTheCountAndNeedsTheWindow()
        {
            Level level = Play();
            // The bonus is indexed by the kill count in a chain; chains of 1 kill pay nothing and
            // chains of 7 or 8 kills pay 50.
            int[] bonus = { 0, 0, 2, 5, 8, 15, 30, 50, 50 };
            for (int kills = 1; kills <= 8; kills++)
            {
                int before = level.game.Coins;
                for (int k = 0; k < kills; k++)
                {
                    level.game.AddKill();
                    Host.Run(.1f);
                }
                // The extra second closes the window so the chain is paid out before coins are
                // counted; run 3, for example, adds 5.
                Host.Run(1f);
                Assert.Equal(bonus[kills], level.game.Coins - before);
            }
            // kills further apart than the window don't add up
            level.game.AddKill();
            Host.Run(.6f);
            level.game.AddKill();
            Host.Run(1f);
            // The runs for 1 through 8 kills add 0+2+5+8+15+30+50+50 = 160, and two kills 0.6
            // seconds apart add nothing. The window is therefore longer than 0.2 seconds but
            // shorter than 0.6 seconds.
            Assert.Equal(160, level.game.Coins);
            // no bonus once the game is over
            level.game.AddKill();
            level.game.AddKill();
            // The state changes to gameover before the window closes, so the pending two-kill
            // chain pays nothing.
            level.game.state = _GameState.gameover;
            Host.Run(1f);
            Assert.Equal(160, level.game.Coins);
            Assert.Empty(Host.errors);
        }
    }
}
