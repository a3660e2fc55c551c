using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The example's scene builder as the tests use it: a level built after a fresh engine, played by the input stand-in.
    public class LevelTests : GameTest
    {
        [Fact]
        public void BuiltLevelStandsThePlayerOnTheGroundAndCountsACoin()
        {
            Level level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(20, 1, 6));
            level.Coin(new Vector3(2, .5f, 0));
            Host.Run(1f);
            Assert.Same(level.player.idleState, level.player.currentState);
            Assert.Equal(0f, level.player.transform.position.y, 1);

            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            Host.Run(2f);
            Assert.Equal(1, level.game.Coins);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void WireFillsUnsetEngineReferencesWithChildren()
        {
            var go = new GameObject("Counter");
            go.SetActive(false);
            var counter = go.AddComponent<SparksCounter>();
            Level.Wire(counter);
            var label = Level.Get<UnityEngine.UI.Text>(counter, "textLabel");
            Assert.NotNull(label);
            Assert.Same(go.transform, label.transform.parent);
        }
    }
}
