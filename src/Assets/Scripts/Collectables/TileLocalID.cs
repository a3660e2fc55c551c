// The four tiles of a level, saved in LevelData.tiles and shown on the HUD
[System.Flags]
public enum TileLocalID : uint
{
    /// <summary>
    /// Four flags in bits 0-3; all four set gives 15 (0b1111).
    /// </summary>
    top = 1u << 0,
    left = 1u << 1,
    bottom = 1u << 2,
    right = 1u << 3
}
