/*
 * Drives a quest marker's animator from its linked QuestBehaviour and lets characters be placed on
 * it. Each Update reports whether the level editor's dragger holds a character, plus the quest's
 * state and number, using Locked and -1 when no quest is linked. The previous state is written
 * only when the state changes. OnCharacterPlaced adds a character to a linked, unlocked quest and
 * returns that quest with the number AddCharacter gives, otherwise null.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.QuestMarker;
using UnityEngine;

public class QuestMarkerBehaviour : GridObjectBehaviour
{
    [AnimatorParameter]
    public int Anim_IsAnimoPickedUp;
    [AnimatorParameter]
    public int Anim_State;
    [AnimatorParameter]
    public int Anim_PrevState;
    [AnimatorParameter]
    public int Anim_QuestNumber;
    /// <summary>
    /// Previous frame's quest state as an int. It starts at 0, so the first change is reported from
    /// that value.
    /// </summary>
    private int _lastState;

    public QuestBehaviour QuestBehaviour;

    public override Type SimulationType => typeof(QuestMarkerObject);

    protected override void Update()
    {
        base.Update();

        // When there is no LevelEditor instance, the null-conditional chain yields null and the
        // flag is false.
        Animator.TrySetBool(Anim_IsAnimoPickedUp,
            LevelEditor.Instance?.Dragger.DraggedObjectBehaviour is CharacterBehaviour);

        var questState = QuestBehaviour == null ? QuestStates.Locked : QuestBehaviour.State;
        var questNumber = QuestBehaviour == null ? -1 : QuestBehaviour.Options.QuestNumber;

        if (_lastState != (int)questState)
        {
            // Written before _lastState is overwritten, so the animator receives the state being
            // left.
            Animator.TrySetInteger(Anim_PrevState, _lastState);
        }

        _lastState = (int)questState;

        Animator.TrySetInteger(Anim_State, (int)questState);
        Animator.TrySetInteger(Anim_QuestNumber, questNumber);
    }

    public (QuestBehaviour, int)? OnCharacterPlaced(CharacterBehaviour characterBehaviour)
    {
        if (QuestBehaviour == null)
            return null;

        if (QuestBehaviour.State == QuestStates.Locked)
            return null;

        var number = QuestBehaviour.AddCharacter(this, characterBehaviour);
        return (QuestBehaviour, number);
    }
}
