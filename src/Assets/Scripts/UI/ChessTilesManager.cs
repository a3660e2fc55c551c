/*
 * Tracks which of four chessboard tiles are found as bits of foundTiles and shows one icon for
 * each bit. AddTile ORs in the new bit and redraws, either animated or instantly. It unlocks chess
 * the first time all four bits are set. The piece icons take their sprites from iconsPack and
 * appear when enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChessTilesManager : UIAnimated {
    // one icon per TileLocalID bit: top, left, bottom, right
    [Header("Tiles"), SerializeField] GameObject[] tileIcons;

    [Header("Pieces"), SerializeField] Image pawnIcon;
    [SerializeField] Image majorPieceIcon;
    [SerializeField] PieceIconsPack iconsPack;

    const uint allTiles = 0b1111;

    private uint foundTiles;
    public uint FoundTiles => foundTiles;

    void Start() {
        Initialize();
    }

    // instant: the tile was found before, shown without animation
    public void AddTile(uint localId, bool instant) {
        // Going from 0b0111 to 0b1111 unlocks chess. Adding a tile again after the set is complete
        // does not unlock it a second time.
        bool wasComplete = foundTiles == allTiles;
        foundTiles |= localId;

        // An instant add redraws the icons without showing or fading the element.
        if (instant)
            OnUpdateValue();
        else
            UpdateValue();

        if (!wasComplete && foundTiles == allTiles)
            GameMaster.main.UnlockChess(instant);
    }

    public void EnablePawnIcon(ChessPiece piece, bool instant) {
        SetPieceIcon(pawnIcon, piece, instant);
    }

    public void EnableMajorPieceIcon(ChessPiece piece, bool instant) {
        SetPieceIcon(majorPieceIcon, piece, instant);
    }

    public Sprite GetPieceIconSprite(ChessPiece piece) {
        return iconsPack.GetIcon(piece);
    }

    public override void OnUpdateValue() {
        for (int i = 0; i < tileIcons.Length; i++)
            tileIcons[i].SetActive((foundTiles & 1u << i) != 0);
    }

    private void SetPieceIcon(Image image, ChessPiece piece, bool instant) {
        image.sprite = GetPieceIconSprite(piece);
        image.gameObject.SetActive(true);

        if (!instant)
            UpdateValue();
    }
}
