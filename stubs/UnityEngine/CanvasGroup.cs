// Stand-in for UnityEngine's CanvasGroup: keeps the alpha of a UI group.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
