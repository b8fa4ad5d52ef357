/*
 * Runs the tutorial quest on an island. Initialize resets saved progress for every quest on the
 * island and waits until the level is playing. It then clears crystals, locks down the UI through
 * the shared UIState and wakes the intro character. After that it plays the chapters in order,
 * each gated by the saved tutorial state so that a resumed tutorial skips the chapters already
 * finished. While the chapters run, dialogue phrase actions are turned into UI and scene changes.
 * Reminder objects and per-frame button-click flags are exposed as public members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Controller for the tutorial quest.
/// </summary>
public class TutorialQuestController : QuestIslandController
{
    [Header("SharedObjects")]
    public GameObject PositionHighlight;
    /// <summary>
    /// This canvas is detached from its parent in Initialize. Because of that, OnDestroy has to
    /// destroy it explicitly.
    /// </summary>
    public GameObject ReminderCanvas;
    public UnityEngine.UI.Button DoItForMeButton;
    public UnityEngine.UI.Button SkipButton;

    /// <summary>
    /// The character whose id is used for waking, selecting and putting to sleep, and who is passed
    /// to every chapter.
    /// </summary>
    public CharacterAsset IntroCharacter;

    /// <summary>
    /// Active reminder. Only one can remain on at a time.
    /// Should just be a red alert next to the relevant reminder.
    /// </summary>
    [ReadOnly, SerializeField]
    private GameObject CurrentReminder;

    /// <summary>
    /// How long it takes before you get a gentle reminder to click the relevant button.
    /// </summary>
    public float ReminderDelaySecs = 4;

    /// <summary>
    /// Reflects the current lifecycle phase for debugging purposes.
    /// Useful if you manually start the quest in the editor and not sure what state it's in.
    /// </summary>
    [Header("Debug State"), ReadOnly, SerializeField]
    private string DebugPhase;

    /// <summary>
    /// These hold the frame numbers of the last clicks. They are compared with Time.frameCount, so
    /// a click reads as true only during the frame in which it happened.
    /// </summary>
    private int _doItButtonClickFrame, _skipButtonClickFrame;
    /// <summary>Contains all state in which UI is hidden/modified.</summary>

    public UIState State => UIState.Instance;

    [Header("Chapters")]
    [SerializeField]
    private IntroTutorialChapter IntroChapter;

    [Space, SerializeField]
    private DenseTutorialChapter DenseChapter;

    [Space, SerializeField]
    private SparseTutorialChapter SparseChapter;

    [Space, SerializeField]
    private FjordTutorialChapter FjordChapter;

    /// <summary>
    /// Because this is async void, callers cannot await it, and any exception thrown outside the
    /// try block is not returned to them. The reset loop runs before base.Initialize, so the base
    /// controller sees every island quest as incomplete, with zero attempts and its manual lock
    /// reset.
    /// </summary>
    public override async void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        foreach (QuestAsset questAsset in controller.IslandAsset.QuestAssets)
        {
            CommonSaveData.SetQuestCompleted(questAsset.QuestId, false);
            CommonSaveData.SetQuestAttempts(questAsset.QuestId, 0);
            questAsset.Options.UnlockCondition.ResetManualLock(questAsset.QuestId);
        }

        base.Initialize(controller, questBehaviours);

        // Yields once per frame until the level plays. Cancellation ends the method quietly,
        // before any UI state has been changed.
        while (!controller.Level.IsPlaying)
        {
            try
            {
                await YieldAndLogPhase("WaitForPlay");
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        // This is a using declaration, so the lease is disposed only when Initialize finishes,
        // after the whole tutorial, not right after this loop.
        using var crystals = controller.Level.Grid.LeaseObjectsOfType<CrystalObject>();
        foreach (var crystal in crystals.List)
        {
            crystal.DestroyImmediate();
        }

        // configuration
        State.DisableAll();
        // Only one reward is allowed. The item bar holds only crystal variant 0, and only
        // CrystalRewards categories pass the filter.
        State.MaxRewardCount = 1;
        CommonSaveData.SetItemBarItems(new List<ItemVariantId?> { new(TypeIds.Crystal, 0) });
        State.CategoryFilter = static it => it is CrystalRewards;

        CharacterBehaviour intro = controller.Level.Controller.GetCharacterBehaviour(IntroCharacter.Id);
        int introId = intro.Character.CharacterId;
        CommonSaveData.SetCharacterUnlocked(introId, true);

        var manager = LevelManager.Instance;
        // wake up if not unlocked or sleeping
        (string state, int? waitType) location = manager.GetAgentLocation(introId);
        // A non-null wait type is the same condition PutAnimoToSleep treats as already waiting, so
        // here it triggers a wake-up.
        if (location.waitType.HasValue)
        {
            manager.WakeUpCharacter(introId);
        }

        // Place the canvas on this transform, not the child of the marker.
        if (ReminderCanvas)
        {
            // Passing null moves the canvas to the scene root.
            ReminderCanvas.transform.SetParent(null);
        }

        // Every chapter is initialized before any of them plays, including chapters that the saved
        // state will skip.
        IntroChapter.Initialize(this);
        DenseChapter.Initialize(this);
        SparseChapter.Initialize(this);
        FjordChapter.Initialize(this);

        DialogueManager dialogueManager = DialogueManager.Instance;
        // The handler is removed in the finally block, so it is unsubscribed on every exit path
        // from the try block.
        dialogueManager.DialoguePhraseStarted += OnPhraseStarted;
        try
        {
            // narrate first half of tutorial until you're at the edge of the chart room
            if (CommonSaveData.GetTutorialState() == TutorialStates.NotPassedFirstLesson)
            {
                // Each chapter plays only if the saved state equals the value written by the
                // previous step. For example, a saved CompletedIntro skips the intro, plays the
                // dense chapter and then writes CompletedDense.
                await IntroChapter.PlayAsync(intro);
                CommonSaveData.SetTutorialState(TutorialStates.CompletedIntro);
            }

            State.IsAnimoStatusEnabled = true;
            State.IsCameraMoveEnabled = true;

            if (CommonSaveData.GetTutorialState() == TutorialStates.CompletedIntro)
            {
                await DenseChapter.PlayAsync(intro);

                CommonSaveData.SetTutorialState(TutorialStates.CompletedDense);
            }

            // This runs whether or not the dense chapter was just played.
            CommonSaveData.SetManualUnlockClear(DenseChapter.Quest.QuestId, true);

            State.IsAnimoStatusEnabled = true;
            State.IsRewardPanelEnabled = true;
            State.IsNameBarEnabled = true;
            State.IsTrainingGraphEnabled = true;
            State.IsCosmeticsTabEnabled = true;
            State.IsAnimoPanelEnabled = true;
            State.AmountFilter = null;

            if (CommonSaveData.GetTutorialState() == TutorialStates.CompletedDense)
            {

                // After this point the state becomes CompletedAll whatever the saved state was
                // before, so a later run skips every chapter.
                await FjordChapter.PlayAsync(intro);
            }

            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            manager.OpenWorldMap();
        }
        catch (OperationCanceledException) { }
        catch (Exception exc)
        {
            // Any other failure is logged and the tutorial is still marked complete with the world
            // map opened, so the flow ends the same way a normal finish does. A cancellation
            // leaves the saved state unchanged.
            Debug.LogException(exc);

            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            manager.OpenWorldMap();
        }
        finally
        {
            dialogueManager.DialoguePhraseStarted -= OnPhraseStarted;
        }
    }

    public LevelEditor LevelEditor => global::LevelEditor.Instance;

    /// <summary>
    /// Maps tutorial phrase actions to side effects. Any action without a case here is ignored.
    /// </summary>
    private void OnPhraseStarted(Dialogue dialogue, DialoguePhrase phrase)
    {
        LevelEditor editor = LevelEditor;
        LevelManager manager = editor.LevelManager;

        int introId = IntroCharacter.Id;

        switch (phrase.Action)
        {
            case global::PhraseActions.Tutorial_SelectAnimo:

                editor.GridSelection.SelectCharacter(introId);

                break;
            case global::PhraseActions.Tutorial_PutAnimoToSleep:
                PutAnimoToSleep(manager, IntroCharacter);
                break;

            case global::PhraseActions.Tutorial_EnableRewardPanel:
                State.IsRewardPanelEnabled = true;
                break;

            case global::PhraseActions.Tutorial_EnableNameBox:
                State.IsNameBarEnabled = true;
                break;

            case global::PhraseActions.Tutorial_ActivateVision:
                GlobalVisionShader.IsVisionEnabled = true;
                break;

            case global::PhraseActions.Tutorial_DeactivateVision:
                GlobalVisionShader.IsVisionEnabled = false;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed1x:
                LevelEditor.CloudSpeed = 1f;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed2x:
                LevelEditor.CloudSpeed = 2f;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed4x:
                LevelEditor.CloudSpeed = 4f;
                break;
        }
    }

    /// <summary>
    /// Returns early if the character already has a wait type or if the manager is not in Overworld
    /// mode. Otherwise it places a new object for the character at the grid center of the first
    /// training-cloud level and saves that level to the database.
    /// </summary>
    static void PutAnimoToSleep(LevelManager manager, CharacterAsset characterAsset)
    {
        (string _, int? waitType) = manager.GetAgentLocation(characterAsset.Id);
        if (waitType != null)
        {
            return;
        }

        if (manager.Mode != LevelManagerModes.Overworld)
        {
            return;
        }

        CloudLevel cloudLevel = manager.TrainingCloud.CloudLevels[0];
        CharacterObject characterObject = new(characterAsset.Id, characterAsset.HuskId);

        var levelData = cloudLevel.LevelData;
        Vec2Int center = levelData.SavedGrid.Size / 2;

        levelData.SavedGrid.PlaceOnImmediate(characterObject, center);

        AnimoSystem.Database.Levels.Update(levelData);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UnityYieldAwaitable YieldAndLogPhase(string debugPhase)
    {
        // The phase name is stored before yielding, so the inspector shows what the awaiting code
        // is waiting for.
        DebugPhase = debugPhase;
        return new UnityYieldAwaitable(this);
    }

    /// <summary>
    /// Keeps at most one reminder active. Passing the current reminder does nothing, and passing
    /// null only turns off the current one.
    /// </summary>
    public void ActivateReminder(GameObject reminder)
    {
        // no sense in reactivating the same reminder
        if (CurrentReminder == reminder)
        {
            return;
        }

        // deactivate the current reminder (if any)
        if (CurrentReminder)
        {
            CurrentReminder.SetActive(false);
            CurrentReminder = null;
        }

        // activate new reminder
        CurrentReminder = reminder;
        if (CurrentReminder)
        {
            CurrentReminder.SetActive(true);
        }
    }

    /// <summary>
    /// With no argument, or with the current reminder, the active reminder is turned off. Any other
    /// reminder is ignored.
    /// </summary>
    public void DeactivateReminder(GameObject reminder = null)
    {
        if (CurrentReminder == null)
        {
            return;
        }

        // deactivate current reminder
        if (reminder == CurrentReminder || reminder == null)
        {
            CurrentReminder.SetActive(false);
            CurrentReminder = null;
        }
    }

    /// <summary>
    /// The cheat flag is checked every frame, and the save state and island load run on every frame
    /// in which it is set.
    /// </summary>
    protected void Update()
    {
        if (CheatCodes.SkippedTutorial)
        {
            Overworld overworld = LevelManager.Instance.Overworld;
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            overworld.LoadIsland(PrefabLibrary.Instance.MainIsland);
            overworld.Open(false);
        }

        if (ReminderCanvas && AnimoUI.Instance)
        {
            // The canvas is shown only when a dialogue box exists and is not showing. If
            // DialogueBox is null, the pattern fails and the canvas is hidden.
            ReminderCanvas.SetActive(AnimoUI.Instance.DialogueBox is { IsShowing: false });
        }
    }

    private void OnDestroy()
    {
        // Puts the shared UI flags and filters back to their defaults, undoing the restrictions
        // set by Initialize.
        State.ResetState();
        Destroy(ReminderCanvas);
    }

    private void Awake()
    {
        // The listeners only record the frame of the click. Code that wants to react has to poll
        // during that same frame.
        DoItForMeButton.onClick.AddListener(() =>
        {
            _doItButtonClickFrame = Time.frameCount;
        });

        SkipButton.onClick.AddListener(() =>
        {
            _skipButtonClickFrame = Time.frameCount;
        });
    }

    public bool WasDoItForMeButtonClicked() => _doItButtonClickFrame == Time.frameCount;

    public bool WasSkipButtonClicked() => _skipButtonClickFrame == Time.frameCount;
}
