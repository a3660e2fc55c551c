/*
 * Implements one MenuState per main-menu screen, each acting on the panels, buttons and methods of
 * its owner, the MainMenuManager that called Setup. Each EnterState clears the panels through
 * RefreshPanels and activates the screen's own panel. Confirm, Cancel, XButton and YButton receive
 * the presses and button calls the manager forwards. Several Confirm overrides submit the
 * currently selected UI object, so that object's own submit handler does the work. Screens change
 * through owner.ChangeState or through scene loads and reloads, and CreditsScreen also applies
 * typed codes to the active save slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class MainMenuState : MenuState
{
    /// <summary>
    /// Cleared when Cancel closes the reset confirmation panel.
    /// </summary>
    public bool resetConfirm = false;

    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_main.SetActive(true);
    }
    public override void ExitState(MenuState nextState)
    {
    }
    public override void Confirm()
    {
        // With the quit confirmation open, Confirm quits instead of pressing the selected button.
        if (owner.panel_quitConfirm.activeInHierarchy)
        {
            Application.Quit();
        }
        else
        {
            //Executes the function assigned to the button (one function per menu state)
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, null, ExecuteEvents.submitHandler);
        }
    }
    /// <summary>
    /// Cancel toggles the quit confirmation: the first press opens it and the next closes it.
    /// Closing it deactivates and reactivates panel_main, which runs OnDisable and OnEnable again
    /// on it and its children. An open reset confirmation panel is closed as well.
    /// </summary>
    public override void Cancel()
    {
        //Quit Confirm
        owner.panel_quitConfirm.SetActive(!owner.panel_quitConfirm.activeInHierarchy);

        if (!owner.panel_quitConfirm.activeInHierarchy)
        {
            owner.panel_main.SetActive(false);
            owner.panel_main.SetActive(true);
        }

        //Reset Confirm
        if (owner.panel_resetConfirm.activeInHierarchy)
        {
            owner.panel_resetConfirm.SetActive(false);
            resetConfirm = false;
        }
    }

    public override void SetButtonSelected()
    {
        // Picks the default button of whichever menu variant Start activated.
        if (owner.nonDataMenu.activeInHierarchy)
            owner.SetSelected(owner.nonDataMainButton);
        else
            owner.SetSelected(owner.withDataMainButton);
    }
}

public class OptionsState : MenuState
{
    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_options.SetActive(true);
    }
    public override void ExitState(MenuState nextState)
    {
    }
    public override void Confirm()
    {
        
        ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, null, ExecuteEvents.submitHandler);

    }
    public override void Cancel()
    {
        // While a dropdown list is recorded as open, Cancel hides it through the Dropdown three
        // parents above the list's transform. Only when none is open does it return to the main
        // menu.
        if (owner.openedDropdown == null)
            owner.OpenMainMenu();
        else
            owner.openedDropdown.transform.parent.parent.parent.GetComponent<Dropdown>().Hide();
    }

    public override void SetButtonSelected()
    {
        owner.SetSelected(owner.optionsActiveButton);
    }
}


public class RecommendState : MenuState
{
    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_recommend.SetActive(true);
    }
    public override void ExitState(MenuState nextState)
    {
    }
    public override void Confirm()
    {
        // Confirming the recommendation loads the new game scene directly.
        owner.CallNewGameScene();
    }
}

public class NewGameConfirm : MenuState
{
    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_resetConfirm.SetActive(true);
    }
    public override void ExitState(MenuState nextState)
    {
    }
    public override void Confirm()
    {
        // With Steam initialized the player is asked next whether to clear achievements; otherwise
        // the save is wiped without touching them.
        if(SteamManager.Initialized)
            owner.ChangeState(owner.s_clearAchievements);
        else
            owner.ResetAndStartNew(false);
    }
    public override void Cancel()
    {
        owner.OpenMainMenu();
    }
}

/// <summary>
/// Save slot screen, where X asks to delete the data of SaveSlotDisplay.activeSlot.
/// </summary>
public class ChangeSaveSlot : MenuState
{
    /// <summary>
    /// True while the delete prompt of the active slot is shown; Confirm and Cancel then answer
    /// that prompt instead of acting on the menu.
    /// </summary>
    bool deleteConfirmIsOpen;
    /// <summary>
    /// Set after a deletion so that leaving the screen reloads the scene, letting
    /// MainMenuManager.Start choose the menu variant again from the slot data.
    /// </summary>
    bool hasDeleted;

    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_saveSlots.SetActive(true);
        // Both flags are reset on each entry, so a deletion on an earlier visit does not force a
        // reload.
        deleteConfirmIsOpen = false;
        hasDeleted = false;
    }
    public override void Confirm()
    {
        if(deleteConfirmIsOpen)
        {
            // Hides the prompt, deletes the slot's data and gives navigation back to the event
            // system.
            SaveSlotDisplay.activeSlot.ShowDeleteConfirm(false);
            SaveSlotDisplay.activeSlot.DeleteSaveSlot();
            deleteConfirmIsOpen = false;
            EventSystem.current.sendNavigationEvents = true;
            hasDeleted = true;
        }
        else
        {
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, null, ExecuteEvents.submitHandler);
        }
    }
    public override void XButton()
    {
        // The delete prompt opens only for a slot with data. Navigation events are switched off so
        // the selection cannot leave the slot while the prompt is open.
        if(SaveSlotDisplay.activeSlot.HasData)
        {
            SaveSlotDisplay.activeSlot.ShowDeleteConfirm(true);
            deleteConfirmIsOpen = true;
            EventSystem.current.sendNavigationEvents = false;
        }
    }
    /// <summary>
    /// Cancel closes an open prompt first; otherwise it reloads the scene after a deletion or
    /// returns to the main menu.
    /// </summary>
    public override void Cancel()
    {
        if(deleteConfirmIsOpen)
        {
            SaveSlotDisplay.activeSlot.ShowDeleteConfirm(false);
            deleteConfirmIsOpen = false;
            EventSystem.current.sendNavigationEvents = true;
        }
        else if(hasDeleted)
        {
            Utils.ReloadScene();
        }
        else
        {
            owner.OpenMainMenu();
        }
    }
}


public class ClearAchiementsConfirm : MenuState
{
    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_clearAchievements.SetActive(true);
    }
    public override void ExitState(MenuState nextState)
    {
    }
    /// <summary>
    /// Both answers start a new game on a wiped slot; only Confirm also clears the achievements.
    /// </summary>
    public override void Confirm()
    {
        owner.ResetAndStartNew(true);
    }
    public override void Cancel()
    {
        owner.ResetAndStartNew(false);
    }
}


/// <summary>
/// Credits screen that also accepts typed codes. While a code message is displayed, typing and
/// Cancel are ignored until the scene reloads.
/// </summary>
public class CreditsScreen : MenuState
{
    /// <summary>
    /// Seconds allowed between typed characters before the code buffer starts over.
    /// </summary>
    float refreshTime = 2f;
    /// <summary>
    /// Holds a deadline, not a past time: the end of the typing window while typing, and the end of
    /// the message display once a code is shown.
    /// </summary>
    float lastInput;

    string inputString = "";

    bool activated;
    /// <summary>
    /// Seconds a code message stays on screen before UpdateState reloads the scene.
    /// </summary>
    float readingTime = 5.5f;

    /// <summary>
    /// Characters typed within 0.05 seconds of entering the screen are ignored.
    /// </summary>
    float entryCooldown;

    /// <summary>
    /// Cached on the first entry from the first Text found under panel_code.
    /// </summary>
    Text codeResult;

    public override void EnterState()
    {
        owner.RefreshPanels();
        owner.panel_credits.SetActive(true);

        //Code
        inputString = "";
        // Each entry starts with an empty buffer and an expired window, so the first character
        // begins a new code.
        activated = false;
        lastInput = -1;
        entryCooldown = Time.time + 0.05f;

        if(codeResult == null)
            codeResult = owner.panel_code.transform.GetComponentInChildren<Text>();

        //Suscribe To Input System
        Keyboard.current.onTextInput += OnTextInput;
    }
    /// <summary>
    /// Removes the text hook added in EnterState, so typed characters stop reaching this state once
    /// another screen is open.
    /// </summary>
    public override void ExitState(MenuState nextState)
    {
        //Unsuscribe To Input System
        Keyboard.current.onTextInput -= OnTextInput;
    }


    public override void Cancel()
    {
        // Cancel is ignored while a code message is shown, because the scene reloads when the
        // message ends.
        if(!activated)
            owner.OpenMainMenu();
    }


    //RACCOO VENTURE CHEAT CODES

    void OnTextInput(char c)
    {
        if(activated || entryCooldown > Time.time)
            return;
        
        // A character that arrives after the deadline starts a new buffer; otherwise it is
        // appended. With the 2 second window, 'a' at 10.0 sets the deadline to 12.0, 'b' at 11.5
        // gives "ab" and a deadline of 13.5, and 'c' at 14.0 resets the buffer to "c".
        if(Time.time > lastInput)
            inputString = "" + c;
        else
            inputString += c;

        lastInput = Time.time + refreshTime;

        #region CHEAT CODES
        // Matching compares the whole buffer, exactly and case-sensitively, so a stray character
        // before a code blocks a match until a 2 second pause clears the buffer. Every matching
        // case calls ShowCodePanel, which blocks further input.
        switch (inputString)
        {
            case "alexdoe":
                ShowCodePanel("There's nothing here.\n\nThank you for playing RACCOO VENTURE");
                break;

            case "alex-doe":
                ShowCodePanel("What are you looking for?\n\nThank you for playing RACCOO VENTURE");
                break;

            case "raccooventure":
            case "raccoo-venture":
                ShowCodePanel("Do you really think there's something secret here?\n\nThank you for playing RACCOO VENTURE");
                break;

            case "clear-achievements":
                // Achievements are cleared only when Steam is initialized and an achievements
                // manager exists; otherwise just a message is shown.
                if (SteamManager.Initialized && SteamAchievementsManager.main != null)
                {
                    ShowCodePanel("Steam Achievements and Stats cleared!");
                    SteamAchievementsManager.main.ClearAchievementsAndStats();
                }
                else
                {
                    ShowCodePanel("Steam is not initialized");
                }
                break;

            // Codes that change progress load the active slot, change one field and save it back.
            // When the slot has no data or fails to load, they only show the message.
            case "hey-game-please-gimme-some-coins":
                ShowCodePanel("Special toss code activated:\n\nGIVE A TOSS FOR YOUR RACCOON.");
                //Give Coins
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.spks += 1000;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;
                
            case "arriba-muchacho":
                ShowCodePanel("Special tequila code activated:\n\nMARIACCHI SKULL OUTFIT UNLOCKED.");
                //Give Skull skin
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        // Skins are bit flags, so OR sets this skin's bit and keeps the skins
                        // already unlocked.
                        data.skins |= (uint)SkinID.skull;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "a-bottle-of-rum":
                ShowCodePanel("Special Yo-Ho-Ho activated:\n\nPIRATE OUTFIT UNLOCKED.");
                //Give Pirate skin
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.skins |= (uint)SkinID.pirate;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "olha-a-peixeira":
                ShowCodePanel("O código especial acendeu um lampião:\n\nREI DO CANGAÇO OUTFIT UNLOCKED.");
                //Give Cangaco skin
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.skins |= (uint)SkinID.cangaco;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "imma-eat-brains":
                ShowCodePanel("Bad-smelling code activated:\n\nRACCOMBIE OUTFIT UNLOCKED.");
                //Give Zombie skin
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.skins |= (uint)SkinID.zombie;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "o-tico-tico-la":
                ShowCodePanel("Tico-tico code activated:\n\nRACCOO MIRANDA OUTFIT UNLOCKED.");
                //Give Miranda skin
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.skins |= (uint)SkinID.miranda;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "can-show-saci-pictures-on":
                ShowCodePanel("Code activated:\n\nSACIS PICTURES: ON");
                //Enable Saci pictures
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        data.gamebools_01 |= (uint)GameBools01.BookSaciPictures;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "can-show-saci-pictures-off":
                ShowCodePanel("Code activated:\n\nSACIS PICTURES: OFF");
                //Disable Saci pictures
                if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
                {
                    var data = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
                    if(data != null)
                    {
                        // ANDing with the complement clears only this flag's bit and leaves the
                        // other flags in gamebools_01 unchanged.
                        data.gamebools_01 &= ~(uint)GameBools01.BookSaciPictures;
                        SaveLoad.Save(data, Utils.ActiveSaveSlot());
                    }
                }
                break;

            case "twitch-config":
                ShowCodePanel("(!) Code not implemented yet:\n\nTWITCH INTEGRATION");
                break;
        }
        #endregion
    }


    public override void UpdateState()
    {
        // Once the message deadline set by ShowCodePanel passes, activated is cleared and the
        // scene is reloaded.
        if(activated && Time.time > lastInput)
        {
            activated = false;
            Utils.ReloadScene();
        }
    }

    void ShowCodePanel(string message)
    {
        owner.panel_code.SetActive(true);
        codeResult.text = message;

        // Setting activated blocks typing and Cancel, and reusing lastInput as the display
        // deadline gives UpdateState its reload time: a code shown at 20.0 reloads on the first
        // frame after 25.5.
        activated = true;
        lastInput = Time.time + readingTime;
    }

}
