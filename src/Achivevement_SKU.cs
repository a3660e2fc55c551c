// Steam achievements; the names are the Steam API names
public enum Achivevement_SKU
{
    sku_00_tiles,
    sku_05_aurora,
    sku_06_luma,
    sku_07_central,
    sku_10_crossings,
    sku_17_saciDiscover,
    sku_20_terminator,
    sku_30_1kCoins,
    sku_31_5kCoins,
    sku_32_10kCoins,
    sku_50_boss02,
    sku_51_boss03
}
