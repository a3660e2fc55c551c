/*
 * Tests coin-spawning components on a built level. Each test makes a template coin at y -50 with a
 * Rigidbody that ignores gravity, parents it under the CoinPrefab's parent, and hands it to a
 * spawner through a private field. The spawners are expected to build hidden copies as children,
 * then launch or reveal them. The private kind is set by number with Enum.ToObject on the field's
 * own runtime type, since that enum type is not named here.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoinSpawnerTests : GameTest
    {
        [Fact]
        public void W08_SpawnerAndHiddenCoin()
        {
            Level lv = Level.Build(0, Vector3.zero);
            lv.Ground(new Vector3(0, -.5f, 0), new Vector3(60, 1, 60));
            GameObject coin = lv.Coin(new Vector3(0, -50, 0)).gameObject;
            coin.AddComponent<Rigidbody>().useGravity = false;
            coin.transform.SetParent(lv.Prefab("CoinPrefab").transform.parent);

            CoinSpawner spawner = Make<CoinSpawner>("Spawner", new Vector3(5, 1, 0));
            spawner.coinQuantity = 4;
            Set(spawner, "kind", System.Enum.ToObject(Get<object>(spawner, "kind").GetType(), 0));
            Set(spawner, "coinPrefab", coin);
            Host.Run(.2f);
            // The four copies are expected to exist as children within the 0.2 s run, before
            // SpawnCoins is called.
            Assert.Equal(4, spawner.transform.childCount);
            spawner.SpawnCoins();
            Host.Step(1 / 60f);
            foreach (Transform c in spawner.transform)
            {
                Assert.True(c.gameObject.activeSelf);
                // Each spawned coin must be active and launched upward at 4.5, about one unit from
                // the spawner's centre.
                Assert.Equal(4.5f, c.GetComponent<Rigidbody>().velocity.y, 3);
                Assert.Equal(1f, Vector3.Distance(spawner.transform.position, c.position), 1);
            }

            BoxCollider hide = Make<BoxCollider>("HiddenCoin", new Vector3(-5, 0, 0));
            hide.isTrigger = true;
            hide.size = new Vector3(2, 2, 2);
            GameObject container = Level.Child("Container", hide.transform);
            // A 2 by 2 by 2 trigger holds a hidden container, a reveal effect and the template
            // coin.
            HiddenInvisibleCoin hidden = hide.gameObject.AddComponent<HiddenInvisibleCoin>();
            Set(hidden, "coinPrefab", coin);
            Set(hidden, "container", container);
            Set(hidden, "fxReveal", Level.Child("FX_Reveal", hide.transform).AddComponent<ParticleSystem>());
            Host.Step(1 / 60f);
            Assert.False(container.activeSelf);
            // Standing inside the trigger does not reveal the coin; the container appears only
            // after the player steps out, with the effect playing and a coin moving upward.
            lv.player.transform.position = new Vector3(-5, 0, 0);
            Host.Run(.3f);
            Assert.False(container.activeSelf);
            lv.player.transform.position = Vector3.zero;
            Host.Run(.1f);
            Assert.True(container.activeSelf);
            Assert.True(Get<ParticleSystem>(hidden, "fxReveal").isPlaying);
            Assert.True(container.GetComponentInChildren<Rigidbody>().velocity.y > 0f);
            Assert.Empty(Host.errors);
        }
    
        [Fact]
        public void HealerSpawnerShowsHealersInsteadOfCoinsAndResets()
        {
            Level lv = Level.Build(0, new Vector3(0, 0, 20));
            GameObject coin = lv.Coin(new Vector3(0, -50, 0)).gameObject;
            coin.AddComponent<Rigidbody>().useGravity = false;
            coin.transform.SetParent(lv.Prefab("CoinPrefab").transform.parent);
            GameObject healer = lv.Coin(new Vector3(0, -50, 0)).gameObject;
            healer.AddComponent<Rigidbody>().useGravity = false;
            healer.transform.SetParent(coin.transform.parent);
            CoinSpawner spawner = Make<CoinSpawner>("Spawner", new Vector3(5, 1, 0));
            spawner.coinQuantity = 2;
            spawner.canSpawnHealer = true;
            // Kind 2 with canSpawnHealer set makes SpawnCoinsAndHealers show the healers and keep
            // the coins hidden.
            Set(spawner, "kind", System.Enum.ToObject(Get<object>(spawner, "kind").GetType(), 2));
            Set(spawner, "coinPrefab", coin);
            Set(spawner, "healerPrefab", healer);
            Host.Run(.2f);
            spawner.SpawnCoinsAndHealers();
            var healers = Get<System.Collections.Generic.List<GameObject>>(spawner, "hiddenHealers");
            var coins = Get<System.Collections.Generic.List<GameObject>>(spawner, "hiddenCoins");
            Assert.True(healers.TrueForAll(h => h.activeSelf) && coins.TrueForAll(c => !c.activeSelf));
            // The spawner is at y 1, so the healer is expected 0.6 above it.
            Assert.Equal(1.6f, healers[0].transform.position.y, 3);
            // ResetSpawner must hide the healers again.
            spawner.ResetSpawner();
            Assert.True(healers.TrueForAll(h => !h.activeSelf));
            Assert.Empty(Host.errors);
        }
    }
}
