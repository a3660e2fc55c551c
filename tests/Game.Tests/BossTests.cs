using System.Linq;
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    // Boss 01 (the biker) with its bike, Boss 03 (the wizard) with its intro cutscene and its projectiles.
    public class BossTests : GameTest
    {
        const float Frame = 1f / 60f;
        Level level;

        Level Arena(int levelId = 3)
        {
            level = Level.Build(levelId, Vector3.zero);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            Host.Run(.1f);
            return level;
        }

        static DialogueRoot Dialogue(params string[] triggers)
        {
            DialogueRoot root = ScriptableObject.CreateInstance<DialogueRoot>();
            foreach (string t in triggers)
                root.sentences.Add(new DialogueRoot.Sentence { text = "line_" + t, trigger = t });
            return root;
        }

        static CameraPoint Shot(string name, Vector3 position)
        {
            return Make<CameraPoint>(name, position);
        }

        // one press of A: the dialogue shows its next sentence
        static void PressA()
        {
            InputControl.current.Main.AButton.Press();
            Host.Step(Frame);
            InputControl.current.Main.AButton.Release();
            Host.Step(Frame);
        }

        static uint SavedFlags()
        {
            return SaveLoad.Load<GameData>(Utils.ActiveSaveSlot()).gamebools_01;
        }

        static bool Achieved(Achivevement_SKU sku)
        {
            SteamUserStats.GetAchievement(sku.ToString(), out bool achieved);
            return achieved;
        }

        // the mushroom bomb the boss throws: a grabbable time bomb that explodes on a hard impact
        GameObject BombPrefab()
        {
            GameObject prefab = level.Prefab("MushroomBomb");
            prefab.tag = "Fruits";
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            prefab.AddComponent<SphereCollider>().radius = .3f;
            GrabbableTimeBomb bomb = prefab.AddComponent<GrabbableTimeBomb>();
            bomb.kind = ObjectKind.mushroom;
            bomb.turnInKinect = false;
            Set(bomb, "fxParticlePrefab", level.Prefab("FX_Explosion"));
            if (level.Prefab("FX_Explosion").GetComponent<ParticleSystem>() == null) level.Prefab("FX_Explosion").AddComponent<ParticleSystem>();
            Level.Wire(bomb);
            return prefab;
        }

        // the engine's hard contact of a flying bomb
        static void Hit(GameObject go, Collider other, float speed = 12f)
        {
            var contact = new ContactPoint(go.transform.position, Vector3.up, go.GetComponent<Collider>(), other);
            go.SendMessage("OnCollisionEnter", new Collision(other, Vector3.down * speed, contact), SendMessageOptions.DontRequireReceiver);
        }

        static string Name<T>(StateMachine<T> machine)
        {
            return machine.currentState?.GetType().Name;
        }

        static GrabbableTimeBomb Thrown(Boss_01 boss)
        {
            var ammo = Get<System.Collections.Generic.List<GameObject>>(boss, "ammo");
            return ammo[Get<int>(boss, "ammoRow") % ammo.Count].GetComponent<GrabbableTimeBomb>();
        }

        Boss_01 Boss01(bool useExtra)
        {
            GameObject arena = new GameObject("Boss01Arena");
            arena.transform.position = new Vector3(0, 0, 6);
            GameObject go = new GameObject("Boss_01");
            go.SetActive(false);
            go.tag = "Enemy";
            go.layer = Level.EnemyLayer;
            go.transform.SetParent(arena.transform);
            go.transform.position = new Vector3(0, 0, 8);
            go.transform.rotation = Quaternion.Euler(0, 180, 0);
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<Animator>();
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            body.radius = .8f;
            body.height = 2.4f;
            body.center = new Vector3(0, 1.2f, 0);
            SphereCollider claws = Level.Child("DamageTrigger", go.transform).AddComponent<SphereCollider>();
            claws.isTrigger = true;

            Boss_01 boss = go.AddComponent<Boss_01>();
            boss.debug = false;
            boss.receiveDamageFrom = ObjectKind.mushroom;
            boss.defaultCollider = body;
            Set(boss, "damageCollider", claws);
            Set(boss, "useExtra", useExtra);
            Set(boss, "groundLayer", (LayerMask)Level.GroundMask);
            boss.startPreHealth = 1;
            Set(boss, "startHealth", 1);
            boss.arenaMidPoint = arena.transform;
            Set(boss, "mushroomPrefab", BombPrefab());
            Set(boss, "cameraIntro", Shot("Boss01IntroShot", new Vector3(0, 2, 2)));
            Set(boss, "cameraDefeat", Shot("Boss01DefeatShot", new Vector3(0, 2, 4)));
            Set(boss, "dialogueIntro", Dialogue("intro"));
            Set(boss, "dialogueDefeat", Dialogue("defeat"));
            boss.bgm_BossMusic = "event:/Music/Boss01";
            boss.sfx_Attack = "event:/Boss01/Attack";
            Level.Wire(boss);
            boss.throwPoint.localPosition = new Vector3(0, 2, .5f);
            go.SetActive(true);
            Host.Run(.1f);
            return boss;
        }

        [Fact]
        public void E06_Boss01FightToDefeat()
        {
            Arena();
            Boss_01 boss = Boss01(false);
            Assert.Equal("Boss01_StaticState", Name(boss));

            // the arena's trigger starts the fight: intro shot and dialogue, then the run
            boss.StartFight();
            Assert.Equal("Boss01_IntroState", Name(boss));
            Host.Run(.2f);
            PressA();
            Assert.True(boss.isFighting);
            Assert.Equal("Boss01_RunState", Name(boss));
            Assert.Contains(RuntimeManager.played, e => e.path == "event:/Music/Boss01");

            // it runs at Raccoo and claws him when in reach
            int health = level.game.Health;
            for (int i = 0; i < 300 && Name(boss) != "Boss01_Attack01"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack01", Name(boss));
            Assert.True(boss.transform.position.z < 4f);
            Host.Step(Frame);
            boss.gameObject.SendMessage("Attack");
            Host.Step(Frame);
            Assert.Equal(health - 1, level.game.Health);

            // then it jumps back and throws bombs from its pool
            Host.Run(1.2f);
            Assert.Equal("Boss01_Attack02", Name(boss));
            Host.Run(1.3f);
            boss.gameObject.SendMessage("ThrowMushroom");
            Host.Step(Frame);
            GrabbableTimeBomb bomb = Thrown(boss);
            Assert.True(bomb.GetComponent<Rigidbody>().velocity.y > 0f);

            // a bomb that blows up at its feet: pre-health first
            bomb.transform.position = boss.transform.position + Vector3.up;
            Hit(bomb.gameObject, level.grounds[0]);
            Assert.Equal("Boss01_DamageState", Name(boss));
            Assert.Equal(0, boss.dynPreHealth);

            // then it falls vulnerable and a ground pound on it takes its health
            Host.Run(4.4f);
            Assert.Equal("Boss01_Attack02", Name(boss));
            boss.gameObject.SendMessage("ThrowMushroom");
            Host.Run(.5f);
            bomb = Thrown(boss);
            bomb.transform.position = boss.transform.position + Vector3.up;
            Hit(bomb.gameObject, level.grounds[0]);
            Assert.Equal("Boss01_VulnerableState", Name(boss));
            level.player.CastForPressables(boss.transform.position + Vector3.up);
            Host.Run(2f);
            Assert.Equal("Boss01_DeathState", Name(boss));
            Assert.Equal(0, boss.dynHealth);
            Assert.False(boss.isFighting);
            Assert.Equal(0x200u, SavedFlags() & 0x200u);

            // the defeat dialogue, then it leaves laughing
            int after = 0;
            boss.afterBossDeathEvent.AddListener(() => after++);
            PressA();
            Host.Run(2.5f);
            Assert.Equal(1, after);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void Boss01SecondFightStompsRollsAndDiesForGood_CheckpointRestoresTheFight()
        {
            Arena();
            level.Checkpoint(new Vector3(0, 0, -10));
            Boss_01 boss = Boss01(true);
            level.checkpoints.Save(level.checkpointObjects[0]);
            boss.wasIntroduced = true;
            boss.StartFight();
            Assert.Equal("Boss01_RunState", Name(boss));

            // claws, then a stomp on Raccoo's place, then a roll, then bombs
            for (int i = 0; i < 300 && Name(boss) != "Boss01_Attack01"; i++) Host.Step(Frame);
            boss.gameObject.SendMessage("Attack");
            Host.Run(1.2f);
            Assert.Equal("Boss01_Attack03", Name(boss));
            // Raccoo runs from the stomp, which lands where he was
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            for (int i = 0; i < 600 && Name(boss) == "Boss01_Attack03"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack04", Name(boss));
            InputControl.current.Main.Move.Set(Vector2.zero);
            for (int i = 0; i < 1500 && Name(boss) == "Boss01_Attack04"; i++) Host.Step(Frame);
            Assert.Equal("Boss01_Attack02", Name(boss));

            // the checkpoint restore puts the boss back where the fight began
            level.checkpoints.Load();
            Host.Step(Frame);
            Assert.Equal("Boss01_StaticState", Name(boss));
            Assert.False(boss.isFighting);
            Assert.Equal(new Vector3(0, 0, 8), boss.transform.position);

            // damage from a kind it doesn't take does nothing; a bomb does
            boss.StartFight();
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            Assert.Equal("Boss01_RunState", Name(boss));
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            boss.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            Assert.Equal("Boss01_VulnerableState", Name(boss));
            Assert.True(boss.Press(level.player));
            Host.Run(3f);
            Assert.Equal("Boss01_DeathState", Name(boss));
            Assert.Equal(0x2000u, SavedFlags() & 0x2000u);
            Assert.Equal(0u, SavedFlags() & 0x200u);
            Assert.True(Achieved(Achivevement_SKU.sku_50_boss02));
            Assert.Empty(Host.errors);
        }
    }
}
