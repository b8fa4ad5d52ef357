/*
 * Animates the Imogen character from dialogue and save state. On enable, unless it is a photo
 * booth, it seeds the resting tablet state, emotion and position from the current story state; it
 * then subscribes to the dialogue manager's phrase events. Each frame, Update writes the current
 * phrase's values into Animator parameters, falling back to the resting ones, along with story,
 * talking and unlock-progress phase. It also turns FollowRoot toward the closest character.
 * Phrases flagged as lasting overwrite the resting values so they persist after the phrase ends,
 * and glitch actions fire triggers.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class Imogen : MonoBehaviour
{


    [HeaderAttribute("Settings")]
    public ImogenTabletStates RestingTabletState;

    public ImogenEmotions RestingEmotion;
    public ImogenPositions RestingPosition;

    public Animator Animator;
    [AnimatorParameter] public int Anim_Emotion;
    [AnimatorParameter] public int Anim_StoryState;
    [AnimatorParameter] public int Anim_TabletState;
    [AnimatorParameter] public int Anim_Position;
    [AnimatorParameter] public int Anim_IsTalking;
    [AnimatorParameter] public int Anim_IsHovered;
    [AnimatorParameter] public int Anim_OverrideAnimation;
    [AnimatorParameter] public int Anim_ImogenPhase;
    [AnimatorParameter] public int Anim_GlitchSmall;
    [AnimatorParameter] public int Anim_GlitchMedium;
    [AnimatorParameter] public int Anim_GlitchLarge;
    [AnimatorParameter] public int Anim_ForceState0;
    
    [Header("Follow Target")]
    [SerializeField] public bool FollowClosestCharacter;

    [ReadOnly, SerializeField]
    private Transform Target;
    public Transform FollowRoot;

    Dialogue CurrentDialogue => DialogueManager.Instance?.CurrentDialogue;
    DialoguePhrase CurrentPhrase => DialogueManager.Instance?.CurrentPhrase;

    /// <summary>
    /// Each Current* property uses the active phrase's value while a phrase exists, else the
    /// resting value set in OnEnable or by a lasting phrase.
    /// </summary>
    public ImogenTabletStates CurrentTabletState => CurrentPhrase?.TabletState ?? RestingTabletState;
    public ImogenEmotions CurrentEmotion => CurrentPhrase?.Emotion ?? RestingEmotion;
    public ImogenPositions CurrentPosition => CurrentPhrase?.Position ?? RestingPosition;
    /// <summary>
    /// Yields 0 when no dialogue is active.
    /// </summary>
    public int CurrentAnimationOverride => CurrentDialogue != null ? CurrentDialogue.OverrideAnimation : 0;
    public bool IsPhotoBooth;
    public bool ForceState0;

    [HelpBox("The number of animo that need to be unlocked in order for the phase to happen", HelpBoxMessageType.None)]
    public List<int> PhaseThresholds = new List<int>();

    public float SlerpAmount = 0.1f;

    /// <summary>
    /// Keeping thresholds ascending makes the phase scan in Update end on the highest threshold
    /// reached.
    /// </summary>
    void OnValidate()
    {
        PhaseThresholds.Sort();
    }
    
    void OnEnable()
    {
        if (!IsPhotoBooth)
        {
            var storyState = CommonSaveData.GetCurrentStoryState();
            
            // A Unity object converts to bool as a live-object check, so a missing story state
            // resets all three resting values to the enum value 0.
            RestingTabletState = (ImogenTabletStates) (storyState ? (int)storyState.StartingTabletState : 0);
            RestingEmotion = (ImogenEmotions) (storyState ? (int) storyState.StartingEmotion : 0);
            RestingPosition = (ImogenPositions) (storyState ? (int) storyState.StartingPosition : 0);
            
            var animator = storyState ? storyState.ImogenAnimator : null;
            // The animator controller is only replaced when the story state supplies one.
            if (animator)
            {
                Animator.runtimeAnimatorController = animator;
            }
        }
        
        // Without a dialogue manager this Imogen is not registered and receives no phrase events.
        if (!DialogueManager.Instance) return;
        
        DialogueManager.Instance.Imogens.Add(this);
        DialogueManager.Instance.DialoguePhraseStarted += OnPhraseStarted;
            
        // Replays a phrase already in progress, so an Imogen enabled mid-dialogue still picks up
        // its lasting values and glitch action.
        if (DialogueManager.Instance.CurrentPhrase != null)
            OnPhraseStarted(DialogueManager.Instance.CurrentDialogue, DialogueManager.Instance.CurrentPhrase);
    }

    void OnDisable()
    {
        if (!DialogueManager.Instance) return;

        // Undoes the registration and subscription made in OnEnable so a disabled instance stops
        // receiving phrases.
        DialogueManager.Instance.Imogens.Remove(this);
        DialogueManager.Instance.DialoguePhraseStarted -= OnPhraseStarted;
    }

    private DialogueManager DialogueManager => DialogueManager.Instance;

    void Update()
    {
        var tabletState = CurrentTabletState;

        // While the Info panel is open, the Backs tablet state is shown as Reading instead.
        if (AnimoUI.Instance && AnimoUI.Instance.CurrentPanel == Panels.Info &&
            tabletState == ImogenTabletStates.Backs)
        {
            tabletState = ImogenTabletStates.Reading;
        }

        Animator.TrySetBool(Anim_ForceState0, ForceState0);

        Animator.TrySetInteger(Anim_Emotion, (int) CurrentEmotion);
        Animator.TrySetInteger(Anim_TabletState, (int) tabletState);
        Animator.TrySetInteger(Anim_Position, (int) CurrentPosition);
        Animator.TrySetInteger(Anim_OverrideAnimation, CurrentAnimationOverride);
        Animator.TrySetInteger(Anim_StoryState, CommonSaveData.GetCurrentStoryState()?.AnimationId ?? 0);
        Animator.TrySetBool(Anim_IsTalking, DialogueManager && DialogueManager.IsTalking);
        
        var unlockedCount = CommonSaveData.UnlockedCharacterCount;
        
        // Example: thresholds [1, 5, 10] with 6 unlocked give phase 1; with 0 unlocked the phase
        // stays -1.
        var phase = -1;
        for (var i = 0; i < PhaseThresholds.Count; i++)
            if (PhaseThresholds[i] <= unlockedCount)
                phase = i;
        Animator.TrySetInteger(Anim_ImogenPhase, phase);

        // This is the heading used when following is off or no target is found.
        var forward = Vector3.forward;
        
        if (FollowClosestCharacter)
        {
            // A found target is kept; GetTarget runs again only once the reference is null or
            // destroyed.
            if (!Target)
                GetTarget();

            if (Target)
                forward = (Target.position - transform.position).normalized;
        }
        
        // Slerp moves SlerpAmount of the remaining way each frame, so the turn eases in rather
        // than snapping, and its speed depends on frame rate.
        if (FollowRoot)
            FollowRoot.forward = Vector3.Slerp(FollowRoot.forward, forward,
                SlerpAmount);
    }

    void OnPhraseStarted(Dialogue dialogue, DialoguePhrase phrase)
    {
        // Lasting flags copy the phrase's values into the resting fields, which the Current*
        // properties fall back to once no phrase is active.
        if (phrase.IsLastingEmotion)
            RestingEmotion = phrase.Emotion;
        if (phrase.IsLastingPosition)
            RestingPosition = phrase.Position;
        if (phrase.IsLastingTabletState)
            RestingTabletState = phrase.TabletState;

        switch (phrase.Action)
        {
            case PhraseActions.Glitch_Small:
                Animator.TrySetTrigger(Anim_GlitchSmall);
                break;
            case PhraseActions.Glitch_Medium:
                Animator.TrySetTrigger(Anim_GlitchMedium);
                break;
            case PhraseActions.Glitch_Large:
                Animator.TrySetTrigger(Anim_GlitchLarge);
                break;
        }
    }
    
    void GetTarget()
    {
        // Picks the character transform nearest this object by squared distance; the first
        // character seeds the search when there is no target, and on a tie the earlier one stays.
        var level = LevelManager.Instance.Level;

        if (!level)
        {
            // Without a level there are no characters to follow, so the target is cleared.
            Target = null;
            return;
        }

        var position = transform.position;

        var characters = level.Controller.Characters;
        
        foreach (var it in characters)
        {
            if (!Target)
            {
                Target = it.transform;
                continue;
            }

            var sqrMagnitude = (Target.transform.position - position).sqrMagnitude;
            var newSqrMagnitude = (it.transform.position - position).sqrMagnitude;
            
            if (newSqrMagnitude < sqrMagnitude)
            {
                Target = it.transform;
            }
        }
    }
}

public class ImogenRestingStateMarker : Marker, INotification
{
    /// <summary>
    /// Every instance reports the same "StateMarker" id through INotification.
    /// </summary>
    public PropertyName id { get; } = new PropertyName("StateMarker");

    public ImogenEmotions Emotion;
    public ImogenTabletStates TabletState;
    public ImogenPositions Position;
}
