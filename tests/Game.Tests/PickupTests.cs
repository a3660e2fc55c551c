/*
 * Tests pickups the player takes by touch, such as health, coins, breath bubbles and power-ups. It
 * covers respawn, checkpoints, dead zones and the timing of the double-jump and vision power-ups.
 * Pickup builds a pickup inactive with its kind, value and respawn settings, and hides or shows a
 * child named Art through the pickup's own events. Shown reads that child as the visible state.
 * PowerUp wraps Pickup with a PowerUp asset and activates it at once, so it is taken on the next
 * physics step if placed on the player.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pickups the player takes by touch, and the power-ups they give.
    public class PickupTests : GameTest
    {
        /// <summary>
        /// Level 0 with a 30 by 10 floor whose top is at y = 0, run for 0.5 s so the player settles
        /// before pickups appear.
        /// </summary>
        static Level Play()
        {
            Level level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(30, 1, 10));
            Host.Run(.5f);
            return level;
        }

        // A pickup of the given kind as the scene holds it: a trigger sphere, its value, its particle prefab
        internal static T Pickup<T>(Level level, string kind, Vector3 position, int value = 1, bool respawn = false, float delay = 5f) where T : PickupableObject
        {
            GameObject go = new GameObject(kind);
            go.SetActive(false);
            go.transform.position = position;
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = .4f;
            T pickup = go.AddComponent<T>();
            // The field is looked up on PickupableObject rather than T because reflection on a
            // derived type does not return private fields of its base. The string is parsed by the
            // kind enum's member name.
            FieldInfo f = typeof(PickupableObject).GetField("pickupKind", BindingFlags.Instance | BindingFlags.NonPublic);
            f.SetValue(pickup, Enum.Parse(f.FieldType, kind));
            Set(pickup, "objectValue", value);
            Set(pickup, "respawn", respawn);
            Set(pickup, "respawnDelay", delay);
            GameObject fx = level.Prefab("FX_Pickup");
            // The particle system is added only when absent, so the check keeps a single
            // ParticleSystem on the shared prefab.
            if (fx.GetComponent<ParticleSystem>() == null) fx.AddComponent<ParticleSystem>();
            Set(pickup, "fxParticlePrefab", fx);
            GameObject art = Level.Child("Art", go.transform);
            // Art follows the pickup's events, and Shown reads it as the test's sign of taken or
            // restored.
            Get<UnityEngine.Events.UnityEvent>(pickup, "onPickupEvent").AddListener(() => art.SetActive(false));
            Get<UnityEngine.Events.UnityEvent>(pickup, "onRestoreEvent").AddListener(() => art.SetActive(true));
            return pickup;
        }

        static PowerUpObject PowerUp(Level level, PowerUpKind kind, Vector3 position, float value)
        {
            PowerUpObject obj = Pickup<PowerUpObject>(level, "powerUp", position);
            PowerUp asset = ScriptableObject.CreateInstance<PowerUp>();
            asset.powerUpKind = kind;
            Set(obj, "_powerUp", asset);
            // value is the power-up's duration input, and the double jump passes 0 and uses the
            // manager's doubleJumpDuration instead.
            Set(obj, "value", value);
            obj.gameObject.SetActive(true);
            return obj;
        }

        static bool Shown(PickupableObject p) => p.transform.Find("Art").gameObject.activeSelf;

        [Fact]
        public void P13_PickupsOnTouch()
        {
            Level level = Play();
            // Health 3 plus the heart's value 2 is expected to give 5.
            level.game.Health = 3;
            // The breath bar starts empty, so the bubble's refill shows in both the game and the
            // bar.
            Set(level.breathBar, "breath", 0f);
            var heart = Pickup<PickupableObject>(level, "health", new Vector3(1, .5f, 0), 2, respawn: true, delay: 2f);
            PickupableObject coin = level.Coin(new Vector3(2, .5f, 0), 5);
            var bubble = Pickup<PickupableObject>(level, "breath", new Vector3(3, .5f, 0));
            foreach (var p in new[] { heart, coin, bubble }) p.gameObject.SetActive(true);

            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            // Walking right for 1.2 s carries the player past all three pickups at x = 1, 2 and 3.
            Host.Run(1.2f);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Host.Run(.1f);
            Assert.True(level.player.transform.position.x > 2.8f);
            Assert.Equal(5, level.game.Health);
            Assert.Equal(5, level.game.Coins);
            Assert.Equal(level.game.Breath, Get<float>(level.breathBar, "breath"));
            Assert.True(level.game.Breath > 0);
            Assert.False(Shown(heart));
            GameObject coinArt = coin.transform.Find("CoinArt").gameObject;
            Assert.False(coinArt.activeSelf);
            // Standing over the taken coin again must not add its 5 coins a second time.
            level.player.transform.position = new Vector3(2, 0, 0);   // back over the taken coin
            Host.Run(.2f);
            Assert.Equal(5, level.game.Coins);

            // With 0.3 s already spent, 2 more seconds pass the heart's 2 s respawn delay.
            Host.Run(2f);
            Assert.True(Shown(heart));   // respawned after its delay
            Assert.False(coinArt.activeSelf);   // coins don't
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void P14_DoubleJumpAndVisionPowerUps()
        {
            Level level = Play();
            // The double jump lasts 2 s. It is on 0.1 s after pickup and off after 2.1 s.
            level.powerUps.doubleJumpDuration = 2f;
            PowerUp(level, PowerUpKind.doubleJump, level.player.transform.position + Vector3.up * .5f, 0);
            Host.Run(.1f);
            Assert.True(level.player.canDoubleJump);
            Host.Run(2f);
            Assert.False(level.player.canDoubleJump);

            // an invisible platform, seen and solid only while the vision lasts
            GameObject hidden = new GameObject("InvisiblePlatform");
            hidden.SetActive(false);
            BoxCollider box = hidden.AddComponent<BoxCollider>();
            MeshRenderer rend = hidden.AddComponent<MeshRenderer>();
            hidden.AddComponent<InvisibleSurfaceCollider>();
            hidden.SetActive(true);
            Host.Run(.1f);
            // The invisible platform starts with its collider and renderer off.
            Assert.False(box.enabled || rend.enabled);

            PowerUp(level, PowerUpKind.vision, level.player.transform.position + Vector3.up * .5f, 3f);
            Host.Run(1.1f);
            // After 1.1 s the reveal radius has grown to its maximum and the platform is solid and
            // visible.
            Assert.Equal(level.powerUps.invisibleSurfaceMaxRadius, InvisibleSurfaceControl.radius, 1);
            Assert.True(box.enabled && rend.enabled);
            Host.Run(2.5f);
            Assert.True(box.enabled && rend.enabled);
            // At 3.6 s the vision still shows the platform while the radius shrinks back. By 5.6 s
            // the radius is 0 and the platform is hidden again.
            Assert.True(InvisibleSurfaceControl.radius < level.powerUps.invisibleSurfaceMaxRadius);
            Host.Run(2f);
            Assert.Equal(0f, InvisibleSurfaceControl.radius);
            Assert.False(box.enabled || rend.enabled);

            // a second double jump taken while the first lasts runs its whole time
            PowerUp(level, PowerUpKind.doubleJump, level.player.transform.position + Vector3.up * .5f, 0);
            // The second pickup comes 1 s into the first's 2 s. At 2.5 s the first would have
            // ended, so the jump still being on shows the timer restarted.
            Host.Run(1f);
            PowerUp(level, PowerUpKind.doubleJump, level.player.transform.position + Vector3.up * .5f, 0);
            Host.Run(1.5f);
            Assert.True(level.player.canDoubleJump);

            // a manager gone with its scene while the vision lasts is not called at game over
            PowerUp(level, PowerUpKind.vision, level.player.transform.position + Vector3.up * .5f, 3f);
            Host.Run(.5f);
            // Destroying the manager mid-vision must remove its game-over handler from the static
            // delegate.
            UnityEngine.Object.Destroy(level.powerUps);
            Host.Step(1 / 60f);
            Assert.DoesNotContain(GameMaster.GameOverDelegate?.GetInvocationList() ?? new Delegate[0], d => d.Target == (object)level.powerUps);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void FullHealthDeadZoneCheckpointAndVisionCancelledByGameOver()
        {
            Level level = Play();
            // At health 6 the heart is not taken and stays in place.
            level.game.Health = 6;
            var heart = Pickup<PickupableObject>(level, "health", level.player.transform.position);
            heart.gameObject.SetActive(true);
            Host.Run(.1f);
            Assert.Equal(6, level.game.Health);
            Assert.True(Shown(heart));   // left for later

            // a pickup falling into a dead zone (a loose one has its Rigidbody) is gone
            var coin = Pickup<PickupableObject>(level, "coin", new Vector3(6, .5f, 0));
            // The loose coin carries a kinematic Rigidbody so that the dead zone acts on it.
            coin.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            coin.gameObject.SetActive(true);
            level.DeadZone(new Vector3(6, .5f, 0), Vector3.one);
            Host.Run(.1f);
            Assert.False(coin.gameObject.activeSelf);

            // a coin taken after the last checkpoint comes back when the level reloads it
            var spark = Pickup<PickupableObject>(level, "coin", new Vector3(-4, .5f, 0));
            spark.gameObject.SetActive(true);
            // The checkpoint is saved before the spark is taken, so loading it restores the spark.
            level.Checkpoint(level.player.transform.position);
            Host.Run(.1f);
            // The spark is moved onto the player instead of the player walking to it.
            spark.transform.position = level.player.transform.position;
            Host.Run(.1f);
            Assert.False(Shown(spark));
            CheckpointManager.main.Load();
            Assert.True(Shown(spark));

            // game over ends the vision at once
            var hidden = Make<BoxCollider>("InvisiblePlatform");
            hidden.gameObject.AddComponent<InvisibleSurfaceCollider>();
            Host.Run(.1f);
            PowerUp(level, PowerUpKind.vision, level.player.transform.position + Vector3.up * .5f, 5f);
            Host.Run(1.2f);
            Assert.True(hidden.enabled);
            // OnGameOver is called directly and no time is stepped before the checks, so the
            // vision must end within that call.
            level.game.OnGameOver();
            Assert.Equal(0f, InvisibleSurfaceControl.radius);
            Assert.False(hidden.enabled);
            Assert.Empty(Host.errors);
        }
    }
}
