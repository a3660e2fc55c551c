// Stand-in for FMODUnity.RuntimeManager: plays nothing; every one-shot played and every instance started is
// written to `played` (path, position, parameter values, and the instance whose state says playing or stopped).
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        // Stand-in only: one entry per PlayOneShot and per EventInstance.start(), oldest first.
        public static readonly List<PlayedEvent> played = new List<PlayedEvent>();

        static RuntimeManager()
        {
            Host.onReset += ClearPlayed;
        }

        public static EventInstance CreateInstance(string path)
        {
            return new EventInstance(new EventState { path = path });
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            played.Add(new PlayedEvent(path, position, null, default));
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            if (instance.state != null)
                instance.state.attachedTo = transform;
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            AttachInstanceToGameObject(instance, transform);
        }

        // Stand-in only: whether an event of this path was played or started since the last ClearPlayed().
        public static bool WasPlayed(string path)
        {
            return played.Exists(e => e.path == path);
        }

        // Stand-in only: forgets what was played (Host.Reset does too).
        public static void ClearPlayed()
        {
            played.Clear();
        }
    }

    // Stand-in only: one entry of RuntimeManager.played.
    public class PlayedEvent
    {
        public readonly string path;
        public readonly Vector3 position;
        // Parameter values at the moment it was started (empty for one-shots).
        public readonly Dictionary<string, float> parameters;
        // The instance that was started; default (no state) for a one-shot.
        public readonly EventInstance instance;

        public PlayedEvent(string path, Vector3 position, Dictionary<string, float> parameters, EventInstance instance)
        {
            this.path = path;
            this.position = position;
            this.parameters = parameters == null ? new Dictionary<string, float>() : new Dictionary<string, float>(parameters);
            this.instance = instance;
        }

        public bool oneShot => instance.state == null;

        // The instance's playback state now; a one-shot has no length here and reads STOPPED.
        public PLAYBACK_STATE state => oneShot ? PLAYBACK_STATE.STOPPED : instance.state.playbackState;

        public override string ToString()
        {
            string p = "";
            foreach (var kv in parameters)
                p += " " + kv.Key + "=" + kv.Value;
            return (oneShot ? "one-shot " : "instance ") + path + " at " + position + p + (oneShot ? "" : " (" + state + ")");
        }
    }
}
