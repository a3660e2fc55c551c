// Stand-in for UnityEngine's PhysicMaterial: an asset the game keeps references to; the stand-in's physics has
// no friction or bounce, so it holds nothing.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
