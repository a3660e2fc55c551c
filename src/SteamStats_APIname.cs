// Steam stats; the names are the Steam API names
public enum SteamStats_APIname
{
    stat_maxCoins,
    stat_tilesFound,
    stat_killedTatus,
    stat_stunnedTatus,
    stat_distractedTatus,
    stat_thrownMushrooms,
    stat_cookTimes,
    stat_changedSkins
}
