/*
 * Tests CameraShake: one-off shakes move the camera and then settle back at the origin, an endless
 * shake outlasts a one-off shake and runs until it is stopped, and a shake started far from the
 * player has no effect. Rig sets up a player named Raccoo, a distance curve that drops from 1 to
 * 0, and two shake presets.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class W03CameraShakeTests : GameTest
    {
        CameraShake Rig(out Transform player)
        {
            player = Make<Transform>("Raccoo", Vector3.zero, "Player");
            var shake = Make<CameraShake>("Camera Shake");
            // The influence drops to 0 as distance grows; a shake source 20 units away has no
            // effect.
            Set(shake, "distanceInfluence", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)));
            Set(shake, "smallShake", new Shake { duration = .5f, amplitude = 1f, speed = 10f });
            Set(shake, "mediumShake", new Shake { duration = 1f, amplitude = 2f, speed = 10f });
            Host.Step(1 / 60f);
            return shake;
        }

        [Fact]
        public void W03_CameraShake()
        {
            CameraShake shake = Rig(out Transform player);
            shake.SmallShake(player);
            float moved = 0;
            // The highest offset over 20 frames is recorded, so the check does not depend on which
            // phase the shake is in when it is sampled.
            for (int i = 0; i < 20; i++) { Host.Step(1 / 60f); moved = Mathf.Max(moved, shake.transform.localPosition.magnitude); }
            Assert.True(moved > .01f);
            Host.Run(1f);
            Assert.Equal(Vector3.zero, shake.transform.localPosition);

            // a one-off shake during an endless one leaves the endless one going
            shake.StartEndlessShake();
            Host.Run(.2f);
            shake.SmallShake(player);
            Host.Run(1f);
            // One second after the small shake, which lasts 0.5 seconds, the camera is still
            // moving because the endless shake keeps going.
            Assert.NotEqual(Vector3.zero, shake.transform.localPosition);
            shake.StopEndlessShake();
            Host.Run(.1f);
            Assert.Equal(Vector3.zero, shake.transform.localPosition);
        }

        [Fact]
        public void ShakeFartherThanMaxDistanceIsIgnoredAndEndlessRunsUntilStopped()
        {
            CameraShake shake = Rig(out Transform player);
            shake.SmallShake(Make<Transform>("far", new Vector3(20, 0, 0)));
            Host.Run(.2f);
            Assert.Equal(Vector3.zero, shake.transform.localPosition);

            shake.StartEndlessShake();
            Host.Run(3f);
            Assert.NotEqual(Vector3.zero, shake.transform.localPosition);
            shake.StopEndlessShake();
            Host.Run(.1f);
            Assert.Equal(Vector3.zero, shake.transform.localPosition);
        }
    }
}
