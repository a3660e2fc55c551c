/*
 * Tests the moving props against simulated time: Rotate spins at its set speed, RotatingCogs
 * swings a cog between its angles and stops at the start when held back, and SineMoveWithCurve
 * stays close to where it started. PlatformRise reloaded from a saved stop goes back to that
 * position and stops its move sound loop. The second test shows that a disabled renderer keeps
 * Rotate and RotatingCogs still.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class W10RotatorsTests : GameTest
    {
        [Fact]
        public void W10_Rotators()
        {
            var rotate = Make<Rotate>();
            rotate.gameObject.AddComponent<MeshRenderer>();
            // At 90 degrees per second, y reaches about 45 after 0.5 seconds and about 135 after
            // 1.5 seconds in total.
            rotate.speed = 90f;
            var cogs = Make<RotatingCogs>();
            var cog = new GameObject("cog").transform;
            cogs.cogs.Add(new RotatingCogs.Cog { cogTransform = cog, minAngle = 0, maxAngle = 90, axis = RotatingCogs.A.z });
            cogs.moveTime = 1f;
            var sine = Make<SineMoveWithCurve>("sine", new Vector3(0, 2, 0));

            Host.Run(.5f);
            Assert.InRange(rotate.transform.eulerAngles.y, 40f, 50f);
            // With a move time of 1, after half a second the cog is somewhere between its 0 and 90
            // degree limits, not at either one.
            Assert.InRange(cog.localEulerAngles.z, 1f, 89f);
            float y = sine.transform.position.y;
            Assert.NotEqual(2f, y);
            // The sine movement keeps the object within 0.25 of the y = 2 it started at, but moves
            // it off that exact value.
            Assert.InRange(y, 1.75f, 2.25f);

            Host.Run(1f);
            Assert.InRange(rotate.transform.eulerAngles.y, 130f, 140f);

            // held back on the way back or on the way out, the cogs end at their first position and stay there
            cogs.SetHoldBack(true);
            Host.Run(1f);
            Assert.Equal(0f, cog.localEulerAngles.z, 2);
            cogs.SetHoldBack(false);
            Host.Step(1 / 60f);
            // Holding back is set again one frame after releasing it, and the cog still ends at 0,
            // whichever way it was moving.
            cogs.SetHoldBack(true);
            Host.Run(2f);
            Assert.Equal(0f, cog.localEulerAngles.z, 2);

            // a rising platform reloaded mid-move beside its saved stop ends its move loop
            Make<Transform>("Raccoo", tag: "Player");
            Make<CameraShake>();
            var rise = Make<PlatformRise>();
            Set(rise, "platform", rise.transform);
            rise.pointDown = Make<Transform>("Down");
            rise.pointUp = Make<Transform>("Up", Vector3.up * 4);
            Host.Step(1 / 60f);
            rise.MoveUp();
            // 1.1 seconds are enough for the platform to reach the up point at y = 4, and that
            // position is what gets saved.
            Host.Run(1.1f);
            rise.SaveStatus();
            rise.MoveDown();
            Host.Run(.3f);
            Call(rise, "LoadStatus");                                   // the checkpoint's reload
            Assert.Equal(4f, rise.transform.position.y);
            // After loading, the platform is at the saved top position and the move-loop parameter
            // of its sound is 0.
            Assert.Equal(0f, Get<FMOD.Studio.EventInstance>(rise, "e_platformMove").state.parameters["platformMove_loop"]);
        }

        [Fact]
        public void HiddenRotatorsWait()
        {
            var rotate = Make<Rotate>();
            var rend = rotate.gameObject.AddComponent<MeshRenderer>();
            // With the renderer disabled, neither component turns anything during half a second of
            // play.
            rend.enabled = false;
            var cogs = Make<RotatingCogs>();
            var cog = new GameObject("cog").transform;
            cogs.cogs.Add(new RotatingCogs.Cog { cogTransform = cog, maxAngle = 90 });
            cogs.rendRef = rend;
            cogs.disableWhenNotVisible = true;

            Host.Run(.5f);
            Assert.Equal(Quaternion.identity, rotate.transform.rotation);
            Assert.Equal(Quaternion.identity, cog.localRotation);
        }
    }
}
