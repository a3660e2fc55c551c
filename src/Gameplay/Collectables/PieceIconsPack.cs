/*
 * Holds one sprite per chess piece type and colour, and maps a ChessPiece bit value to its sprite
 * by testing bit masks in a fixed order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PieceIconsPack", menuName = "Piece Icons Pack")]
public class PieceIconsPack : ScriptableObject
{
    [Header("Pawns")]
    [LargeSprite] public Sprite pawnWhite;
    [LargeSprite] public Sprite pawnBlack;
    [Header("Knights")]
    [LargeSprite] public Sprite knightWhite;
    [LargeSprite] public Sprite knightBlack;
    [Header("Bishops")]
    [LargeSprite] public Sprite bishopWhite;
    [LargeSprite] public Sprite bishopBlack;
    [Header("Rooks")]
    [LargeSprite] public Sprite rookWhite;
    [LargeSprite] public Sprite rookBlack;
    [Header("Queens")]
    [LargeSprite] public Sprite queenWhite;
    [LargeSprite] public Sprite queenBlack;
    [Header("Kings")]
    [LargeSprite] public Sprite kingWhite;
    [LargeSprite] public Sprite kingBlack;

    public Sprite GetIcon(ChessPiece pieceID)
    {
        // Pawns, knights, bishops and rooks match masks over groups of bits, white ones in the low
        // 16 bits and black ones in the high 16, while queens and kings match by exact value. The
        // first test that hits wins, e.g. 0x200 misses both pawn masks and hits 0x300, giving
        // knightWhite.
        uint id = (uint)pieceID;
        
        if ((id & 0xFFu) > 0)                   return pawnWhite;
        if ((id & 0xFF0000u) > 0)               return pawnBlack;
        if ((id & 0x300u) > 0)                  return knightWhite;
        if ((id & 0x3000000u) > 0)              return knightBlack;
        if ((id & 0xC00u) > 0)                  return bishopWhite;
        if ((id & 0xC000000u) > 0)              return bishopBlack;
        if ((id & 0x3000u) > 0)                 return rookWhite;
        if ((id & 0x30000000u) > 0)             return rookBlack;
        if (pieceID == ChessPiece.Queen_White)  return queenWhite;
        if (pieceID == ChessPiece.Queen_Black)  return queenBlack;
        if (pieceID == ChessPiece.King_White)   return kingWhite;
        if (pieceID == ChessPiece.King_Black)   return kingBlack;

        // Reached for a value no test matches, such as 0; the caller gets null.
        Debug.LogError("PieceIconsPack: ID not found: " + pieceID.ToString());
        return null;
    }
}
