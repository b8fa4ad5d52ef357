/*
 * LevelEditor is a scene-wide singleton that owns the editing tools, sends pointer gestures to
 * whichever tool is active, and runs the per-frame editor upkeep. Awake wires up the tools,
 * pointer interaction, selection and LevelManager in a fixed order. Each Update then advances
 * GridInteraction, keeps a pool of discovery effects in step with the island's highlighted items,
 * updates the tool and tile highlight, then GridSelection, the cursor and the time scale. CanEdit
 * and IsLevelEditable decide what may change, based on level type, play state and dev mode.
 * StartUnlockingSequence is an awaited, frame-polling flow that pauses the level and restores it
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Unity;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Handles top-level level editing. Interfaces with LevelManager.
/// </summary>
public class LevelEditor : MonoBehaviour
{   
// references
    [Header("References")]
    public LevelManager LevelManager;
    /// <summary>
    /// Set by OnInteraction to the level under the last raycast, which may be null when no level
    /// was hit.
    /// </summary>
    [ReadOnly] public Level HighlightedLevel;
    /// <summary>
    /// Its IsShowing flag backs IsUnlockingAnimo; StartUnlockingSequence places it at the character
    /// and shows it only while the sequence runs.
    /// </summary>
    [FormerlySerializedAsAttribute("MagicMode")]public HuskUnlockMode HuskUnlockMode;
    /// <summary>
    /// Shown and moved onto the current target every Update, and hidden whenever there is no target
    /// or no level.
    /// </summary>
    [SerializeField] private Transform TileHighlight;
    
    [SerializeField] public GridPointerInteraction GridInteraction;
    [SerializeField] public GridSelection GridSelection;
    [SerializeField] public CameraController CameraController;
    [SerializeField] public GridObjectDragger Dragger;
    [SerializeField] public Transform CameraRotationRoot;
    
    public int MaxLevelHeight;
    public DiscoverObjectEffect DiscoverObjectEffectPrefab;
    public Transform DiscoverEffectParent;
    
// state

    public static LevelEditor Instance { get; set; }
    /// <summary>
    /// Null when there is no tool, the tool has no target, or the target carries no behaviour.
    /// </summary>
    public GridObjectBehaviour HoveredBehaviour => CurrentTool?.Target?.ObjectBehaviour;
    public LevelEditorTool CurrentTool { get; set; }
    /// <summary>
    /// Maps a missing tool to None so callers can switch on the value without a null check.
    /// </summary>
    public LevelEditorTools CurrentToolType => CurrentTool?.ToolType ?? LevelEditorTools.None;
    public GridRaycaster Raycaster => GridInteraction.Raycaster;
    /// <summary>
    /// Becomes Time.timeScale while a training cloud or training sequence is playing; every other
    /// case runs at 1.
    /// </summary>
    public float CloudSpeed { get; set; } = 1;
    
    public Level Level => LevelManager.Level;
    public ToolTarget? OverrideTarget { get; set; } // Overrides the current tool's target for the next update.

// tools

    [Header("Tools")]
    public SelectTool SelectTool = new();
    public TerrainTool TerrainTool = new();
    public ItemTool ItemTool = new();
    public CharacterTool CharacterTool = new();
    /// <summary>
    /// Built in Awake; each tool receives Initialize(this) exactly once there.
    /// </summary>
    private List<LevelEditorTool> _tools;
    /// <summary>
    /// A reusable pool: effects are never destroyed here, and surplus ones are parked by setting
    /// their TrackedObject to null.
    /// </summary>
    private List<DiscoverObjectEffect> _discoverObjectEffects = new();

    /// <summary>
    /// False with no level, on a Quest Island outside dev mode, in WorldMap or MultiCloud mode, or
    /// in TrainingCloud mode while the level is playing; true otherwise.
    /// </summary>
    public bool IsLevelEditable
    {
        get
        {
            if (Level == null) return false;
            if (Level.LevelType == LevelTypes.QuestIsland && !EditorPrefUtils.IsDevMode) return false;

            var mode = LevelManager.Mode;
            if (mode == LevelManagerModes.WorldMap) return false;
            if (mode == LevelManagerModes.MultiCloud) return false;
            // A training cloud stays editable while paused; only playback blocks it.
            if (LevelManager.Mode == LevelManagerModes.TrainingCloud && Level.IsPlaying) return false;
            return true;
        }
    }

    public bool IsUnlockingAnimo => HuskUnlockMode.IsShowing;

    /// <summary>
    /// Instance is set before the tools initialize, and SetTool runs only after the tools and
    /// GridSelection are ready, because it enables a tool and may clear the selection.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        InitializeTools();
        GridInteraction.Initialize(this);
        // The camera shares the editor's interaction object rather than owning its own.
        CameraController.Interaction = GridInteraction;
        GridSelection.Initialize(this);
        SetTool(LevelEditorTools.Select);
        LevelManager.Initialize();
    }

    private void InitializeTools()
    {
        _tools = new List<LevelEditorTool>
        {
            SelectTool,
            TerrainTool,
            ItemTool,
            CharacterTool,
        };

        foreach (var tool in _tools)
            tool.Initialize(this);
    }

    /// <summary>
    /// Returns early for the tool that is already active. Any tool but Select, None included,
    /// clears the selection, and the old tool is disabled before the new one is enabled. For
    /// example, Select to Terrain runs SelectNull, then SelectTool.OnDisable, then
    /// TerrainTool.OnEnable.
    /// </summary>
    public void SetTool(LevelEditorTools tool)
    {
        if (CurrentTool?.ToolType == tool) return;
        if (tool != LevelEditorTools.Select) GridSelection.SelectNull();
        
        CurrentTool?.OnDisable();
        CurrentTool = GetEditorTool(tool);
        CurrentTool?.OnEnable();
    }

    /// <summary>
    /// None yields a null tool, which leaves CurrentTool null; an undefined enum value throws.
    /// </summary>
    public LevelEditorTool GetEditorTool(LevelEditorTools tool) =>
        tool switch
        {
            LevelEditorTools.Select => SelectTool,
            LevelEditorTools.Terrain => TerrainTool,
            LevelEditorTools.Character => CharacterTool,
            LevelEditorTools.Item => ItemTool,
            LevelEditorTools.None => null,
            _ => throw new ArgumentOutOfRangeException(nameof(tool), tool, null),
        };

    private void Update()
    {
        // The credits cheat loads another scene and skips the rest of this frame.
        if (CheatCodes.GoToCredits)
        {
            GoToCredits();
            return;
        }

        GridInteraction.Update();
        
        // Make sure the _discoverObjectEffects list matches up with the island controller's highlighted items.
        var islandController = LevelManager.GetOverworld()?.IslandController;
        {
            // The index i is shared by both loops. With 5 pooled effects and 3 highlighted items,
            // effects 0 to 2 track the items and 3 to 4 are cleared. Without a controller, or with
            // discovery graphics off, i stays 0 and every effect is cleared.
            var i = 0;
            if (islandController != null && islandController.ShowDiscoveryGraphics)
            {
                for (; i < islandController.HighlightedItems.Count; i++)
                {
                    var behavior = islandController.HighlightedItems[i];
                    DiscoverObjectEffect effect;
                    if (i < _discoverObjectEffects.Count)
                    {
                        effect = _discoverObjectEffects[i];
                    }
                    else
                    {
                        // The pool grows only when there are more highlighted items than pooled
                        // effects.
                        effect = Instantiate(DiscoverObjectEffectPrefab, DiscoverEffectParent);
                        _discoverObjectEffects.Add(effect);
                    }

                    effect.TrackedObject = behavior;
                }
            }

            while (i < _discoverObjectEffects.Count)
            {
                _discoverObjectEffects[i].TrackedObject = null;
                i++;
            }
        }
        
        // Updating the tool.
        CurrentTool?.Update();
        // A set OverrideTarget always wins over the tool's target, and it is consumed after this
        // one frame.
        var overrideTarget = CurrentTool?.Target ?? OverrideTarget;
        if (OverrideTarget.HasValue)
        {
            overrideTarget = OverrideTarget.Value;
            OverrideTarget = null;
        }

        // The highlight follows the level view's rotation, so it stays aligned with a rotated
        // island.
        if (overrideTarget is { } target && Level != null)
        {
            TileHighlight.gameObject.SetActive(true);
            TileHighlight.position = target.WorldPosition;
            TileHighlight.rotation = Level.View.transform.rotation;
        }
        else TileHighlight.gameObject.SetActive(false);

        GridSelection.Update();
        UpdateCursor();
        
        // Fast forward time during running sequences and Training Mode.
        Time.timeScale = Level switch
        {
            { LevelType: LevelTypes.TrainingCloud or LevelTypes.TrainingSequence, IsPlaying: true } => CloudSpeed,
            _ => 1,
        };

        // Revert to Select mode if the level is null.
        if (Level == null)
        {
            // SetTool returns at once while Select is already active, so repeating this every
            // frame with no level costs nothing after the first switch.
            SetTool(LevelEditorTools.Select);
            return;
        }

        // Revert to Select mode from other tools in Quest Island outside dev mode.
        if (Level.LevelType == LevelTypes.QuestIsland && !EditorPrefUtils.IsDevMode)
        {
            // On a Quest Island outside dev mode only Select, Character or no tool may stay
            // active, and Terrain or Item falls back to Select.
            switch (CurrentToolType)
            {
                case LevelEditorTools.Select: 
                case LevelEditorTools.Character: 
                case LevelEditorTools.None: 
                    break;
                default: 
                    SetTool(LevelEditorTools.Select); 
                    break;
            }
        }
    }

    /// <summary>
    /// Holds the last applied cursor so Cursor.SetCursor runs only when the data changes.
    /// </summary>
    private CursorData _lastData;
    private void UpdateCursor()
    {
        // When UI blocks the grid, or no tool is active, the select tool's cursor is shown.
        var activeData = GridInteraction.IsBlockedByUI || CurrentTool == null ? SelectTool.GetCursorData() : CurrentTool.GetCursorData();
        if (_lastData == activeData) return;
        // macOS editor and player use the Mac texture and hotspot; every other platform uses the
        // Windows pair.
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                Cursor.SetCursor(activeData.MacTexture, activeData.MacHotspot, CursorMode.Auto);
                break;
            default:
                Cursor.SetCursor(activeData.WindowsTexture, activeData.WindowsHotspot, CursorMode.Auto);
                break;
        }
        _lastData = activeData;

        // Visibility and lock state are reapplied only on frames where the cursor data changed.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
    
    /// <summary>
    /// Checks run in order: a held object is never editable, even in dev mode; dev mode then allows
    /// everything else; a missing level or a playing training cloud refuses the edit.
    /// </summary>
    public bool CanEdit(GridObjectBehaviour target)
    {
        if (target is HoldableObjectBehaviour holdable && holdable.CurrentHolder != null) return false;
        if (EditorPrefUtils.IsDevMode) return true;

        if (Level == null) return false;
        if (Level.LevelType == LevelTypes.TrainingCloud && Level.IsPlaying) return false;

        if (Level.LevelType == LevelTypes.QuestIsland)
        {
            // only animos editable in story mode
            if (target is not CharacterBehaviour characterBehaviour) return false;
            // On the tutorial island any character is editable, skipping the husk, autonimo and
            // defeat checks below.
            if (LevelManager.IsInOverworld() && LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland) return true;
            
            // can't edit real husks
            if (characterBehaviour.IsInHuskMode) return false;
            
            // can't edit autonimos
            if (characterBehaviour.IsAutonimo) return false;
            
            // can't edit animos in defeat
            if (characterBehaviour.IsInDefeat) return false;
            
            return true;
        }

        // Outside Quest Islands every character is editable.
        if (target is CharacterBehaviour) return true;
        
        // Other objects are editable only if their item variant exists and is shown in the
        // library; a missing variant gives false.
        var itemVariant = PrefabLibrary.Instance.GetItemVariant(target.GridObject.GetItemVariantId());
        return itemVariant?.IsShownInLibrary == true;
    }
    
    private void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer instance is not wiped.
        if (Instance == this) Instance = null;
        GridInteraction.Dispose();
    }

    /// <summary>
    /// Returns true when the gesture was handled. Clicks over UI are refused, but other gestures
    /// over UI go on. In MultiCloud mode a click on a cloud opens it and is logged; otherwise the
    /// current tool handles it unless a training cloud is playing.
    /// </summary>
    public bool OnInteraction(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result lastHit, GridPointerInteraction.MouseButtons mouseButton)
    {
        if (lastHit.DidHitUI && gesture == GridPointerInteraction.Gestures.Click) return false;

        HighlightedLevel = lastHit.HitLevel;
        if (LevelManager.Mode == LevelManagerModes.MultiCloud && lastHit.HitLevel)
        {
            var cloudIndex = LevelManager.TrainingCloud.GetCloudIndex(lastHit.HitLevel);
            if (cloudIndex.HasValue && gesture == GridPointerInteraction.Gestures.Click)
            {
                LevelManager.OpenCloud(cloudIndex);
                Analytics.CloudOpened(cloudIndex.Value);
                return true;
            }
        }

        // Unity's object truth test, so a destroyed level counts as absent.
        if (!Level) return false;
        if (Level.IsPlaying && Level.LevelType == LevelTypes.TrainingCloud) return false;

        return CurrentTool?.Interact(gesture, ref lastHit, mouseButton) == true;
    }

    /// <summary>
    /// Without a behaviour or asset the character is just marked unlocked. Demo-restricted
    /// characters only get selected and a popup. Otherwise the UI is disabled, the level paused,
    /// and each wait loop re-points the vision shader every frame so the fog keeps revealing the
    /// moving character.
    /// </summary>
    public async void StartUnlockingSequence(int characterId)
    {
        var charBehaviour = Level ? Level.Controller.GetCharacterBehaviour(characterId) : null;
        var charAsset = PrefabLibrary.Instance.GetCharacterAsset(characterId);
        if (!charBehaviour || !charAsset)
        {
            CommonSaveData.SetCharacterUnlocked(characterId, true);
            return;
        }

        if (EditorPrefUtils.IsDemoMode && !charAsset.UsableInDemo)
        {
            await Task.Yield(); // AnimoUI does this at some point for whatever reason.
            GridSelection.Select(charBehaviour);
            AnimoUI.Instance.ShowDemoModePopup();
            return;
        }
        
        UIState.Instance.DisableAll();

        Level.Pause();

        GlobalVisionShader.IsVisionEnabled = true;
        // SetTool(None) also clears the selection, which is why the character is selected again
        // right after.
        SetTool(LevelEditorTools.None);
        try
        {
            GridSelection.Select(charBehaviour);
            var charPosition = charBehaviour.transform.position;
            var unlockTransform = HuskUnlockMode.transform;
            unlockTransform.position = charPosition;
            // Points from the character toward the camera with y zeroed, so the unlock visual
            // faces the camera while staying upright.
            var forwardVec = CameraController.Camera.transform.position - charPosition;
            forwardVec.y = 0;
            unlockTransform.forward = forwardVec;
            HuskUnlockMode.IsShowing = true;

            var dialogueManager = DialogueManager.Instance;
            // The full pre-unlock dialogue plays the first time, then the repeat variant.
            var toSayDialogue = charAsset.PreUnlockDialogue.HasBeenSaid ? charAsset.PreUnlockDialogueRepeat : charAsset.PreUnlockDialogue;
            dialogueManager.TriggerDialogue(toSayDialogue);
            while (dialogueManager.IsDialogueEnqueued(toSayDialogue))
            {
                // Sets the fog of war to show the character.
                GlobalVisionShader.SetPoint(charBehaviour.transform.position);
                await Task.Yield();
            }

            var unlock = charAsset.UnlockAutomatically;
            if (!unlock)
            {
                // The prompt appears only when no story state is required or the current one has
                // reached it. With a required index of 3 and a current index of 2, unlock stays
                // false and the character stays a husk.
                if (charAsset.RequiredStoryState == null || charAsset.RequiredStoryState.Index() <=
                    CommonSaveData.GetCurrentStoryState().Index())
                {
                    AnimoUI.Instance.UnlockPrompt.Show();
                    // Polls once per frame until the prompt yields a result.
                    while (AnimoUI.Instance.UnlockPrompt.Result == null)
                    {
                        // Sets the fog of war to show the character.
                        GlobalVisionShader.SetPoint(charBehaviour.transform.position);
                        await Task.Yield();
                    }
                
                    AnimoUI.Instance.UnlockPrompt.IsShowing = false;
                    unlock = AnimoUI.Instance.UnlockPrompt.Result.Value;
                }
            }
            if (unlock)
            {
                // The unlock is saved before the husk animation plays.
                CommonSaveData.SetCharacterUnlocked(characterId, true);
                charBehaviour.Animation.UnlockHuskMode();
                while (charBehaviour.IsInHuskMode)
                {
                    // Sets the fog of war to show the character.
                    GlobalVisionShader.SetPoint(charBehaviour.transform.position);
                    await Task.Yield();
                }
                HuskUnlockMode.Unlock();
                
                CameraController.Focus(charBehaviour);
                GridSelection.Select(charBehaviour);

                dialogueManager.TriggerDialogue(charAsset.AskForNameDialogue);
                while (dialogueManager.IsDialogueEnqueued(charAsset.AskForNameDialogue))
                {
                    // Sets the fog of war to show the character.
                    GlobalVisionShader.SetPoint(charBehaviour.transform.position);
                    await Task.Yield();
                }
                
                // Naming runs only for prompted unlocks, and name editing opens only if the
                // character panel is the current one.
                if (!charAsset.UnlockAutomatically)
                {
                    if (AnimoUI.Instance.CurrentPanel == Panels.Character)
                    {
                        AnimoUI.Instance.CharacterPanel.NameField.OnEditClicked();
                        while (AnimoUI.Instance.CharacterPanel.NameField.IsEditing)
                            await Task.Yield();
                    }
            
                    dialogueManager.TriggerDialogue(charAsset.PostUnlockDialogue);
                }
            }
        }
        finally
        {
            // We switch tools so character selection stops running if the level editor is closed.
            SetTool(LevelEditorTools.Select);
            
            // The finally block runs on every exit from the try, restoring the tool, vision,
            // playback, the unlock visual and UI state.
            GlobalVisionShader.IsVisionEnabled = false;
            Level.Play();
            HuskUnlockMode.IsShowing = false;
            
            UIState.Instance.ResetState();
        }
    }
    
    /// <summary>
    /// While dragging, only the two rotations apply, to the dragged object, and any other action
    /// throws. Otherwise the action needs a current selection and returns whether it took effect.
    /// </summary>
    public bool PerformAction(LevelEditorActions action)
    {
        if (Dragger.IsDragging) 
            switch (action) 
            {
                case LevelEditorActions.RotateSelectionClockwise:
                    Dragger.RotateTarget();
                    return true;
                case LevelEditorActions.RotateSelectionCounterClockwise:
                    Dragger.RotateTarget(false);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        
        var target = GridSelection.CurrentBehaviour;
        if (!target) return false;
        
        switch (action)
        {
            case LevelEditorActions.DeleteSelection:
                return DeleteTarget(target); 
            case LevelEditorActions.RotateSelectionClockwise:
                return RotateTarget(target);
            case LevelEditorActions.RotateSelectionCounterClockwise:
                return RotateTarget(target, false);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    public bool DeleteTarget(GridObjectBehaviour target)
    {
        // The object must be on the grid and editable, and characters also need animo erasing
        // enabled.
        if (!target.GridObject.IsOnGrid) return false;
        if (!CanEdit(target)) return false;
        if (target is CharacterBehaviour && !UIState.Instance.IsErasingAnimoEnabled) return false;

        // Selection and camera focus are dropped before removal, so neither keeps pointing at the
        // removed object.
        if (GridSelection.CurrentBehaviour == target)
        {
            GridSelection.SelectNull();
            CameraController.Focus(null);
        }
        Level.Controller.RemoveObjectFromGridAndLevel(target, true, true);
        
        return true;
    }

    public bool RotateTarget(GridObjectBehaviour target, bool clockwise = true)
    {
        var gobj = target.GridObject;
        if (!gobj.IsOnGrid) return false;
        if (!CanEdit(target)) return false;

        // Clockwise turns the object to face its current right, counter-clockwise its current
        // left.
        Vec2Int dir = clockwise ? gobj.Transform.Right : gobj.Transform.Left;
        gobj.RotateImmediate(dir);
        
        return true;
    }

    /// <summary>
    /// Does nothing when no unlockable id resolves; the camera focus is skipped when no editor
    /// instance exists.
    /// </summary>
    public static void UnlockItem(GridObjectBehaviour trackedBehaviour)
    {
        if (trackedBehaviour == null) return;
        var id = GetUnlockId(trackedBehaviour);
        if (id == null) return;
        
        CommonSaveData.SetItemUnlocked(id.Value, true, true);
        Instance?.CameraController.Focus(trackedBehaviour, PrefabLibrary.Instance.UnlockZoom);
    }

    /// <summary>
    /// Held items, and characters that are neither autonimos nor husks, give null. Autonimos map to
    /// a FakeAgent variant, and husks map to their asset's configured item. A redirection may then
    /// replace the id, and the result counts only if it is still locked and shown in the library.
    /// </summary>
    public static ItemVariantId? GetUnlockId(GridObjectBehaviour trackedBehaviour)
    {
        if (trackedBehaviour == null) return null;

        var id = trackedBehaviour.GridObject.GetItemVariantId();
        
        // Items that are being held can't be unlocked.
        if (trackedBehaviour is HoldableObjectBehaviour { CurrentHolder: not null })
            return null;

        // Handle Autonimos and real husks.
        if (trackedBehaviour is CharacterBehaviour charBehaviour)
        {
            // Scans every FakeAgent variant for a prefab whose autonimo behaviour matches the
            // character's, and the last match wins. With no match the id stays the object's own
            // variant.
            if (charBehaviour is { IsAutonimo: true })
            {
                var item = PrefabLibrary.Instance.GetItemAsset(TypeIds.FakeAgent);
                if (item == null) return null;
                for (var i = 0; i < item.Variants.Count; i++)
                {
                    var autoPrefab = item.Variants[i].Prefab as FakeAgentObjectBehaviour;
                    if (autoPrefab != null && autoPrefab.AutonimoBehaviour == charBehaviour.Character.HeuristicBehaviour)
                        id = new ItemVariantId(TypeIds.FakeAgent, i);
                }
            } 
            else if (charBehaviour.IsInHuskMode)
            {
                var charAsset = PrefabLibrary.Instance.GetCharacterAsset(charBehaviour.Character.CharacterId);
                if (charAsset == null) return null;

                var unlockOnHuskClick = charAsset.UnlockItemOnHuskClick;
                // A husk whose asset names no item, with type None, unlocks nothing.
                if (unlockOnHuskClick.Item == TypeIds.None) return null;
                id = unlockOnHuskClick;
            }
            else return null;
        }
        
        // Only the first redirection whose ClickOn matches is applied; redirections are not
        // chained.
        foreach (var unlockRedirection in PrefabLibrary.Instance.VariantUnlockRedirections)
            if (unlockRedirection.ClickOn == id)
            {
                id = unlockRedirection.Unlock;
                break;
            }
        
        // Already-unlocked ids give null, so an item cannot be unlocked twice.
        if (CommonSaveData.IsItemUnlocked(id)) return null;
        
        var variant = PrefabLibrary.Instance.GetItemVariant(id);
        return variant != null && variant.IsShownInLibrary ? id : null;
    }

    /// <summary>
    /// Loads the scene by name, replacing the current scene.
    /// </summary>
    public static void GoToCredits()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Credits");
    }
    
    /// <summary>
    /// Loads the scene named Loading by name, which replaces the current scene.
    /// </summary>
    public static void GoToTitle()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
    }
}
