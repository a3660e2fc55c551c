/*
 * Checks feedback components on bare GameObjects, without building a level. A gamepad's motors are
 * driven through the input user system, shadows are placed on ground found on layer 8, and a
 * material flag blinks after damage. The second test covers the empty cases: rumble with no pad in
 * use, and shadows with nothing beneath them until a floor appears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using Xunit;

namespace Game.Tests
{
    // Rumble on the gamepad, shadows on the ground, the damage flicker.
    public class FeedbackTests : GameTest
    {
        /// <summary>
        /// Layer index of the floor. The components receive the mask 1 &lt;&lt; 8 = 256.
        /// </summary>
        const int Ground = 8;

        /// <summary>
        /// A 20 by 20 box one unit thick, centred half a unit below top, so its upper face lies
        /// exactly at y = top.
        /// </summary>
        static BoxCollider Floor(float top)
        {
            BoxCollider box = Make<BoxCollider>("Ground", new Vector3(0, top - .5f, 0));
            box.size = new Vector3(20, 1, 20);
            box.gameObject.layer = Ground;
            return box;
        }

        /// <summary>
        /// Vector equality within 1e-4; prints the actual vector if the check fails.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, actual.ToString());

        static Transform Child(Component parent, string name) => Level.Child(name, parent.transform).transform;

        [Fact]
        public void P15_RumbleShadowsAndFlicker()
        {
            // rumble: the pad the player uses shakes for the preset's time
            RumbleManager rumble = Make<RumbleManager>();
            // The pad is connected and stepped once. ControlsChanged then marks it as the device
            // in use, so the rumble has a target.
            Gamepad pad = Gamepad.Connect();
            Host.Step(.02f);
            InputUser.NotifyChange(InputUserChange.ControlsChanged, pad);
            rumble.StartRumble(RumbleManager.damage);
            Host.Step(.02f);
            // The damage preset drives the motors at 1 and 0.75. Both are back at 0 after 0.2 s.
            Assert.Equal((1f, .75f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
            Host.Run(.2f);
            Assert.Equal((0f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));

            // shadows: each projector sits on the ground under its object
            Floor(1f);
            PlayerShadow playerShadow = Make<PlayerShadow>("Raccoo", new Vector3(1, 4, 0));
            playerShadow.layer = 1 << Ground;
            playerShadow.projector = Child(playerShadow, "Projector");
            FollowPlayer follow = Make<FollowPlayer>("Boomerang", new Vector3(-2, 3, 1));
            follow.layer = 1 << Ground;
            follow.projector = Child(follow, "Projector");
            GameObject prefab = new GameObject("ShadowQuad");
            prefab.AddComponent<MeshRenderer>();
            GameObject enemy = new GameObject("Enemy");
            enemy.SetActive(false);
            enemy.transform.position = new Vector3(3, 6, -2);
            FakeShadow fake = enemy.AddComponent<FakeShadow>();
            fake.layer = 1 << Ground;
            fake.shadowPrefab = prefab;
            enemy.SetActive(true);
            Host.Step(.02f);
            // With the floor top at y = 1, every shadow lands at y = 1.02 under its owner's x and
            // z.
            Near(new Vector3(1, 1.02f, 0), playerShadow.projector.position);
            Near(new Vector3(-2, 1.02f, 1), follow.projector.position);
            // FakeShadow instantiates its prefab as a child, which Unity names with a "(Clone)"
            // suffix.
            Transform shadow = enemy.transform.Find("ShadowQuad(Clone)");
            Near(new Vector3(3, 1.02f, -2), shadow.position);

            // damage flicker: _Flick blinks, then rests at 0
            PlayerDamageFlicker flicker = Make<PlayerDamageFlicker>();
            flicker.mat = new Material((Shader)null);
            Host.Step(.02f);
            flicker.StartFlick();
            var seen = new HashSet<float>();
            // Sixty frames give one second of samples. The flag must take only the values 0 and 1,
            // and then rest at 0 after another second.
            for (int i = 0; i < 60; i++) { Host.Step(1 / 60f); seen.Add(flicker.mat.GetFloat("_Flick")); }
            Assert.Equal(new HashSet<float> { 0f, 1f }, seen);
            Host.Run(1f);
            Assert.Equal(0f, flicker.mat.GetFloat("_Flick"));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ShadowsWithoutGroundAndRumbleWithoutPad()
        {
            // no pad in use: no rumble, no error
            RumbleManager rumble = Make<RumbleManager>();
            Host.Step(.02f);
            rumble.StartRumble(RumbleManager.longPulse);

            // over the void the projector stays on its object; FakeShadow hides its shadow, shows it again over ground
            PlayerShadow playerShadow = Make<PlayerShadow>("Raccoo", new Vector3(0, 4, 0));
            playerShadow.layer = 1 << Ground;
            playerShadow.projector = Child(playerShadow, "Projector");
            GameObject prefab = new GameObject("ShadowQuad");
            prefab.AddComponent<MeshRenderer>();
            GameObject enemy = new GameObject("Enemy");
            enemy.SetActive(false);
            enemy.transform.position = new Vector3(0, 6, 0);
            FakeShadow fake = enemy.AddComponent<FakeShadow>();
            fake.layer = 1 << Ground;
            fake.shadowPrefab = prefab;
            enemy.SetActive(true);
            Host.Step(.02f);
            Transform shadow = enemy.transform.Find("ShadowQuad(Clone)");
            // With no ground below, the projector stays on its owner at (0,4,0) and the fake
            // shadow is inactive.
            Near(new Vector3(0, 4, 0), playerShadow.projector.position);
            Assert.False(shadow.gameObject.activeSelf);
            Assert.False(fake.isActive);

            // A floor with its top at y = 0 appears. One step later the shadow is active again at
            // y = 0.02.
            Floor(0f);
            Host.Step(.02f);
            Assert.True(shadow.gameObject.activeSelf);
            Near(new Vector3(0, .02f, 0), shadow.position);

            // disabling the shadow owner hides the projector
            playerShadow.enabled = false;
            Assert.False(playerShadow.projector.gameObject.activeSelf);
            Assert.Empty(Host.errors);
        }
    }
}
