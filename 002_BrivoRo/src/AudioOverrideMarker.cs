/*
 * Timeline marker holding FMOD audio override settings. Ambience gets an override mode and a
 * parameter. Music gets a mode, an event and an optional parameter, plus a PersistOnDeactivation
 * flag. Its id is the marker's name.
 */
using BrivoRo;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Serialization;
using FMODUnity;
using BrivoRo.Animo.Data;

public class AudioOverrideMarker : Marker, INotification
{
    [Header("Audio")]
    public TimelineSoundOverrides AmbienceOverride;
    public FmodEventParam AmbianceParameter;

    [Space()]

    public TimelineSoundOverrides MusicOverride;
    public EventReference Music;
    public bool UseMusicParam;
    public FmodEventParam MusicParameter;
    public bool PersistOnDeactivation;

    public PropertyName id => name;
}
