/*
 * Timeline notification marker carrying a play-or-pause flag under a fixed id.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class OverworldPlayPauseControlMarker : Marker, INotification
{
    public bool IsPlay;
    public new PropertyName id => "OverworldPlayPauseControlMarker";
}
