/*
 * Exercises the HUD components against a GameMaster that is created inactive and published as
 * GameMaster.main. That GameMaster has a MasterSFX whose breath-unit event path the breath test
 * later counts in RuntimeManager.played. Each test puts a component on a fresh GameObject, fills
 * its private references through Set and builds child hierarchies with Units and Child. It then
 * advances the Host clock with Step or Run and checks canvas alphas, fill amounts, active flags
 * and labels. Every test ends by asserting that Host logged no errors.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The HUD as GameMaster and the player's states drive it: health and breath bars, the show/hide of animated
    // elements, the context-button prompts and the chess tiles of a level.
    public class HudTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every Fact gets its own
        /// GameMaster through this field.
        /// </summary>
        readonly GameMaster gm;

        public HudTests()
        {
            // Empties the recorded FMOD events so the sound assertions only see what this test
            // played.
            RuntimeManager.ClearPlayed();

            // GameMaster's own Awake needs a whole level; the HUD only reads its values
            GameObject go = new GameObject("GameMaster");
            go.SetActive(false);
            gm = go.AddComponent<GameMaster>();
            // GameMaster.main is static; overwriting it here makes this test's HUD components read
            // this instance, not one left from an earlier test.
            GameMaster.main = gm;

            MasterSFX sfx = Make<MasterSFX>("SFX");
            // The breath test filters the played events by this same path, so the two strings must
            // stay equal.
            Set(sfx, "breathbarUnitSfx", "event:/UI/BreathUnit");
            gm.sfx = sfx;
        }

        /// <summary>
        /// Makes count children, each carrying an Image, in order, so units[i] is the component's
        /// i-th unit and the fill-amount arrays in the asserts line up index by index.
        /// </summary>
        static Image[] Units(Transform parent, int count)
        {
            Image[] units = new Image[count];
            for (int i = 0; i < count; i++)
            {
                GameObject unit = new GameObject("Unit" + i);
                unit.transform.SetParent(parent);
                units[i] = unit.AddComponent<Image>();
            }
            return units;
        }

        static GameObject Child(Transform parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent);
            return child;
        }

        [Fact]
        public void HealthBar_ShowsHealthForAMoment_AndAllElementsOnPause()
        {
            // Only HealthBar is added, yet GetComponent<CanvasGroup> below must return one; the
            // tests depend on the HUD components bringing their own CanvasGroup.
            HealthBar bar = new GameObject("HealthBar").AddComponent<HealthBar>();
            Image[] units = Units(bar.transform, 6);
            Set(bar, "units", units);
            gm.healthBar = bar;
            CanvasGroup group = bar.GetComponent<CanvasGroup>();
            // One frame lets the bar initialise; it starts hidden at alpha 0.
            Host.Step(1f / 60f);
            Assert.Equal(0f, group.alpha);

            // With 6 units and health 4, units 0 to 3 end at fill 1 and units 4 and 5 at 0, as the
            // array below checks; half a second is enough for the fade in.
            gm.Health = 4;
            bar.UpdateValue();
            Host.Run(.5f);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0f, 0f }, Array.ConvertAll(units, u => u.fillAmount));

            // it goes away by itself
            Host.Run(3f);
            Assert.Equal(0f, group.alpha);

            // the Y button's quick view
            UIAnimated.QuickView();
            Host.Run(.5f);
            Assert.Equal(1f, group.alpha);
            Host.Run(3f);
            Assert.Equal(0f, group.alpha);

            // pause shows everything while time stands still, resume hides it
            UIAnimated.ShowAll.Invoke();
            // Time scale goes to 0 after ShowAll; the 5 s run then checks the bar stays fully
            // shown, unlike the auto-hide after 3 s seen before.
            Time.timeScale = 0;
            Host.Run(5f);
            Assert.Equal(1f, group.alpha);
            // timeScale is global, so it is put back before HideAll; left at 0 it would also
            // freeze every later test.
            Time.timeScale = 1;
            UIAnimated.HideAll.Invoke();
            Host.Run(.5f);
            Assert.Equal(0f, group.alpha);

            // full health pops the bar
            HealthBar.Pop();
            Host.Run(.5f);
            Assert.Equal(1f, group.alpha);
            // HideImmediately drops alpha to 0 at once, without running the clock.
            bar.HideImmediately();
            Assert.Equal(0f, group.alpha);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void HealthBar_OfPru_ShowsTheRemoteValue()
        {
            // The Raccoo bar is the one registered in gm.healthBar; the Pru bar is not registered
            // anywhere.
            HealthBar raccooBar = new GameObject("HealthBar").AddComponent<HealthBar>();
            Set(raccooBar, "units", Units(raccooBar.transform, 6));
            gm.healthBar = raccooBar;
            HealthBar pruBar = new GameObject("PruHealthBar").AddComponent<HealthBar>();
            Image[] units = Units(pruBar.transform, 3);
            Set(pruBar, "units", units);
            Host.Step(1f / 60f);

            gm.Health = 6;
            // Health is 6 but remoteValue is 2, so two of the Pru bar's 3 units fill and one stays
            // empty; its fill comes from remoteValue, and UpdateValue applies it without a clock
            // step.
            pruBar.remoteValue = 2;
            pruBar.UpdateValue();
            Assert.Equal(new[] { 1f, 1f, 0f }, Array.ConvertAll(units, u => u.fillAmount));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void BreathBar_RunsDownUnitByUnit_AndDrowns()
        {
            // The breath field is private, so Set writes it: 3 units of breath against 5 unit
            // images.
            Set(gm, "breath", 3);
            BreathBar bar = new GameObject("BreathBar").AddComponent<BreathBar>();
            Image[] units = Units(bar.transform, 5);
            Set(bar, "units", units);
            CanvasGroup group = bar.GetComponent<CanvasGroup>();
            Host.Step(1f / 60f);
            // Clearing after the first frame keeps any sound from the bar's setup out of the count
            // below.
            RuntimeManager.ClearPlayed();

            int drowned = 0;
            bar.StartBreath(true, () => drowned++);
            // After 1.5 s the bar is shown, unit 3 (beyond the 3 units of breath) is inactive,
            // unit 2 is empty, unit 1 about half and unit 0 full. It drains from the highest unit
            // at about one unit a second, with one BreathUnit sound per emptied unit.
            Host.Run(1.5f);
            Assert.Equal(1f, group.alpha);
            Assert.False(units[3].gameObject.activeSelf);
            Assert.Equal(1f, units[0].fillAmount);
            Assert.InRange(units[1].fillAmount, .4f, .6f);
            Assert.Equal(0f, units[2].fillAmount);
            Assert.Single(RuntimeManager.played.FindAll(e => e.path == "event:/UI/BreathUnit"));

            // paused (a cutscene) it keeps its breath
            bar.SetBreathPause(true);
            // 5 s paused is longer than the 1.5 units left, yet the drown callback must not run.
            Host.Run(5f);
            Assert.Equal(0, drowned);
            Assert.Equal(1f, group.alpha);
            bar.SetBreathPause(false);

            // an air bubble fills it up again
            bar.ResetBreath();
            Assert.Equal(1f, units[2].fillAmount);

            // At about one unit a second, a full breath of 3 units runs out after roughly 3 s; 3.2
            // s leaves a margin, and the callback must run exactly once.
            Host.Run(3.2f);
            Assert.Equal(1, drowned);
            Assert.Equal(0f, units[0].fillAmount);

            // out of the water it fills and hides
            bar.StopBreath();
            Host.Run(.5f);
            Assert.Equal(0f, group.alpha);
            // Five more seconds out of the water must not call the drown callback again.
            Host.Run(5f);
            Assert.Equal(1, drowned);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ContextControl_ShowsTheHighestPromptOfEachButton()
        {
            // prompts and labels are indexed by (int)inButton, one slot per button, 4 in all.
            ContextControl control = new GameObject("ContextControl").AddComponent<ContextControl>();
            GameObject[] prompts = new GameObject[4];
            Text[] labels = new Text[4];
            for (int i = 0; i < 4; i++)
            {
                prompts[i] = Child(control.transform, "Prompt" + i);
                prompts[i].SetActive(false);
                labels[i] = Child(prompts[i].transform, "Label").AddComponent<Text>();
            }
            Set(control, "prompts", prompts);
            Set(control, "labels", labels);
            // ContextControl.main is set just by adding the component, and
            // Singleton<ContextControl>.main used below reaches the same instance.
            Assert.Same(control, ContextControl.main);

            ContextControl.main.Add(ActionTag.toDrop, 0, inButton.XButton);
            Assert.True(prompts[(int)inButton.XButton].activeSelf);
            Assert.Equal(Lang.GetString("toDrop"), labels[(int)inButton.XButton].text);

            Singleton<ContextControl>.main.Add(ActionTag.toThrow, 1, inButton.XButton);
            // This overload takes no priority. While toThrow at 1 is present, the X button still
            // shows toThrow; once toThrow is removed, toGrab wins over toDrop at 0.
            ContextControl.main.Add(ActionTag.toGrab, inButton.XButton);
            ContextControl.main.Add(ActionTag.toTalk, ContextPriority.Highest, inButton.AButton);
            Assert.Equal(Lang.GetString("toThrow"), labels[(int)inButton.XButton].text);
            Assert.Equal(Lang.GetString("toTalk"), labels[(int)inButton.AButton].text);

            ContextControl.main.Remove(ActionTag.toThrow, inButton.XButton);
            Assert.Equal(Lang.GetString("toGrab"), labels[(int)inButton.XButton].text);

            // an interaction that locks the action button hides its prompts
            ContextControl.main.HideActionButton();
            // Only the X button's prompt is hidden; A's toTalk stays shown, and UnhideActionButton
            // brings X back.
            Assert.False(prompts[(int)inButton.XButton].activeSelf);
            Assert.True(prompts[(int)inButton.AButton].activeSelf);
            ContextControl.main.UnhideActionButton();
            Assert.True(prompts[(int)inButton.XButton].activeSelf);

            // A prompt only goes inactive once every action on its button has been removed.
            ContextControl.main.Remove(ActionTag.toGrab, inButton.XButton);
            ContextControl.main.Remove(ActionTag.toDrop, inButton.XButton);
            ContextControl.main.Remove(ActionTag.toTalk, inButton.AButton);
            Assert.False(prompts[(int)inButton.XButton].activeSelf);
            Assert.False(prompts[(int)inButton.AButton].activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void ChessTilesManager_UnlocksTheHiddenPieceWithTheFourthTile()
        {
            // icons are indexed by tile; with top, left and right found, only index 2 stays off,
            // which is bottom's icon.
            ChessTilesManager tiles = new GameObject("ChessTiles").AddComponent<ChessTilesManager>();
            GameObject[] icons = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                icons[i] = Child(tiles.transform, "Tile" + i);
                icons[i].SetActive(false);
            }
            Set(tiles, "tileIcons", icons);
            gm.chessTilesManager = tiles;
            new GameObject("CheckpointManager").AddComponent<CheckpointManager>();
            GameObject piece = new GameObject("MajorPiece");
            piece.SetActive(false);
            gm.hiddenMajorPiece = piece.AddComponent<ChessMajorPiece>();
            Host.Step(1f / 60f);

            // found in an earlier visit
            tiles.AddTile((uint)TileLocalID.top, true);
            tiles.AddTile((uint)TileLocalID.left, true);
            tiles.AddTile((uint)TileLocalID.right, true);
            // Tiles added with true leave the panel's alpha at 0.
            Assert.Equal(0f, tiles.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(new[] { true, true, false, true }, Array.ConvertAll(icons, i => i.activeSelf));
            Assert.False(piece.activeSelf);

            tiles.AddTile((uint)TileLocalID.bottom, true);
            // FoundTiles keeps one bit per tile, so the four tiles give 0b1111, and the hidden
            // major piece is activated on the fourth.
            Assert.Equal(0b1111u, tiles.FoundTiles);
            Assert.True(piece.activeSelf);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void Panels_ShowWhatTheyAreGiven()
        {
            // Each panel gets its children through private fields and is then checked for what it
            // shows and when it hides.
            UICongratsPanel congrats = new GameObject("Congrats").AddComponent<UICongratsPanel>();
            GameObject panel = Child(congrats.transform, "Panel");
            Text label = Child(panel.transform, "Label").AddComponent<Text>();
            Set(congrats, "panel", panel);
            Set(congrats, "textLabel", label);
            congrats.ShowPanel("A chess piece");
            Assert.True(panel.activeSelf);
            Assert.Equal("A chess piece", label.text);
            congrats.HidePanel();
            Assert.False(panel.activeSelf);

            UITupleKill tuple = new GameObject("Tuple").AddComponent<UITupleKill>();
            GameObject tuplePanel = Child(tuple.transform, "Panel");
            Text killLabel = Child(tuplePanel.transform, "Kill").AddComponent<Text>();
            Text bonusLabel = Child(tuplePanel.transform, "Bonus").AddComponent<Text>();
            Set(tuple, "panel", tuplePanel);
            Set(tuple, "killLabel", killLabel);
            Set(tuple, "bonusLabel", bonusLabel);
            // The bonus is written with a leading plus sign, so 2 gives "+2"; the panel hides by
            // itself within 2.5 s.
            tuple.SetTuple("DOUBLE KILL", 2);
            Assert.True(tuplePanel.activeSelf);
            Assert.Equal("DOUBLE KILL", killLabel.text);
            Assert.Equal("+2", bonusLabel.text);
            Host.Run(2.5f);
            Assert.False(tuplePanel.activeSelf);

            PowerUpContainer container = new GameObject("PowerUps").AddComponent<PowerUpContainer>();
            GameObject powerPanel = Child(container.transform, "Panel");
            Image icon = Child(powerPanel.transform, "Icon").AddComponent<Image>();
            Image fill = Child(powerPanel.transform, "Fill").AddComponent<Image>();
            Set(container, "panel", powerPanel);
            Set(container, "icon", icon);
            Set(container, "timerFill", fill);
            PowerUp powerUp = ScriptableObject.CreateInstance<PowerUp>();
            // For a 4 s timer the fill is about 0.5 at 2 s, and after 4.5 s in all the panel is
            // off.
            container.StartPowerUpTimer(powerUp, 4f);
            Host.Run(2f);
            Assert.True(powerPanel.activeSelf);
            Assert.InRange(fill.fillAmount, .45f, .55f);
            Host.Run(2.5f);
            Assert.False(powerPanel.activeSelf);
            Assert.Empty(Host.errors);
        }
    }
}
