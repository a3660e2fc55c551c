// Stand-in for FMOD's low-level namespace: the result code the Studio calls return.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
    }
}
