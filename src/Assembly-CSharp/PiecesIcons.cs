/*
 * Defines an inspector-serializable UnityEvent carrying a bool, and a pairing of a chess piece
 * with a sprite.
 */
using UnityEngine;

 [System.Serializable]
public class ToggleEvent : UnityEngine.Events.UnityEvent<bool> { }

[System.Serializable]
public class PieceIcon
{
    public ChessPiece piece;
    public Sprite icon;
}
