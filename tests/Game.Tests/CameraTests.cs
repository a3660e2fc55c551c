/*
 * Exercises the camera system on a small built level. Each test gets a settled level from Rig,
 * places camera points, trigger boxes or view changers with the Point and Trigger helpers, then
 * either moves the player or calls shot methods directly. Simulated time is advanced with Host.Run
 * or Host.Step. The checks cover which point the camera's pivot is parented to, the field of view
 * and position, the audio listener offset, and the view rig's angles and distance. Every test ends
 * by asserting Host.errors is empty, so any logged error fails it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CameraTests : GameTest
    {
        /// <summary>
        /// Builds level 0 with an 80 by 80 ground slab whose top is at y 0 (centre -0.5, height 1),
        /// then runs one second so the player and camera settle before the test moves anything.
        /// </summary>
        Level Rig()
        {
            Level lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(80, 1, 80));
            Host.Run(1f);
            return lv;
        }

        /// <summary>
        /// Every point made here gets a 0.5 s blend and a listener distance of 5. The first test
        /// relies on both: the FOV is partway through the blend at 0.25 s, and the listener sits at
        /// local z 5 once the blend is done.
        /// </summary>
        static T Point<T>(string name, Vector3 pos, float fov) where T : CameraPoint
        {
            T point = Make<T>(name, pos);
            point.fov = fov;
            point.blendTime = .5f;
            point.listenerDistance = 5f;
            return point;
        }

        /// <summary>
        /// Centred at y 1 with height 3, the box spans y -0.5 to 2.5, so a player standing on the
        /// ground at the box's x and z is inside it.
        /// </summary>
        static BoxCollider Trigger(Vector3 pos)
        {
            BoxCollider box = Make<BoxCollider>("Trigger", pos);
            box.isTrigger = true;
            box.size = new Vector3(4, 3, 4);
            return box;
        }

        /// <summary>
        /// The camera hangs under a pivot, and the pivot's parent is the camera point driving the
        /// shot; tests judge which shot is active by comparing that parent to a point's transform.
        /// </summary>
        static Transform Pivot(Level lv) { return lv.camera.transform.parent; }

        [Fact]
        public void W01_CameraPointTrigger()
        {
            Level lv = Rig();
            CameraPoint point = Point<CameraPoint>("ShotPoint", new Vector3(10, 3, -5), 30f);
            Trigger(new Vector3(10, 1, 0)).gameObject.AddComponent<CameraPointTrigger>().cameraPoint = point;

            lv.player.transform.position = new Vector3(10, 0, 0);
            Host.Run(.25f);
            Assert.Equal(point.transform, Pivot(lv).parent);
            // At 0.25 s into a 0.5 s blend from the default 40 toward 30, the FOV is expected
            // somewhere strictly between the two, hence the range.
            Assert.InRange(lv.camera.fieldOfView, 30.5f, 39.5f);
            Host.Run(.5f);
            Assert.Equal(30f, lv.camera.fieldOfView);
            Assert.Equal(point.transform.position, lv.camera.transform.position);
            // The listener's local z equals the point's listenerDistance of 5.
            Assert.Equal(new Vector3(0, 0, 5), lv.cameraSystem.audioListener.localPosition);

            // Leaving the trigger hands the camera back to the level's default point, whose FOV is
            // 40.
            lv.player.transform.position = Vector3.zero;
            Host.Run(1f);
            Assert.Equal(lv.cameraPoint.transform, Pivot(lv).parent);
            Assert.Equal(40f, lv.camera.fieldOfView);

            // a timed shot started twice and ended early holds the player once, and not past the next shot
            CameraPointTimed early = Point<CameraPointTimed>("Early", new Vector3(0, 3, -5), 30f);
            // The private timer is set by reflection to 1 s.
            Set(early, "timer", 1f);
            early.StartShot();
            early.StartShot();
            early.EndShot();
            Point<CameraPointTimed>("Later", new Vector3(5, 3, -5), 30f).StartShot();
            // 1.5 s is past Early's 1 s timer, so the cutscene state still seen here comes from
            // Later; by the second run the state must be back to play.
            Host.Run(1.5f);
            Assert.Equal(_GameState.cutscene, lv.game.state);
            Host.Run(1.5f);
            Assert.Equal(_GameState.play, lv.game.state);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void TimedShotHoldsPlayerThenRunsItsSequenceAndCallback()
        {
            Level lv = Rig();
            CameraPointTimed timed = Point<CameraPointTimed>("Timed", new Vector3(0, 3, -5), 30f);
            Set(timed, "timer", 1f);
            CameraPoint next = Point<CameraPoint>("Next", new Vector3(5, 3, -5), 50f);
            next.autoNext = true;
            // The timed shot chains to next, and next has autoNext set; the test expects control
            // to reach the level's default point once next ends.
            Set(timed, "nextCamera", next);
            bool called = false;

            // The callback must still be unset at 1.1 s, when the timed shot has handed over to
            // next, and set by 2.6 s, after the chained shot has finished.
            timed.StartShot(() => called = true);
            Host.Run(.1f);
            Assert.Equal(_GameState.cutscene, lv.game.state);
            // While the shot holds the player, it is expected in its static state; it must have
            // left that state once the sequence ends.
            Assert.Equal(lv.player.staticState, lv.player.currentState);
            Host.Run(1f);
            Assert.Equal(next.transform, Pivot(lv).parent);
            Assert.False(called);
            Host.Run(1.5f);
            Assert.True(called);
            Assert.Equal(lv.cameraPoint.transform, Pivot(lv).parent);
            Assert.Equal(40f, lv.camera.fieldOfView);
            Assert.NotEqual(lv.player.staticState, lv.player.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void TargetPointAimsTrailFollowsAndHandShakeShakes()
        {
            Level lv = Rig();
            Transform pivot = Make<Transform>("AimPivot", new Vector3(0, 4, -8));
            CameraPointTargetTo2 aim = Point<CameraPointTargetTo2>("Aim", new Vector3(0, 4, -8), 35f);
            // The aim point is a child of a separate pivot, and the component's pivot field names
            // it; the check is on the pivot's forward, not the point's own rotation.
            aim.transform.SetParent(pivot);
            Set(aim, "pivot", pivot);
            CameraHandShake hand = aim.gameObject.AddComponent<CameraHandShake>();
            Set(hand, "amplitude", .5f);
            // One step lets the new components run their start-up before StartShot.
            Host.Step(1 / 60f);
            aim.StartShot();
            // The aim target is the player's position one unit up; within 1 degree counts as
            // aimed.
            Vector3 look = (lv.player.transform.position + Vector3.up - aim.transform.position).normalized;
            Assert.True(Vector3.Angle(pivot.forward, look) < 1f);
            Vector3 start = aim.transform.localPosition;
            lv.player.transform.position = new Vector3(6, 0, 0);
            Host.Run(1.5f);
            // With the player moved to x 6, the pivot must swing toward positive x, and the 0.5
            // amplitude hand shake must have moved the point's local position away from where it
            // started.
            Assert.True(pivot.forward.x > .3f);
            Assert.NotEqual(start, aim.transform.localPosition);
            aim.EndShot();
            // 0.6 s covers the 0.5 s blend back to the default point.
            Host.Run(.6f);
            Assert.Equal(lv.cameraPoint.transform, Pivot(lv).parent);

            CameraPoint trailCam = Point<CameraPoint>("TrailCam", Vector3.zero, 40f);
            var points = new List<TrailPoint>();
            // Two trail points at x 20 and 30, each with a camera at (x, 5, -10); their FOVs are
            // 30 and 50.
            for (int i = 0; i < 2; i++)
                points.Add(new TrailPoint { t_transform = Make<Transform>("P" + i, new Vector3(20 + 10 * i, 0, 0)), t_camera = Point<CameraPoint>("C" + i, new Vector3(20 + 10 * i, 5, -10), 30 + 20 * i) });
            CameraTrail trail = Trigger(new Vector3(25, 1, 0)).gameObject.AddComponent<CameraTrail>();
            // Widened to 12 along x, the trigger spans x 19 to 31 and covers both trail points.
            trail.GetComponent<BoxCollider>().size = new Vector3(12, 3, 4);
            Set(trail, "points", points);
            Set(trail, "trailMainCamera", trailCam);
            Host.Step(1 / 60f);
            lv.player.transform.position = new Vector3(25, 0, 0);
            Host.Run(1f);
            Assert.Equal(trailCam.transform, Pivot(lv).parent);
            // At x 25 the player is halfway between the trail points, so the trail camera is
            // expected near the midpoint (25, 5, -10), with its FOV near the mean of 30 and 50,
            // which is 40.
            Assert.True(Vector3.Distance(new Vector3(25, 5, -10), trailCam.transform.position) < .5f);
            Assert.InRange(trailCam.fov, 39f, 41f);
            Assert.Empty(Host.errors);
        }
    
        [Fact]
        public void W02_CameraViewFollowsAndChangerTurnsIt()
        {
            Level lv = Rig();
            CameraChangerTrigger changer = Trigger(new Vector3(10, 1, 0)).gameObject.AddComponent<CameraChangerTrigger>();
            Set(changer, "horizontalAngleView", 45f);
            Set(changer, "changeDistance", true);
            Set(changer, "cameraDistance", 16f);
            Host.Step(1 / 60f);

            lv.player.transform.position = new Vector3(10, 0, 0);
            // After 1.5 s, the view is expected to have followed the player along x and to be
            // raised, with z held at exactly 0, pitched to 45 degrees, at distance 16, and with
            // the listener moved to local z 16.
            Host.Run(1.5f);
            Vector3 cam = lv.cameraView.transform.position;
            Assert.True(cam.x > 1.5f && cam.y > .05f && cam.z == 0f);
            Assert.Equal(45f, lv.cameraView.transform.eulerAngles.x, 2);
            Assert.Equal(16f, lv.cameraView.GetCamDistance);
            Assert.Equal(new Vector3(0, 0, 16), lv.cameraSystem.audioListener.localPosition);

            // Leaving the changer blends back: the pitch is partway at 0.1 s, and the defaults of
            // 25 degrees and distance 12 are reached by 0.3 s.
            lv.player.transform.position = new Vector3(20, 0, 0);
            Host.Run(.1f);
            Assert.InRange(lv.cameraView.transform.eulerAngles.x, 26f, 44f);
            Host.Run(.2f);
            Assert.Equal(25f, lv.cameraView.transform.eulerAngles.x, 2);
            Assert.Equal(12f, lv.cameraView.GetCamDistance);

            // Pru entering a zone that Raccoo is in keeps Raccoo's view to come back to
            PlayerPru pru = lv.Pru(new Vector3(-20, 0, 0));
            Set(Trigger(new Vector3(-10, 1, 0)).gameObject.AddComponent<CameraChangerTrigger>(), "horizontalAngleView", 45f);
            Host.Step(1 / 60f);
            // The second player's view is set to 60 degrees so that it differs from both the
            // zone's 45 and the default 25.
            GameObject.FindGameObjectWithTag("SecPlayerCameraView").GetComponent<CameraView>().SetCameraAngle(60f);
            Host.Run(.5f);
            // The main player enters the zone first and the second player enters after; the main
            // view must end at 25 once the main player has left.
            lv.player.transform.position = new Vector3(-11, 0, 0);
            Host.Run(.2f);
            pru.transform.position = new Vector3(-9, 0, 0);
            Host.Run(.2f);
            lv.player.transform.position = new Vector3(20, 0, 0);
            Host.Run(.5f);
            Assert.Equal(25f, lv.cameraView.transform.eulerAngles.x, 2);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void CameraViewSpreadCornerGameOverAndCheckpointRestore()
        {
            Level lv = Rig();
            // The view rig's first child holds the camera; its local z tells how far back the
            // camera sits.
            Transform holder = lv.cameraView.transform.GetChild(0);
            // With a second target at x 30 and the player at 0, the view is expected to centre
            // between them (x 3 to 15) and pull the holder back beyond 14 units.
            lv.cameraView.AddCameraTarget(Make<Transform>("Pru", new Vector3(30, 0, 0)));
            Host.Run(3f);
            Assert.InRange(lv.cameraView.transform.position.x, 3f, 15f);
            Assert.True(holder.localPosition.z < -14f);

            lv.checkpoints.Save(null);
            lv.cameraView.SetGameOverCamera(true);
            // The movement is set after the game-over camera is turned on; the test expects it to
            // lift the view by more than 2 units within 0.5 s.
            Set(lv.cameraView, "gOverMovement", new Vector3(0, .1f, 0));
            float y = lv.cameraView.transform.position.y;
            Host.Run(.5f);
            Assert.True(lv.cameraView.transform.position.y > y + 2f);
            lv.cameraView.SetGameOverCamera(false);

            Transform corner = Make<Transform>("Corner", new Vector3(0, 0, 10));
            CameraCornerRotate rotate = Trigger(new Vector3(0, 1, 10)).gameObject.AddComponent<CameraCornerRotate>();
            rotate.GetComponent<BoxCollider>().size = new Vector3(10, 3, 10);
            Set(rotate, "corner", corner);
            // Inside the 10 by 10 corner trigger at z 14, the view yaw is about 270; nearer the
            // corner at z 11, it turns further, to between 280 and 300.
            lv.player.transform.position = new Vector3(1, 0, 14);
            Host.Run(.2f);
            Assert.InRange(lv.cameraView.transform.eulerAngles.y, 269f, 271f);
            lv.player.transform.position = new Vector3(1, 0, 11);
            Host.Run(.2f);
            Assert.InRange(lv.cameraView.transform.eulerAngles.y, 280f, 300f);

            // Restore is checked with no time run, so it must snap at once: one half unit above
            // the player, pitch 25, yaw 0.
            lv.cameraView.Restore();
            Assert.Equal(lv.player.transform.position + Vector3.up * .5f, lv.cameraView.transform.position);
            Assert.Equal(25f, lv.cameraView.transform.eulerAngles.x, 2);
            Assert.Equal(0f, lv.cameraView.transform.eulerAngles.y, 2);
            Assert.Empty(Host.errors);
        }
    }
}
