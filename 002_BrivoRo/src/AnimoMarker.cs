/*
 * Timeline marker that carries one AnimoTimelineActions value and is delivered as a notification
 * when playback passes it; its id, set in Awake, combines the text "AnimoMarker" with the action's
 * name.
 */
using BrivoRo;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Serialization;
using FMODUnity;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Animo.Data;
using Febucci.UI;
using BrivoRo.Animo;

public class AnimoMarker : Marker, INotification
{
    public AnimoTimelineActions Action;
    public PropertyName id { get; private set; }

    private void Awake()
    {
        id = "AnimoMarker" + Action;
    }
}
