/*
 * Checks the enemy state machine through its exposed state objects: patrol, chase, attack, alert,
 * defend, dizzy, vulnerable and attracted. It also checks damage rules that depend on kind and
 * timing, death with its drop, Steam stat counters and checkpoint restore, an archer's arrows, and
 * a shield that deflects fruit. Foe builds the level lazily on first use, so each test's fresh
 * instance gets its own level. Every enemy is spawned through Level.Enemy with a position, a yaw
 * and an optional setup callback. Host.Run advances time between assertions on currentState.
 */
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : GameTest
    {
        /// <summary>
        /// Stays null until the first Foe call; it cannot be readonly because it is built outside
        /// the constructor.
        /// </summary>
        Level level;

        /// <summary>
        /// On the first call, builds the level with a 40 by 40 slab whose top is at y = 0. Every
        /// call then spawns a T at the given point and yaw, passing setup on to Level.Enemy.
        /// </summary>
        T Foe<T>(Vector3 at, float yaw, System.Action<T> setup = null) where T : EnemyMachine
        {
            if (level == null)
            {
                level = Level.Build(0, Vector3.zero);
                level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 40));
            }
            return level.Enemy<T>(at, yaw, setup);
        }

        /// <summary>
        /// An Enemy01 with a player-seeking chase pattern added after spawning. The default yaw of
        /// 180 turns it toward -z, back toward the origin.
        /// </summary>
        Enemy01 Tatu(Vector3 at, float yaw = 180, System.Action<Enemy01> setup = null)
        {
            Enemy01 e = Foe(at, yaw, setup);
            e.gameObject.AddComponent<ChasePatternSeekPlayer>();
            return e;
        }

        /// <summary>
        /// Reads a Steam user stat by the enum member's name. The success flag that GetStat returns
        /// is discarded.
        /// </summary>
        static int Stat(SteamStats_APIname s) { SteamUserStats.GetStat(s.ToString(), out int v); return v; }

        /// <summary>
        /// Placed 4 units ahead, the enemy chases within 0.2 s and attacks after 3 s more. Attack
        /// is then sent directly; the player must lose one point within 0.1 s and enter its damage
        /// state.
        /// </summary>
        [Fact]
        public void E01_PatrolChaseAttackAlertDefend()
        {
            Enemy01 e = Tatu(new Vector3(0, 0, 4));
            Host.Run(.2f);
            Assert.Same(e.chaseState, e.currentState);
            Host.Run(3f);
            Assert.Same(e.attackState, e.currentState);
            int hp = level.game.Health;
            e.SendMessage("Attack");
            Host.Run(.1f);
            Assert.Equal(hp - 1, level.game.Health);
            Assert.Same(level.player.damageState, level.player.currentState);

            // Raccoo gets away: chase, then alert (search), then back to patrol
            level.player.transform.position = e.transform.position + (level.player.transform.position - e.transform.position).normalized * 9f;
            Host.Run(2.5f);
            Assert.Same(e.alertState, e.currentState);
            Host.Run(e.alertTime);
            Assert.Same(e.patrolState, e.currentState);

            // a defender guards against a ground pound from above
            e.canDefend = true;
            // With canDefend on, the ground pound is refused, the enemy switches to defendState,
            // and its health stays at 1.
            Assert.False(e.Press(level.player));
            Assert.Same(e.defendState, e.currentState);
            Assert.Equal(1, e.Health);

            // a plain machine lets a ground pound through once its animation lifts the invincibility
            EnemyMachine plain = Foe<EnemyMachine>(new Vector3(8, 0, 12), 0);
            Host.Run(.1f);
            plain.SendMessage("SetInvincibility", false);
            Assert.True(plain.Press(level.player));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E02_HurtDizzyDeadRestored()
        {
            // The acorn is kinematic and inactive. Setup gives it as the drop with health 2, but
            // the spawned enemy ends up holding a different object.
            GameObject acorn = new GameObject("Acorn");
            acorn.AddComponent<Rigidbody>().isKinematic = true;
            acorn.SetActive(false);
            Enemy01 e = Tatu(new Vector3(0, 0, 12), 180, t => { t.Health = 2; t.residualObject = acorn; });
            Assert.NotSame(acorn, e.residualObject);
            level.Checkpoint(new Vector3(0, 0, -3));
            Host.Run(.1f);
            // Saved after 0.1 s, while the enemy is still at full health and patrolling.
            level.checkpoints.Save(level.checkpointObjects[0]);

            e.ApplyDamage(1, Vector3.forward, ObjectKind.enemy);          // not a kind it takes
            // The enemy-kind hit makes it dizzy and shows the dizzy effect.
            Assert.Same(e.dizzyState, e.currentState);
            Assert.True(e.fxDizzy.activeSelf);
            e.ApplyDamage(1, Vector3.forward, ObjectKind.mushroom);       // too soon after the last hit
            Assert.Same(e.dizzyState, e.currentState);
            // After 0.6 s, a mushroom hit counts: the enemy becomes vulnerable and drops from 2
            // health to 1.
            Host.Run(.6f);
            e.ApplyDamage(1, Vector3.forward, ObjectKind.mushroom);
            Assert.Same(e.vulnerableState, e.currentState);
            Assert.Equal(1, e.Health);
            Host.Run(.6f);
            // Another mushroom hit 0.6 s later kills it. The drop is activated, unparented and
            // made dynamic so it can fall.
            e.ApplyDamage(1, Vector3.forward, ObjectKind.mushroom);
            Assert.True(e.isDead);
            GameObject drop = e.residualObject;
            Assert.True(drop.activeSelf);
            Assert.Null(drop.transform.parent);
            Assert.False(drop.GetComponent<Rigidbody>().isKinematic);
            // The kill stat is still 0 at the moment of death. It reaches 1, together with
            // tupleKills, only after dieDelayTime.y plus 0.1 s, when the component has also
            // disabled itself.
            Assert.Equal(0, Stat(SteamStats_APIname.stat_killedTatus));
            Host.Run(e.dieDelayTime.y + .1f);
            Assert.False(e.enabled);
            Assert.Equal(1, Stat(SteamStats_APIname.stat_killedTatus));
            Assert.Equal(1, Get<int>(level.game, "tupleKills"));

            // Loading the checkpoint reverts everything: the enemy is alive and enabled, health is
            // back to 2, the drop is hidden, and the enemy patrols.
            level.checkpoints.Load();
            Assert.False(e.isDead);
            Assert.True(e.enabled);
            Assert.Equal(2, e.Health);
            Assert.False(drop.activeSelf);
            Assert.Same(e.patrolState, e.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E03_TruffleAttractsThenAlert()
        {
            // Facing +z with a truffle 3 units to its side. After 0.1 s it must be in
            // SharedManager.attractables. Attract puts it in attractedState. Within 5 s it must be
            // within 1 unit of the truffle, eating, with the distracted stat at 1. Ending the
            // attraction leaves it alert and clears isUnderAttract.
            Enemy01 e = Tatu(new Vector3(0, 0, 12), 0);
            Transform truffle = new GameObject("Truffle").transform;
            truffle.position = new Vector3(3, 0, 12);
            Host.Run(.1f);
            Assert.Contains(e, SharedManager.attractables);
            e.OnAttract(truffle);
            Assert.Same(e.attractedState, e.currentState);
            Host.Run(5f);
            Assert.InRange(Vector3.Distance(e.transform.position, truffle.position), 0f, 1f);
            Assert.True(e.anim.GetBool("eat"));
            Assert.Equal(1, Stat(SteamStats_APIname.stat_distractedTatus));
            e.EndAttraction();
            Assert.Same(e.alertState, e.currentState);
            Assert.False(e.isUnderAttract);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E04_ArcherKeepsDistanceAndShoots()
        {
            EnemyArcher a = Foe<EnemyArcher>(new Vector3(0, 0, 3), 180);
            // The arrow prefab stores its own sphere in col and collides with the player layer
            // only. The archer gets an Animator, a flee-and-attack chase pattern, a pool of 3 and
            // a child shoot point.
            GameObject arrowPrefab = level.Prefab("Arrow");
            arrowPrefab.AddComponent<Rigidbody>();
            Set(arrowPrefab.AddComponent<Arrow>(), "col", arrowPrefab.AddComponent<SphereCollider>());
            Arrow proto = arrowPrefab.GetComponent<Arrow>();
            Set(proto, "collisionLayer", (LayerMask)Level.PlayerMask);
            Level.Wire(proto);
            a.anim = a.gameObject.AddComponent<Animator>();
            a.gameObject.AddComponent<ChaseArcherFleeAttack>();
            Set(a, "projectilePrefab", arrowPrefab);
            Set(a, "shootPoint", Level.Child("ShootPoint", a.transform).transform);
            Set(a, "poolQuant", 3);
            Host.Run(2f);
            Assert.Same(a.chaseState, a.currentState);
            // After 2 s it chases, yet it stays between 3.5 and 9 units from the player.
            Assert.InRange(Vector3.Distance(a.transform.position, level.player.transform.position), 3.5f, 9f);

            a.SendMessage("Attack");
            Arrow arrow = Object.FindObjectsOfType<Arrow>()[0];
            Assert.True(arrow.gameObject.activeSelf);
            Vector3 from = arrow.transform.position;
            Host.Run(.2f);
            // The arrow must be closer to the player after 0.2 s. A faked hit on the character
            // controller then deactivates it at once, and the player must lose one point within
            // 0.1 s.
            Assert.True(Vector3.Distance(arrow.transform.position, level.player.transform.position) < Vector3.Distance(from, level.player.transform.position));
            int hp = level.game.Health;
            arrow.SendMessage("OnCollisionEnter", new Collision(level.characterController, Vector3.zero), SendMessageOptions.DontRequireReceiver);
            Assert.False(arrow.gameObject.activeSelf);
            Host.Run(.1f);
            Assert.Equal(hp - 1, level.game.Health);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void E05_BadMoodilloDeflectsFruit()
        {
            // Kinematic body on the enemy. The shield is a 1.2 radius trigger sphere raised 0.5,
            // inactive until chasing turns it on within 0.5 s.
            BadMoodilloEnemy b = Foe<BadMoodilloEnemy>(new Vector3(0, 0, 3), 180);
            b.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            GameObject shield = Level.Child("DeflectTrigger", b.transform);
            SphereCollider s = shield.AddComponent<SphereCollider>();
            s.isTrigger = true; s.radius = 1.2f; s.center = new Vector3(0, .5f, 0);
            shield.SetActive(false);
            ChaseBadmoodillo chase = b.gameObject.AddComponent<ChaseBadmoodillo>();
            Set(chase, "deflectTrigger", shield);
            b.anim = b.gameObject.AddComponent<Animator>();
            Host.Run(.5f);
            Assert.Same(b.chaseState, b.currentState);
            Assert.True(shield.activeSelf);

            // With the enemy at (0,0,3), the kinematic fruit tagged Fruits appears at (0,0.5,2.2),
            // inside the shield. After two 1/60 s steps it must be dynamic, moving upward, and
            // heading toward the player's side.
            GameObject fruit = new GameObject("Fruit") { tag = "Fruits" };
            fruit.AddComponent<SphereCollider>().radius = .2f;
            Rigidbody rb = fruit.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            fruit.transform.position = b.transform.position + new Vector3(0, .5f, -.8f);
            Host.Step(1 / 60f);
            Host.Step(1 / 60f);
            Assert.False(rb.isKinematic);
            Assert.True(rb.velocity.y > 0);
            Assert.True(Vector3.Dot(rb.velocity, level.player.transform.position - b.transform.position) > 0);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void DamageRulesOfEachEnemyType()
        {
            // Enemy02 starts with health 2, so its first counted press can leave it alive.
            Enemy02 e2 = Foe<Enemy02>(new Vector3(-6, 0, 12), 0, t => t.Health = 2);
            Enemy03 e3 = Foe<Enemy03>(new Vector3(6, 0, 12), 0);
            // Three types side by side at z = 12, all facing +z. The Enemy01 hurts on touch.
            Enemy01 spiky = Tatu(new Vector3(0, 0, 12), 0, t => t.hurtOnTouch = true);
            Host.Run(.1f);

            e2.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);           // a kind it doesn't take: alert, not dizzy
            Assert.Same(e2.alertState, e2.currentState);
            Assert.False(e2.Press(level.player));                         // hits closer than receiveDamageMinInterval don't count
            Host.Run(.6f);
            Assert.True(e2.Press(level.player));                          // first hit only opens it up
            Assert.Same(e2.vulnerableState, e2.currentState);
            Assert.Equal(2, e2.Health);
            Host.Run(.6f);
            Assert.True(e2.Press(level.player));
            // The second counted press, after another 0.6 s, takes e2 from 2 health to 1.
            Assert.Equal(1, e2.Health);

            Assert.False(e3.Press(level.player));                         // armoured until vulnerable
            e3.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            // An enemy-kind hit leaves e3 patrolling. A mushroom hit 0.6 s later makes it
            // vulnerable, and a press after another 0.6 s kills it.
            Assert.Same(e3.patrolState, e3.currentState);
            Host.Run(.6f);
            e3.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.Same(e3.vulnerableState, e3.currentState);
            Host.Run(.6f);
            Assert.True(e3.Press(level.player));
            Assert.True(e3.isDead);

            int hp = level.game.Health;
            Assert.False(spiky.Press(level.player));                      // hurts the one who stomps it
            // The stomp is refused and the spiky enemy keeps its health. The player pays one point
            // within 0.1 s.
            Assert.Equal(1, spiky.Health);
            Host.Run(.1f);
            Assert.Equal(hp - 1, level.game.Health);

            level.game.StaticPlayer = true;                              // frozen with the player in cutscenes
            // While StaticPlayer is set, e2's agent is stopped and it cannot attack. Clearing the
            // flag gives canAttack back.
            Assert.True(e2.agent.isStopped);
            Assert.False(e2.canAttack);
            level.game.StaticPlayer = false;
            Assert.True(e2.canAttack);
            Assert.Empty(Host.errors);
        }
    }
}
