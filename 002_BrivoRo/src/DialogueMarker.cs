/*
 * A Timeline marker that carries a Dialogue; its notification id is the dialogue's name, or empty
 * without one.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class DialogueMarker : Marker, INotification
{
    public Dialogue Dialogue;
    public PropertyName id => Dialogue ? Dialogue.DialogueId : string.Empty;
}
