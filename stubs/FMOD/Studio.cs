// Stand-in for FMOD.Studio (1.x API as the game calls it): event instances and their parameters.
// Nothing is played; an instance keeps its path, position, parameter values and playback state,
// and each start is written to FMODUnity.RuntimeManager.played.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    /// <summary>
    /// Lacks FMOD's STARTING and STOPPING states, so an instance goes straight between PLAYING and
    /// STOPPED.
    /// </summary>
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
    }

    // What one created instance holds (stand-in only).
    public class EventState
    {
        public string path;
        public Transform attachedTo;
        public Vector3 position;
        public Dictionary<string, float> parameters = new Dictionary<string, float>();
        public PLAYBACK_STATE playbackState = PLAYBACK_STATE.STOPPED;
        public bool released;

        public Vector3 CurrentPosition()
        {
            if (attachedTo != null)
                position = attachedTo.position;
            return position;
        }
    }

    public struct EventInstance
    {
        // Stand-in only: the state behind this handle (null for a handle never created).
        public EventState state;

        internal EventInstance(EventState state)
        {
            this.state = state;
        }

        bool valid => state != null && !(state.released && state.playbackState == PLAYBACK_STATE.STOPPED);

        public RESULT start()
        {
            if (!valid)
                return RESULT.ERR_INVALID_HANDLE;
            state.playbackState = PLAYBACK_STATE.PLAYING;
            FMODUnity.RuntimeManager.played.Add(new FMODUnity.PlayedEvent(state.path, state.CurrentPosition(), state.parameters, this));
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored: the instance stops at once, whereas FMOD with ALLOWFADEOUT lets it
        /// fade out first.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!valid)
                return RESULT.ERR_INVALID_HANDLE;
            state.playbackState = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!valid)
                return RESULT.ERR_INVALID_HANDLE;
            state.released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            if (!valid)
            {
                playbackState = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            playbackState = state.playbackState;
            return RESULT.OK;
        }

        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            if (!valid)
            {
                instance = default;
                return RESULT.ERR_INVALID_HANDLE;
            }
            // Any name gives a parameter here, unlike FMOD, which fails for a parameter the event
            // does not have.
            instance = new ParameterInstance(state, name);
            return RESULT.OK;
        }
    }

    public struct ParameterInstance
    {
        readonly EventState owner;
        readonly string name;

        internal ParameterInstance(EventState owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        public RESULT setValue(float value)
        {
            if (owner == null)
                return RESULT.ERR_INVALID_HANDLE;
            owner.parameters[name] = value;
            return RESULT.OK;
        }
    }
}
