/*
 * Timeline marker that carries an FMOD event reference and uses its asset name as its id.
 */
using BrivoRo;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Serialization;
using FMODUnity;

public class AudioOneShotMarker : Marker, INotification
{
    public EventReference Event;

    public PropertyName id => name;
}
