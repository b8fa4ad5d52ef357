// Stand-in for the FMOD for Unity package (FMOD, FMOD.Studio, FMODUnity): plays nothing; emitters and buses only keep their state, and
// its one bank lists from the start the buses of the game's audio project that the game names (Ambiance, Music and SFX).
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
    }

    public struct GUID
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;
    }
}

namespace FMOD.Studio
{
    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct EventDescription
    {
        internal GUID Id;

        public RESULT getID(out GUID id)
        {
            id = Id;
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        /// <summary>
        /// Ignores the id and value and returns OK; in FMOD this call sets the parameter on the
        /// instance.
        /// </summary>
        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false) => RESULT.OK;
    }

    /// <summary>A bus remembers its volume by path.</summary>
    public struct Bus
    {
        internal static readonly Dictionary<string, float> Volumes = new Dictionary<string, float>();
        internal string Path;

        public RESULT getPath(out string path)
        {
            path = Path;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = Path != null && Volumes.TryGetValue(Path, out var v) ? v : 1f;
            return RESULT.OK;
        }

        /// <summary>
        /// Returns OK without muting anything; FMOD's setMute silences the bus.
        /// </summary>
        public RESULT setMute(bool mute) => RESULT.OK;

        public RESULT setVolume(float volume)
        {
            if (Path != null)
                Volumes[Path] = volume;
            return RESULT.OK;
        }
    }

    public struct Bank
    {
        public RESULT getBusList(out Bus[] array)
        {
            array = new Bus[System.BusPaths.Length];
            var i = 0;
            foreach (var path in System.BusPaths)
                array[i++] = new Bus { Path = path };
            return RESULT.OK;
        }
    }

    /// <summary>The studio system has one bank loaded, holding the audio project's buses.</summary>
    public struct System
    {
        internal static readonly string[] BusPaths = { "bus:/Ambiance", "bus:/Music", "bus:/SFX" };

        public RESULT getBus(string path, out Bus bus)
        {
            bus = new Bus { Path = path };
            return RESULT.OK;
        }

        public RESULT getBankList(out Bank[] array)
        {
            array = new[] { new Bank() };
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD;
    using FMOD.Studio;

    [global::System.Serializable]
    public struct EventReference
    {
        public GUID Guid;
    }

    [global::System.Serializable]
    public class ParamRef
    {
        public float Value;
        public PARAMETER_ID ID;
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        bool playing;

        public EventReference EventReference;

        public ParamRef[] Params = new ParamRef[0];

        public EventInstance EventInstance => default;

        public EventDescription EventDescription { get; private set; }

        public void Lookup() => EventDescription = new EventDescription { Id = EventReference.Guid };

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public bool IsPlaying() => playing;

        /// <summary>
        /// Empty in this stub; FMOD's emitter sets the parameter on its event instance.
        /// </summary>
        public void SetParameter(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
        }
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => default;

        public static bool IsMuted { get; private set; }

        public static void MuteAllEvents(bool muted) => IsMuted = muted;

        public static Bus GetBus(string path)
        {
            StudioSystem.getBus(path, out var bus);
            return bus;
        }

        /// <summary>
        /// Plays nothing, unlike FMOD, which plays the event once at the given position.
        /// </summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
        }
    }
}
