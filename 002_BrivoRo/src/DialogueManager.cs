/*
 * Plays dialogues one at a time: TriggerDialogue starts a dialogue at once if none is running,
 * otherwise it queues it. MoveNext advances through the phrases and, at the end, starts the next
 * queued dialogue. Phrase start and end, dialogue start and end are raised as events. A handler
 * wired in Awake runs each phrase's Action by its numeric range: focusing quests, opening
 * character panels, or spawning the dialogue's items. Update drives the FMOD talking sound from
 * whether any dialogue box is talking and from Imogen's current emotion and position.
 */
using FMODUnity;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.DestructibleProp;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;

public class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Resolved through LevelManager each time, so it is only as available as
    /// LevelManager.Instance.
    /// </summary>
    public static DialogueManager Instance => LevelManager.Instance.DialogueManager;

    /// <summary>
    /// Dialogues waiting for the current one to finish, taken out in arrival order by
    /// AdvancePendingTriggers.
    /// </summary>
    readonly Queue<Dialogue> _pendingDialogues = new Queue<Dialogue>();

    public List<DialogueBox> DialogueBoxes = new List<DialogueBox>();
    public List<Imogen> Imogens = new List<Imogen>();

    [Header("Sound")]
    public StudioEventEmitter TalkingEvent;
    public FmodEventParam Imogen2DParam;
    public FmodEventParam Imogen3DParam;
    public List<EmotionVocalization> EmotionVocalizations;

    [FormerlySerializedAs("PlaceholderDialogue")]
    [Header("Testing")]
    public Dialogue MissingDialogue;

    public Dialogue TestDialogue;
    public Dialogue CurrentDialogue;
    /// <summary>
    /// Null means no dialogue is running; DoTrigger sets it to 0 and MoveNext resets it to null
    /// after the last phrase.
    /// </summary>
    int? _currentPhraseIndex;
    public int? CurrentPhraseIndex => _currentPhraseIndex;

    public DialoguePhrase CurrentPhrase =>
        _currentPhraseIndex is null || CurrentDialogue == null
            ? null
            : CurrentDialogue.Phrases[_currentPhraseIndex.Value];

    public bool IsTalking => DialogueBoxes.Exists(it => it.IsTalking);

    public event Action<Dialogue> DialogueStarted;
    public event Action<Dialogue> DialogueEnded;
    public event Action<Dialogue, DialoguePhrase> DialoguePhraseEnded;
    public event Action<Dialogue, DialoguePhrase> DialoguePhraseStarted;

    /// <summary>
    /// False while either notification is on screen, or when no dialogue is current; the Unity
    /// object checks treat destroyed objects as absent.
    /// </summary>
    public bool ShouldShowDialogue => !(Notif1 && Notif1.IsShowing) && !(Notif2 && Notif2.IsShowing) && CurrentDialogue;

    public CosmeticUnlockNotification Notif1 => AnimoUI.Instance?.CosmeticNotification;
    public DiscoverItemNotification Notif2 => AnimoUI.Instance?.DiscoverItemNotification;

    /// <summary>
    /// Returns the first Imogen in list order that is active and enabled, or null when none is.
    /// </summary>
    public Imogen Imogen
    {
        get
        {
            foreach (Imogen imogen in Imogens)
            {
                if (imogen.isActiveAndEnabled)
                {
                    return imogen;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Dispatches on the action's integer value, so only actions in 301–310, 201–206 and 601–605 do
    /// anything here. Being subscribed in Awake, it runs for every phrase start, including the
    /// first phrase raised by DoTrigger.
    /// </summary>
    void Awake()
    {
        DialoguePhraseStarted += (dialogue, phrase) =>
        {
            switch ((int)phrase.Action)
            {
                case >= 301 and <= 310: HandleFocusQuestAction(phrase.Action); break;
                case >= 201 and <= 206: HandlePanelAction(phrase.Action); break;
                case >= 601 and <= 605: HandleSpawnAction(phrase.Action); break;
            }
        };
    }

    void Update()
    {
        // Clearing the said flag first lets a OneTimeOnly test dialogue replay; nulling the field
        // makes it trigger only once.
        if (TestDialogue != null)
        {
            CommonSaveData.SetSaidDialogue(TestDialogue.DialogueId, false);
            TriggerDialogue(TestDialogue);
            TestDialogue = null;
        }

        Imogen imogen = Imogen;
        ImogenEmotions currentEmotion = imogen?.CurrentEmotion ?? ImogenEmotions.Idle;
        // Every entry for the current emotion sets its parameter, so if several match, the last
        // one wins; with no Imogen the emotion falls back to Idle.
        foreach (EmotionVocalization emotionVocalization in EmotionVocalizations)
        {
            if (emotionVocalization.Emotion == currentEmotion)
            {
                FmodEventParam param = emotionVocalization.SpeechParameter;
                TalkingEvent.SetParameter(param.ParamId, param.Value);
            }
        }

        // Starts or stops the sound only on a change, so a running talking sound is not restarted
        // each frame.
        bool isTalking = IsTalking;
        if (isTalking && !TalkingEvent.IsPlaying())
        {
            TalkingEvent.Play();
        }
        else if (!isTalking && TalkingEvent.IsPlaying())
        {
            TalkingEvent.Stop();
        }

        Vector3 position = transform.position;
        bool dialogueBox2d = false;
        // Only the first Imogen in the list is looked at, since both branches break. A photo-booth
        // Imogen in the editor puts the sound at the secondary dialogue box's world point and uses
        // the 2D parameter. Otherwise the sound follows that Imogen, and an empty list leaves it
        // at this manager's position.
        foreach (Imogen imogen2 in Imogens)
        {
            if (imogen2.IsPhotoBooth && LevelEditor.Instance != null)
            {
                position = LevelEditor.Instance.CameraController.Camera
                    .ScreenToWorldPoint(AnimoUI.Instance.SecondaryDialogueBox.transform.position);
                dialogueBox2d = true;
                break;
            }

            position = imogen2.transform.position;
            break;
        }

        TalkingEvent.SetParameter(Imogen2DParam.ParamId, dialogueBox2d ? Imogen2DParam.Value : Imogen3DParam.Value);
        TalkingEvent.transform.position = position;
    }

    /// <summary>
    /// Returns false when nothing is running. Otherwise it ends the current phrase and moves the
    /// index on. For 3 phrases at index 2, the index becomes 3, which is not below 3, so the
    /// dialogue ends and the queue is tried. Returns true if a phrase or a queued dialogue started.
    /// </summary>
    public bool MoveNext()
    {
        if (_currentPhraseIndex is null)
        {
            return false;
        }

        DialoguePhraseEnded?.Invoke(CurrentDialogue, CurrentPhrase);
        _currentPhraseIndex += 1;
        if (_currentPhraseIndex < CurrentDialogue.Phrases.Count)
        {
            DialoguePhraseStarted?.Invoke(CurrentDialogue, CurrentPhrase);
            return true;
        }

        DialogueEnded?.Invoke(CurrentDialogue);
        // State is cleared only after DialogueEnded, so handlers still see the finished dialogue;
        // it must be cleared before AdvancePendingTriggers so DoTrigger can install the next one.
        _currentPhraseIndex = null;
        CurrentDialogue = null;

        return AdvancePendingTriggers();
    }

    /// <summary>
    /// Null entries are dequeued and skipped; returns false once the queue is empty.
    /// </summary>
    bool AdvancePendingTriggers()
    {
        while (_pendingDialogues.Count != 0)
        {
            Dialogue dialogue = _pendingDialogues.Dequeue();
            if (DoTrigger(dialogue))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Current state is set before the events so handlers can read CurrentPhrase; the first
    /// phrase's start is raised before DialogueStarted.
    /// </summary>
    bool DoTrigger(Dialogue dialogue)
    {
        if (dialogue == null)
        {
            return false;
        }

        CurrentDialogue = dialogue;
        _currentPhraseIndex = 0;
        DialoguePhraseStarted?.Invoke(CurrentDialogue, CurrentPhrase);
        DialogueStarted?.Invoke(CurrentDialogue);
        return true;
    }

    /// <summary>
    /// The index is the action's distance from SpawnItem_SpawnItemFromDialogue1, so that action
    /// spawns SpawnableItems[0]. An index outside the list, or no current dialogue, only logs an
    /// error.
    /// </summary>
    void HandleSpawnAction(PhraseActions action)
    {
        int index = action - PhraseActions.SpawnItem_SpawnItemFromDialogue1;
        List<ItemVariantId> spawnableItems = CurrentDialogue?.SpawnableItems;

        if (spawnableItems is null || index < 0 || index >= spawnableItems.Count)
        {
            Debug.LogError($"Invalid Spawnable item with index: {index}");
            return;
        }

        LevelManager levelManager = LevelManager.Instance;
        Level level;
        VoxelGrid grid;
        Vec2Int cell;

        switch (levelManager.Mode)
        {
            case LevelManagerModes.MultiCloud or LevelManagerModes.WorldMap:
                Debug.LogError($"Tried to spawn item in invalid mode: {levelManager.Mode}");
                return;
            default:
                level = LevelManager.Instance.Level;
                if (level == null)
                {
                    Debug.LogError("Tried to spawn item when level is null");
                    return;
                }

                grid = level.Grid;
                // The cell defaults to the middle of the grid, for example a 20×20 size gives cell
                // (10,10). In the overworld it takes a position from the island's
                // ItemSpawnPositions, and uses CentreCell when none is returned.
                cell = grid.Size / 2;
                if (levelManager.Mode == LevelManagerModes.Overworld)
                {
                    Vector3Int? itemSpawnPosition = levelManager.Overworld.CurrentIslandAsset.ItemSpawnPositions.Pick();
                    cell = itemSpawnPosition.HasValue ? itemSpawnPosition.Value.ToAnimo().XZ : level.Grid.CentreCell;
                }

                ItemVariantId item = spawnableItems[index];
                // If the chosen cell is blocked, offsets from IterateByDistance(5f) are added to
                // it and the first placeable cell is used; if none fits, the spawn is abandoned
                // with an error.
                if (!grid.CanPlace(item.Item, cell))
                {
                    Vec2Int? foundCell = null;
                    foreach (Vec2Int testCell in GridUtils.IterateByDistance(5f))
                    {
                        Vec2Int currentCell = testCell + cell;
                        if (!grid.CanPlace(item.Item, currentCell))
                        {
                            continue;
                        }

                        foundCell = currentCell;
                        break;
                    }

                    if (!foundCell.HasValue)
                    {
                        Debug.LogError("Could not find spawn location");
                        return;
                    }

                    cell = foundCell.Value;
                }

                GridTransform gridTransform = cell.ToSurfaceTransform(grid);
                level.Controller.TryAddItemToGridAndLevel(item, gridTransform, false);
                return;
        }
    }

    /// <summary>
    /// Does nothing unless the editor, UI and UI state exist and the current selection is a
    /// character; every case works on that character.
    /// </summary>
    static void HandlePanelAction(PhraseActions action)
    {
        LevelEditor editor = LevelEditor.Instance;
        AnimoUI ui = AnimoUI.Instance;
        UIState state = UIState.Instance;

        if (editor == null || ui == null || state == null)
        {
            return;
        }

        CharacterBehaviour selected = editor.GridSelection.CurrentBehaviour as CharacterBehaviour;
        if (selected == null)
        {
            return;
        }

        int characterId = selected.Character.CharacterId;
        switch (action)
        {
            default:
                return;
            case PhraseActions.AnimoPanel_OpenActions:
                state.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Actions;
                ui.ShowPanel(Panels.Character);
                break;
            case PhraseActions.AnimoPanel_Min:
                state.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Vision;
                ui.ShowPanel(Panels.Character);
                break;
            case PhraseActions.AnimoPanel_OpenNetwork:
                state.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Network;
                ui.ShowPanel(Panels.Character);
                break;
            // Writes the character asset's ImogenName into the save as the character's name, then
            // refreshes the name field and opens it for editing with its arrow shown.
            case PhraseActions.AnimoPanel_SetNameToImogenName:
                CharacterAsset impostorAsset = PrefabLibrary.Instance.GetCharacterAsset(characterId);
                CommonSaveData.SetCharacterName(characterId, impostorAsset.ImogenName);
                state.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.NameField.Update();
                ui.CharacterPanel.NameField.OnEditClicked();
                ui.CharacterPanel.NameField.Arrow.IsShowing = true;
                break;
            case PhraseActions.AnimoPanel_OpenCosmetics:
                state.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                state.IsCosmeticsTabEnabled = true;
                editor.GridSelection.SelectCharacter(characterId);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Cosmetics;
                ui.ShowPanel(Panels.Character);
                break;
            // Closes only when the character panel is the one showing, so any other open panel is
            // left alone.
            case PhraseActions.AnimoPanel_ClosePanel:
                if (ui.CurrentPanel == Panels.Character)
                {
                    ui.ShowPanel(Panels.None);
                }

                break;
        }
    }

    /// <summary>
    /// Acts only on quest islands. QuestIsland_SpawnAnimo spawns a character and then maps to no
    /// quest, so it returns there. The focus actions map to quests 1–5, with QuestIsland_Min as
    /// quest 1, and the camera focuses on that quest's first marker at zoom 0.
    /// </summary>
    static void HandleFocusQuestAction(PhraseActions action)
    {
        Level level = LevelManager.Instance.Level;
        if (level?.LevelType != LevelTypes.QuestIsland)
        {
            return;
        }

        if (action == PhraseActions.QuestIsland_SpawnAnimo)
        {
            SpawnIntroCharacter(level);
        }

        int? questId = action switch
        {
            PhraseActions.QuestIsland_Min => 1,
            PhraseActions.QuestIsland_FocusQuest2 => 2,
            PhraseActions.QuestIsland_FocusQuest3 => 3,
            PhraseActions.QuestIsland_FocusQuest4 => 4,
            PhraseActions.QuestIsland_FocusQuest5 => 5,
            _ => null
        };

        if (!questId.HasValue)
        {
            return;
        }

        QuestBehaviour questBehaviour = LevelManager.Instance.Overworld.IslandController.GetQuestBehaviour(questId.Value);
        QuestMarkerBehaviour marker = questBehaviour == null ? null : questBehaviour.Markers[0];
        if (marker != null)
        {
            LevelEditor.Instance.CameraController.Focus(marker, 0);
        }
    }

    /// <summary>
    /// Candidates are unlocked characters that are not training; if there are none, unlocked
    /// characters in training are used instead. If that is empty too, Pick gives null and the intro
    /// character is used. The pooled list is released when the method returns.
    /// </summary>
    static void SpawnIntroCharacter(Level level)
    {
        Vec3Int spawnPosition = LevelManager.Instance.Overworld.CurrentIslandAsset.AnimoSpawnPosition.ToAnimo();
        using PooledList<int> _ = PooledList<int>.Acquire(out List<int> impostors);
        foreach (CharacterAsset impostor in PrefabLibrary.Instance.Characters)
        {
            if (CommonSaveData.IsCharacterUnlocked(impostor.Id))
            {
                if (!TrainingSessionManager.Instance.IsAgentTraining(impostor.Id))
                    impostors.Add(impostor.Id);
            }
        }

        // Only Animo in training are left, so one of them comes.
        if (impostors.Count == 0)
        {
            foreach (CharacterAsset impostor in PrefabLibrary.Instance.Characters)
            {
                if (CommonSaveData.IsCharacterUnlocked(impostor.Id))
                {
                    if (TrainingSessionManager.Instance.IsAgentTraining(impostor.Id))
                        impostors.Add(impostor.Id);
                }
            }
        }

        int chosenImpostor = impostors.Pick() ?? PrefabLibrary.Instance.IntroCharacter.Id;
        level.Controller.TryAddCharacterToGridAndLevel(chosenImpostor, new GridTransform(spawnPosition), false);
    }

    /// <summary>
    /// A null dialogue is replaced by MissingDialogue and logged. The said flag is set before the
    /// story-state check, so a dialogue skipped because Imogen is absent still counts as said and,
    /// if OneTimeOnly, will not play later without force.
    /// </summary>
    public void TriggerDialogue(Dialogue dialogue, bool force = false)
    {
        if (dialogue == null)
        {
            dialogue = MissingDialogue;
            Debug.LogError("Missing Dialogue!");
        }

        if (dialogue.OneTimeOnly && !force && CommonSaveData.HasSaidDialogue(dialogue.DialogueId))
        {
            return;
        }

        CommonSaveData.SetSaidDialogue(dialogue.DialogueId, true);

        StoryState storyState = CommonSaveData.GetCurrentStoryState();
        if (storyState != null)
        {
            if (storyState.IsImogenPresent == false)
            {
                return;
            }
        }

        if (CurrentDialogue == null)
        {
            DoTrigger(dialogue);
        }
        else
        {
            _pendingDialogues.Enqueue(dialogue);
        }
    }

    /// <summary>
    /// Checks the current phrase, then every phrase of the current dialogue (including those
    /// already passed), then every queued dialogue.
    /// </summary>
    public bool IsActionEnqueued(PhraseActions actionTrigger)
    {
        if (CurrentPhrase?.Action == actionTrigger)
        {
            return true;
        }

        if (CurrentDialogue)
        {
            foreach (DialoguePhrase currentPhrase in CurrentDialogue.Phrases)
            {
                if (currentPhrase.Action == actionTrigger)
                {
                    return true;
                }
            }
        }

        foreach (Dialogue dialogue in _pendingDialogues)
        {
            foreach (DialoguePhrase phrase in dialogue.Phrases)
            {
                if (phrase.Action == actionTrigger)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when the dialogue is playing or still queued; a null argument throws rather than
    /// returning false.
    /// </summary>
    public bool IsDialogueEnqueued(Dialogue dialogue)
    {
        if (dialogue == null)
        {
            throw new ArgumentNullException();
        }

        if (CurrentDialogue == dialogue)
        {
            return true;
        }

        return _pendingDialogues.Contains(dialogue);
    }
}
