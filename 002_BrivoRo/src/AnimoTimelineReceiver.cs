/*
 * Sits beside a PlayableDirector and receives its timeline notifications. Only AnimoMarker
 * notifications are handled; any other kind is ignored. For each marker, the built-in action runs
 * first through ResolveAction, and then the marker is passed on to TimelineNotified subscribers.
 * Listeners therefore see the outcome of GoToTitle or DeactivateTimeline already applied.
 */
using BrivoRo;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using System;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Animo.Data;

/// <summary>
/// RequireComponent makes sure the GetComponent calls in OnValidate and Awake find a director on
/// this GameObject.
/// </summary>
[RequireComponent(typeof(PlayableDirector))]
public class AnimoTimelineReceiver : MonoBehaviour, INotificationReceiver
{
    public PlayableDirector TimelineDirector;

    public delegate void TimelineNotificationListener(Playable origin, AnimoMarker notification, object context);
    public event TimelineNotificationListener TimelineNotified;



    /// <summary>
    /// Refreshes the reference while editing in the editor, so the serialized field stays filled
    /// before play starts.
    /// </summary>
    private void OnValidate()
    {
        TimelineDirector = GetComponent<PlayableDirector>();
    }

    private void Awake()
    {
        TimelineDirector = GetComponent<PlayableDirector>();
    }

    public void OnNotify(Playable origin, INotification notification, System.Object context)
    {
        if (notification is not AnimoMarker am) return;
        ResolveAction(am);
        
        // The event fires even after DeactivateTimeline has just deactivated this GameObject.
        TimelineNotified?.Invoke(origin, am, context);
    }

    private void ResolveAction(AnimoMarker am)
    {
        // Only GoToTitle and DeactivateTimeline act in this method; every other listed action
        // leaves it with no effect.
        switch (am.Action)
        {
            case AnimoTimelineActions.None:
                break;;
            case AnimoTimelineActions.GoToTitle:
                LevelEditor.GoToTitle();
                break;
            case AnimoTimelineActions.DeactivateTimeline:
                this.gameObject.SetActive(false);
                break;
            case AnimoTimelineActions.Tutorial_WaitForAnimoPlacement:
                break;
            case AnimoTimelineActions.Tutorial_ActivateAnimo:
                break;
            case AnimoTimelineActions.GoToCredits:
                break;
            case AnimoTimelineActions.Tutorial_DisableImogenStateForce:
                break;
        }
    }
}
