using UnityEngine;

// Called on the surface a character leaves, with the character's transform
public interface ILeaveGroundCallback
{
    void OnLeaveGround(Transform j_transform = null);
}
