/*
 * Checks save slots end to end: writing, reading, timing and clearing files, and the tester
 * components that edit a slot. It also checks the main menu that starts, continues, quits,
 * switches and deletes slots and accepts a typed credits code. Slot writes a known GameData, and
 * Menu builds the main menu scene by hand. Tap, Key and PickWithStick feed input one frame at a
 * time. Which menu appears depends on the slots that exist when Menu is called, so slots are
 * written first, as F02 does before its second call.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Save slots on disk and the main menu that chooses, continues, starts and deletes them.
    public class SaveMenuTests : GameTest
    {
        static GameData Slot(string slot, int coins)
        {
            // Known values for later checks: pieces 0b11 is two pieces, shown as "02" on a slot
            // display; playedTime 3700 s is 1 h 1 min 40 s, shown as "1:01"; level 2 is marked
            // finished.
            var data = new GameData { spks = coins, pieces = 0b11, tiles_w = 1, drPag = 1, playedTime = 3700 };
            data.levels.Add(2, new LevelData { id = 2, fnsh = true });
            SaveLoad.Save(data, slot);
            return data;
        }

        static void Key(KeyCode key)
        {
            // The key is held for one 60 Hz frame and released for the next, so a component
            // polling each frame sees a single press.
            Input.Press(key);
            Host.Step(1 / 60f);
            Input.Release(key);
            Host.Step(1 / 60f);
        }

        [Fact]
        public void F01_SlotIsWrittenReadBackTimedAndCleared()
        {
            Utils.SetActiveSaveSlot("data1");
            Assert.Equal("data1", Utils.ActiveSaveSlot());
            Slot(Utils.ActiveSaveSlot(), 42);
            // A slot is a file named after the slot under Saves in the persistent data path;
            // nothing was written to the default slot, so it reports no data.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "data1")));
            Assert.False(SaveLoad.HasData("data"));
            GameData back = SaveLoad.Load<GameData>("data1");
            Assert.Equal(42, back.spks);
            Assert.True(back.levels[2].fnsh);

            // GameProgress fills its labels from the active slot within one frame: "02%" progress
            // and "1:01" for 3700 s played.
            GameProgress progress = Make<GameProgress>();
            Text label = Level.Child("Progress", progress.transform).AddComponent<Text>();
            Set(progress, "progressLabel", label);
            Set(progress, "timePlayedLabel", Level.Child("Time", progress.transform).AddComponent<Text>());
            Host.Step(1 / 60f);
            Assert.Equal("02%", label.text);
            Assert.Equal("1:01", Get<Text>(progress, "timePlayedLabel").text);

            Level level = Level.Build(2);
            // TotalPlayedTime runs 5 s in the level, and by the time the Map scene has loaded the
            // slot holds 3700 + 5 = 3705, compared rounded to whole seconds.
            level.game.gameObject.AddComponent<TotalPlayedTime>();
            Host.Run(5f);
            SceneManager.LoadScene("Map");
            Host.Step(1 / 60f);
            Assert.Equal(3705f, SaveLoad.Load<GameData>("data1").playedTime, 0);

            SaveLoad.Clear("data1");
            Assert.False(SaveLoad.HasData("data1"));

            // a slot reads back with its saci timestamps and bets; a file holding any other type is refused
            var sacis = new GameData { betIds = { 123 } };
            sacis.saciTimestamp.Add(4, new DateTime(2020, 1, 2));
            SaveLoad.Save(sacis, "data2");
            Assert.Equal(new DateTime(2020, 1, 2), SaveLoad.Load<GameData>("data2").saciTimestamp[4]);
            Assert.Equal(123, SaveLoad.Load<GameData>("data2").betIds[0]);
            // After the slot is overwritten with a List<string>, Load<GameData> throws instead of
            // returning an object of another type.
            SaveLoad.Save(new System.Collections.Generic.List<string> { "x" }, "data2");
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => SaveLoad.Load<GameData>("data2"));
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void TesterKeysAndButtonsSaveReadInjectAndDelete()
        {
            Slot("data", 7);
            // The tester loads the default slot on creation, which holds 7 coins; F1 copies it to
            // data2, F2 reads level 2 into levelData, and F3 deletes data2 while leaving the
            // default slot.
            SaveLoadTester tester = Make<SaveLoadTester>();
            Assert.Equal(7, tester.gameData.spks);
            tester.gameDataFileName = "data2";
            tester.levelID = 2;
            Key(KeyCode.F1);
            Assert.Equal(7, SaveLoad.Load<GameData>("data2").spks);
            Key(KeyCode.F2);
            Assert.True(tester.levelData.fnsh);
            Key(KeyCode.F3);
            Assert.False(SaveLoad.HasData("data2"));
            Assert.True(SaveLoad.HasData("data"));

            GameDataTester dataTester = Make<GameDataTester>();
            // DataFile is a private nested enum, so the slot is chosen by parsing its name by
            // reflection.
            Type file = typeof(GameDataTester).GetNestedType("DataFile", System.Reflection.BindingFlags.NonPublic);
            Set(dataTester, "dataName", Enum.Parse(file, "data"));
            dataTester.ReadData();
            // ReadData shows pieces as binary digits (0b11 as "11"), lists the stored level ids
            // and turns drPag 1 into page_01.
            Assert.Equal("11", Get<string>(dataTester, "pieces"));
            Assert.Equal(2, Get<System.Collections.Generic.List<int>>(dataTester, "levelID")[0]);
            Assert.Equal(DiaryPageID.page_01, dataTester.pages);
            // InjectData parses the binary string back, so "101" is stored as 5 in tiles_b, and
            // skins holds the enum's uint value.
            Set(dataTester, "tilesBlack", "101");
            dataTester.skins = SkinID.pirate;
            dataTester.InjectData();
            GameData injected = SaveLoad.Load<GameData>("data");
            Assert.Equal(5u, injected.tiles_b);
            Assert.Equal((uint)SkinID.pirate, injected.skins);
            Assert.True(injected.levels[2].fnsh);
            dataTester.DeleteData();
            Assert.False(SaveLoad.HasData("data"));

            // a slot never written fails to load as the file system does
            Assert.Throws<FileNotFoundException>(() => SaveLoad.Load<GameData>("data1"));
            Assert.Empty(Host.errors);
        }

        // The main menu scene: its manager, panels, the two first menus with their main buttons, three save slots
        static MainMenuManager Menu()
        {
            // The root starts inactive so every component added below wakes, with its fields set,
            // when the root is switched on near the end.
            SceneManager.LoadScene("MainMenu");
            var root = new GameObject("Menu");
            root.SetActive(false);
            root.AddComponent<EventSystem>();
            root.AddComponent<UISoundsManager>();
            MainMenuManager menu = root.AddComponent<MainMenuManager>();
            Level.Wire(menu);
            menu.openedDropdown = null;
            // The Text under panel_code is where the credits code test reads its message.
            Level.Child("CodeText", menu.panel_code.transform).AddComponent<Text>();
            Set(menu, "newGameScene", "NewGame");
            Set(menu, "levelSelectScene", "LevelSelect");
            Button newGame = Level.Child("NewGameButton", menu.nonDataMenu.transform).AddComponent<Button>();
            newGame.onClick.AddListener(menu.NewGame);
            Set(menu, "nonDataMainButton", newGame.gameObject);
            Button continueGame = Level.Child("ContinueButton", menu.withDataMenu.transform).AddComponent<Button>();
            continueGame.onClick.AddListener(menu.ContinueGame);
            Set(menu, "withDataMainButton", continueGame.gameObject);
            // One display per slot name, each woken with its own slot; panel_saveSlots is hidden
            // afterwards so the menu opens on its main panel.
            foreach (string name in new[] { "data", "data1", "data2" })
            {
                GameObject go = Level.Child("Slot_" + name, menu.panel_saveSlots.transform);
                go.SetActive(false);
                SaveSlotDisplay slot = go.AddComponent<SaveSlotDisplay>();
                Type file = typeof(SaveSlotDisplay).GetNestedType("DataFile", System.Reflection.BindingFlags.NonPublic);
                Set(slot, "dataName", Enum.Parse(file, name));
                slot.targetGraphic = go.AddComponent<Image>();
                Level.Wire(slot);
                go.SetActive(true);
            }
            menu.panel_saveSlots.SetActive(false);
            root.SetActive(true);
            // One frame runs the new components before the test reads the menu.
            Host.Step(1 / 60f);
            return menu;
        }

        static void PickWithStick()
        {
            // Pushes the stick up for one frame and back to rest; in F02 it comes before each A
            // press that triggers a main button.
            InputControl.current.Main.Move.Set(new Vector2(0, 1));
            Host.Step(1 / 60f);
            InputControl.current.Main.Move.Set(Vector2.zero);
        }

        [Fact]
        public void F02_MainMenuStartsANewGameOrContinues()
        {
            MainMenuManager menu = Menu();
            Assert.True(menu.nonDataMenu.activeSelf);
            Assert.False(menu.withDataMenu.activeSelf);
            Assert.Same(Get<MenuState>(menu, "s_mainMenu"), menu.currentState);
            PickWithStick();
            // With no slot, the new-game button leads through the recommend panel first; a second
            // A loads the NewGame scene.
            Tap(InputControl.current.Main.AButton);
            Assert.Same(Get<MenuState>(menu, "s_recommend"), menu.currentState);
            Assert.True(menu.panel_recommend.activeSelf);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal("NewGame", SceneManager.GetActiveScene().name);

            Slot("data", 10);
            menu = Menu();
            Assert.True(menu.withDataMenu.activeSelf);
            // With a slot, B opens the quit confirmation and B again closes it; from options, B
            // returns to the main state and panel.
            Tap(InputControl.current.Main.BButton);
            Assert.True(menu.panel_quitConfirm.activeSelf);
            Tap(InputControl.current.Main.BButton);
            Assert.False(menu.panel_quitConfirm.activeSelf);
            menu.OpenOptions();
            Assert.True(menu.panel_options.activeSelf);
            Tap(InputControl.current.Main.BButton);
            Assert.Same(Get<MenuState>(menu, "s_mainMenu"), menu.currentState);
            Assert.True(menu.panel_main.activeSelf);
            PickWithStick();
            Tap(InputControl.current.Main.AButton);
            Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);

            menu = Menu();
            // On a fresh menu, B then A confirms quitting.
            Tap(InputControl.current.Main.BButton);
            Tap(InputControl.current.Main.AButton);
            Assert.True(Application.quitRequested);
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void SlotScreenShowsDeletesAndSwitchesSlots()
        {
            Slot("data", 10);
            Slot("data1", 250);
            MainMenuManager menu = Menu();
            // ChangeSave opens the slot screen. slots[0] is the active default slot, and slots[1]
            // shows the 250 coins, two pieces and "1:01" of data1. data2 was never written, so it
            // offers a new game.
            menu.ChangeSave();
            Host.Step(1 / 60f);
            SaveSlotDisplay[] slots = menu.panel_saveSlots.GetComponentsInChildren<SaveSlotDisplay>();
            Assert.Same(slots[0], SaveSlotDisplay.activeSlot);
            Assert.Equal("250", Get<Text>(slots[1], "slotCoins").text);
            Assert.Equal("02", Get<Text>(slots[1], "slotPieces").text);
            Assert.Equal("1:01", Get<Text>(slots[1], "slotPlayedTime").text);
            Assert.True(Get<GameObject>(slots[2], "label_newGame").activeSelf);

            // X on the active slot opens its confirm panel, and A deletes the file, turning the
            // slot into a new-game slot.
            Tap(InputControl.current.Main.XButton);
            Assert.True(Get<GameObject>(slots[0], "panel_confirm").activeSelf);
            Tap(InputControl.current.Main.AButton);
            Assert.False(SaveLoad.HasData("data"));
            Assert.True(Get<GameObject>(slots[0], "label_newGame").activeSelf);

            // Choosing data1 makes it the active slot and reloads MainMenu; one frame later the
            // test expects no MainMenuManager to be left.
            EventSystem.current.SetSelectedGameObject(slots[1].gameObject);
            Tap(InputControl.current.Main.AButton);
            Assert.Equal("data1", Utils.ActiveSaveSlot());
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Host.Step(1 / 60f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<MainMenuManager>());
            Assert.Empty(Host.errors);
        }

        [Fact]
        public void CreditsCodeTypedInTimeGivesCoinsAndReloads()
        {
            Slot("data", 5);
            MainMenuManager menu = Menu();
            menu.OpenCredits();
            Host.Run(.1f);
            // The code is typed in two halves 3 s apart and the coins stay at 5, so a pause that
            // long breaks the entry.
            Keyboard.current.Type("hey-game-please-");
            Host.Run(3f);
            Keyboard.current.Type("gimme-some-coins");
            Assert.Equal(5, SaveLoad.Load<GameData>("data").spks);

            Host.Run(2.5f);
            // Typed whole, the code adds 1000 coins (5 to 1005) and shows its message; B leaves
            // the state on credits, and about 6 s later the scene reloads with the menu gone.
            Keyboard.current.Type("hey-game-please-gimme-some-coins");
            Assert.Equal(1005, SaveLoad.Load<GameData>("data").spks);
            Assert.Equal("Special toss code activated:\n\nGIVE A TOSS FOR YOUR RACCOON.", menu.panel_code.GetComponentInChildren<Text>().text);
            Tap(InputControl.current.Main.BButton);
            Assert.Same(Get<MenuState>(menu, "s_credits"), menu.currentState);
            Host.Run(6f);
            Host.Step(1 / 60f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<MainMenuManager>());
            Assert.Empty(Host.errors);
        }
    }
}
