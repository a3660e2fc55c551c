/*
 * Table pickup: a first collection holds the player, plays a congratulation camera shot with a
 * panel, then a dialogue, and finally swaps two object groups; repeat pickups give nothing. Its
 * kind comes from the inspector, not from Start.
 */
using UnityEngine;

public class CollectableTable : Collectable
{
    [Header("Camera")]
    [SerializeField] private CameraPoint congratCamera;

    [Header("Dialogue Configuration")]
    [SerializeField] private DialogueRoot dialogueFoundTable;
    
    [Header("Objects Groups")]
    [SerializeField] private GameObject hideWhenFindChess;
    [SerializeField] private GameObject showWhenFindChess;

    private void Start()
    {
        Initialize();
    }

    protected override void Collect()
    {
        // The analytics event is sent after every collection, first or repeat.
        base.Collect();
        Utils.ReportCustomEvent("got_table");
    }

    public override void NewCollectableAction()
    {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        congratCamera.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_table"));
    }
    
    public override void OldCollectableAction() { }

    /// <summary>
    /// Runs when the camera shot ends: hides the panel and opens the table dialogue, whose callback
    /// releases the player.
    /// </summary>
    private void Callback()
    {
        Singleton<GameMaster>.main.congratsPanel.HidePanel();
        DialogueManager.main.StartDialogue(dialogueFoundTable, DialogueCallback, true, null);
    }

    private void DialogueCallback()
    {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        hideWhenFindChess.SetActive(false);
        showWhenFindChess.SetActive(true);
    }
}
