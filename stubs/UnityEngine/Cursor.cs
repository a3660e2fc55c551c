// Stand-in for UnityEngine.Cursor and CursorLockMode: the lock state and visibility are kept.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
