// Stand-in for FMODUnity.StudioEventEmitter: Play creates (once) and starts an instance of `Event` attached to
// this object, Stop stops it; starts are written to RuntimeManager.played.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        [NonSerialized]
        EventInstance instance;

        public void Play()
        {
            if (instance.state == null)
            {
                instance = RuntimeManager.CreateInstance(Event);
                RuntimeManager.AttachInstanceToGameObject(instance, transform);
            }
            instance.start();
        }

        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }
}
