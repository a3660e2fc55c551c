/*
 * Builds several small scene pieces in one level and checks each by its observable result after
 * shared blocks of Host.Run. Fog writes per-vertex colours and a shader centre. A texture pan
 * switches its object off when it finishes. A sprite sheet steps its index and offset, and an NPC
 * head turns to the player. A barracks reacts when an enemy leaves its trigger, and a jiggle bone
 * freezes while the game is paused. The second test presses keys on TesteTilesID and reads back
 * its result string and piece count.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Environment effects: fog, texture pans, bones, sprite sheets, particles, animation starts, the barracks puff.
    public class EnvironmentEffectsTests : GameTest
    {
        /// <summary>
        /// Creates an inactive GameObject, parents it with worldPositionStays false, sets its world
        /// position, then adds and wires T. The caller activates the object after finishing its own
        /// setup.
        /// </summary>
        static T Piece<T>(string name, Vector3 at, Transform parent = null) where T : MonoBehaviour
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.transform.position = at;
            T c = go.AddComponent<T>();
            Level.Wire(c);
            return c;
        }

        /// <summary>
        /// Four vertices and no triangles, at distances 0, 1, 8 and about 11.3 from the origin.
        /// Only the vertex colours the fog writes are read back.
        /// </summary>
        static Mesh Grid()
        {
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(8, 0, 0), new Vector3(8, 0, 8) };
            return mesh;
        }

        [Fact]
        public void W21_EnvironmentEffects()
        {
            Level level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));

            FogDeformer fog = Piece<FogDeformer>("Fog", Vector3.zero);
            fog.GetComponent<MeshFilter>().mesh = Grid();
            fog.gameObject.AddComponent<MeshRenderer>();
            // A 4 by 2 by 4 trigger around the fog's origin; of the four vertices, only the first
            // two lie inside it.
            BoxCollider fogArea = fog.gameObject.AddComponent<BoxCollider>();
            fogArea.isTrigger = true;
            fogArea.size = new Vector3(4, 2, 4);
            fog.gameObject.SetActive(true);

            FogCenter center = Make<FogCenter>("FogCenter", new Vector3(1, 2, 3));
            center.fogMat = new Material((Shader)null);

            TexturePanEffect pan = Piece<TexturePanEffect>("Pan", Vector3.zero);
            pan.gameObject.AddComponent<MeshRenderer>();
            Set(pan, "endOffset", new Vector2(1, 0));
            pan.gameObject.SetActive(true);

            Transform root = new GameObject("Tail").transform;
            JiggleBone bone = Piece<JiggleBone>("TailBone", new Vector3(0, 1, 5), root);
            bone.masterParent = root;
            bone.gameObject.SetActive(true);

            SpriteSheetAnimator sheet = Piece<SpriteSheetAnimator>("Sheet", Vector3.zero);
            sheet.gameObject.AddComponent<MeshRenderer>();
            Set(sheet, "tiles", new Vector2(2, 2));
            Set(sheet, "speed", 1f);
            sheet.gameObject.SetActive(true);

            LookToTarget look = Piece<LookToTarget>("Npc", new Vector3(-5, 0, 0));
            Transform head = Level.Child("Head", look.transform).transform;
            head.localPosition = Vector3.up;
            Set(look, "headBone", head);
            Set(look, "headBoneAxis", Vector3.forward);
            look.SetTarget(level.player.transform);
            look.SetActive(true);
            look.gameObject.SetActive(true);

            ParticleStartRotation dust = Piece<ParticleStartRotation>("Dust", Vector3.zero);
            dust.gameObject.AddComponent<ParticleSystem>();
            Set(dust, "randomAngle", 0f);
            dust.gameObject.SetActive(true);

            Animator crowd = Make<RandomAnimationStart>("Crowd").GetComponent<Animator>();
            Animator tree = Make<Animator>("Tree");
            tree.gameObject.AddComponent<RandomAnimationSpeed>();
            crowd.SetBool("cheer", true);

            BarracsFXTrigger barracks = Piece<BarracsFXTrigger>("Barracks", new Vector3(10, 0, 0));
            Set(barracks, "sfx_Puff", "event:/World/BarracksPuff");
            BoxCollider door = barracks.gameObject.AddComponent<BoxCollider>();
            door.isTrigger = true;
            door.size = new Vector3(2, 2, 2);
            barracks.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            barracks.gameObject.SetActive(true);
            Enemy01 enemy = level.Enemy(new Vector3(10, 0, 0));

            Host.Run(.5f);
            // The pan has already switched itself off within the first 0.5 s. It is reactivated
            // below to watch a full run.
            Assert.False(pan.gameObject.activeSelf);
            // The centre reaches the material as a Vector4 with w = 0. The vertex at the origin is
            // fogged at most 0.5 red, while the far corner stays at 1.
            Assert.Equal(new Vector4(1, 2, 3, 0), center.fogMat.GetVector("_Center"));
            Assert.InRange(fog.GetComponent<MeshFilter>().mesh.colors[0].r, 0f, .5f);
            Assert.Equal(1f, fog.GetComponent<MeshFilter>().mesh.colors[3].r);
            // The head must point within 45 degrees of the player. The random animation speed must
            // lie between 0.7 and 1.25.
            Assert.True(Vector3.Angle(head.forward, level.player.transform.position - head.position) < 45f);
            Assert.InRange(tree.speed, .7f, 1.25f);
            Assert.Equal(1, sheet.index);
            Assert.Equal(new Vector2(1, 1), sheet.GetComponent<Renderer>().material.mainTextureOffset);

            pan.gameObject.SetActive(true);
            Host.Run(.5f);
            // Halfway through the next second, the offset x lies between 0.3 and 0.7 toward
            // endOffset (1,0). By 1.1 s after reactivation the object is off again.
            Assert.InRange(pan.GetComponent<Renderer>().material.GetTextureOffset("_MainTex").x, .3f, .7f);
            Host.Run(.6f);
            Assert.False(pan.gameObject.activeSelf);
            Assert.Equal(2, sheet.index);
            Assert.Equal(new Vector2(1, .5f), sheet.GetComponent<Renderer>().material.mainTextureOffset);

            dust.transform.position = new Vector3(1, 0, 0);
            Host.Step(1 / 60f);
            // With randomAngle 0, moving the dust to (1,0,0) must set the start rotation to
            // exactly 180 degrees, compared in radians to 3 decimals.
            Assert.Equal(180f * Mathf.Deg2Rad, dust.GetComponent<ParticleSystem>().main.startRotation.constant, 3);

            // The enemy, spawned inside the barracks trigger, moves out to (20,0,0). Within 0.2 s
            // the puff particle plays and the FMOD event path set in sfx_Puff is recorded.
            enemy.transform.position = new Vector3(20, 0, 0);
            Host.Run(.2f);
            Assert.True(Get<ParticleSystem>(barracks, "fxParticle").isPlaying);
            Assert.True(FMODUnity.RuntimeManager.WasPlayed("event:/World/BarracksPuff"));

            // Start pauses the game. While paused, turning the root 90 degrees leaves the bone's
            // local rotation unchanged for 0.5 s. B unpauses, and the bone has moved within the
            // two steps of that press.
            Press(InputControl.current.Main.Start);
            Assert.True(level.game.isPaused);
            Quaternion still = bone.transform.localRotation;
            root.rotation = Quaternion.Euler(0, 90, 0);
            Host.Run(.5f);
            Assert.Equal(still, bone.transform.localRotation);
            Press(InputControl.current.Main.BButton);
            Assert.False(level.game.isPaused);
            Assert.NotEqual(still, bone.transform.localRotation);

            Host.Run(7f);
            Assert.False(crowd.GetBool("cheer"));
            // For a quadratic Bezier at t = 0.5 the weights are 0.25, 0.5 and 0.25, so 0.5 *
            // (1,2,0) + 0.25 * (2,0,0) = (1,1,0).
            Assert.Equal(new Vector3(1, 1, 0), Bezier.GetPoint(Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0), .5f));
            Assert.Empty(Host.errors);
        }

        /// <summary>
        /// Presses, steps one 60 Hz frame, releases and steps again, so the game sees the button
        /// down in one frame and up in the next.
        /// </summary>
        static void Press(UnityEngine.InputSystem.InputAction button)
        {
            button.Press();
            Host.Step(1 / 60f);
            button.Release();
            Host.Step(1 / 60f);
        }

        [Fact]
        public void TesteTilesIDKeys()
        {
            // C, X and V are pressed one frame each. Right after C, the result is "1001" with only
            // top and right set. After all three, the piece total is 2 and the result is "10".
            TesteTilesID tiles = Make<TesteTilesID>();
            tiles.tile1 = TileLocalID.top;
            tiles.tile2 = TileLocalID.right;
            tiles.addPiece = ChessPiece.Pawn_White_2;
            foreach (KeyCode key in new[] { KeyCode.C, KeyCode.X, KeyCode.V })
            {
                Input.Press(key);
                Host.Step(1 / 60f);
                Input.Release(key);
                if (key == KeyCode.C)
                {
                    Assert.Equal("1001", tiles.result);
                    Assert.True(tiles.top && tiles.right && !tiles.left && !tiles.bottom);
                }
            }
            Assert.Equal(2u, tiles.piecesTotal);
            Assert.Equal("10", tiles.result);
            Assert.Empty(Host.errors);
        }
    }
}
