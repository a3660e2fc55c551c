/*
 * Asset that maps object kinds to colors, returning the color of the first entry whose kind flags
 * overlap the requested kind, or white with an error log when none match.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FruitColorSet", menuName = "New Fruit Color Set")]
public class FruitColorSet : ScriptableObject
{
    public List<ColorSet> colorSet;   

    public Color GetFruitColor(ObjectKind kind)
    {
        for (int i = 0; i < colorSet.Count; i++)
        {
            // The test is bitwise, so one entry can cover several kinds, and list order decides
            // which entry wins on overlap.
            if ((colorSet[i].kind & kind) != 0)
            {
                return colorSet[i].color;
            }
        }

        Debug.LogError("FruitsColorSet: Object not Found: " + kind);
        return Color.white;
    }
}
