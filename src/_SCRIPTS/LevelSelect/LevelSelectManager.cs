using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System;

/// <summary>
/// Esta clase administra el estado del mapa y de los elementos en pantalla.
/// </summary>

public class LevelSelectManager : Singleton<LevelSelectManager> {
    #region External Variables
    private _State State = _State.none;
    /// <summary>
    /// Setting the state also switches the player's own state machine: play lets it go idle and
    /// move, any other state freezes it in staticState.
    /// </summary>
    public _State state
    {
        get { return State; }

        set
        {
            State = value;

            // Awake sets the state before the player has been looked up, so this guard lets that
            // first assignment only store the value.
            if (player == null || player.currentState == null)
                return;

            if (State == _State.play)
                player.ChangeState(player.idleState);
            else
                player.ChangeState(player.staticState);
        }
    }

    // Paneles del Menú:
    [Header("•Menu Panels")]
    public GameObject panel_levelSelect;
    public GameObject panel_levelName, panel_gameStats, panel_regionName;
    public GameObject panel_achievements, panel_quitConfirm, panel_loading, panel_obstacle;

    [Header("•UI Configuration")]
    [SerializeField] private Text label_levelName;
    [SerializeField] private Text label_piecesCounter;
    [SerializeField] private Text label_tilesCounter, label_orbsCounter, label_sparksCounter;
    [SerializeField] private Text label_sunflakesCounter;
    [SerializeField] private GameObject container_saciCounter;
    [SerializeField] private Text label_saciCounter;
    [SerializeField] private Text label_regionName;
    [SerializeField] private RectTransform fitter;
    CameraEffectCutoff cutoff;

    [Header("•Scenes")]
    [SerializeField] private string mainMenuScene;
    [SerializeField] private string homeScene;

    [Header("•Special PIns")]
    [SerializeField] private LevelPin3D storePin;
    [SerializeField] private LevelPin3D barnShootingPin;

    [Header("•World Obstacles")]
    [SerializeField] private Text label_obstPieceCounter;
    [SerializeField] private Text label_obstTileCounter;
    [SerializeField] private GameObject warningText, activateButton;
    [SerializeField] private Image icon_Pieces, icon_Tiles;

    [Header("•Camera")]
    public CameraView cameraView;


    public System.Action Confirm;
    public System.Action Cancel, YButton, StartButton;

    // Variables internas:
    GameData localGameData;
    LevelPin3D actualPin = null;
    WorldMapObstacle actualObstacle = null;
    bool ready;


    // Jugador:
    public GameData LocalGameData { get => localGameData; }
    public PlayerLevelSelect player;

    /// <summary>
    /// Write-only. True clears all input handlers and freezes the player; false reopens the level
    /// select panels and their input, then lets the player move.
    /// </summary>
    public bool PrizingPlayer
    {
        set
        {
            if (value) {
                SetPrizingPlayer();
                player.ChangeState(player.staticState);
            } else {
                SetLevelSelect();
                player.ChangeState(player.idleState);
            }
        }
    }

    /// <summary>
    /// Freezes or frees the player without touching panels, input handlers or the manager state.
    /// </summary>
    public bool StaticPlayer
    {
        set
        {
            if (value) {
                player.ChangeState(player.staticState);
            } else {
                player.ChangeState(player.idleState);
            }
        }
    }


    [Header("•Level Pins")]
    [SerializeField] private List<LevelPin3D> levels = new List<LevelPin3D>();
    [SerializeField] private Color negativeColor = Color.white;

    #endregion


    #region Monobehaviour Functions

    /// <summary>
    /// Input stays blocked (ready is false) until Initialize runs. Initialize is either passed to
    /// every unfinished pin in SetupNewLevel or called through GameFinished. The newLv flag is read
    /// by the pins below, then cleared and saved, so a level reveal plays only on the first load
    /// after it is unlocked.
    /// </summary>
    void Awake() {
        main = this;
        state = _State.cutscene;

        // Inicializar Player:
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerLevelSelect>();

        // ——— CARGAR DATOS DE JUEGO
        if(SaveLoad.HasData(Utils.ActiveSaveSlot()))
        {
            // Carga de datos y establecimiento en variables
            localGameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        }
        else
        {
            // Creación y poblado de data de juego
            localGameData = new GameData();
            
            LevelData nLData = new LevelData();
            // A fresh save unlocks only level 1 and is written at once, so the slot counts as
            // having data on the next load.
            nLData.id = 1;

            localGameData.levels.Add(1, nLData);
            SaveLoad.Save(localGameData, Utils.ActiveSaveSlot());
        }

        // Carga de contadores de coleccionables:
        label_piecesCounter.text = localGameData.pieces.BitCount().ToString("00");
        // Tiles are kept in two bit masks and shown as one total. For example, 3 bits set in
        // tiles_w and 2 in tiles_b show "05". The "00" format pads to two digits but does not cap
        // three-digit values.
        int tilesCount = localGameData.tiles_w.BitCount()+localGameData.tiles_b.BitCount();
        label_tilesCounter.text  = tilesCount.ToString("00");
        label_orbsCounter.text = localGameData.brOrb.BitCount().ToString("00");
        label_sparksCounter.text = localGameData.spks.ToString("00");

        // Se actualiza el contador de elementos recolectados.
        UpdateSaciCounter();
        

        // Se preparan y despliegan los niveles:
        foreach (LevelPin3D item in levels) {
            // Every pin is reset and hidden first. Only pins whose key appears in the save data
            // are set up in the loop below.
            item.DisableAll();
            item.HidePinObject();
        }

        // Se obtienen los niveles del gameData:
        foreach (KeyValuePair<int, LevelData> lv in localGameData.levels)
        {
            // Condición para los nuevos niveles que se metan en el futuro
            if(lv.Key >= levels.Count)
            {
                // A saved key at or beyond the pin list means progress has gone past the last pin.
                // The loop stops here, so any later keys are not set up.
                GameFinished(localGameData.newLv);
                break;
            }

            // The pin list index must match the level key for every level in the save.
            if(lv.Key == localGameData.lastPlayed) {
                levels[lv.Key].PlacePlayer();
            }

            // Si el nivel está acabado, se muestra con las recompensas (en la primera carga del juego no estarán activas
            if (lv.Value.fnsh)
            {
                // si el nivel al evaluar es el penúltimo, se le pasa true pa activar el final
                bool isLastOpenedLevel = (lv.Key == (localGameData.levels.Count - 2));
                // Only the level with key Count - 2 gets the final flag, and only right after a
                // new unlock. For example, with 5 saved levels that is key 3.
                levels[lv.Key].SetupOpenedLevel(lv.Value, isLastOpenedLevel && localGameData.newLv);
            }

            // Si no está completado, se despliega la vista de nivel inactivo (gris)
            else
                levels[lv.Key].SetupNewLevel(localGameData.newLv, Initialize);
        }

        // Ornitont' store
        SpecialPinPlacement(storePin, BackFrom.ornitonStore);
        // Placing the player clears every backFrom bit, so only the first special pin whose flag
        // is set places the player.
        SpecialPinPlacement(barnShootingPin, BackFrom.barnShooting);


        // Desactivar flag de nivel nuevo
        if (localGameData.newLv)
            localGameData.newLv = false;

        // Guardar cambios
        SaveLoad.Save(localGameData, Utils.ActiveSaveSlot());
    }

    void Start() {
        // Habilitar control.
        InputControl.current.Enable();

        InputControl.current.Main.AButton.performed += AButtonAction;
        InputControl.current.Main.BButton.performed += BButtonAction;
        InputControl.current.Main.YButton.performed += YButtonAction;
        InputControl.current.Main.Start.performed += StartButtonAction;
        // Back and Start share one handler, so both run the StartButton action.
        InputControl.current.Main.Back.performed += StartButtonAction;

        // Ocultar Paneles
        panel_levelSelect.SetActive(true);
        panel_levelName.SetActive(false);
        panel_gameStats.SetActive(false);
        panel_achievements.SetActive(false);
        panel_quitConfirm.SetActive(false);
        panel_loading.SetActive(false);
        panel_obstacle.SetActive(false);

        // The main camera must carry a CameraEffectCutoff or this throws.
        cutoff = Camera.main.GetComponent<CameraEffectCutoff>();
        cutoff.CutIn(0.2f);

        // This sets the input handlers, but state only becomes play here if the pins have already
        // reported ready.
        SetLevelSelect();
    }

    /// <summary>
    /// The actions belong to InputControl.current, not to this object. Without unsubscribing, a
    /// destroyed manager would still receive button presses.
    /// </summary>
    void OnDestroy() {
        InputControl.current.Main.AButton.performed -= AButtonAction;
        InputControl.current.Main.BButton.performed -= BButtonAction;
        InputControl.current.Main.YButton.performed -= YButtonAction;
        InputControl.current.Main.Start.performed -= StartButtonAction;
        InputControl.current.Main.Back.performed -= StartButtonAction;
    }

    void AButtonAction(InputAction.CallbackContext callback) {
        // Presses are ignored until Initialize. After that the confirm sound plays even when the
        // current screen has no handler for the button.
        if (!ready) return;

        if (Confirm != null)
            Confirm();

        UISoundsManager.main.PlayButtonConfirm();
    }
    void BButtonAction(InputAction.CallbackContext callback) {
        if (!ready) return;

        if (Cancel != null)
            Cancel();

        UISoundsManager.main.PlayButtonConfirm();
    }
    void YButtonAction(InputAction.CallbackContext callback) {
        if (!ready) return;

        if (YButton != null)
            YButton();

        UISoundsManager.main.PlayButtonConfirm();
    }
    void StartButtonAction(InputAction.CallbackContext callback) {
        if (!ready) return;

        if (StartButton != null)
            StartButton();

        UISoundsManager.main.PlayButtonConfirm();
    }
    #endregion


    #region Internal Utility Functions

    /// <summary>
    /// Prepara los triggers de posición para el jugador en un nivel especial, estos son desbloqueados al completar tareas.
    /// </summary>
    void SpecialPinPlacement(LevelPin3D levelPin, BackFrom backFrom) {
        // Special pins are optional; an unassigned one is simply skipped.
        if (levelPin == null)
            return;

        levelPin.ShowPinObject();
        // backFrom is a bit mask of BackFrom flags.
        if ((localGameData.backFrom & (uint)backFrom) != 0) {
            levelPin.PlacePlayer();
            // Clears every flag, not just the one that matched.
            localGameData.backFrom = 0;
        }
    }

    /// <summary>
    /// Prepara los Triggers para poder ser activados.
    /// </summary>
    void Initialize()
    {
        // Se activan los botones.
        ready = true;
        state = _State.play;
    }


    /// <summary>
    /// Se activa si el juego se terminó
    /// </summary>
    void GameFinished(bool showFinalScene)
    {
        Debug.Log("[LevelSelectManager] TODO: Game finished! - Show Final Scene: "+showFinalScene);

        // When the final scene is due, input stays blocked for 3 seconds before Initialize.
        if (showFinalScene) {
            // Por el momento llama al initialize.
            Invoke(nameof(Initialize),3);
            return;
        }

        Initialize();
    }

    public void RefreshPanels()
    {
        // AnimExit skips panels that are already inactive, so these calls do nothing for closed
        // panels.
        panel_achievements.AnimExit();
        panel_quitConfirm.AnimExit();
        panel_loading.AnimExit();
    }


    #endregion


    #region Level Pin Functions
    /// <summary>
    /// Se activa al entrar en el área de un mapa
    /// </summary>
    public void ShowLevelName(string _name, LevelPin3D _pin) {
        // The stored pin is what Submit loads; it is cleared again in HideLevelName.
        actualPin = _pin;

        label_levelName.text = _name.ToUpper();
        panel_levelName.SetActive(true);

        UISoundsManager.main.PlayPopUp();
    }


    /// <summary>
    /// Se activa al salir del área de un mapa
    /// </summary>
    public void HideLevelName() {
        // Clearing the pin makes Submit do nothing once the player has left the pin area.
        actualPin = null;

        panel_levelName.AnimExit();

        UISoundsManager.main.PlayPopDown();
    }

    /// <summary>
    /// Actualiza los textos del panel de obstáculo
    /// </summary>
    public void ShowObstaclePanel(WorldMapObstacle _obstacle) {
        actualObstacle = _obstacle;


        label_obstPieceCounter.text = _obstacle.MinPieces.ToString("00");
        label_obstTileCounter.text = _obstacle.MinTiles.ToString("00");

        // Both thresholds must be met, and the tile total is counted the same way as the on-screen
        // counter.
        bool unlockTiles = (localGameData.tiles_b.BitCount()+localGameData.tiles_w.BitCount()) >= _obstacle.MinTiles;
        bool unlockPieces = localGameData.pieces.BitCount() >= _obstacle.MinPieces;

        icon_Pieces.color = unlockPieces ? Color.white : negativeColor;
        icon_Tiles.color = unlockTiles ? Color.white : negativeColor;

        activateButton.SetActive(unlockPieces && unlockTiles);
        warningText.SetActive(!(unlockPieces && unlockTiles));
        // ActivateObstacle is added on top of the current Confirm handler, and only when both
        // thresholds pass. HideObstaclePanel removes it again.
        if (unlockPieces && unlockTiles)
            Confirm += ActivateObstacle;


        // Animación de Entrada y sonido:
        panel_obstacle.SetActive(true);

        UISoundsManager.main.PlayPopUp();
    }

    /// <summary>
    /// Se desactiva el panel del obstáculo.
    /// </summary>
    public void HideObstaclePanel() {

        // Removing a handler that was never added leaves the delegate unchanged.
        Confirm -= ActivateObstacle;
        actualObstacle = null;

        panel_obstacle.AnimExit();

        UISoundsManager.main.PlayPopDown();
    }

    /// <summary>
    /// Se actualiza el panel de la región.
    /// </summary>
    public void SetRegion(bool value, string _name="") {
        if (value) {
            // Se actualiza el nombre.
            label_regionName.text = _name;

            // Animación de entrada.
            panel_regionName.SetActive(true);

        } else {
            // Animación de salida.
            panel_regionName.AnimExit();

        }
    }
    #endregion
    #region Panel Functions
    /// <summary>
    /// Selección general de funciones de Input
    /// </summary>
    void SetFunctions(Action a_confirm, Action a_cancel, Action a_yButton, Action a_startButton = null) {
        // This replaces all four handlers, so anything attached with +=, such as ActivateObstacle,
        // is dropped.
        Confirm = a_confirm;
        Cancel = a_cancel;
        YButton = a_yButton;
        StartButton = a_startButton;
    }

    /// <summary>
    /// Abre un panel.
    /// </summary>
    void OpenPanel(GameObject panel) {

        // Every open runs the exit animation on the achievements, quit and loading panels first.
        RefreshPanels();
        panel.SetActive(true);
    }


    /// <summary>
    /// Cierra un panel.
    /// </summary>
    void ClosePanel(GameObject panel) {
        // Unlike AnimExit, this requires an Animator on the panel and does not check whether it is
        // active.
        panel.GetComponent<Animator>().SetTrigger("exit");
    }

    /// <summary>
    /// Teclado y panel rápidos
    /// </summary>
    void SetLevelSelect() {
        // 1. Mostrar paneles.
        OpenPanel(panel_levelSelect);

        // 2. Mostrar información del nivel.
        OpenPanel(panel_gameStats);

        if (actualPin != null) {
            OpenPanel(panel_levelName);
        }

        // 3. Setear las funciones del input.
        SetFunctions(Submit, OpenHomeLevel, SetAchievements, SetQuitConfirm);

        // 4. Estado de juego activado.
        if (ready) // <- esta variable valida si los pines están listos y no aparezca el icono del pin sobre la cabeza del jugador.
            state = _State.play;
    }

    /// <summary>
    /// B returns to level select; the other buttons do nothing on this screen.
    /// </summary>
    void SetAchievements() {
        // 1. Ocultar paneles.
        if (panel_levelSelect.activeInHierarchy) {
            ClosePanel(panel_levelSelect);
        }
        if (panel_gameStats.activeInHierarchy) {
            ClosePanel(panel_gameStats);
        }
        if (panel_levelName.activeInHierarchy) {
            ClosePanel(panel_levelName);
        }

        // 2. Mostrar panel de logros.
        OpenPanel(panel_achievements);

        // 3. Setear funciones del input.
        SetFunctions(null, SetLevelSelect, null);

        // 4. Estado de juego activado.
        state = _State.achivementsScreen;
    }

    /// <summary>
    /// Here A quits, while B and Start both return to level select.
    /// </summary>
    void SetQuitConfirm() {

        // 1. Ocultar paneles
        if (panel_levelSelect.activeInHierarchy) {
            ClosePanel(panel_levelSelect);
        }
        if (panel_gameStats.activeInHierarchy) {
            ClosePanel(panel_gameStats);
        }
        if (panel_levelName.activeInHierarchy) {
            ClosePanel(panel_levelName);
        }

        // 2. Mostrar panel de confirmación de salida.
        OpenPanel(panel_quitConfirm);

        // 3. Setear funciones del input.
        SetFunctions(QuitGame, SetLevelSelect, null, SetLevelSelect);

        // 4. Estado de juego activado.
        state = _State.quitConfirmScreen;
    }

    /// <summary>
    /// All input is cleared; only the PrizingPlayer setter brings it back.
    /// </summary>
    void SetPrizingPlayer() {
        // 3. Setear funciones del input.
        SetFunctions(null, null, null, null);

        // 4. Estado de juego activado.
        state = _State.prizingPlayer;
    }

    #endregion


    #region Scene Function
    /// <summary>
    /// Llama a la escena del HUB.
    /// </summary>
    void OpenHomeLevel() {
        CallScene(homeScene);
    }
    #endregion
    #region Button Functions
    /// <summary>
    /// Llama a la escena del nivel seleccionado.
    /// </summary>
    public void Submit() {
        if (actualPin != null) {
            CallScene(actualPin.sceneName);
        }
    }

    /// <summary>
    /// Activa los efectos y animaciones del WorldMapObstacle.
    /// </summary>
    void ActivateObstacle(){
        if (actualObstacle != null) {
            // crossings is a bit mask; OR sets this obstacle's bit without touching the others.
            // The data is saved before the animation starts.
            localGameData.crossings |= (uint)actualObstacle.myID;
            SaveData();

            // The coroutine runs on the obstacle, so it lives and dies with that object.
            actualObstacle.StartCoroutine(actualObstacle.UnlockAction());

            UISoundsManager.main.PlayCrossingActivation();
        }
        // The panel is hidden even when no obstacle is set.
        HideObstaclePanel();
    }

    /// <summary>
    /// Llama a la escena referente a a la string dada.
    /// </summary>
    void CallScene(string sceneName) {
        // Clearing the handlers stops further presses from starting a second load.
        SetFunctions(null, null, null, null);

        // Show Loading Screen:
        panel_loading.SetActive(true);
        AudioManager.main.SetLoadingSnapshot(true);
        state = _State.loadingScreen;

        Utils.CallScene(sceneName);
    }

    /// <summary>
    /// Cierra el juego y regresa a la escena de inicio (main menu).
    /// </summary>
    void QuitGame() {
        SetFunctions(null, null, null, null);

        // Show Loading Screen:
        panel_loading.SetActive(true);
        AudioManager.main.SetLoadingSnapshot(true);

        Utils.CallScene(mainMenuScene);
    }
    #endregion


    #region General Functions

    public void SaveData() { SaveLoad.Save(localGameData, Utils.ActiveSaveSlot()); }

    /// <summary>
    /// Actualiza los datos de los contadores de saci.
    /// </summary>
    public void UpdateSaciCounter() {
        // Contar los valores actuales.
        int actualSaci = localGameData.gnomes.BitCount() + localGameData.gnomes2.BitCount();

        // Si el contador es mayor a 0, se muestra el contador en localgamedata.
        container_saciCounter.SetActive(actualSaci != 0);
        // The container is hidden while the total is zero. The total sums the set bits of two
        // masks.
        label_saciCounter.text = actualSaci.ToString("00");
    }
    #endregion

    /// <summary>
    /// Pins and obstacles switch between these states; only play lets the player move.
    /// </summary>
    public enum _State {
        none = 0,
        play = 1,
        cutscene = 2,
        achivementsScreen = 3,
        quitConfirmScreen = 4,
        loadingScreen = 5,
        prizingPlayer = 6,
    }
}
