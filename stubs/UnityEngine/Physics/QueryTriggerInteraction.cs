// Stand-in for UnityEngine's QueryTriggerInteraction: whether physics queries hit trigger colliders
// (UseGlobal: yes, as Unity's default Physics.queriesHitTriggers).
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }
}
