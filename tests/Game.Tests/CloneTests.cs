/*
 * Builds a level with one white and one black clone, then drives them through RaccooCloneMaster's
 * static activation calls and through player input. Private state objects are read by name and
 * compared by reference with currentState. Play subscribes to OnDestroyWhiteClone after the settle
 * run and records the transform passed, so tests can check that the white clone's break was
 * announced.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Raccoo's clones, called by a broken crystal: they copy his input for a while, then break.
    public class CloneTests : GameTest
    {
        Level level;
        RaccooCloneMaster white, black;
        Transform destroyed;

        void Play()
        {
            level = Level.Build(levelId: 0);
            level.Ground(new Vector3(0, -.5f, 0), new Vector3(40, 1, 20));
            white = level.Clone(false);
            black = level.Clone(true);
            Host.Run(.5f);
            RaccooCloneMaster.OnDestroyWhiteClone += t => destroyed = t;
        }

        /// <summary>
        /// Returns the state object stored in the named field, for a reference comparison with
        /// currentState.
        /// </summary>
        object S(RaccooCloneMaster clone, string state) => Get<object>(clone, state);
        static UICloneLifeTime Life(RaccooCloneMaster clone) => Get<UICloneLifeTime>(clone, "ui_LifeTime");

        [Fact]
        public void P09_WhiteCloneCopiesRaccooThenBreaks()
        {
            Play();
            // Both clones are called at opposite z with a 4 s life.
            RaccooCloneMaster.OnActivateWhiteClone(new Vector3(0, 0, 2), 4f);
            RaccooCloneMaster.OnActivateBlackClone(new Vector3(0, 0, -2), 4f);
            Host.Run(1.2f);
            Assert.Same(S(white, "idleState"), white.currentState);
            Assert.True((white.transform.position - new Vector3(0, 0, 2)).magnitude < .1f);

            // Moving right must carry the player and the white clone to positive x, while the
            // black clone goes to negative x.
            InputControl.current.Main.Move.Set(new Vector2(1, 0));
            Host.Run(.8f);
            InputControl.current.Main.Move.Set(Vector2.zero);
            Assert.True(level.player.transform.position.x > 1f);
            Assert.True(white.transform.position.x > 1f);
            Assert.True(black.transform.position.x < -1f);

            InputControl.current.Main.AButton.Press();
            Host.Run(.2f);
            InputControl.current.Main.AButton.Release();
            Assert.True(white.transform.position.y > .3f);
            // After the jump, the life bar is expected to be partly drained, between 0.3 and 0.95.
            float fill = Life(white).mainFill;
            Assert.InRange(fill, .3f, .95f);

            Host.Run(2f);   // the life bar stays while the clone lives
            Assert.Same(S(white, "idleState"), white.currentState);
            Assert.Equal(1f, Life(white).GetComponent<CanvasGroup>().alpha);
            // 5.7 s after activation, the clone is expected dead, its break announced through the
            // event, and its bar faded to alpha 0.
            Host.Run(1.5f);
            Assert.Same(S(white, "deadState"), white.currentState);
            Assert.Same(white.transform, destroyed);
            Assert.Equal(0f, Life(white).GetComponent<CanvasGroup>().alpha);

            // a clone broken in mid-jump stays broken when a cutscene ends
            RaccooCloneMaster.OnActivateWhiteClone(new Vector3(0, 0, 2), 4f);
            Host.Run(1.2f);
            Tap(InputControl.current.Main.AButton);
            white.ApplyDamage(1, Vector3.right, ObjectKind.enemy);
            // Turning StaticPlayer on and off stands for a cutscene beginning and ending.
            level.game.StaticPlayer = true;
            level.game.StaticPlayer = false;
            Assert.Same(S(white, "deadState"), white.currentState);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void CloneBreaksOnDamageOfItsKindsOrWaterAndNotAfterGameOver()
        {
            Play();
            RaccooCloneMaster.OnActivateWhiteClone(new Vector3(0, 0, 2), 10f);
            RaccooCloneMaster.OnActivateBlackClone(new Vector3(0, 0, -2), 10f);
            Host.Run(1.2f);
            white.ApplyDamage(1, Vector3.right, ObjectKind.mushroom);   // not a kind it takes
            Assert.Same(S(white, "idleState"), white.currentState);
            white.ApplyDamage(1, Vector3.right, ObjectKind.enemy);
            Assert.Same(S(white, "deadState"), white.currentState);
            Assert.Same(white.transform, destroyed);

            // deep water breaks the black one
            level.Water(new Vector3(0, 2f, -2), new Vector3(4, 4, 4));
            Host.Run(.2f);
            Assert.Same(S(black, "deadState"), black.currentState);

            // a crystal broken after the game is over calls no clone
            level.game.OnGameOver();
            RaccooCloneMaster.OnActivateWhiteClone(new Vector3(0, 0, 2), 10f);
            Host.Run(1.2f);
            Assert.Same(S(white, "deadState"), white.currentState);
            Assert.Empty(Host.errors);
        }
    }
}
