/*
 * Drives the portrait's hint indicator and reacts when the hint is clicked. Each frame
 * GetHintState is pushed into the animator as an integer. OnHintClick then starts either the
 * pending main-island dialogue or one of the current hint dialogues, and points the info panel at
 * the matching island. Once a click sets HasTriggeredHint, GetHintState reports Off until
 * something else clears the flag.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class ImogenPortrait : AnimoUIElement
{
    public Animator Animator;
    [AnimatorParameter] public int Anim_PortraitState;
    [AnimatorParameter] public int Anim_HintState;
    [AnimatorParameter] public int Anim_HintIsHovered;

    public ImogenPhotobooth Photobooth;
    public HintBubble HintBubble;

    private bool _wasShowing;
    public bool HasTriggeredHint;

    /// <summary>
    /// Any of the Off conditions wins first: no open panel, a running dialogue, an inactive
    /// photobooth, or a hint already used. A pending main-island dialogue then takes priority over
    /// ordinary hints.
    /// </summary>
    public HintDialogueStates GetHintState()
    {
        if (AnimoUI.CurrentPanel == Panels.None)
            return HintDialogueStates.Off;
        if (DialogueManager.Instance.CurrentDialogue)
            return HintDialogueStates.Off;
        if (!Photobooth.gameObject.activeSelf)
            return HintDialogueStates.Off;
        if (HasTriggeredHint)
            return HintDialogueStates.Off;


        StoryState storyState = CommonSaveData.GetCurrentStoryState();
        if (storyState == null)
            return HintDialogueStates.Off;

        if (storyState.GoToMainIslandDialogue)
            return HintDialogueStates.PendingCinematic;

        // Called with null, so only the returned count is used here to decide whether any hint is
        // available.
        if (storyState.GetCurrentHintDialogues(null) > 0)
            return HintDialogueStates.Hint;

        return HintDialogueStates.Off;
    }


    private void Update()
    {
        // The enum value is sent as a plain integer, so the animator states must match the enum's
        // numeric order.
        Animator.TrySetInteger(Anim_HintState, (int)GetHintState());
    }

    public void OnHintClick()
    {
        // Set before the story-state check, so the indicator switches off even when no story state
        // exists.
        HasTriggeredHint = true;

        StoryState storyState = CommonSaveData.GetCurrentStoryState();

        if (storyState == null)
            return;

        if (storyState.GoToMainIslandDialogue)
        {
            // Play land at main as the only option
            DialogueManager.Instance.TriggerDialogue(storyState.GoToMainIslandDialogue, true);
            AnimoUI.InfoPanel.HighlightIsland(PrefabLibrary.Instance.MainIsland);
            return;
        }

        using PooledList<HintDialogues> possibleDialogues = PooledList<HintDialogues>.Acquire(out List<HintDialogues> hints);
        storyState.GetCurrentHintDialogues(hints);

        // A hint is acted on only if Pick yields a value, so an empty list leaves the panel and
        // dialogue untouched.
        HintDialogues? pickedHintDialogues = hints.Pick();
        if (pickedHintDialogues != null)
        {
            AnimoUI.InfoPanel.HighlightIsland(pickedHintDialogues.Value.TargetIsland);
            DialogueManager.Instance.TriggerDialogue(pickedHintDialogues.Value.Dialogue, true);
        }
    }
}
