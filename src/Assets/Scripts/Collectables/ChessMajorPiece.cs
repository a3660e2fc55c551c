/*
 * A major chess piece that starts hidden. Start registers it with GameMaster as the hidden major
 * piece, deactivates its object and creates a reveal particle effect as its child. OnUnhidePiece
 * reactivates it; in show mode it also flags the player as prized and plays a reveal shot,
 * particles and a sound. The first collection ORs the piece's enum value into the level's piece
 * bit mask. A first pickup runs a congratulation shot whose callback clears the flag, updates the
 * major piece icon and hides the panel; a repeat pickup adds 5 coins.
 */
using UnityEngine;

public class ChessMajorPiece : Collectable
{
    [Header("Piece Configuration")]
    [SerializeField] private ChessPiece pieceUniqueID;

    [Header("Extra VFX")]
    [SerializeField] private GameObject vfxRevealPrefab;

    [Header("Camera")]
    [SerializeField] private CameraPoint introducingCameraPoint;
    [SerializeField] private CameraPoint collectingCameraPoint;

    // Private
    private ParticleSystem vxfReveal;

    void Start(){
        kind = m_kind.chessPiece;
        // Tile collectables wait until this reference is set before they call Initialize.
        Singleton<GameMaster>.main.hiddenMajorPiece = this;
        gameObject.SetActive(false);       

        vxfReveal = Instantiate(vfxRevealPrefab, transform).GetComponent<ParticleSystem>();

        myID = (uint)pieceUniqueID;
        Initialize();
    }

    /// <summary>
    /// Only a piece loaded as already collected touches its icon here, passing true; the pickup
    /// callback passes false instead.
    /// </summary>
    public override void InitialState(bool _collected) {
        if (_collected)
            Singleton<GameMaster>.main.chessTilesManager.EnableMajorPieceIcon(pieceUniqueID, true);
    }

    protected override void Collect() {
        if (!collectedBefore)
            Singleton<GameMaster>.main.LocalLevelData.pieces |= (uint)pieceUniqueID;

        base.Collect();
    }

    public override void NewCollectableAction() {
        Singleton<GameMaster>.main.PrizingPlayer = true;
        collectingCameraPoint.StartShot(PickupCallback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_chess_piece"));
    }
    
    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(5);
    }

    public void OnUnhidePiece(bool showMode = true) {
        gameObject.SetActive(true);

        if (showMode) {
            Singleton<GameMaster>.main.PrizingPlayer = true;           
            introducingCameraPoint.StartShot(RevealingCallback);
            vxfReveal.Play();
            Singleton<GameMaster>.main.sfx.PlayRevealPiece();
        }
    }

    private void RevealingCallback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;
    }

    private void PickupCallback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.chessTilesManager.EnableMajorPieceIcon(pieceUniqueID, false);
        Singleton<GameMaster>.main.congratsPanel.HidePanel();
    }
}
