/*
 * Runs one island scene. Initialize sets the intro and discovery flags from save data. On the main
 * island it places the unlocked characters, and on quest islands it builds the quest behaviours
 * and passes them to a QuestIslandController. On quest islands, Update calls UpdateDiscovery every
 * frame. That method tracks locked key items, highlights scene objects carrying them, and
 * sometimes focuses the camera on one with a hint dialogue, until nothing is left to find.
 * BeforeStep and AfterStep forward simulation steps to the quest controller and then to each
 * quest. OnExiting fails the quests and hides the island.
 */
using System;
using System.Collections.Generic;
using Febucci.Attributes;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;
using TMPro;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using Random = UnityEngine.Random;

public class IslandController : MonoBehaviour {

    /// <summary>
    /// True while locked key items remain to be found; Initialize sets it only for islands that
    /// save data has never marked as visited.
    /// </summary>
    public bool IsInDiscoveryPhase = false;
    public List<QuestBehaviour> QuestBehaviours = new();
    public QuestIslandController QuestController;
    public List<GridObjectBehaviour> HighlightedItems = new();
    /// <summary>
    /// Idle seconds since the last hint while discovery runs; it returns to zero when a hint fires
    /// or while a last-unlocked item is set.
    /// </summary>
    public float? DiscoveryTimer = 0f;

    public TextMeshProUGUI IslandNameText;

    public Animator Animator;
    [AnimatorParameter]public int Anim_IsFirstTime;
    [AnimatorParameter]public int Anim_IsInDiscoveryMode;

    public List<QuestAnimationParameter> CompletionAnimationParameters = new();

    public IslandAsset IslandAsset { get; set; }
    /// <summary>
    /// Discovery visuals stay hidden during the intro animation and while the island's own intro
    /// dialogue is open, even though the discovery phase is already active.
    /// </summary>
    public bool ShowDiscoveryGraphics => IsInDiscoveryPhase && !IsDoingIntroAnim &&
        DialogueManager.Instance.CurrentDialogue != IslandAsset.IntroDialogue;

    public bool IsDoingIntroAnim;

    /// <summary>
    /// Static, so it outlives each island controller and records which save ids were entered this
    /// session; HashSet.Add returns true only for the first entry.
    /// </summary>
    public static HashSet<string> VisitedIslandSet = new();


    public Level Level;

    public void Initialize(Level level, IslandAsset islandAsset) {

        gameObject.SetActive(true);

        IslandAsset = islandAsset;

        // In the editor the && short-circuits, so the session set is neither updated nor used and
        // only save data decides whether the intro plays; in a build, the first entry each session
        // plays the intro even for an island already visited.
        var isFirstVisit = !Application.isEditor && VisitedIslandSet.Add(islandAsset.SaveId);
        var hasSeenIslandBefore = CommonSaveData.HasVisitedIsland(islandAsset.SaveId);

        IsDoingIntroAnim = isFirstVisit || !hasSeenIslandBefore;
        Animator.TrySetBool(Anim_IsFirstTime, IsDoingIntroAnim);

        // Discovery starts only for islands never recorded as visited; UpdateDiscovery records the
        // visit when it finishes.
        IsInDiscoveryPhase = !hasSeenIslandBefore;
        DiscoveryTimer = 0;

        Level = level;

        if(IslandNameText) IslandNameText.text = islandAsset.DisplayName;

        // When SpawnMainIslandCharacters reports that it ran out of cells, Initialize returns
        // here; otherwise execution continues to the quest-island check.
        if (IslandAsset == PrefabLibrary.Instance.MainIsland) {
            if (SpawnMainIslandCharacters(level)) {
                return;
            }
        }

        if(islandAsset.IslandType == IslandTypes.QuestIsland) {
            // Uses an assigned or existing QuestIslandController (a subclass such as
            // LavaQuestIslandController also matches) and adds a plain one only when none is
            // found.
            if (QuestController == null) {
                QuestController = GetComponent<QuestIslandController>();
            }
            if (QuestController == null) {
                QuestController = gameObject.AddComponent<QuestIslandController>();
            }
            QuestBehaviours = PopulateQuestBehaviours(islandAsset.QuestAssets);

            QuestController.Initialize(this, QuestBehaviours);
        }
    }

    /// <summary>
    /// Puts each unlocked character that is not yet on the grid onto a random cell, preferring
    /// empty dry cells, then occupied dry cells, then water cells. Characters already present are
    /// only turned toward the grid centre. Returns true when a character could not be placed
    /// because all three pools were empty, otherwise false.
    /// </summary>
    private bool SpawnMainIslandCharacters(Level level) {

        // The discards keep the pooled lists alive until the method exits, and each using
        // declaration then hands its list back to the pool.
        using var _ = PooledList<Vec2Int>.Acquire(out var validSpots);
        using var __ = PooledList<Vec2Int>.Acquire(out var validOccupiedSpots);
        using var ___ = PooledList<Vec2Int>.Acquire(out var underwaterSpots);

        for (int x = 0; x < Level.Grid.Size.X; x++)
        for (int z = 0; z < Level.Grid.Size.Z; z++) {

            var cell = new Vec2Int(x, z);

            // Cells that fail the grid's placement check for this type id are skipped; water cells
            // are sorted out before occupancy is tested.
            if (!level.Grid.CanPlace((TypeIds)1, cell)) {
                continue;
            }

            if(level.Grid.GetGroundMaterialAt(cell) == GroundMaterials.Water) {
                underwaterSpots.Add(cell);
                continue;
            }

            if (level.Grid.GetObjectAt(cell) == null) {
                validSpots.Add(cell);
            } else {
                validOccupiedSpots.Add(cell);
            }

        }

        // Each pool is shuffled once and then taken from the front, with taken cells removed, so
        // every character gets a different random cell.
        validSpots.Shuffle();
        validOccupiedSpots.Shuffle();
        underwaterSpots.Shuffle();

        foreach (var character in PrefabLibrary.Instance.Characters) {

            if (!CommonSaveData.IsCharacterUnlocked(character.Id)) {
                continue;
            }

                var characterObj = level.Grid.GetCharacter(character.Id);

                if (characterObj != null) {

                    // The offset toward the centre is reduced by ToUnitDirection before rotating;
                    // for a character at (2,5) and centre (5,5), the offset is (3,0).
                    var newCell = Level.Grid.CentreCell - characterObj.Cell;
                    newCell = newCell.ToUnitDirection();

                    characterObj.TryRotateImmediate(newCell);

                    continue;
                }

                Vec2Int spot;
                if (validSpots.Count > 0) {
                    spot = validSpots[0];
                    validSpots.RemoveAt(0);
                }
                else if (validOccupiedSpots.Count > 0) {
                    spot = validOccupiedSpots[0];
                    validOccupiedSpots.RemoveAt(0);
                }
                else if (underwaterSpots.Count > 0) {
                    spot = underwaterSpots[0];
                    underwaterSpots.RemoveAt(0);
                }
                else {
                    // Any unlocked characters after this one stay unplaced, and Initialize then
                    // skips quest setup.
                    return true;
                }

                Level.Controller.TryAddCharacterToGridAndLevel(character.Id, spot.ToSurfaceTransform(level.Grid), false);
            }

        return false;
    }

    /// <summary>
    /// Reactivates an island that was already initialized, and throws if the asset or the level
    /// differs from the ones given to Initialize.
    /// </summary>
    public void OnEnter(Level level, IslandAsset islandAsset) {
        gameObject.SetActive(true);

#pragma warning disable CS0252
        if (IslandAsset != islandAsset) {
            throw new Exception("Re-entering different island");
        }

        if (Level != level) {
            throw new Exception("Re-entering different island");
        }
    }

    /// <summary>
    /// Each quest is failed non-quietly before the island is hidden, so leaving abandons quests in
    /// progress.
    /// </summary>
    public void OnExiting() {
        foreach(var quest in QuestBehaviours)
        quest.FailQuest(quietly: false);
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Both singletons are reached through null-conditional calls, so this does nothing for one
    /// that is missing.
    /// </summary>
    public void DisableInteraction() {
        UIState.Instance?.DisableAll();
        LevelEditor.Instance?.SetTool(LevelEditorTools.None);
    }
    /// <summary>
    /// Ends the intro state and starts the entry dialogue: the main island uses the current story
    /// state's dialogue, and any other island plays its intro dialogue if it has not been visited.
    /// Then the select tool is restored, and the UI state is reset on every island except the
    /// tutorial one.
    /// </summary>
    public void EnableInteraction() {
        IsDoingIntroAnim = false;
            
        if (IslandAsset) {
            if (IslandAsset == PrefabLibrary.Instance.MainIsland) {
                var dialogue = CommonSaveData.GetCurrentStoryState()?.EnterMainIslandDialogue;
                if (dialogue) {  
                    DialogueManager.Instance.TriggerDialogue(dialogue);
                }
            } else if (!CommonSaveData.HasVisitedIsland(IslandAsset.SaveId)) {
                if (IslandAsset.IntroDialogue) {
                    DialogueManager.Instance.TriggerDialogue(IslandAsset.IntroDialogue);
                }
            }
        }

        LevelEditor.Instance?.SetTool(LevelEditorTools.Select);

        if(IslandAsset != PrefabLibrary.Instance.TutorialIsland)
        UIState.Instance?.ResetState();
    }

    /// <summary>
    /// Editor hook that fills an empty QuestController reference from a component on the same
    /// object.
    /// </summary>
    public void OnValidate() {
        if (!QuestController) {
            QuestController = GetComponent<QuestIslandController>();
        }
    }

    /// <summary>
    /// Non-quest islands return at once; quest islands update the discovery animator flag,
    /// discovery progress, husk settings and quest-completion bools every frame.
    /// </summary>
    protected void Update() {
        if(IslandAsset.IslandType != IslandTypes.QuestIsland) {
            return;
        }

        Animator.TrySetBool(Anim_IsInDiscoveryMode, ShowDiscoveryGraphics);

        UpdateDiscovery();
        
        // Copies the island's husk settings onto characters that are still locked; CanBeUnlocked
        // is OR-ed in, so once it is set, a later false entry does not clear it.
        foreach(var husk in IslandAsset.HuskStates) {
            if (!CommonSaveData.IsCharacterUnlocked(husk.Id)) {
                var behavior = Level.Controller.GetCharacterBehaviour(husk.Id);
                if (behavior) {
                    behavior.IsInHuskMode = husk.IsInHuskMode;
                    behavior.CanBeUnlocked |= husk.CanBeUnlocked;
                }
            }
        }

        if (!Animator) return;

        // Each configured animator bool mirrors whether the island's quest with the matching id
        // has been completed.
        foreach (var parameter in CompletionAnimationParameters) {
            var quest = GetQuestBehaviour(parameter.QuestPrefab.QuestId);
            Animator.TrySetBool(parameter.Bool, quest.QuestAsset.HasBeenCompleted);
        }
    }

    [Serializable]
    public class QuestAnimationParameter {
        [ReadOnly] public QuestBehaviour QuestPrefab;
        [AnimatorParameter]public int Bool;
    }

    /// <summary>
    /// Does nothing while discovery is off, the intro plays or a dialogue is open. Otherwise it
    /// lists the locked key variants, drops highlighted objects whose id is no longer locked, and
    /// asks PopulateKeyItemCache to find objects for the rest. With nothing left to highlight it
    /// ends discovery, saves the visit and plays the end dialogue; otherwise it gives a hint after
    /// the idle time.
    /// </summary>
    private void UpdateDiscovery() {
        if (!IsInDiscoveryPhase) return;
        if (IsDoingIntroAnim) return;
        if(DialogueManager.Instance.CurrentDialogue != null) return;

        DiscoveryTimer += Time.deltaTime;

        // While a last-unlocked item is set, the countdown is reset on every frame, so no hint can
        // fire.
        if (CommonSaveData.LastUnlockedItem != null) {
            DiscoveryTimer = 0;
        }

        using var _ = PooledList<ItemVariantId>.Acquire(out var lockedKeyItems);

        foreach (var variant in IslandAsset.UnlockableVariants) {
            if (variant.IsKey && !CommonSaveData.IsItemUnlocked(variant.Id)) {
                lockedKeyItems.Add(variant.Id);
            }
        }

        if (lockedKeyItems.Count <= 0) {
            HighlightedItems.Clear();
        } else {
            // Iterates a pooled copy because HighlightedItems changes inside the loop. Remove also
            // uses up the id, so only locked ids without a highlighted object remain: with locked
            // {A,B,C} and highlighted objects for A and D, A is kept, D is dropped, and {B,C} go
            // on to the search.
            using var highlighted = HighlightedItems.GetPooledCopy();

            foreach (var item in highlighted.List) {
                var uid = LevelEditor.GetUnlockId(item);
                if (uid == null || !lockedKeyItems.Remove(uid.Value)) {
                    HighlightedItems.Remove(item);
                }
            }
            
            PopulateKeyItemCache(lockedKeyItems);
        }

        // Reached when no key items are locked, or when no on-grid object carries any remaining
        // locked id.
        if(HighlightedItems.Count <= 0) {
            IsInDiscoveryPhase = false;
            HighlightedItems.Clear();

            if (!IsInDiscoveryPhase) {
                CommonSaveData.SetVisitedIsland(IslandAsset.SaveId, true);
            }

            if (IslandAsset.EndDiscoveryDialogue) {
                DialogueManager.Instance.TriggerDialogue(IslandAsset.EndDiscoveryDialogue);
            }
            return;
        }

        // For example, with DiscoveryTimeSecs set to 20, a hint fires on the first frame after 20
        // idle seconds, and the timer then restarts from zero.
        if (DiscoveryTimer > PrefabLibrary.Instance.DiscoveryTimeSecs) {
            var toShow = HighlightedItems.PickRandom();
            if (toShow != null) {
                LevelEditor.Instance?.CameraController.Focus(toShow, PrefabLibrary.Instance.DiscoveryZoom);
            }

            var dialogues = PrefabLibrary.Instance.DiscoveryDialogues;
            var dialogue = dialogues.PickRandom();

            DialogueManager.Instance.TriggerDialogue(dialogue);

            DiscoveryTimer = 0;
        }

    }

    /// <summary>
    /// Matches each remaining locked id to one on-grid object, first among the island's preferred
    /// key items and then among all level objects, each searched in random order. A matched id is
    /// removed from the list, so at most one object is highlighted per id, and each search stops
    /// once the list is empty.
    /// </summary>
    private void PopulateKeyItemCache(List<ItemVariantId> lockedKeyItems) {

        using var _ = PooledList<GridObjectBehaviour>.Acquire(out var preferred);
        IslandAsset.PreferredKeyItems.GetBehaviours(Level, preferred);
        preferred.Shuffle();
        
        foreach (var item in preferred) {
            if(item == null) continue;
            if(!item.GridObject.IsOnGrid) continue;


            var uid = LevelEditor.GetUnlockId(item);

            for (int k = 0; k < lockedKeyItems.Count; k++) {

                var id = lockedKeyItems[k];

                if (uid != id) continue;

                HighlightedItems.Add(item);
                lockedKeyItems.RemoveAt(k);
                break;
            }

            if(lockedKeyItems.Count == 0) break;
        }

        if (lockedKeyItems.Count == 0) return;

        // Fallback over a pooled copy of every object behaviour in the level, reached only when
        // preferred items left some ids unmatched.
        using var all =  Level.Controller.ObjectBehaviours.GetPooledCopy();
        all.List.Shuffle();

        foreach (var item in all.List) {
            if (item == null) continue;
            if(!item.GridObject.IsOnGrid) continue;

            var uid = LevelEditor.GetUnlockId(item);

            for (int k = 0; k < lockedKeyItems.Count; k++) {

                var id = lockedKeyItems[k];

                if (uid != id) continue;

                HighlightedItems.Add(item);
                lockedKeyItems.RemoveAt(k);
                break;
            }

            if (lockedKeyItems.Count == 0) break;
        }
    }

    /// <summary>
    /// Instantiates one behaviour per non-null quest asset under this transform; null entries are
    /// skipped, so list positions may differ from the asset array.
    /// </summary>
    protected List<QuestBehaviour> PopulateQuestBehaviours(QuestAsset[] questBehaviourPrefabs) {
        var behaviours = new List<QuestBehaviour>();
        foreach(var prefab in questBehaviourPrefabs) {
            if (prefab == null) continue;
            var instance = prefab.CreateBehaviour(transform);
            behaviours.Add(instance);
        }
        return behaviours;
    }

    /// <summary>
    /// The quest controller steps before the individual quests, both before and after a simulation
    /// step.
    /// </summary>
    public void BeforeStep() {
        QuestController?.BeforeStep(Level);
        foreach (var behaviour in QuestBehaviours) {

            behaviour.BeforeStep();
        }
    }

    public void AfterStep() {
        QuestController?.AfterStep(Level);
        foreach (var behaviour in QuestBehaviours) {
            behaviour.AfterStep();
        }
    }

    /// <summary>
    /// Both overloads are linear searches that return the first quest whose id or quest number
    /// matches, or null if none does.
    /// </summary>
    public QuestBehaviour GetQuestBehaviour(string questId) {
        foreach(var behaviour in QuestBehaviours) {
            if (behaviour.QuestId == questId) return behaviour;
        }
        return null;
    }

    public QuestBehaviour GetQuestBehaviour(int questNumber) {
        foreach (var behaviour in QuestBehaviours) {
            if (behaviour.Options.QuestNumber == questNumber) return behaviour;
        }
        return null;
    } 
}
