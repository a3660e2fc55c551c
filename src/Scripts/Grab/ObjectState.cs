using UnityEngine;

// Snapshot of a transform for checkpoint restore (Utils.SaveObjectState / Utils.Load)
[System.Serializable]
public struct ObjectState
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;
}
