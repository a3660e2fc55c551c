/// <summary>
/// Ties a Steam achievement to an optional progress stat and its target value.
/// </summary>
[System.Serializable]
public class AchievementObject
{
    public Achivevement_SKU sku;
    public bool isProgressive;
    public SteamStats_APIname stat;
    public int maxValue;
}
