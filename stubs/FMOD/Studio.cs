// Stand-in for FMOD.Studio (EventInstance, EventDescription, ParameterInstance, Bus): they keep what is set on them; nothing plays.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING = 0, SUSTAINING = 1, STOPPED = 2, STARTING = 3, STOPPING = 4 }

    public enum STOP_MODE { ALLOWFADEOUT = 0, IMMEDIATE = 1 }

    /// <summary>One event path. Shared by every instance of that path.</summary>
    public partial class EventDescription
    {
        readonly string path;

        internal EventDescription(string path) { this.path = path; }

        public RESULT getPath(out string path)
        {
            path = this.path;
            return RESULT.OK;
        }
    }

    /// <summary>A named parameter of one event instance; holds its value (0 until set).</summary>
    public partial class ParameterInstance
    {
        float value;

        public RESULT setValue(float value)
        {
            this.value = value;
            return RESULT.OK;
        }

        public RESULT getValue(out float value)
        {
            value = this.value;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// A playing (or not) event. start → PLAYING, stop → STOPPED (fades take no time here); release frees it once it is
    /// stopped, after which every call answers ERR_INVALID_HANDLE and the state reads STOPPED.
    /// </summary>
    public partial class EventInstance
    {
        readonly EventDescription description;
        readonly Dictionary<string, ParameterInstance> parameters = new Dictionary<string, ParameterInstance>();
        PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        bool released, freed;
        ATTRIBUTES_3D attributes;
        int timelinePosition;

        internal EventInstance(EventDescription description) { this.description = description; }

        public RESULT start()
        {
            if (freed) return RESULT.ERR_INVALID_HANDLE;
            state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (freed) return RESULT.ERR_INVALID_HANDLE;
            state = PLAYBACK_STATE.STOPPED;
            timelinePosition = 0;
            if (released) freed = true;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (freed) return RESULT.ERR_INVALID_HANDLE;
            released = true;
            if (state == PLAYBACK_STATE.STOPPED) freed = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = freed ? PLAYBACK_STATE.STOPPED : this.state;
            return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>The instance's parameter of that name (the same object each time; made on first ask).</summary>
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            if (freed) { instance = null; return RESULT.ERR_INVALID_HANDLE; }
            if (!parameters.TryGetValue(name, out instance))
            {
                instance = new ParameterInstance();
                parameters[name] = instance;
            }
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (freed) return RESULT.ERR_INVALID_HANDLE;
            this.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = freed ? null : this.description;
            return freed ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            if (freed) return RESULT.ERR_INVALID_HANDLE;
            timelinePosition = position;
            return RESULT.OK;
        }
    }

    /// <summary>A mixer bus; holds its volume (1 at start).</summary>
    public partial class Bus
    {
        float volume = 1f;

        public RESULT setVolume(float volume)
        {
            this.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = this.volume;
            return RESULT.OK;
        }
    }
}
