/*
 * Fills the pause screen with tile counts and collected piece icons from the saved game bitmasks.
 * Setup has to run first to create 16 icon slots per side, because OnEnable indexes both lists up
 * to 15 each time the screen is shown.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class UIPauseScreen : MonoBehaviour {
    [Header("Tiles"), SerializeField] Text tilesCounter_white;
    [SerializeField] Text tilesCounter_black;

    [Header("Pieces"), SerializeField] Transform container_left;
    [SerializeField] Transform container_right;
    [SerializeField] GameObject iconPrefab;

    [SerializeField] List<Image> iconsLeft = new List<Image>();
    [SerializeField] List<Image> iconsRight = new List<Image>();

    public void Setup() {
        for (int i = 0; i < 16; i++) {
            GameObject go = Instantiate(iconPrefab, Vector3.zero, Quaternion.identity, container_left);
            iconsLeft.Add(go.transform.GetChild(0).GetComponent<Image>());
        }

        for (int i = 0; i < 16; i++) {
            GameObject go = Instantiate(iconPrefab, Vector3.zero, Quaternion.identity, container_right);
            iconsRight.Add(go.transform.GetChild(0).GetComponent<Image>());
        }
    }

    void OnEnable() {
        // Each count is the number of set bits in that color's mask, shown as two digits, e.g. 7
        // as 07.
        int tilesWhite = Utils.BitCount(GameMaster.main.LocalGameData.tiles_w);
        int tilesBlack = Utils.BitCount(GameMaster.main.LocalGameData.tiles_b);
        tilesCounter_white.text = tilesWhite.ToString("00");
        tilesCounter_black.text = tilesBlack.ToString("00");

        uint pieces = GameMaster.main.LocalGameData.pieces;
        uint bit = 1;
        // Bits 0 to 15 map to the left icons and 16 to 31 to the right icons. The set bit's own
        // value, e.g. 32 for bit 5, is cast to ChessPiece to look up its sprite, and icons for
        // clear bits keep their current sprite.
        for (int i = 0; i < 32; i++) {
            if ((pieces & bit) > 0) {
                if (i < 16) {
                    iconsLeft[i].sprite = GameMaster.main.chessTilesManager.GetPieceIconSprite((ChessPiece) (pieces & bit));
                } else {
                    iconsRight[i - 16].sprite = GameMaster.main.chessTilesManager.GetPieceIconSprite((ChessPiece) (pieces & bit));
                }
            }
            bit = bit << 1;
        }
    }
}
