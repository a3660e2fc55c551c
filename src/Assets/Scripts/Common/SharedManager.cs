/*
 * Keeps static lists of attractable objects and player transforms for other scripts to share;
 * Awake empties both so no entries remain from a previous scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedManager : MonoBehaviour
{
    public static List<IAttractable> attractables = new List<IAttractable>();
    public static List<Transform> players = new List<Transform>();

    void Awake()
    {
        attractables.Clear();
        players.Clear();
    }
}
