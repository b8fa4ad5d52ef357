/*
 * Shows and handles a bubble over a character: it is active while the character sleeps or is an
 * unlockable husk outside husk unlock mode, and hidden while picked up. Clicking either starts
 * unlocking or wakes the character.
 */
using BrivoRo.Animo.Tools;
using UnityEngine;

public class WakeUpBubble : Bubble
{
    [AnimatorParameter(null)]
    public int Anim_IsActive;
    [AnimatorParameter(null)]
    public int Anim_IsInHusk;

    public CharacterBehaviour CharacterBehaviour;

    private void Awake() {
        // Falls back to a CharacterBehaviour on this object or a parent when none is assigned in
        // the inspector.
        if (!CharacterBehaviour) {
            CharacterBehaviour = GetComponentInParent<CharacterBehaviour>();
        }
    }

    public override void Update() {
        base.Update();

        bool isUnlockableHusk;

        // A character that already has an unlock id in the level editor never counts as an
        // unlockable husk.
        if (!LevelEditor.GetUnlockId(CharacterBehaviour).HasValue) {
            isUnlockableHusk = CharacterBehaviour is { IsInHuskMode: true, CanBeUnlocked: true };
        } else {
            isUnlockableHusk = false;
        }

        bool isUnlockMode = LevelEditor.Instance?.HuskUnlockMode.IsShowing ?? false;

        bool isActive
            = (CharacterBehaviour.IsAsleep || isUnlockableHusk && !isUnlockMode) && !CharacterBehaviour.IsPickedUp;

        Animator.TrySetBool(Anim_IsActive, isActive);
        Animator.TrySetBool(Anim_IsInHusk, isUnlockableHusk);
    }

    protected override bool OnClick() {
        // Unlocking takes priority over waking, and both paths return true.
        if (CharacterBehaviour is { IsInHuskMode: true, CanBeUnlocked: true }) {
            LevelEditor.Instance?.StartUnlockingSequence(CharacterBehaviour.Character.CharacterId);
            return true;
        }

        LevelManager.Instance.WakeUpCharacter(CharacterBehaviour.Character.CharacterId);
        return true;
    }
}
