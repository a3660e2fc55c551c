// Stand-in for Unity's RectTransform: the Transform of a UI element. The stand-in keeps no layout (anchors, size);
// it is a Transform like any other.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
