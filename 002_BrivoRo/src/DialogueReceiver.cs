/*
 * Pauses a PlayableDirector's timeline at dialogue markers and resumes it once that dialogue has
 * played. OnNotify pauses, triggers the marker's dialogue and remembers it. Update polls
 * DialogueManager each frame and plays the director again once the dialogue is neither current nor
 * queued. Resting-state markers copy their emotion, position and tablet state onto the active
 * Imogen.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class DialogueReceiver : MonoBehaviour, INotificationReceiver
{
    [ReadOnly]
    public Dialogue CurrentWaitingDialogue;

    public PlayableDirector Director;

    /// <summary>
    /// Null outside play mode, so markers reached during editor preview do not pause or trigger
    /// anything.
    /// </summary>
    DialogueManager DialogueManager
    {
        get
        {
            if (Application.isPlaying)
            {
                return DialogueManager.Instance;
            }

            return null;
        }
    }

    void OnValidate()
    {
        Director = GetComponent<PlayableDirector>();
    }

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification is DialogueMarker marker)
        {
            if (!DialogueManager)
            {
                return;
            }

            Director.Pause();
            DialogueManager.TriggerDialogue(marker.Dialogue);
            CurrentWaitingDialogue = marker.Dialogue;
            return;
        }

        if (notification is ImogenRestingStateMarker restingStateMarker)
        {
            Imogen imogen = DialogueManager.Imogen;
            if (imogen != null)
            {
                imogen.RestingEmotion = restingStateMarker.Emotion;
                imogen.RestingPosition = restingStateMarker.Position;
                imogen.RestingTabletState = restingStateMarker.TabletState;
            }
        }
    }

    void Update()
    {
        if (!CurrentWaitingDialogue)
        {
            return;
        }

        if (!DialogueManager)
        {
            throw new System.Exception("Have dialogue without DialogueManager");
        }

        // While the dialogue is current or queued, the timeline stays paused; after that the wait
        // is cleared before Play.
        if (DialogueManager.IsDialogueEnqueued(CurrentWaitingDialogue))
        {
            return;
        }

        CurrentWaitingDialogue = null;
        Director.Play();
    }
}
