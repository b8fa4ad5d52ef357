/*
 * Drives a hovering quest-marker bubble. Each LateUpdate reads the bound quest's result, state and
 * progress into animator parameters and moves the bubble onto the character at its marker index,
 * or onto the marker itself if there is none. When the quest first stops being in progress, a
 * terminal-animation flag freezes the tracked object. The flag clears when the
 * OnCompleteAnimationComplete animation event fires or when the quest is back in progress. In
 * several cases the bubble is hidden by setting the state parameter to 0 and collapsing it.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Hovering bubble for Quest Markers
/// </summary>
public class QuestBubble : Bubble
{
    public QuestBehaviour QuestBehaviour;
    public int MarkerIndex;

    public SpriteRenderer QuestSprite;

    /// <summary>
    /// Damping time passed along with progress, so the animator's progress value eases toward the
    /// quest's progress instead of jumping.
    /// </summary>
    [SerializeField]
    float Anim_ProgressDampTime = 0.1f;
    [Header("Animation")]
    [AnimatorParameter]
    public int Anim_Progress;
    [AnimatorParameter]
    public int Anim_States;
    [AnimatorParameter]
    public int Anim_IsAlreadyCompleted;
    [AnimatorParameter]
    public int Anim_IsExpanded;
    [AnimatorParameter]
    public int Anim_IsPlayingCompleteAnimation;
    [AnimatorParameter]
    public int Anim_QuestResult;
    [AnimatorParameter]
    public int Anim_QuestNumber;
    [AnimatorParameter]
    public int Anim_IsKeyQuest;
    [AnimatorParameter]
    [FormerlySerializedAs("Anim_NeedsIslandReset")]
    public int Anim_OnNeedsIslandReset;
    
    GridObjectBehaviour _trackedObject;
    /// <summary>
    /// Whether the quest result was terminal on the previous LateUpdate; used to detect the frame
    /// when it terminates.
    /// </summary>
    bool _wasQuestTerminated;
    [ReadOnly, SerializeField]
    bool IsPlayingTerminalAnimation;
    /// <summary>
    /// The last NeedsIslandResetFrame value a trigger was fired for, so each new value fires the
    /// trigger only once.
    /// </summary>
    int _lastNeedResetFrame;

    public void LateUpdate()
    {
        // Outside the overworld, with no quest, or with a locked quest asset, the bubble is hidden
        // and collapsed.
        if (!LevelManager.IsInOverworld() || QuestBehaviour == null || !QuestBehaviour.QuestAsset.IsUnlocked)
        {
            Animator.TrySetInteger(Anim_States, 0);
            Animator.TrySetBool(Anim_IsExpanded, false);
            return;
        }

        if (QuestBehaviour.Result == QuestResults.InProgress)
        {
            IsPlayingTerminalAnimation = false;
        }

        // The terminal animation starts only on the LateUpdate where the result first becomes
        // terminal, not on every later frame.
        if (!_wasQuestTerminated && QuestBehaviour.Result != QuestResults.InProgress)
        {
            IsPlayingTerminalAnimation = true;
        }
        _wasQuestTerminated = QuestBehaviour.Result != QuestResults.InProgress;

        // While the terminal animation plays, the bubble stays on the last tracked object even if
        // characters move.
        if (!IsPlayingTerminalAnimation)
        {
            _trackedObject = QuestBehaviour.GetCharacterAtMarkerIndex(MarkerIndex);
            if (_trackedObject == null)
                _trackedObject = QuestBehaviour.GetMarkerBehaviour(MarkerIndex);
        }

        if (QuestBehaviour.NeedsIslandResetFrame != null && _lastNeedResetFrame != QuestBehaviour.NeedsIslandResetFrame)
        {
            // needs reset trigger is consumed while not used (cleared) by other animations
            // so order of execution matter, make sure nothing checks synchronously for island reset in update
            _lastNeedResetFrame = QuestBehaviour.NeedsIslandResetFrame.Value;
            Animator.TrySetTrigger(Anim_OnNeedsIslandReset);
        }

        if (_trackedObject is QuestMarkerBehaviour markerBehaviour && markerBehaviour.Level != null)
        {
            var gridObject = markerBehaviour.Level.Grid.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(markerBehaviour.GridObject.Cell);
            if (markerBehaviour.Level.Controller.GetObjectBehaviour(gridObject, false) is CharacterBehaviour occupyingCharBehaviour)
            {
                // A marker occupied by a character that is not one of this quest's characters
                // hides the bubble.
                bool quietDismiss = markerBehaviour.QuestBehaviour?.Characters.Contains(occupyingCharBehaviour) != true;
                if (quietDismiss)
                {
                    Animator.TrySetInteger(Anim_States, 0);
                    Animator.TrySetBool(Anim_IsExpanded, false);
                    return;
                }
            }
        }
        
        bool isUnlockingAnimo = LevelEditor.Instance?.IsUnlockingAnimo ?? false;
        if (_trackedObject == null || isUnlockingAnimo)
        {
            Animator.TrySetInteger(Anim_States, 0);
            Animator.TrySetBool(Anim_IsExpanded, false);
            return;
        }

        var questResult = (QuestResultAnimations) QuestBehaviour.Result;
        // A failed quest flagged FailedQuietly gets its own animation result value.
        if (questResult == QuestResultAnimations.Failed && QuestBehaviour.FailedQuietly)
            questResult = QuestResultAnimations.FailedQuietly;
        
        Animator.TrySetInteger(Anim_QuestResult, (int) questResult);
        Animator.TrySetBool(Anim_IsAlreadyCompleted, QuestBehaviour.QuestAsset.HasBeenCompleted);
        Animator.TrySetInteger(Anim_QuestNumber, QuestBehaviour.Options.QuestNumber);
        Animator.TrySetFloat(Anim_Progress, QuestBehaviour.Progress, Anim_ProgressDampTime);
        var questState = QuestBehaviour.State;
        Animator.TrySetInteger(Anim_States, (int) questState);

        var dragged = LevelEditor.Instance?.Dragger.DraggedObjectBehaviour;
        bool isCharacterDragged = dragged is CharacterBehaviour c && c.IsEligibleForQuest;
        // The bubble expands while an eligible character is dragged, while it is hovered, or while
        // the quest is in progress, but never when the quest is locked.
        bool expand = isCharacterDragged || IsHovered || questState == QuestStates.InProgress;

        Animator.TrySetBool(Anim_IsExpanded, questState != QuestStates.Locked && expand);
        var thisTransform = transform;
        // BubblePivotAnchor is used when set; otherwise the bubble follows the tracked object's
        // own transform.
        var targetTransform = _trackedObject.BubblePivotAnchor
            ? _trackedObject.BubblePivotAnchor.transform
            : _trackedObject.transform;
        thisTransform.position = targetTransform.position;
        thisTransform.rotation = targetTransform.rotation;
        Animator.TrySetBool(Anim_IsPlayingCompleteAnimation, IsPlayingTerminalAnimation);
        Animator.TrySetBool(Anim_IsKeyQuest, QuestBehaviour.Options.IsKeyQuest);
    }

    protected override bool OnClick()
    {
        var controller = AnimoUI.Instance;
        // With no UI controller, the click is reported as unhandled.
        if (!controller)
            return false;

        controller.OnQuestBubbleClick(this);
        return true;
    }

    public void SetTarget(QuestBehaviour quest, int markerIndex)
    {
        QuestBehaviour = quest;
        MarkerIndex = markerIndex;
        // A null quest clears the icon.
        QuestSprite.sprite = quest != null ? quest.Options.QuestIcon : null;
    }

    // anim event
    public void OnCompleteAnimationComplete()
    {
        // Called from an animation event at the end of the terminal animation, which lets
        // LateUpdate resume tracking.
        IsPlayingTerminalAnimation = false;
    }
}
