/*
 * Checks two camera effects: the cutoff fade, whose material value moves between 0 and 1 over
 * time, and water handling. In water handling, a camera trigger sphere entering and leaving a
 * Water-tagged volume raises enter and exit events, plays a splash and runs water drops. Water
 * builds the camera and volume and returns two event counters, which the tests read after each
 * move.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreenEffectTests : GameTest
    {
        /// <summary>
        /// Reads the fade value that the effect writes into its material.
        /// </summary>
        static float Cutoff(CameraEffect fx) { return fx.mat.GetFloat("_Cutoff"); }

        [Fact]
        public void W04_CutoffAndWaterDrops()
        {
            var cutoff = Make<CameraEffectCutoff>("Main Camera");
            cutoff.mat = new Material((Shader)null);
            // With argument .5 the value is still 0 after 0.4 s, between .2 and .8 at 1.1 s, and 1
            // at 2.1 s, with the effect left enabled.
            cutoff.CutOut(.5f);
            Host.Run(.4f);
            Assert.Equal(0f, Cutoff(cutoff));
            Host.Run(.7f);
            Assert.InRange(Cutoff(cutoff), .2f, .8f);
            Host.Run(1f);
            Assert.Equal(1f, Cutoff(cutoff));
            Assert.True(cutoff.enabled);
            // CutIn(0) ramps back: the value is mid-range at 0.6 s and 0 at 1.6 s, and the effect
            // is then disabled.
            cutoff.CutIn(0f);
            Host.Run(.6f);
            Assert.InRange(Cutoff(cutoff), .2f, .8f);
            Host.Run(1f);
            Assert.Equal(0f, Cutoff(cutoff));
            Assert.False(cutoff.enabled);

            CameraFXControl fx = Water(out Rigidbody cam, out CameraEffectWaterDrops drops, out int[] events);
            // y -1 lies inside the volume, which spans y -4 to 0, so this counts one entry and
            // starts the splash.
            cam.transform.position = new Vector3(0, -1, 0);
            Host.Run(.1f);
            Assert.Equal(new[] { 1, 0 }, events);
            Assert.True(Get<ParticleSystem>(fx, "fx_waterEnter").isPlaying);
            // Leaving counts one exit and turns the drops on; their amount is between .5 and .95
            // after 0.5 s, and the effect is off 2 s later.
            cam.transform.position = new Vector3(0, 3, 0);
            Host.Run(.5f);
            Assert.Equal(new[] { 1, 1 }, events);
            Assert.True(drops.enabled);
            Assert.InRange(drops.mat.GetFloat("_Amount"), .5f, .95f);
            Host.Run(2f);
            Assert.False(drops.enabled);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void WaterExitAfterGameOverClearsDropsAndOtherTagsAreIgnored()
        {
            CameraFXControl fx = Water(out Rigidbody cam, out CameraEffectWaterDrops drops, out int[] events);
            // A trigger without the Water tag at x 20 raises neither event.
            Make<BoxCollider>("Rock", new Vector3(20, 0, 0)).isTrigger = true;
            cam.transform.position = new Vector3(20, 0, 0);
            Host.Run(.1f);
            Assert.Equal(new[] { 0, 0 }, events);
            cam.transform.position = new Vector3(0, -1, 0);
            Host.Run(.1f);
            drops.mat.SetFloat("_Amount", .7f);
            drops.enabled = true;
            // After game over, leaving the water still counts the exit, but the drops are set to 0
            // and disabled instead of started.
            GameMaster.GameOverDelegate();
            cam.transform.position = new Vector3(0, 3, 0);
            Host.Run(.1f);
            Assert.Equal(new[] { 1, 1 }, events);
            Assert.Equal(0f, drops.mat.GetFloat("_Amount"));
            Assert.False(drops.enabled);
        }

        // The camera's trigger sphere on a kinematic body, a water volume tagged Water below y = 0
        CameraFXControl Water(out Rigidbody cam, out CameraEffectWaterDrops drops, out int[] events)
        {
            // The level is placed at x 40, z 40, away from the water volume at the origin.
            Level.Build(0, new Vector3(40, 0, 40)).Ground(new Vector3(40, -.5f, 40), new Vector3(4, 1, 4));
            BoxCollider water = Make<BoxCollider>("Water", new Vector3(0, -2, 0), "Water");
            water.isTrigger = true;
            water.size = new Vector3(10, 4, 10);
            // A kinematic body moved by its transform still gets trigger callbacks for its sphere.
            cam = Make<Rigidbody>("CameraFX", new Vector3(0, 3, 0));
            cam.isKinematic = true;
            cam.gameObject.AddComponent<SphereCollider>().radius = .2f;
            drops = cam.gameObject.AddComponent<CameraEffectWaterDrops>();
            drops.mat = new Material((Shader)null);
            drops.enabled = false;
            CameraFXControl fx = cam.gameObject.AddComponent<CameraFXControl>();
            Set(fx, "drops", drops);
            Set(fx, "fx_waterEnter", Make<ParticleSystem>("FX_WaterEnter"));
            // C# lambdas cannot capture an out parameter, so the listeners increment a local alias
            // of the same array; index 0 counts entries and index 1 counts exits.
            int[] counts = events = new int[2];
            Get<UnityEngine.Events.UnityEvent>(fx, "onUnderwaterEnterEvent").AddListener(() => counts[0]++);
            Get<UnityEngine.Events.UnityEvent>(fx, "onUnderwaterExitEvent").AddListener(() => counts[1]++);
            Host.Step(1 / 60f);
            return fx;
        }
    }
}
