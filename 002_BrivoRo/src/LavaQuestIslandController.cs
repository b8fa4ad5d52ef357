/*
 * Runs a quest island where the crystal quest decides the unlock of one character. Each frame,
 * Update lets the base class move the locked character through its transition. When that returns a
 * husk, Update starts a one-time ending: navigation off, completion animation and dialogue,
 * removal of the other characters, the unlock sequence, a second dialogue, then the world map and
 * a reload of this island. A finally block resets the UI state even if a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class LavaQuestIslandController : QuestIslandController {

    public CollectCrystalsWithObstaclesQuest CrystalQuest;
    public CharacterAsset CharacterToUnlock;
    public GridObjectReference<CharacterObject> AutonimoToDestroy;

    public Dialogue SuccessDialogue1;
    public Dialogue SuccessDialogue2;
    public Dialogue ReEnterDialogue;

    public Animator Animator;
    [AnimatorParameter] public int Anim_LavaState;
    [AnimatorParameter] public int Anim_OnQuestComplete;

    public bool HasStartedEnd;

    private Func<QuestBehaviour, CharacterObject> AutonimoGetter;

    /// <summary>
    /// The getter is created in the constructor because a field initializer cannot refer to
    /// instance members; each call resolves the reference on the current grid.
    /// </summary>
    public LavaQuestIslandController() {
        AutonimoGetter = _ => AutonimoToDestroy.GetObject(Level.Grid);
    }

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours) {
        base.Initialize(controller, questBehaviours);
        // Registers the locked character against the crystal quest, then clears the ending flag
        // and sets the lava animator state to 0.
        InitializedLockedAutonimo(CharacterToUnlock, CrystalQuest, AutonimoGetter);
        
        HasStartedEnd = false;
        Animator.TrySetInteger(Anim_LavaState, 0);
    }

    private void Update() {
        // HasStartedEnd stops Update from starting OnEnd again while the async sequence is still
        // waiting.
        if (HasStartedEnd) return;
        if (CharacterToUnlock.IsUnlocked) return;

        var husk = UpdateCharacterTransition(CharacterToUnlock, CrystalQuest, AutonimoGetter);
        if (husk == null) return;

        OnEnd(husk);
    }

    /// <summary>
    /// Declared async void, so no caller observes it finishing or failing; each await yields one
    /// frame before checking its condition again, so the steps run strictly in order.
    /// </summary>
    private async void OnEnd(CharacterObject husk) {
        var uiState = UIState.Instance;
        try {
            uiState.IsNavigationEnabled = false;

            HasStartedEnd = true;
            Animator.TrySetTrigger(Anim_OnQuestComplete);
            
            DialogueManager.Instance.TriggerDialogue(SuccessDialogue1);
            while (DialogueManager.Instance.CurrentDialogue != null) {
                await new UnityYieldAwaitable(this);
            }

            // Iterates a copy, since characters are removed from the grid inside the loop.
            foreach (var character in Level.Grid.Characters.ToList())
            {
                if (character != husk)
                {
                    Level.Controller.RemoveObjectFromGridAndLevel(character, true, true);
                }
            }

            var levelEditor = LevelEditor.Instance;
            levelEditor.StartUnlockingSequence(CharacterToUnlock.Id);
            while (DialogueManager.Instance.CurrentDialogue != null || AnimoUI.Instance.IsPanelOpen || levelEditor.IsUnlockingAnimo) {
                await new UnityYieldAwaitable(this);
            }
            
            Animator.TrySetInteger(Anim_LavaState, 1);
            DialogueManager.Instance.TriggerDialogue(SuccessDialogue2);
            while (DialogueManager.Instance.CurrentDialogue != null || AnimoUI.Instance.IsPanelOpen || levelEditor.IsUnlockingAnimo) {
                await new UnityYieldAwaitable(this);
            }
            
            LevelManager.Instance.OpenWorldMap();

            // The island is reloaded only once the manager has reached world-map mode.
            while (LevelManager.Instance.Mode != LevelManagerModes.WorldMap) {
                await new UnityYieldAwaitable(this);
            }

            LevelManager.Instance.Overworld.LoadIsland(IslandController.IslandAsset);
        }
        finally {
            uiState.ResetState();
        }
    }
}
