// Where the player comes back to the map from, saved in GameData.backFrom
[System.Flags]
public enum BackFrom : uint
{
    ornitonStore = 1u << 0,
    barnShooting = 1u << 1
}
