/*
 * Tests Pru, the second player, on a level built by Play with ground, a checkpoint at the origin
 * and Pru placed three units along x. Play must run first in each test, because it fills the level
 * and pru fields that every helper reads. B taps drive the swap and A taps drive flying; results
 * are read from Pru's current state, compared by reference with her state objects fetched by name
 * through S, and from the game state, active camera and canvas alpha values. Stamina, health and
 * canvas parts are likewise read by member name through Get.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    // Pru, the second player: swapping with Raccoo, flying on stamina, her health.
    public class PruTests : GameTest
    {
        Level level;
        PlayerPru pru;
        /// <summary>
        /// Shortcut to the Main action map of the current controls, used for every tap in these
        /// tests.
        /// </summary>
        static Controls.MainActions Main => InputControl.current.Main;

        // A level with Raccoo at its checkpoint and Pru beside him, made available with swapping allowed
        void Play(bool swap = true)
        {
            level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(30, 1, 10));
            level.Checkpoint(Vector3.zero);
            pru = level.Pru(new Vector3(3, 0, 0));
            // Half a second lets the level start before swap permission and availability are set.
            Host.Run(.5f);
            // A swap needs both this permission and availability, as the last test shows by
            // clearing each in turn.
            pru.SetSwap(swap);
            pru.SetAvailable(true);
        }

        /// <summary>
        /// Returns a named member of Pru, such as idleState, as a plain object so Assert.Same can
        /// compare it with currentState by reference.
        /// </summary>
        object S(string state) => Get<object>(pru, state);
        float Stamina => Get<float>(pru, "m_realStamina");
        HealthBar PruHealthBar => Get<HealthBar>(Get<PlayerPruCanvas>(pru, "pruCanvas"), "healthBar");

        /// <summary>
        /// Alpha of the CanvasGroup on the component's object; 0 is treated as hidden and 1 as
        /// fully shown in these checks.
        /// </summary>
        static float Alpha(Component ui) => ui.GetComponent<CanvasGroup>().alpha;

        [Fact]
        public void P10_SwapRaccooAndPru()
        {
            Play();
            Host.Run(4.5f);   // the level's first quick view of the HUD is over
            // B swaps to Pru: she goes idle, Raccoo is held in his static state, the game state
            // becomes secPlayer, her camera point becomes active and the HUD shows her health bar
            // instead of his.
            Tap(Main.BButton);
            Host.Run(.5f);
            Assert.Same(S("idleState"), pru.currentState);
            Assert.Same(level.player.staticState, level.player.currentState);
            Assert.Equal(_GameState.secPlayer, level.game.state);
            Assert.Equal(Get<CameraPoint>(pru, "cam").myId, CameraSystemManager.activeId);
            Assert.Equal(0f, Alpha(level.healthBar));
            Assert.Equal(1f, Alpha(PruHealthBar));
            // The swap effect must sit half a unit above Pru's position, within 0.01 units.
            Assert.True((Get<SwapPlayerEffect>(pru, "swapEffect").transform.position - (pru.transform.position + Vector3.up * .5f)).magnitude < .01f);

            // A second B swaps back: Pru inactive, Raccoo idle, state play, the level's camera
            // point active and her bar hidden.
            Tap(Main.BButton);
            Host.Run(.5f);
            Assert.Same(S("inactiveState"), pru.currentState);
            Assert.Same(level.player.idleState, level.player.currentState);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Equal(level.cameraPoint.myId, CameraSystemManager.activeId);
            Assert.Equal(0f, Alpha(PruHealthBar));

            pru.DisableAndHide();   // a hidden Pru takes no swap
            Tap(Main.BButton);
            Host.Run(.5f);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P11_PruFlapsOnStamina()
        {
            Play();
            Tap(Main.BButton);
            Host.Run(.3f);
            // Full stamina is 1, as the later checks show; the first flap leaves it at about 0.75.
            Tap(Main.AButton);
            Assert.Equal(.75f, Stamina, 1);
            Host.Run(.2f);
            Assert.Same(S("flyingState"), pru.currentState);
            Assert.True(pru.transform.position.y > .3f);
            // Three more quick flaps exhaust her, putting her in noStaminaState with the stamina
            // bar fill below half.
            for (int i = 0; i < 3; i++) { Tap(Main.AButton); Host.Run(.05f); }
            Assert.Same(S("noStaminaState"), pru.currentState);
            Assert.True(UIPruStamina.mainFill < .5f);
            Tap(Main.AButton);   // no flap while exhausted
            Assert.True(Stamina <= .1f);

            // She falls and lands still exhausted; after a further 2.5 s she is idle and the bar
            // is full again.
            Host.Run(2f);
            Assert.True(Get<SeventhController>(pru, "sc").isGrounded);
            Assert.Same(S("noStaminaState"), pru.currentState);
            Host.Run(1f);
            Assert.Equal(1f, Alpha(Get<UIPruStamina>(Get<PlayerPruCanvas>(pru, "pruCanvas"), "staminaBar")));   // shown while she recovers
            Host.Run(1.5f);
            Assert.Same(S("idleState"), pru.currentState);
            Assert.True(UIPruStamina.mainFill > .99f);

            // a seed refills her at once
            Tap(Main.AButton);
            Host.Run(.1f);
            Assert.True(Stamina < .8f);
            var seed = PickupTests.Pickup<PickupableObject>(level, "pruSeed", pru.transform.position);
            seed.gameObject.SetActive(true);
            Host.Run(.05f);
            Assert.Equal(1f, Stamina, 2);

            Object.Destroy(pru.gameObject);   // gone with her scene, A flaps no one
            Host.Step(1 / 60f);
            // Counts flap sounds recorded before the tap, so the comparison after it shows no new
            // flap sound once Pru is destroyed.
            int flaps = FMODUnity.RuntimeManager.played.FindAll(e => e.path == "event:/Pru/Flap").Count;
            Tap(Main.AButton);
            Assert.Equal(flaps, FMODUnity.RuntimeManager.played.FindAll(e => e.path == "event:/Pru/Flap").Count);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P12_PruDiesAndIsRestoredAtCheckpoint()
        {
            Play();
            Tap(Main.BButton);
            Host.Run(.3f);
            for (int hit = 0; hit < 3; hit++)
            {
                // Of each pair of hits only the first lands, so health goes 3, 2, 1, 0 over the
                // rounds; the 1.5 s wait lets the invulnerable window end before the next round.
                pru.ApplyDamage(1, Vector3.right, ObjectKind.enemy);
                pru.ApplyDamage(1, Vector3.right, ObjectKind.enemy);   // within the i-frames: nothing
                Assert.Equal(2 - hit, Get<int>(pru, "health"));
                Host.Run(1.5f);
            }
            Assert.Same(S("deadState"), pru.currentState);
            Assert.Equal(_GameState.gameover, level.game.state);

            // After 4 s on the game-over screen, Start retries; Pru returns to full health,
            // inactive, at her placement point (3, 0, 0), and play resumes.
            Host.Run(4f);
            Tap(Main.Start);   // retry
            Host.Run(1f);
            Assert.Equal(3, Get<int>(pru, "health"));
            Assert.Same(S("inactiveState"), pru.currentState);
            Assert.Equal(new Vector3(3, 0, 0), pru.transform.position);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SwapNeedsPermissionAndAvailabilityAndHealthStopsAtThree()
        {
            // Without swap permission B does nothing; with permission but Pru unavailable it still
            // does nothing.
            Play(swap: false);
            Tap(Main.BButton);
            Assert.Equal(_GameState.play, level.game.state);
            pru.SetSwap(true);
            pru.SetAvailable(false);
            Tap(Main.BButton);
            Assert.Equal(_GameState.play, level.game.state);

            // taken away while she plays: Raccoo plays again
            pru.SetAvailable(true);
            Tap(Main.BButton);
            Assert.Equal(_GameState.secPlayer, level.game.state);
            // Making her unavailable during her turn hands control back to Raccoo within one
            // frame.
            pru.SetAvailable(false);
            Host.Step(1 / 60f);
            Assert.Equal(_GameState.play, level.game.state);
            Assert.Same(S("inactiveState"), pru.currentState);

            // a heart taken by Pru heals her, up to 3, not Raccoo
            pru.SetAvailable(true);
            Tap(Main.BButton);
            // One hit brings her to 2; the health pickup restores her to 3 and no higher, and
            // Raccoo's health is unchanged.
            pru.ApplyDamage(1, Vector3.right, ObjectKind.enemy);
            Host.Run(1.5f);
            int raccoo = level.game.Health;
            PickupTests.Pickup<PickupableObject>(level, "health", pru.transform.position, 2).gameObject.SetActive(true);
            Host.Run(.1f);
            Assert.Equal(3, Get<int>(pru, "health"));
            Assert.Equal(raccoo, level.game.Health);
            // AddHealth returns false when she is already at 3.
            Assert.False(pru.AddHealth(1));
            Assert.Empty(Host.errors);
        }
    }
}
