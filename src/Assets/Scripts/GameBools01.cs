// Flags of GameData.gamebools_01; the values are the bits other callers test as literals
// (bit 5, 32, is read by GameMaster as the switch of the start_level report)
[System.Flags]
public enum GameBools01 : uint
{
    isIntroDone = 1u << 0,
    table = 1u << 1,
    spawnPoint_skinChangerReturn = 1u << 2,
    bracelet = 1u << 4,
    BookSaciPictures = 1u << 30
}
