/*
 * Plays a story cinematic once. Each frame, a component whose StoryState matches the saved current
 * state and whose id is not yet saved as watched becomes the shared current cinematic, activates
 * its timeline and disables the UI. When the timeline notifies a deactivate or go-to-credits
 * action, the id is saved as watched, the timeline is hidden and the UI state is reset, so Update
 * stops reactivating it.
 */
using BrivoRo.Animo;
using UnityEngine;
using UnityEngine.Playables;

public class Cinematic : MonoBehaviour
{
    public string CinematicId;
    [Header("Conditions")] 
    public StoryState StoryState;

    [SerializeField] AnimoTimelineReceiver Timeline;
    /// <summary>
    /// Shared by all instances; when several are active, whichever ran Update last holds it.
    /// </summary>
    static Cinematic _CurrentCinematic;
    
    /// <summary>
    /// False when no cinematic is current or its timeline object has been deactivated.
    /// </summary>
    public static bool IsInCinematic => _CurrentCinematic != null && _CurrentCinematic.Timeline.isActiveAndEnabled;
    
    public bool HasBeenWatched => CommonSaveData.HasCinematicBeenWatched(CinematicId);

    void Awake()
    {
        Timeline.TimelineNotified += OnTimelineNotified;
    }
    void OnTimelineNotified(Playable origin, AnimoMarker notification, object context)
    {
        if (notification.Action == AnimoTimelineActions.DeactivateTimeline)
        {
            CommonSaveData.SetCinematicWatched(CinematicId, true);
            Timeline.gameObject.SetActive(false);
            UIState.Instance.ResetState();
        } 
        else if (notification.Action == AnimoTimelineActions.GoToCredits)
        {
            CommonSaveData.SetCinematicWatched(CinematicId, true);
            Timeline.gameObject.SetActive(false);
            UIState.Instance.ResetState();
            LevelEditor.GoToCredits();
        }
    }

    void Update()
    {
        var isActive = CommonSaveData.GetCurrentStoryState() == StoryState && !HasBeenWatched;
        
        if (isActive && _CurrentCinematic != this)
        {
            _CurrentCinematic = this;
        }
        if (!isActive && _CurrentCinematic == this)
        {
            _CurrentCinematic = null;
        }

        if (isActive)
        {
            Timeline.gameObject.SetActive(true);
            UIState.Instance.DisableAll();
        }
    }
}
