/*
 * Tests moving platforms: path followers, rising platforms, timed steps, turning, rolling, jump
 * pads, carriers, a limited rotator and a press. Most tests build on Rig, a level whose player
 * stands on its own checkpoint at (40, 0, 40) away from the platforms near the origin, so the
 * player does not disturb them. Platform positions are checked after fixed runs of Host time.
 * Checkpoints are saved mid-motion and loaded later to show which platforms restore their state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlatformTests : GameTest
    {
        /// <summary>
        /// Parents first and then sets the world position, so the given position is world space
        /// whatever the parent.
        /// </summary>
        static Transform Child(string name, Transform parent, Vector3 position)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent);
            t.position = position;
            return t;
        }

        // A level whose player stands on a checkpoint far from the platforms
        static Level Rig()
        {
            Level lv = Level.Build(0, new Vector3(40, 0, 40));
            lv.Ground(new Vector3(40, -.5f, 40), new Vector3(6, 1, 6));
            lv.Checkpoint(new Vector3(40, 0, 40));
            return lv;
        }

        static Transform Path(params Vector3[] points)
        {
            Transform group = new GameObject("PathGroup").transform;
            // Corners get a PathCorner each and are added in argument order, which the path
            // follows.
            for (int i = 0; i < points.Length; i++) Child("Corner" + i, group, points[i]).gameObject.AddComponent<PathCorner>();
            return group;
        }

        [Fact]
        public void PathsFollowTheirCornersAndRoundPathRestoresAtCheckpoint()
        {
            Level lv = Rig();
            CheckpointManager checkpoints = lv.checkpoints;
            var linear = Make<PlatformPathLinear>();
            Transform plat = Child("Platform", linear.transform, Vector3.zero);
            Set(linear, "platform", plat);
            linear.pathGroup = Path(Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 0, 4));
            linear.moveSpeed = 2f;
            linear.minDistance = .3f;
            linear.curveFactor = 1f;

            var round = Make<PlatformPathRoundCorners>();
            round.platform = Child("RoundPlatform", round.transform, new Vector3(0, 5, 0));
            round.pathGroup = Path(new Vector3(0, 5, 0), new Vector3(4, 5, 0), new Vector3(4, 5, 4), new Vector3(0, 5, 4));
            Set(round, "moveSpeed", 2f);

            Host.Run(1f);
            // At speed 2, one second covers 2 m of the first 4 m leg, giving about (2, 0, 0).
            Assert.True(Vector3.Distance(new Vector3(2, 0, 0), plat.position) < .3f);
            Assert.True(round.platform.position.x > 1.5f && Mathf.Abs(round.platform.position.z) < .3f);
            Host.Run(2f);
            // After 3 s, 6 m of travel finish the first leg and go 2 m up the second, giving about
            // (4, 0, 2). The 0.5 tolerance allows for curveFactor rounding the corner.
            Assert.True(Vector3.Distance(new Vector3(4, 0, 2), plat.position) < .5f);
            Assert.True(round.platform.position.z > 1f && round.platform.position.x > 3.3f);

            checkpoints.Save(lv.checkpointObjects[0]);
            Vector3 saved = round.platform.position;
            // Stop freezes the round platform where it is and Play resumes it.
            round.Stop();
            Host.Run(1f);
            Assert.Equal(saved, round.platform.position);
            round.Play();
            Host.Run(1f);
            Assert.NotEqual(saved, round.platform.position);
            checkpoints.Load();
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void RiseStepsAndTurningMoveInTheirOrder()
        {
            Level lv = Rig();
            CheckpointManager checkpoints = lv.checkpoints;
            CameraShake shake = lv.cameraShake;
            var rise = Make<PlatformRise>();
            Transform plat = Child("Platform", rise.transform, Vector3.zero);
            Set(rise, "platform", plat);
            rise.pointDown = Child("Down", rise.transform, Vector3.zero);
            rise.pointMiddle = Child("Middle", rise.transform, new Vector3(0, 2, 0));
            rise.pointUp = Child("Up", rise.transform, new Vector3(0, 4, 0));
            Set(rise, "moveCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Set(rise, "shake", new Shake { duration = 1, amplitude = .1f, speed = 10 });
            // One frame lets the rise start before MoveUp is called.
            Host.Step(1 / 60f);
            rise.MoveUp();
            Host.Run(.5f);
            // Halfway through the roughly 1 s climb from 0 to 4, the platform is near the middle
            // point at y = 2 and the camera is shaking.
            Assert.InRange(plat.position.y, 1.5f, 2.5f);
            Assert.NotEqual(Vector3.zero, shake.transform.localPosition);
            Host.Run(.6f);
            Assert.Equal(4f, plat.position.y);
            checkpoints.Save(lv.checkpointObjects[0]);
            rise.MoveMiddle();
            Host.Run(1.1f);
            Assert.Equal(2f, plat.position.y);
            rise.MoveDown();
            Host.Run(1.1f);
            Assert.Equal(0f, plat.position.y);
            // Loading the checkpoint saved at the top returns the platform to y = 4, undoing the
            // middle and down moves.
            checkpoints.Load();
            Assert.Equal(4f, plat.position.y);

            var master = Make<PlatformStepsMaster>();
            Set(master, "stepUpInterval", .5f);
            var steps = new List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                PlatformStep step = Child("Step" + i, master.transform, Vector3.zero).gameObject.AddComponent<PlatformStep>();
                Transform art = Child("Art", step.transform, Vector3.zero);
                Set(step, "platformObj", art);
                Set(step, "moveTime", .3f);
                steps.Add(art);
            }
            Host.Step(1 / 60f);
            // After the first frame, each step's art rests 3 m back along z.
            Assert.Equal(new Vector3(0, 0, 3), steps[0].localPosition);
            checkpoints.Save(lv.checkpointObjects[0]);
            // This starts the sequence. Steps begin 0.5 s apart, at 0, 0.5 and 1.0 s, and each
            // takes 0.3 s to arrive.
            master.SetActive(true);
            // At 0.7 s step 0 has arrived, step 1 started at 0.5 s and is mid-move, and step 2 has
            // not started.
            Host.Run(.7f);
            Assert.Equal(Vector3.zero, steps[0].localPosition);
            Assert.InRange(steps[1].localPosition.z, .1f, 2.9f);
            Assert.Equal(new Vector3(0, 0, 3), steps[2].localPosition);
            // By 1.4 s step 2, started at 1.0 s, has arrived. By 4.0 s it is back at z = 3.
            Host.Run(.7f);
            Assert.Equal(Vector3.zero, steps[2].localPosition);
            Host.Run(2.6f);
            Assert.Equal(new Vector3(0, 0, 3), steps[2].localPosition);
            checkpoints.Load();
            // The checkpoint was saved before the sequence started, so loading it puts every step
            // back at z = 3.
            Assert.All(steps, s => Assert.Equal(new Vector3(0, 0, 3), s.localPosition));

            var turning = Make<PlatformTurning>();
            Transform obj = Child("Object", turning.transform, Vector3.zero), art2 = Child("Art", obj, Vector3.zero);
            Set(turning, "platformObject", obj);
            Set(turning, "platformArt", art2);
            Set(turning, "rotateLocalAxis", Axis.z);
            Host.Run(.25f);
            // Early in a turn the art only tilts by a few degrees around z.
            Assert.InRange(art2.localEulerAngles.z, 3f, 12f);
            Host.Run(.85f);
            // By 1.1 s the art is level again and the object has turned 90°. By 4.3 s it has
            // turned 180°.
            Assert.Equal(Quaternion.identity, art2.localRotation);
            Assert.InRange(obj.localEulerAngles.z, 90f - .01f, 90f + .01f);
            Host.Run(3.2f);
            Assert.InRange(obj.localEulerAngles.z, 179.9f, 180.1f);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void RollingPlatformsTurnTowardTheirRiders()
        {
            // The player is placed 1.2 m off the log's centre, over its 4 m top.
            Level lv = Level.Build(0, new Vector3(1.2f, 1f, 0));
            GameObject parent = new GameObject("RollingParent");
            BoxCollider log = Make<BoxCollider>("RollingLog", Vector3.zero);
            log.gameObject.layer = Level.GroundLayer;
            log.size = new Vector3(4, 1, 4);
            log.transform.SetParent(parent.transform);
            PlatformRolling rolling = log.gameObject.AddComponent<PlatformRolling>();
            Set(rolling, "accel", 20f);

            Host.Run(1f);
            Assert.Contains(lv.player.transform, Get<List<Transform>>(rolling, "objectsOver"));
            // A rider off-centre makes the log roll toward them, shown by a negative z velocity
            // and a tilt past 180° (a negative angle).
            Assert.True(rolling.velocity.z < 0f && log.transform.eulerAngles.z > 180f);
            InputControl.current.Main.AButton.Press();
            Host.Run(.2f);
            InputControl.current.Main.AButton.Release();
            // Jumping off empties the list of objects on the log.
            Assert.Empty(Get<List<Transform>>(rolling, "objectsOver"));

            Rigidbody ball = Make<Rigidbody>("RollSphere", new Vector3(10, 0, 0));
            ball.useGravity = false;
            PlatformRollSphereRigidbody sphere = ball.gameObject.AddComponent<PlatformRollSphereRigidbody>();
            Set(sphere, "moveForce", 3000f);
            Transform rider = Make<Transform>("Rider", new Vector3(11, 1, 0));
            // The rider stands 1 m to the +x side of the sphere's centre, and the sphere is
            // expected to spin negatively around z.
            sphere.OnReceiveJump(rider);
            Host.Run(1f);
            Assert.True(ball.angularVelocity.z < 0f);
            sphere.OnLeaveGround(rider);
            Vector3 spin = ball.angularVelocity;
            Host.Run(.5f);
            // After the rider leaves, the spin must not decay over the next 0.5 s.
            Assert.True(ball.angularVelocity.magnitude >= spin.magnitude);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void JumperLaunchesCarrierCarriesAndOthersMove()
        {
            Make<CheckpointManager>();
            BoxCollider pad = Make<BoxCollider>("JumpPad", Vector3.zero);
            pad.isTrigger = true;
            PlatformJumper jumper = pad.gameObject.AddComponent<PlatformJumper>();
            Rigidbody body = Make<Rigidbody>("Raccoo", new Vector3(0, 3, 0), "Player");
            body.useGravity = false;
            body.gameObject.AddComponent<SphereCollider>();
            body.transform.position = Vector3.zero;
            Host.Run(.1f);
            // The pad launches only after a delay, since velocity is still zero at 0.1 s and 5
            // upward at 0.3 s.
            Assert.Equal(Vector3.zero, body.velocity);
            Host.Run(.2f);
            Assert.Equal(5f, body.velocity.y, 3);

            BoxCollider carrierBox = Make<BoxCollider>("Carrier", new Vector3(10, 0, 0));
            carrierBox.isTrigger = true;
            carrierBox.size = new Vector3(3, 1, 3);
            PlatfObjectsTrigger carrier = carrierBox.gameObject.AddComponent<PlatfObjectsTrigger>();
            Transform shelf = Make<Transform>("Shelf");
            Rigidbody box = Make<Rigidbody>("Box", new Vector3(10, 0, 0));
            box.isKinematic = true;
            box.transform.SetParent(shelf);
            box.gameObject.AddComponent<BoxCollider>();
            box.gameObject.AddComponent<GrabbableObject>();
            Rigidbody other = Make<Rigidbody>("Stone", new Vector3(10, 0, 0));
            other.isKinematic = true;
            other.gameObject.AddComponent<SphereCollider>();
            Host.Run(.1f);
            // Only the body with a GrabbableObject is parented to the carrier, and the plain stone
            // is ignored.
            Assert.Equal(carrier.transform, box.transform.parent);
            Assert.Null(other.transform.parent);
            carrier.transform.position = new Vector3(10, 0, 2);
            // Moving the carrier carries the box with it in the same call, through parenting.
            Assert.Equal(new Vector3(10, 0, 2), box.transform.position);
            box.transform.position = new Vector3(20, 0, 0);
            Host.Run(.1f);
            // Once the box leaves the trigger it returns to its previous parent, the shelf.
            Assert.Equal(shelf, box.transform.parent);

            var inner = Make<RotateInnerAngle>();
            inner.disableWhenNotVisible = false;
            inner.platform = inner.transform;
            inner.moveTime = 1f;
            inner.maxAngle = 90f;
            inner.loop = false;
            // A 90° half cycle over 1 s without looping puts the angle between 30° and 60° at 0.5
            // s, and after 1.1 s the rotator has disabled itself and fired onDisableEvent.
            inner.halfCycle = true;
            bool done = false;
            inner.onDisableEvent.AddListener(() => done = true);
            Host.Run(.5f);
            Assert.InRange(inner.transform.localEulerAngles.y, 30f, 60f);
            Host.Run(.6f);
            Assert.True(done && !inner.enabled);

            var press = Make<PlaceHolderPressPlatform>("Press", new Vector3(0, 5, 0));
            press.Move();
            // Move takes effect at once, lowering the press by 2 m from y = 5 to y = 3.
            Assert.Equal(new Vector3(0, 3, 0), press.transform.position);
        }
    }
}
