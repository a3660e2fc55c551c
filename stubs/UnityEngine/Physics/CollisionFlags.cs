// Stand-in for UnityEngine's CollisionFlags: where a CharacterController.Move touched something.
namespace UnityEngine
{
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }
}
