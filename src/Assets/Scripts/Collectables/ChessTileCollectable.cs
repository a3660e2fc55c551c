/*
 * A chessboard tile collectable whose kind, black or white, must come from the Inspector; Awake
 * logs an error otherwise. Start is a coroutine: it sets the ID, waits two frames, then waits
 * until GameMaster has a hidden major piece before calling Initialize. Collection ORs the
 * hudLocalID value into the level's tile mask. A first pickup shows a congratulation shot and
 * reports the total tile count as a Steam stat. Its callback adds the tile to the tiles manager
 * and shows the tile tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChessTileCollectable : Collectable
{
    [Header("Local Configuration")]
    [SerializeField] private Tiles tileUniqueID;
    [SerializeField] private TileLocalID hudLocalID;

    [Header("Camera")]
    [SerializeField] private CameraPoint collectingCameraPoint;

    void Awake() {
        if(kind != m_kind.chessTile_black && kind != m_kind.chessTile_white)
            Debug.LogError("ChessTileCollectable: Assign a valid KIND for Tile: black or white");
    }

    IEnumerator Start(){
        myID = (uint)tileUniqueID;

        yield return null;
        yield return null;
        while (Singleton<GameMaster>.main.hiddenMajorPiece == null)
            yield return null;

        Initialize();
    }

    public override void InitialState(bool _collected) {
        if (_collected)
            Singleton<GameMaster>.main.chessTilesManager.AddTile((uint)hudLocalID, true);
    }

    protected override void Collect() {
        if (!collectedBefore)
            Singleton<GameMaster>.main.LocalLevelData.tiles |= (uint)hudLocalID;
        
        base.Collect();
    }

    public override void NewCollectableAction() {              
        Singleton<GameMaster>.main.PrizingPlayer = true;
        collectingCameraPoint.StartShot(Callback);
        Singleton<GameMaster>.main.congratsPanel.ShowPanel(Lang.GetString("a_chessboard_tile"));

        if(Singleton<SteamAchievementsManager>.main != null) {
            // Sums the set bits of the black and white tile masks; for example, 3 black and 2
            // white bits report 5. This is skipped when no achievements manager exists.
            int count = Utils.BitCount(Singleton<GameMaster>.main.LocalGameData.tiles_b);
            count += Utils.BitCount(Singleton<GameMaster>.main.LocalGameData.tiles_w);
            Singleton<SteamAchievementsManager>.main.SetStatValue(SteamStats_APIname.stat_tilesFound, count);
        }
    }


    public override void OldCollectableAction() {
        Singleton<GameMaster>.main.AddCoins(5);
    }
    
    private void Callback() {
        Singleton<GameMaster>.main.PrizingPlayer = false;
        Singleton<GameMaster>.main.chessTilesManager.AddTile((uint)hudLocalID, false);
        Singleton<GameMaster>.main.congratsPanel.HidePanel();

        Singleton<GameMaster>.main.ShowTileTutorial();
    }
}
