/*
 * A minor chess piece collectable tied to a pawn icon. When it is loaded as already collected, it
 * enables that icon. On first collection, its enum value is ORed into the level's piece bit mask
 * before the base Collect runs. A first pickup runs a congratulation shot whose callback clears
 * the prize flag, updates the pawn icon and hides the panel. A repeat pickup adds 5 coins.
 */
using UnityEngine;

public class ChessMinorPiece : Collectable
{
    [Header("Piece Configuration")]
    [SerializeField] private ChessPiece pieceUniqueID;

    [Header("Icon")]
    [SerializeField] private Sprite icon;

    [Header("Camera")]
    [SerializeField] private CameraPoint congratCamera;


    void Start(){
        kind = m_kind.chessPiece;
        myID = (uint)pieceUniqueID;
        Initialize();
    }

    public override void InitialState(bool _collected) {
        if (_collected) {
            Debug.Log("ChessMinorPiece: Enable Pawn Icon: " + pieceUniqueID);
            Singleton<GameMaster>.main.chessTilesManager.EnablePawnIcon(pieceUniqueID, true);
        }          
    }

    protected override void Collect() {
        if (!collectedBefore)
            Singleton<GameMaster>.main.LocalLevelData.pieces |= (uint)pieceUniqueID;
        
        base.Collect();
    }

    public override void NewCollectableAction() {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        congratCamera.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_chess_piece"));
    }

    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(5);
    }    

    private void Callback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.chessTilesManager.EnablePawnIcon(pieceUniqueID, false);
        Singleton<GameMaster>.main.congratsPanel.HidePanel();
    }
}
