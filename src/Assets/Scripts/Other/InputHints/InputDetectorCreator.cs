/*
 * Spawns the InputDetector prefab unless a detector has already run Awake, so scenes share one
 * persistent detector.
 */
using UnityEngine;

public class InputDetectorCreator : MonoBehaviour
{
    [SerializeField] private GameObject inputDetectorPrefab;

    private void Awake()
    {
        if (InputDetector.initialized)
            return;

        var obj = Instantiate(inputDetectorPrefab);
        obj.name = "InputDetector";
    }
}
