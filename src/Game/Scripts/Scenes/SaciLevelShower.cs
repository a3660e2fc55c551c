
/*
 * Shows one copy of a prefab for each collected saci of this level, spaced evenly on a horizontal
 * circle around a pivot, then hides the prefab itself.
 */
using System.Collections.Generic;

using UnityEngine;

public class SaciLevelShower : MonoBehaviour
{
    [Header("•Sacis in this Level")]
    [EnumFlag("Saci pkg 1 IDs")]
    public GnomeID saciID;
    [EnumFlag("Saci pkg 2 IDs")]
    public Gnome2ID saci2ID;

    [Header("•Configuration")]
    [SerializeField] GameObject saciPrefab;
    [SerializeField] Transform pivot;
    [SerializeField] float radius = 1;

    List<GameObject> objs = new List<GameObject>();


    // Start is called before the first frame update
    void Start()
    {
        PlaceInCircle();
    }
    
    void PlaceInCircle()
    {
        // Get how many active sacis
        int count = 0;

        // ANDing the level's flags with the saved collected masks keeps only this level's found
        // sacis, and BitCount counts them.
        count += Utils.BitCount((uint)saciID & Singleton<LevelSelectManager>.main.LocalGameData.gnomes);
        count += Utils.BitCount((uint)saci2ID & Singleton<LevelSelectManager>.main.LocalGameData.gnomes2);

        // Calculate angle
        float angle360 = 360.0f / count;

        Vector3 dir = Vector3.zero;

        // For example, 3 found gives 120 degrees between copies; with none found, the loop does
        // not run.
        for (int i = 0; i < count; i++)
        {
            dir = Quaternion.AngleAxis(angle360 * i, Vector3.up) * Vector3.forward;

            GameObject o = Instantiate(saciPrefab, pivot);
            o.transform.position = pivot.position + dir * radius;

            objs.Add(o);
        }

        saciPrefab.SetActive(false);
    }
}
