// Flags of GameData.gamebools_01; the values are the bits other callers test as literals
// (bit 5, 32, is read by GameMaster as the switch of the start_level report)
[System.Flags]
public enum GameBools01 : uint
{
    isIntroDone = 1u << 0,
    table = 1u << 1,
    spawnPoint_skinChangerReturn = 1u << 2,
    bracelet = 1u << 4,
    enemyIntro = 1u << 6,
    skinTutorial = 1u << 8,
    boss01Defeated = 1u << 9,
    boss01Died = 1u << 13,
    boss03Defeated = 1u << 14,
    bikeDestroyed = 1u << 17,
    BookSaciPictures = 1u << 30
}
