/*
 * A selectable UI entry for one of three save files. It shows that file's stats, or a new-game
 * label when the file does not exist, and loads or starts a game on submit or on a second click.
 * Start hides every panel, checks whether the file exists, and fills the text fields, mostly from
 * counts of set bits in the save's flag fields. Selecting a slot shows its buttons and stores it
 * in the static activeSlot, and the slot that matches the active save slot selects itself when
 * enabled. Deleting clears the file and reruns Start to redraw the empty state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

public class SaveSlotDisplay : Selectable, IPointerClickHandler, ISubmitHandler
{
    /// <summary>
    /// Member names double as save file names through ToString, so data1 reads and writes "data1".
    /// </summary>
    private enum DataFile
    {
        data = 0,
        data1 = 1,
        data2 = 2
    }

    [Header("•Data File")]
    [SerializeField]
    private DataFile dataName = default;

    [Header("•Stats")]
    [SerializeField]
    private Text slotProgress = default;

    [SerializeField]
    private Text slotPlayedTime = default, slotCoins = default;

    [SerializeField]
    private Text slotPieces = default, slotTiles = default, slotOrbs = default, slotPages = default;

    [SerializeField]
    private Text slotSacis = default;

    [Header("•Objects")]
    [SerializeField]
    private GameObject label_newGame = default;

    [SerializeField]
    private GameObject label_delete = default;

    [Header("•Panels")]
    [SerializeField]
    private GameObject panel_CartridgeStats = default;

    [SerializeField]
    private GameObject panel_SlotStats = default, panel_SlotSacis = default, panel_buttons = default;

    [SerializeField]
    private GameObject panel_confirm = default;

    [Header("•Events")]
    [SerializeField]
    private UnityEvent onNewGameEvent = default;

    private bool isSelected = false;
    private bool hasData = false;

    public static SaveSlotDisplay activeSlot = null;

    public bool HasData
    {
        get { return hasData; }
    }

    protected override void Start()
    {
        panel_buttons.SetActive(false);

        label_newGame.SetActive(false);

        panel_SlotStats.SetActive(false);

        panel_confirm.SetActive(false);

        hasData = SaveLoad.HasData(dataName.ToString());

        // Runs before the early return, so an empty slot that is the active one still gets
        // selected.
        CheckIfIsActive();

        if (!hasData)
        {
            panel_CartridgeStats.SetActive(false);

            label_newGame.SetActive(true);
            label_delete.SetActive(false);

            return;
        }

        GameData gameData = SaveLoad.Load<GameData>(dataName.ToString());

        float progress = Utils.GetProgress(gameData);
        slotProgress.text = progress.ToString("00%");

        slotPlayedTime.text = TotalPlayedTime.SecondsToTimeDate(gameData.playedTime);

        slotCoins.text = gameData.spks.ToString("00");

        // Each collected piece is one bit, so a pieces value of 0b1011 shows as "03".
        slotPieces.text = Utils.BitCount(gameData.pieces).ToString("00");
        // Tiles are split over two bit fields, and the shown count is the sum of both.
        slotTiles.text = (Utils.BitCount(gameData.tiles_b) + Utils.BitCount(gameData.tiles_w)).ToString("00");

        slotPages.text = Utils.BitCount(gameData.drPag).ToString("00");
        slotOrbs.text = Utils.BitCount(gameData.brOrb).ToString("00");

        int cSacis = Utils.BitCount(gameData.gnomes) + Utils.BitCount(gameData.gnomes2);
        slotSacis.text = cSacis.ToString("00");
        // The sacis panel is shown only when at least one bit is set across both gnome fields.
        panel_SlotSacis.SetActive(cSacis != 0);

        panel_CartridgeStats.SetActive(true);

        label_newGame.SetActive(false);

        panel_SlotStats.SetActive(true);
        label_delete.SetActive(true);
    }

    protected SaveSlotDisplay() { }

    protected override void OnEnable()
    {
        CheckIfIsActive();
    }

    void CheckIfIsActive()
    {
        if (EventSystem.current != null)
        {
            // Compares the enum member name with the stored active slot name, so only the matching
            // slot grabs selection.
            if (dataName.ToString().Equals(Utils.ActiveSaveSlot()))
            {
                EventSystem.current.SetSelectedGameObject(this.gameObject);
                panel_buttons.SetActive(true);
            }
        }
    }

    /// <summary>
    /// UI
    /// </summary> 
    public override void OnSelect(BaseEventData eventData)
    {
        panel_buttons.SetActive(true);
        targetGraphic.color = colors.highlightedColor;

        activeSlot = this;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        panel_buttons.SetActive(false);
        targetGraphic.color = colors.normalColor;

        // Clearing the flag means that after a deselect the slot needs two clicks again before it
        // loads.
        isSelected = false;
    }

    /// <summary>
    /// Double click load game.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // The first click only arms the slot; the next click while still selected loads it.
        if (!isSelected)
        {
            isSelected = true;
            return;
        }

        LoadFile();
    }
    
    public void OnSubmit(BaseEventData eventData)
    {
        Debug.Log("[SaveSlotDisplay] OnSubmit().");
        LoadFile();
    }

    public void ShowDeleteConfirm(bool value)
    {
        panel_confirm.SetActive(value);
    }

    public void DeleteSaveSlot()
    {
        SaveLoad.Clear(dataName.ToString());
        // Rerunning Start redraws the slot as empty, but it also hides the buttons, so the next
        // line shows them again.
        Start();
        panel_buttons.SetActive(true);
    }

    private void LoadFile()
    {
        // Both branches make this slot the active one first; with data the scene reloads to use
        // it, and without data the new-game event runs instead.
        if (hasData)
        {
            Utils.SetActiveSaveSlot(dataName.ToString());
            Utils.ReloadScene();
        }
        else
        {
            Utils.SetActiveSaveSlot(dataName.ToString());
            onNewGameEvent.Invoke();
        }
    }
}
