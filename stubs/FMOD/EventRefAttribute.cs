// Stand-in for FMODUnity's [EventRef]: marks a string field that holds an FMOD event path.
using UnityEngine;

namespace FMODUnity
{
    public class EventRefAttribute : PropertyAttribute
    {
    }
}
