/*
 * After waiting one frame, reads the local game data and checks three fixed regions, each a list
 * of chess pieces and tiles tied to one achievement. A region grants its achievement only when
 * every listed piece bit is set in the pieces mask and every listed tile bit is set in both
 * tiles_b and tiles_w. The two lists are reused for each region and cleared in between.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PiecesAchievChecker : MonoBehaviour
{
    IEnumerator Start()
    {
        // Resumes on the next frame, after other objects' Start has run, before reading
        // LevelSelectManager data.
        yield return null;

        GameData gd = LevelSelectManager.main.LocalGameData;
        List<ChessPiece> pieces = new List<ChessPiece>();
        List<Tiles> tiles = new List<Tiles>();

        //First region
        pieces.Add(ChessPiece.Pawn_Black_1);
        pieces.Add(ChessPiece.Pawn_White_2);
        pieces.Add(ChessPiece.Knight_L_White);
        pieces.Add(ChessPiece.Rook_L_Black);

        tiles.Add(Tiles.tA1);
        tiles.Add(Tiles.tA2);
        tiles.Add(Tiles.tA3);
        tiles.Add(Tiles.tA4);

        CheckRegion(gd, pieces, tiles, Achivevement_SKU.sku_05_aurora);
        // Clearing is needed because CheckRegion reads the whole list; otherwise the next region
        // would also require this region's pieces and tiles.
        pieces.Clear();
        tiles.Clear();

        //Second region
        pieces.Add(ChessPiece.Pawn_Black_2);
        pieces.Add(ChessPiece.Pawn_White_1);
        pieces.Add(ChessPiece.Pawn_Black_3);
        pieces.Add(ChessPiece.Bishop_R_White);
        pieces.Add(ChessPiece.Knight_R_Black);
        pieces.Add(ChessPiece.Rook_L_White);

        tiles.Add(Tiles.tB1);
        tiles.Add(Tiles.tB2);
        tiles.Add(Tiles.tB3);
        tiles.Add(Tiles.tB4);
        tiles.Add(Tiles.tC1);
        tiles.Add(Tiles.tC2);

        CheckRegion(gd, pieces, tiles, Achivevement_SKU.sku_06_luma);
        pieces.Clear();
        tiles.Clear();

        //Third region
        pieces.Add(ChessPiece.Pawn_White_3);
        pieces.Add(ChessPiece.Pawn_Black_4);
        pieces.Add(ChessPiece.Pawn_White_4);
        pieces.Add(ChessPiece.Pawn_Black_5);
        pieces.Add(ChessPiece.Knight_R_White);
        pieces.Add(ChessPiece.Bishop_L_Black);
        pieces.Add(ChessPiece.Rook_R_White);
        pieces.Add(ChessPiece.Knight_L_Black);

        tiles.Add(Tiles.tC3);
        tiles.Add(Tiles.tC4);
        tiles.Add(Tiles.tD1);
        tiles.Add(Tiles.tD2);
        tiles.Add(Tiles.tD3);
        tiles.Add(Tiles.tD4);
        tiles.Add(Tiles.tE1);
        tiles.Add(Tiles.tE2);

        CheckRegion(gd, pieces, tiles, Achivevement_SKU.sku_07_central);
        pieces.Clear();
        tiles.Clear();
    }

    private void CheckRegion(GameData gd, List<ChessPiece> pieces, List<Tiles> tiles, Achivevement_SKU sku)
    {
        Debug.Log("[PiecesAchievChecker] Checking: " + sku);

        //Every piece of the region must be collected
        bool allPieces = true;
        for (int i = 0; i < pieces.Count; i++)
        {
            // Enum values act as bit flags: a piece with value 8 counts as collected only when
            // that bit is set in gd.pieces, and one missing bit fails the region.
            if ((gd.pieces & (uint)pieces[i]) == 0)
                allPieces = false;
        }

        if (!allPieces)
            return;

        //Every tile of the region must be found on both sides
        bool allTiles = true;
        for (int i = 0; i < tiles.Count; i++)
        {
            // A tile counts only if its bit is set in both the b and the w mask; missing from
            // either fails the region.
            if ((gd.tiles_b & (uint)tiles[i]) == 0)
                allTiles = false;

            if ((gd.tiles_w & (uint)tiles[i]) == 0)
                allTiles = false;
        }

        if (allTiles)
        {
            Debug.Log("[PiecesAchievChecker] Region COMPLETE: " + sku);
            SteamAchievementsManager.main.SetAchievement(sku);
        }
    }
}
