/*
 * Ties a cave island's animation to a torch-lighting quest and restores the quest's results.
 * Initialize finds the quest's behaviour and, if the reward character is already unlocked, removes
 * the quest's selected character object from the level. Each frame the character transition is
 * handed to the base class, and the animator's progress parameter is updated. When the quest is
 * completed and not in progress, a torch is put back on every torch cell with no fire object, and
 * progress is pinned at 1. Otherwise the behaviour's progress is used, or 0 if there is no
 * behaviour.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Torch;
using UnityEngine;

public class CaveQuestIslandController : QuestIslandController
{
    public Animator Animator;
    [AnimatorParameter(null)]
    public int Anim_questProgress;
    public LightTorchesQuest ProgressQuest;
    public CharacterAsset CharacterToUnlock;


    CharacterObject _actualAutonimo;
    LightTorchesQuestBehaviour _progressQuestBehaviour;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);

        // The as cast yields null for a behaviour of another type, and Update allows for that.
        _progressQuestBehaviour = GetQuestBehaviour(ProgressQuest.QuestId) as LightTorchesQuestBehaviour;

        if(CharacterToUnlock.IsUnlocked)
            Level.Controller.TryRemoveObjectFromGridAndLevel(ProgressQuest.SelectedAutonimo.InstanceId, true, false);
    }

    void Update()
    {
        UpdateCharacterTransition(CharacterToUnlock, ProgressQuest, AutonimoGetter);

        if (ProgressQuest.HasBeenCompleted)
        {
            if (_progressQuestBehaviour?.State != QuestStates.InProgress)
            {
                if(_progressQuestBehaviour != null)
                {
                    foreach(var torch in _progressQuestBehaviour.ActualTorches)
                    {
                        var fire = Grid.GetObjectAt<FireObject>(torch.Cell);
                        if (fire == null)
                            Level.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Torch, 0), torch.Transform, false);
                    }
                }
                Animator.TrySetFloat(Anim_questProgress, 1f);
                return;
            }
        }

        Animator.TrySetFloat(Anim_questProgress, _progressQuestBehaviour != null ? _progressQuestBehaviour.Progress : 0f);
    }

    /// <summary>
    /// Gives the base class the quest's character, or null for other behaviour types.
    /// </summary>
    static CharacterObject AutonimoGetter(QuestBehaviour it)
        => it is LightTorchesQuestBehaviour q ? q.ActualAutonimo : null;
}
