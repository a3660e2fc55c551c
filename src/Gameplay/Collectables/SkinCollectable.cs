/*
 * Skin pickup: a first find holds the player and plays a congratulation camera shot and panel,
 * then shows a skin tutorial dialogue until it has been finished once; a repeat find pays 5 coins.
 */
using UnityEngine;

public class SkinCollectable : Collectable
{
    [Header("Skin Configuration")]
    [SerializeField] private SkinID skinID;
    [Header("Camera")]
    [SerializeField] private CameraPoint congratCamera;

    [Header("Dialogue Tutorial")]
    [SerializeField] private DialogueRoot skinTutorialDialogue;

    private void Start()
    {
        // kind and myID come from skinID and must be set before Initialize reads them.
        kind = m_kind.skin;
        myID = (uint)skinID;
        Initialize();
    }

    public override void NewCollectableAction()
    {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        congratCamera.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_skin"));
    }
    
    public override void OldCollectableAction()
    {
        Singleton<GameMaster>.main.AddCoins(5);
    }

    private void Callback()
    {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.congratsPanel.HidePanel();

        // Bit 0b100000000 of gamebools_01 records that the tutorial was shown;
        // SkinTutorialCallback sets it and saves, so the dialogue runs only until it first
        // completes.
        if ((Singleton<GameMaster>.main.LocalGameData.gamebools_01 & 0b100000000) > 0) return;
        DialogueManager.main.StartDialogue(skinTutorialDialogue, SkinTutorialCallback, true, null);
    }

    private void SkinTutorialCallback()
    {
        Singleton<GameMaster>.main.LocalGameData.gamebools_01 |= 0b100000000;
        Singleton<GameMaster>.main.SaveGameData();
    }
}
