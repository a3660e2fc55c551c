using UnityEngine;

// Called on the surface a character lands on, with the character's transform and IKillable
public interface IReceiveJumpCallback
{
    void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null);
}
