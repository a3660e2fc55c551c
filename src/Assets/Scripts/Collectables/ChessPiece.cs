// One bit per chess piece, saved in GameData.pieces and LevelData.pieces:
// white pawns bits 0-7, white knights, bishops, rooks, queen, king bits 8-15,
// black pawns bits 16-23, black knights, bishops, rooks, queen, king bits 24-31
[System.Flags]
public enum ChessPiece : uint
{
    Pawn_White_1 = 1u << 0,
    Pawn_White_2 = 1u << 1,
    Pawn_White_3 = 1u << 2,
    Pawn_White_4 = 1u << 3,
    Pawn_White_5 = 1u << 4,
    Pawn_White_6 = 1u << 5,
    Pawn_White_7 = 1u << 6,
    Pawn_White_8 = 1u << 7,
    Knight_L_White = 1u << 8,
    Knight_R_White = 1u << 9,
    Bishop_L_White = 1u << 10,
    Bishop_R_White = 1u << 11,
    Rook_L_White = 1u << 12,
    Rook_R_White = 1u << 13,
    Queen_White = 1u << 14,
    King_White = 1u << 15,
    Pawn_Black_1 = 1u << 16,
    Pawn_Black_2 = 1u << 17,
    Pawn_Black_3 = 1u << 18,
    Pawn_Black_4 = 1u << 19,
    Pawn_Black_5 = 1u << 20,
    Pawn_Black_6 = 1u << 21,
    Pawn_Black_7 = 1u << 22,
    Pawn_Black_8 = 1u << 23,
    Knight_L_Black = 1u << 24,
    Knight_R_Black = 1u << 25,
    Bishop_L_Black = 1u << 26,
    Bishop_R_Black = 1u << 27,
    Rook_L_Black = 1u << 28,
    Rook_R_Black = 1u << 29,
    Queen_Black = 1u << 30,
    /// <summary>
    /// King_Black takes the top bit (0x80000000), so all 32 bits of the uint are used and no
    /// further piece fits without changing the saved type.
    /// </summary>
    King_Black = 1u << 31
}
