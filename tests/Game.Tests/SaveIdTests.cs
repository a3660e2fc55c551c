/*
 * Fills the twelve PieceIconsPack sprite fields by reflection, each sprite named after its field.
 * It then checks that GetIcon returns, for every ChessPiece value, the sprite named by the
 * lowercased first underscore part plus White or Black.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The save-data IDs laid out as the game's readers of the save fields expect.
    public class SaveIdTests
    {
        [Fact]
        public void PieceIconsPackFindsTheIconOfEveryPiece()
        {
            PieceIconsPack pack = ScriptableObject.CreateInstance<PieceIconsPack>();
            foreach (string kind in new[] { "pawn", "knight", "bishop", "rook", "queen", "king" })
                foreach (string colour in new[] { "White", "Black" })
                {
                    Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 100);
                    s.name = kind + colour;
                    // Each field must be public and named exactly kind plus colour, as in
                    // pawnWhite; otherwise GetField returns null and SetValue throws.
                    typeof(PieceIconsPack).GetField(kind + colour).SetValue(pack, s);
                }

            foreach (ChessPiece piece in Enum.GetValues(typeof(ChessPiece)))
            {
                string[] parts = piece.ToString().Split('_');
                // A name with no White part is expected to map to the Black sprite.
                string expected = parts[0].ToLowerInvariant() + (parts.Contains("White") ? "White" : "Black");
                Assert.Equal(expected, pack.GetIcon(piece).name);
            }
        }
    }
}
