/*
 * Runs the main menu as a state machine: one instance of each MenuState subclass lives in a field,
 * and currentState receives every controller button press and every on-screen button call. Start
 * hooks the input actions and picks the menu variant from whether the active save slot has data.
 * It then gives each state this manager as its owner, hides all panels and enters the main-menu
 * state. ChangeState exits the old state, keeps it as lastState and enters the new one, and each
 * EnterState calls RefreshPanels before showing its own panel. Loads of the new-game or level
 * select scene show the loading panel first.
 */
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MainMenuManager : MonoBehaviour
{
    //STATES
    internal MainMenuState s_mainMenu = new MainMenuState();
    internal OptionsState s_options = new OptionsState();
    internal RecommendState s_recommend = new RecommendState();
    internal NewGameConfirm s_newGameConfirm = new NewGameConfirm();
    internal CreditsScreen s_credits = new CreditsScreen();
    internal ClearAchiementsConfirm s_clearAchievements = new ClearAchiementsConfirm();
    internal ChangeSaveSlot s_changeSaveSlot = new ChangeSaveSlot();

    //MENU
    [SerializeField] bool debug = default;
    //menu panels
    [Header("Menu Panels")]
    public GameObject panel_main;
    public GameObject panel_options;
    public GameObject panel_recommend;
    public GameObject panel_quitConfirm;
    public GameObject panel_resetConfirm;
    public GameObject panel_loading;
    public GameObject panel_credits;
    public GameObject panel_clearAchievements;
    public GameObject panel_saveSlots;
    public GameObject panel_code;

    [Header("Initial Menu Variants")]
    public GameObject nonDataMenu;
    /// <summary>
    /// Only one variant is active, chosen in Start from the active slot's save data; MainMenuState
    /// checks which one is active to decide which button to select.
    /// </summary>
    public GameObject withDataMenu;

    /// <summary>
    /// Default buttons that states select again when the stick moves while nothing is selected.
    /// </summary>
    [Header("UI Buttons")][SerializeField]internal GameObject nonDataMainButton;
    [SerializeField]internal GameObject withDataMainButton;
    [SerializeField]internal GameObject optionsActiveButton;
    //Scenes
    [Header("Scenes")][SerializeField] string newGameScene;
    [SerializeField] string levelSelectScene;


    //CONTROL
    EventSystem eventSystem;
    /// <summary>
    /// When set, OptionsState.Cancel closes the dropdown this list belongs to instead of leaving
    /// the options screen.
    /// </summary>
    public RectTransform openedDropdown;

    public MenuState currentState;
    public MenuState lastState;


    //MAIN
    void Awake()
    {
        //Just do this
        Utils.ActiveSaveSlot();
    }

    void Start()
    {  
        InputControl.current.Enable();

        InputControl.current.Main.AButton.performed += AButtonAction;
        InputControl.current.Main.BButton.performed += BButtonAction;
        InputControl.current.Main.XButton.performed += XButtonAction;
        InputControl.current.Main.YButton.performed += YButtonAction;
        // Start and Back reuse the A and B handlers, so in every state they confirm and cancel.
        InputControl.current.Main.Start.performed += AButtonAction;
        InputControl.current.Main.Back.performed += BButtonAction;

        eventSystem = EventSystem.current;

        bool hasData = SaveLoad.HasData(Utils.ActiveSaveSlot());
        nonDataMenu.SetActive(!hasData);
        withDataMenu.SetActive(hasData);

        #region SETUP STATES
        // States receive this manager as owner before any of them is entered, because every
        // EnterState reaches the panels through it.
        s_mainMenu.Setup(this);
        s_options.Setup(this);
        s_recommend.Setup(this);
        s_newGameConfirm.Setup(this);
        s_credits.Setup(this);
        s_clearAchievements.Setup(this);
        s_changeSaveSlot.Setup(this);
        #endregion 

        #region DISABLE PANELS
        // Panels are hidden before the initial state is entered, so the screen starts blank and
        // that state shows only its own panel.
        panel_main.SetActive(false);
        panel_options.SetActive(false);
        panel_recommend.SetActive(false);
        panel_quitConfirm.SetActive(false);
        panel_resetConfirm.SetActive(false);
        panel_loading.SetActive(false);
        panel_credits.SetActive(false);
        panel_clearAchievements.SetActive(false);
        panel_saveSlots.SetActive(false);
        #endregion
        
        SetInitialState();
    }

    void OnDestroy() 
    {
        // Handlers are removed so the input actions stop calling into this object once it is
        // destroyed.
        InputControl.current.Main.AButton.performed -= AButtonAction;
        InputControl.current.Main.BButton.performed -= BButtonAction;
        InputControl.current.Main.XButton.performed -= XButtonAction;
        InputControl.current.Main.YButton.performed -= YButtonAction;
        InputControl.current.Main.Start.performed -= AButtonAction;
        InputControl.current.Main.Back.performed -= BButtonAction;

        // Passing null as the next state lets the current state let go of what it holds, such as
        // the keyboard text hook of CreditsScreen.
        currentState.ExitState(null);
    }
    
    protected void SetInitialState()
    {
        //Main menu
        ChangeState(s_mainMenu);
    }

    internal void SetSelected(GameObject value)
    {
        eventSystem.SetSelectedGameObject(value);
    }

    /// <summary>
    /// Called by each state's EnterState before it activates its own panel; every listed panel is
    /// passed to MenuUtils.AnimExit.
    /// </summary>
    public void RefreshPanels()
    {
        MenuUtils.AnimExit(panel_main);
        MenuUtils.AnimExit(panel_options);
        MenuUtils.AnimExit(panel_recommend);
        MenuUtils.AnimExit(panel_resetConfirm);
        MenuUtils.AnimExit(panel_quitConfirm);
        MenuUtils.AnimExit(panel_loading);
        MenuUtils.AnimExit(panel_credits);
        MenuUtils.AnimExit(panel_clearAchievements);
        MenuUtils.AnimExit(panel_saveSlots);
    }

    void DelayedDisable(GameObject go)
    {
        go.SetActive(false);
    }

    /// <summary>
    /// Every button handler plays the confirm sound after the state has reacted, cancel included.
    /// </summary>
    void AButtonAction(InputAction.CallbackContext callback)
    {
        currentState.Confirm();
        UISoundsManager.main.PlayButtonConfirm();
    }

    void BButtonAction(InputAction.CallbackContext callback)
    {
        currentState.Cancel();
        UISoundsManager.main.PlayButtonConfirm();
    }

    void XButtonAction(InputAction.CallbackContext callback)
    {
        currentState.XButton();
        UISoundsManager.main.PlayButtonConfirm();
    }

    void YButtonAction(InputAction.CallbackContext callback)
    {
        currentState.YButton();
        UISoundsManager.main.PlayButtonConfirm();
    }

    void Update()
    {
        if(currentState == null)
            return;

        // Whenever nothing is selected, pushing the Move stick past 0.5 on either axis asks the
        // state to select its default button again; a reading of (0.3, -0.6) qualifies through its
        // y axis.
        currentState.UpdateState();

        //EVENT SYSTEM REACTING

        //Input (Controller Toggle)
        Vector2 stick = InputControl.current.Main.Move.ReadValue<Vector2>();

        //Checking stick input to give back control to the main buttons
        if(eventSystem.currentSelectedGameObject == null)
            if(Mathf.Abs(stick.x) > 0.5f || Mathf.Abs(stick.y) > 0.5f)
                currentState.SetButtonSelected();
    }
    
    //OUTSIDE BUTTONS CALLINGS
    #region >>> BUTTON ACTION OUTSIDE SCRIPT
    public void ConfirmAction()
    {
        // These public versions take no callback context, so UI buttons can trigger the same state
        // actions as the controller.
        currentState.Confirm();
        UISoundsManager.main.PlayButtonConfirm();
    }
    public void CancelAction()
    {
        currentState.Cancel();
        UISoundsManager.main.PlayButtonConfirm();
    }
    public void YButtonAction()
    {
        currentState.YButton();
        UISoundsManager.main.PlayButtonConfirm();   
    }
    public void XButtonAction()
    {
        currentState.XButton();
        UISoundsManager.main.PlayButtonConfirm();
    }
    #endregion

    //STATE UTILITIES
    public void ChangeState(MenuState newState)
    {
        //Do something with lastState if needed
        if(currentState != null)
        {
            // The old state learns which state comes next before currentState changes. lastState
            // stays null until the first transition away from a state, so the debug log shows null
            // on the first call.
            currentState.ExitState(newState);
            lastState = currentState;
        }

        currentState = newState;

        //Do something with newState if needed
        newState.EnterState();

        //Extra
        if(debug) Debug.Log(string.Format("[MainMenuManager] {0} => {1}.", lastState, currentState));
    }

    public void OpenCredits()
    {
        ChangeState(s_credits);
    }

    public void OpenOptions()
    {
        ChangeState(s_options);
    }
    
    public void NewGame()
    {
        // A new game goes through the recommendation screen first, and its Confirm calls
        // CallNewGameScene.
        ChangeState(s_recommend);
    }

    public void ChangeSave()
    {
        ChangeState(s_changeSaveSlot);
    }
    public void ContinueGame()
    {
        // The loading panel is activated before the load, so it is visible while the level select
        // scene replaces this one.
        panel_loading.SetActive(true);
        SceneManager.LoadScene(levelSelectScene);
    }

    public void ResetConfirm()
    {
        ChangeState(s_changeSaveSlot);
    }
    /// <summary>
    /// Wipes the active save slot. Achievements are cleared only when asked and when a Steam
    /// achievements manager exists, and in either case the recommendation screen follows.
    /// </summary>
    public void ResetAndStartNew(bool _clearAchievements)
    {
        SaveLoad.Clear(Utils.ActiveSaveSlot());
        if(_clearAchievements && SteamAchievementsManager.main != null)
            SteamAchievementsManager.main.ClearAchievementsAndStats();

        NewGame();
    }

    public void OpenMainMenu()
    {
        ChangeState(s_mainMenu);
    }

    public void CallNewGameScene()
    {
        panel_loading.SetActive(true);
        SceneManager.LoadScene(newGameScene);
    }
}
