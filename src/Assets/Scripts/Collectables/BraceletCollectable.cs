/*
 * A bracelet collectable with a fixed ID of 0. A first pickup flags the player as being prized,
 * runs a congratulation camera shot and shows a localized panel. The shot's callback clears the
 * flag and hides the panel. A repeat pickup only adds 5 coins.
 */
using UnityEngine;

public class BraceletCollectable : Collectable
{
    [Header("•Camera")]
    [SerializeField] private CameraPoint congratCamera;


    void Start(){      
        kind = m_kind.bracelet;
        myID = 0;
        Initialize();
    }

    public override void NewCollectableAction() {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        congratCamera.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_bracelet"));        
    }

    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(5);
    }

    private void Callback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;

        Singleton<GameMaster>.main.congratsPanel.HidePanel();
    }

}
