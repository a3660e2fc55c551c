// Stand-in for UnityEngine's CanvasGroup: keeps alpha and the interaction switches of a UI group.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
