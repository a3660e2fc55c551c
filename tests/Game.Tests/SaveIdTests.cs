using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The save-data IDs: one bit each, laid out as the game's readers of the save fields expect.
public class SaveIdTests
{
    [Theory]
    [InlineData(typeof(ChessPiece), 32)]
    [InlineData(typeof(Tiles), 32)]
    [InlineData(typeof(TileLocalID), 4)]
    [InlineData(typeof(GnomeID), 32)]
    [InlineData(typeof(Gnome2ID), 6)]
    [InlineData(typeof(BreathOrbID), 10)]
    [InlineData(typeof(GameBools01), 11)]
    [InlineData(typeof(BackFrom), 2)]
    [InlineData(typeof(ObjectKind), 5)]
    public void EveryValueIsOneDistinctBit(Type type, int count)
    {
        ulong[] values = Enum.GetValues(type).Cast<object>().Select(Convert.ToUInt64).ToArray();
        Assert.Equal(count, values.Length);
        Assert.All(values, v => Assert.True(v != 0 && (v & (v - 1)) == 0));
        Assert.Equal(values.Length, values.Distinct().Count());
    }

    [Fact]
    public void PieceIconsPackFindsTheIconOfEveryPiece()
    {
        PieceIconsPack pack = ScriptableObject.CreateInstance<PieceIconsPack>();
        foreach (string kind in new[] { "pawn", "knight", "bishop", "rook", "queen", "king" })
            foreach (string colour in new[] { "White", "Black" })
            {
                Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero, 100);
                s.name = kind + colour;
                typeof(PieceIconsPack).GetField(kind + colour).SetValue(pack, s);
            }

        foreach (ChessPiece piece in Enum.GetValues(typeof(ChessPiece)))
        {
            string[] parts = piece.ToString().Split('_');
            string expected = parts[0].ToLowerInvariant() + (parts.Contains("White") ? "White" : "Black");
            Assert.Equal(expected, pack.GetIcon(piece).name);
        }
    }

    [Fact]
    public void PiecesSplitByColourAndRank()
    {
        // GameMaster: minor pieces 0x00FF00FF, major pieces 0xFF00FF00; ChessPiecesShowroom: white 0x0000FFFF
        foreach (ChessPiece piece in Enum.GetValues(typeof(ChessPiece)))
        {
            uint id = (uint)piece;
            Assert.Equal(piece.ToString().StartsWith("Pawn"), (id & 0x00FF00FFu) != 0);
            Assert.Equal(piece.ToString().Contains("White"), (id & 0x0000FFFFu) != 0);
        }
    }

    [Fact]
    public void SaciNamesCarryTheirNumber()
    {
        // SacisBookFrame.Setup parses the number after a 5-character prefix
        uint[] numbers = Enum.GetNames(typeof(GnomeID)).Concat(Enum.GetNames(typeof(Gnome2ID)))
            .Select(n => UInt32.Parse(n.Substring(5))).ToArray();
        Assert.Equal(Enumerable.Range(1, 38).Select(i => (uint)i), numbers);
    }

    [Fact]
    public void GameBoolsMatchTheLiteralsOfTheirReaders()
    {
        Assert.Equal(2u, (uint)GameBools01.table);
        Assert.Equal(16u, (uint)GameBools01.bracelet);
        Assert.Equal(64u, (uint)GameBools01.enemyIntro);
        Assert.Equal(256u, (uint)GameBools01.skinTutorial);
        Assert.Equal(512u, (uint)GameBools01.boss01Defeated);
        Assert.Equal(8192u, (uint)GameBools01.boss01Died);
        Assert.Equal(0x4000u, (uint)GameBools01.boss03Defeated);
        Assert.Equal(0x20000u, (uint)GameBools01.bikeDestroyed);
        Assert.Equal(0x40000000u, (uint)GameBools01.BookSaciPictures);
        Assert.Equal(0u, (uint)(GameBools01.isIntroDone | GameBools01.spawnPoint_skinChangerReturn) & 32u);
    }

    [Fact]
    public void PlayIsTheDefaultGameState()
    {
        Assert.Equal(_GameState.play, default(_GameState));
        Assert.Equal(ActionTag.none, default(ActionTag));
        Assert.True(ContextPriority.Medium < ContextPriority.High && ContextPriority.High < ContextPriority.Highest);
    }
}
