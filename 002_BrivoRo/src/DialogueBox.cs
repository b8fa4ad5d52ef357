/*
 * Shows the dialogue manager's current phrase with a typewriter effect and drives the box's
 * animator. Each enabled box registers itself in DialogueManager.DialogueBoxes and removes itself
 * when disabled. Update polls the current dialogue and phrase every frame and restarts the text
 * only when the phrase id or dialogue id differs from the last one shown. Both click targets share
 * one handler that either finishes the typewriter or advances the dialogue.
 */
using Febucci.UI;
using FMODUnity;
using System.Collections.Generic;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

public class DialogueBox : AnimoUIElement
{
    public Button DialogueButton;
    public Button Blocker;
    public TextAnimatorPlayer TextPlayer;
    public Animator Animator;

    [Header("Animation")]
    [AnimatorParameter(null)]
    public int Anim_IsHovered;
    [AnimatorParameter(null)]
    public int Anim_OnNext;
    [AnimatorParameter(null)]
    public int Anim_IsTalking;

    public TextAnimator TextAnimator => TextPlayer.textAnimator;
    private DialogueManager DialogueManager => DialogueManager.Instance;

    [ReadOnly]
    public bool IsTalking = true;

    string _lastDialogueId;
    int? _lastPhraseId;

    protected override void Awake()
    {
        base.Awake();
        DialogueButton.onClick.AddListener(OnNextClicked);
        Blocker.onClick.AddListener(OnNextClicked);
    }

    void OnEnable()
    {
        // Forgetting the last ids makes the next Update replay the current phrase after
        // re-enabling, even if that phrase is still current.
        _lastDialogueId = null;
        _lastPhraseId = null;

        DialogueManager.Instance.DialogueBoxes.Add(this);
    }

    public void OnNextClicked()
    {
        // A click on a half-typed phrase only reveals it fully; a click after all letters are
        // shown moves to the next phrase.
        if (TextAnimator.allLettersShown)
        {
            DialogueManager.MoveNext();
        }
        else
        {
            TextPlayer.SkipTypewriter();
        }
    }

    protected void Update()
    {
        var dialogue = DialogueManager.CurrentDialogue;
        var phrase = DialogueManager.CurrentPhrase;

        Blocker.gameObject.SetActive(
            DialogueButton.gameObject.activeInHierarchy
        );

        // Set animator parameters

        IsTalking = !TextAnimator.allLettersShown && (phrase?.IsTalking ?? false);

        Animator.TrySetBool(Anim_IsTalking, IsTalking);
        Animator.TrySetBool(Anim_IsHovered, IsHovered);

        // The talking and hover flags are set before this check, so the animator still updates
        // while no phrase is active.
        if (phrase == null || dialogue == null)
        {
            return;
        }

        if (phrase.Id != _lastPhraseId || dialogue.DialogueId != _lastDialogueId)
        {
            Animator.TrySetTrigger(Anim_OnNext);
            TextPlayer.ShowText(phrase.Text);

            _lastPhraseId = phrase.Id;
            _lastDialogueId = dialogue.DialogueId;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        TextPlayer.ShowText(string.Empty);
        TextPlayer.SkipTypewriter();
        IsTalking = false;

        DialogueManager.Instance.DialogueBoxes.Remove(this);
    }
}
