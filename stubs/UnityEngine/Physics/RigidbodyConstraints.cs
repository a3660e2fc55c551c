// Stand-in for UnityEngine's RigidbodyConstraints: world axes along/around which a Rigidbody doesn't move.
namespace UnityEngine
{
    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePosition = 14
    }
}
