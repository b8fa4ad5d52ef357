/*
 * Routes timeline notifications to AudioManager: an override marker replaces any different active
 * override, and a one-shot marker plays its event. The active override is cancelled when the
 * director is missing or inactive (checked every frame) or the component is disabled, unless that
 * marker persists on deactivation.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class TimelineSoundManager : MonoBehaviour, INotificationReceiver
{
    public PlayableDirector TimelineDirector;

    /// <summary>
    /// Fills the director in the editor; Awake repeats it at runtime.
    /// </summary>
    private void OnValidate()
    {
        TimelineDirector = GetComponent<PlayableDirector>();
    }

    private void Awake()
    {
        TimelineDirector = GetComponent<PlayableDirector>();
    }

    public AudioOverrideMarker CurrentOverride { get; set; }

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        // Handle override marker
        if(notification is AudioOverrideMarker audioOverrideMarker) 
        {
            // A marker that fires again while active is not cancelled first, but SetOverride is
            // still called with it.
            if(CurrentOverride != null && CurrentOverride != audioOverrideMarker)
            {
                AudioManager.CancelOverride(CurrentOverride);
            }

            AudioManager.SetOverride(audioOverrideMarker);
            CurrentOverride = audioOverrideMarker;
            return;
        }

        // Notifications of any other type are ignored.
        if (notification is not AudioOneShotMarker audioOneShotMarker) return;

        AudioManager.PlaySound(audioOneShotMarker.Event, this);
    }

    public void Update() 
    {
        if(CurrentOverride != null && !CurrentOverride.PersistOnDeactivation) 
        {
            if(TimelineDirector == null || !TimelineDirector.isActiveAndEnabled) 
            {
                AudioManager.CancelOverride(CurrentOverride);
                CurrentOverride = null;
            }
        }
    }

    void OnDisable() 
    {
        if(CurrentOverride != null && !CurrentOverride.PersistOnDeactivation) 
        {
            AudioManager.CancelOverride(CurrentOverride);
            CurrentOverride = null;
        }
    }
}
