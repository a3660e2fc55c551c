/*
 * Drives four creature components through their life cycles in one level with a 60 by 60 ground
 * slab. The constructor builds that level again for each test, because xUnit makes a new class
 * instance per test. Each creature is assembled by hand: the GameObject is created inactive, its
 * components are added, private fields are injected by name through Set, and only then is it
 * activated, so Unity's startup callbacks run with the final wiring. Time moves through Host.Run
 * and Host.Step, private state is read back with Get, and every test ends by requiring Host.errors
 * to be empty.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Game.Tests
{
    // The shooter plant, Louise, the Monshrooms and the giant fish in a level with Raccoo at the origin
    public class CreatureTests : GameTest
    {
        /// <summary>
        /// Assigned only in the constructor; Plant, Shroom and Fx all build their objects and
        /// prefabs into this level.
        /// </summary>
        readonly Level level;

        public CreatureTests()
        {
            level = Level.Build(0, Vector3.zero);
            // Centred half a unit below zero and one unit thick, so the top face lies at y = 0 and
            // the slab reaches 30 units each way from the origin.
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
        }

        /// <summary>
        /// Fetches a named prefab from the level and adds a ParticleSystem only if the prefab has
        /// none yet, so calling it again for the same prefab adds no second one.
        /// </summary>
        static GameObject Fx(Level level, string name)
        {
            GameObject p = level.Prefab(name);
            if (p.GetComponent<ParticleSystem>() == null) p.AddComponent<ParticleSystem>();
            return p;
        }

        /// <summary>
        /// Builds a ShooterPlant and its bullet prefab. The bullet gets speed 6, an explosion
        /// effect and a damage mask. The plant gets a trigger sphere on its root as its area, a
        /// capsule body on the enemy layer, and a head one unit up carrying a muzzle 0.6 units
        /// ahead. The head is the object the test later checks for turning.
        /// </summary>
        ShooterPlant Plant(Vector3 at)
        {
            GameObject bullet = level.Prefab("StraightBullet");
            bullet.AddComponent<Rigidbody>();
            bullet.AddComponent<SphereCollider>().radius = .2f;
            StraightBullet sb = bullet.AddComponent<StraightBullet>();
            Set(sb, "speed", 6f);
            Set(sb, "fx_explosionPrefab", Fx(level, "FX_Explosion"));
            // OR-ing the two masks lets one bullet damage targets on the player layer and the
            // enemy layer; the E11 crate relies on the enemy bit.
            Set(sb, "damageLayer", (LayerMask)(Level.PlayerMask | Level.EnemyMask));
            Level.Wire(sb);

            GameObject go = new GameObject("ShooterPlant");
            // Kept inactive until every field below is set, so Awake and OnEnable see the finished
            // wiring when the object is switched on at the end.
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<Animator>();
            SphereCollider area = go.AddComponent<SphereCollider>();
            area.isTrigger = true;
            GameObject body = Level.Child("Body", go.transform);
            body.layer = Level.EnemyLayer;
            CapsuleCollider bodyCol = body.AddComponent<CapsuleCollider>();
            Transform head = Level.Child("Head", go.transform).transform;
            head.localPosition = new Vector3(0, 1, 0);
            Transform muzzle = Level.Child("ShootPosition", head).transform;
            muzzle.localPosition = new Vector3(0, 0, .6f);
            ShooterPlant plant = go.AddComponent<ShooterPlant>();
            Set(plant, "turnableObj", head);
            Set(plant, "triggerAreaCollider", area);
            Set(plant, "plantCollider", bodyCol);
            Set(plant, "shootPosition", muzzle);
            Set(plant, "bulletPrefab", bullet);
            Set(plant, "obstacleMask", (LayerMask)Level.GroundMask);
            // A linear curve from (0,0) to (1,1), assigned as the plant's shootCycle.
            Set(plant, "shootCycle", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            Level.Wire(plant);
            go.SetActive(true);
            return plant;
        }

        /// <summary>
        /// The plant stands 6 units along +z from the player. After 0.5 s it must be out of hiding
        /// with its body collider on. After 5 s more its head must face -z with a dot product above
        /// 0.9, which means within about 26 degrees of pointing straight at the player.
        /// </summary>
        [Fact]
        public void E11_ShooterPlantPopsShootsDiesComesBack()
        {
            ShooterPlant plant = Plant(new Vector3(0, 0, 6));
            Collider body = Get<Collider>(plant, "plantCollider");
            Host.Run(.5f);
            Assert.False(Get<bool>(plant, "isHidden"));
            Assert.True(body.enabled);
            Host.Run(5f);
            Transform head = Get<Transform>(plant, "turnableObj");
            Assert.True(Vector3.Dot(head.forward, Vector3.back) > .9f);

            // The crate sits at (1,0,0) on the enemy layer and counts every damage event it
            // receives.
            DamageReceiverEvent crate = Make<DamageReceiverEvent>("Crate", new Vector3(1, 0, 0));
            crate.gameObject.layer = Level.EnemyLayer;
            crate.gameObject.AddComponent<BoxCollider>();
            int broken = 0;
            crate.onReceiveDamage.AddListener(() => broken++);

            // Shoot is sent directly instead of waiting for the cycle. The bullet just fired is
            // the one the pool reports as active.
            plant.SendMessage("Shoot");
            StraightBullet bullet = System.Array.Find(Object.FindObjectsOfType<StraightBullet>(), b => b.IsActive());
            Vector3 from = bullet.transform.position;
            Host.Run(.3f);
            // At speed 6, 0.3 s covers 1.8 units toward -z; the assertion only asks for more than
            // 1.
            Assert.True(bullet.transform.position.z < from.z - 1f);
            // The bullet is placed near the origin and a hit on the character controller is faked.
            // The crate is about 1.22 units from that point, since sqrt(1 + 0.25 + 0.25) ≈ 1.22,
            // and must still register exactly one damage event.
            bullet.transform.position = new Vector3(0, .5f, .5f);
            bullet.SendMessage("OnCollisionEnter", new Collision(level.characterController, Vector3.back * 6), SendMessageOptions.DontRequireReceiver);
            Assert.Equal(1, broken);
            Host.Run(.6f);
            Assert.False(bullet.IsActive());

            // An enemy-kind hit leaves the plant active. Only a mushroom-kind hit takes it down
            // and disables its body. It returns after recoveryTime, with 0.1 s added as margin.
            plant.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            Assert.True(Get<bool>(plant, "isActive"));
            plant.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.False(Get<bool>(plant, "isActive"));
            Assert.False(body.enabled);
            Host.Run(Get<float>(plant, "recoveryTime") + .1f);
            Assert.True(Get<bool>(plant, "isActive"));

            // eleven bullets at once: the pool grows by one that flies like the others
            for (int i = 0; i < 11; i++) plant.SendMessage("Shoot");
            // Exactly eleven must be active. The earlier bullet has already gone inactive and is
            // not counted, so each of the eleven Shoot calls produced its own flying bullet.
            Assert.Equal(11, System.Array.FindAll(Object.FindObjectsOfType<StraightBullet>(), b => b.IsActive()).Length);
            Assert.Empty(Host.errors);
        }

        /// <summary>
        /// The player is moved to (20,0,20), away from the action. Louise follows a two-point path
        /// along z from 3 to 9, and after 8 s she must be grounded somewhere between z = 2 and 9.
        /// </summary>
        [Fact]
        public void E12_LouiseWalksPathDiesOnceToMushroom()
        {
            level.player.transform.position = new Vector3(20, 0, 20);
            GameObject go = new GameObject("Louise");
            go.SetActive(false);
            go.AddComponent<Animator>();
            Transform path = new GameObject("Path").transform;
            Level.Child("P0", path).transform.position = new Vector3(0, 0, 3);
            Level.Child("P1", path).transform.position = new Vector3(0, 0, 9);
            Louise louise = go.AddComponent<Louise>();
            Set(louise, "pathGroup", path);
            Set(louise, "walkableLayer", (LayerMask)Level.GroundMask);
            Set(louise, "vfxDissolvePrefab", Fx(level, "FX_Dissolve"));
            go.SetActive(true);

            Host.Run(8f);
            Assert.True(louise.isGrounded);
            Assert.InRange(louise.transform.position.z, 2f, 9f);

            // An enemy-kind hit does not stop her; her z must still grow during the next half
            // second.
            louise.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            float z = louise.transform.position.z;
            Host.Run(.5f);
            Assert.True(louise.transform.position.z > z);
            // Two mushroom hits in a row must raise the game's tupleKills by one only. Afterwards
            // she is no longer running, and a press from the player returns false.
            louise.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            louise.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Host.Run(3f);
            Assert.Equal(1, Get<int>(level.game, "tupleKills"));
            Assert.False(Get<bool>(louise, "isRunning"));
            Assert.False(louise.Press(level.player));
            Assert.Empty(Host.errors);
        }

        /// <summary>
        /// Builds a Monshroom on the enemy layer with a kinematic, gravity-free rigidbody, a 0.4
        /// radius sphere, a NavMeshAgent and an Animator. jumpPower is set to (0,3,3). The test
        /// watches the rigidbody turn non-kinematic when the shroom jumps.
        /// </summary>
        Monshroom Shroom(Vector3 at)
        {
            GameObject go = new GameObject("Monshroom");
            go.SetActive(false);
            go.transform.position = at;
            go.layer = Level.EnemyLayer;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            go.AddComponent<SphereCollider>().radius = .4f;
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<Animator>();
            Monshroom m = go.AddComponent<Monshroom>();
            Set(m, "explosionfx_prefab", Fx(level, "FX_Boom"));
            Set(m, "sightObstacleLayer", (LayerMask)Level.GroundMask);
            Set(m, "jumpPower", new Vector3(0, 3, 3));
            Level.Wire(m);
            go.SetActive(true);
            return m;
        }

        [Fact]
        public void E13_MonshroomWakesChasesJumpsExplodesChainRespawns()
        {
            // Placed 2.8 units ahead of the player and turned 180 degrees to face it. A second
            // shroom stands near it at (1.5,0,4.5).
            Monshroom m = Shroom(new Vector3(0, 0, 2.8f));
            m.transform.rotation = Quaternion.Euler(0, 180, 0);
            Monshroom other = Shroom(new Vector3(1.5f, 0, 4.5f));
            CheckpointObject flag = level.Checkpoint(new Vector3(0, 0, -5));
            GameObject awake = Get<GameObject>(m, "artAwake");
            // The checkpoint behind the player is saved after a single 0.02 s step, before any
            // shroom has woken.
            Host.Step(.02f);
            level.checkpoints.Save(flag);
            // The awake art must show within 1.3 s. Within 2.5 s more the shroom has jumped: its
            // rigidbody is dynamic and its agent is off.
            Host.Run(1.3f);
            Assert.True(awake.activeSelf);
            Host.Run(2.5f);
            Rigidbody rb = m.GetComponent<Rigidbody>();
            Assert.False(rb.isKinematic);
            Assert.False(m.GetComponent<NavMeshAgent>().enabled);

            int hp = level.game.Health;
            // The second shroom is moved 1.5 units beside the first, and then a landing on the
            // first ground is faked with a downward impact.
            other.transform.position = m.transform.position + new Vector3(1.5f, 0, 0);
            m.SendMessage("OnCollisionEnter", new Collision(level.grounds[0], Vector3.down * 4), SendMessageOptions.DontRequireReceiver);
            // The collider and the awake art go off at once on landing. The health loss and the
            // neighbour's reaction are checked 0.2 s later.
            Assert.False(m.GetComponent<Collider>().enabled);
            Assert.False(awake.activeSelf);
            Host.Run(.2f);
            Assert.Equal(hp - 1, level.game.Health);
            Assert.False(other.GetComponent<Collider>().enabled);   // caught in the blast

            // After 6 s it is reborn: collider on, kinematic again, sleeping art shown, and
            // exactly its spawn position and rotation.
            Host.Run(6f);
            Assert.True(m.GetComponent<Collider>().enabled);
            Assert.True(rb.isKinematic);
            Assert.True(Get<GameObject>(m, "artSleep").activeSelf);
            Assert.Equal(new Vector3(0, 0, 2.8f), m.transform.position);
            Assert.Equal(Quaternion.Euler(0, 180, 0), m.transform.rotation);

            // its target gone from the players, the chase runs out and it jumps all the same; never reborn
            Monshroom lone = Shroom(new Vector3(-2, 0, 2));
            // The chase is capped at 0.5 s and rebirth is off. The player is removed from the
            // shared static players list once the shroom has been awake for 1.5 s.
            Set(lone, "chaseMaxTime", .5f);
            Set(lone, "canReborn", false);
            Host.Run(1.5f);
            SharedManager.players.Remove(level.player.transform);
            Host.Run(2.5f);
            Assert.False(lone.GetComponent<Rigidbody>().isKinematic);
            // Landing explodes it. With canReborn false, its collider is still off after 7 s,
            // which is longer than the 6 s the first shroom needed to return.
            lone.SendMessage("OnCollisionEnter", new Collision(level.grounds[0], Vector3.down * 4), SendMessageOptions.DontRequireReceiver);
            Host.Run(7f);
            Assert.False(lone.GetComponent<Collider>().enabled);
            Assert.Empty(Host.errors);
        }

        /// <summary>
        /// The fish root sits 3 units below ground at z = 3. AttackPosition, at local (0,3.5,-3),
        /// lands at world (0,0.5,0). The lunge is started by a child Zone: a 3 by 3 by 3 trigger
        /// box with ChildTrigger, centred at (0,0,6).
        /// </summary>
        [Fact]
        public void E14_GiantFishLungesThroughChildTrigger()
        {
            GameObject go = new GameObject("GiantFish");
            go.SetActive(false);
            go.transform.position = new Vector3(0, -3, 3);
            GiantFish fish = go.AddComponent<GiantFish>();
            Transform water = Level.Child("WaterPosition", go.transform).transform;
            Transform attack = Level.Child("AttackPosition", go.transform).transform;
            attack.localPosition = new Vector3(0, 3.5f, -3);
            Transform model = Level.Child("Model", go.transform).transform;
            Set(fish, "waterPosition", water);
            Set(fish, "attackPosition", attack);
            Set(fish, "model", model);
            GameObject zone = Level.Child("Zone", go.transform);
            zone.transform.position = new Vector3(0, 0, 6);
            BoxCollider box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(3, 3, 3);
            zone.AddComponent<ChildTrigger>();
            go.SetActive(true);

            int hp = level.game.Health;
            Host.Run(.5f);
            // At rest the model sits exactly on the water point. When the player steps into the
            // zone, the model must rise more than 0.5 above that point within 0.15 s and cost one
            // health point within a further 0.3 s.
            Assert.Equal(water.position, model.position);
            level.player.transform.position = new Vector3(0, 0, 6);
            Host.Run(.15f);
            Assert.True(model.position.y > water.position.y + .5f);
            Host.Run(.3f);
            Assert.Equal(hp - 1, level.game.Health);
            Assert.Empty(Host.errors);
        }
    }
}
