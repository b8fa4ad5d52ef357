/*
 * Timeline notification marker whose id is the assigned island's save id.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class OverworldIslandLoadMarker : Marker, INotification
{
    public IslandAsset Island;

    public PropertyName id => Island ? Island.SaveId : string.Empty;
}
