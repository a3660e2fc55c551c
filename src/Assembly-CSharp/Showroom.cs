/*
 * Serializable pairing of a scene object with a ChessPiece value.
 */
using UnityEngine;

[System.Serializable]
public class ShowroomPiece
{
    public GameObject pieceObj;
    public ChessPiece pieceKind;
}
