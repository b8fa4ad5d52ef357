/*
 * Runs the title and loading screen. Awake wires the menu buttons. Update then reflects
 * AnimoSystem.SystemState each frame in the consent, error, disclaimer and progress UI, and in
 * Animator bools. Tutorial progress and demo mode decide which start buttons are shown. BeginGame
 * locks the UI, plays the begin animation, waits LoadSceneDelay seconds and then loads the next
 * scene in build order.
 */
using System;
using System.Collections;
using System.Text;
using FMODUnity;
using Newtonsoft.Json.Linq;
using TMPro;
using BrivoRo.Animo;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenController : MonoBehaviour {
    [Header("Animator")] public Animator Animator;
    [AnimatorParameter] public int Anim_DidBegin;
    [AnimatorParameter] public int Anim_HasConsent;
    [AnimatorParameter] public int Anim_IsInstallFinished;

    [Header("Installation and Intro")] public GameObject InstallConsent;
    public GameObject BadDatabaseNotice;
    public GameObject InstallErrorNotice;
    public TextMeshProUGUI InstallationText;
    public Slider InstallationBar;
    public float LoadSceneDelay;
    public GameObject DemoDisclaimer;
    public GameObject RestartDisclaimer;
    [ReadOnly] public bool HasShownDemoDisclaimer = false;

    [Header("Buttons")] public Button BeginGameButton;
    public Button ContinuegameButton;
    public Button SkipTutorialButton;
    public Button RestartFromBeginningButton;

    public Button OptionsButton;
    public Button CreditsButton;

    public Button ExitButton;

    public Button DemoButton;

    [Header("Panels")] public GameObject QuitConfirmPanel;

    public SettingsPanel SettingsScreen;
    public GameObject CreditsScreen;

    public TMP_Text BuildInfo;

    public CanvasGroup UICanvasGroup;

    // Use this for initialization
    private void Awake() {
        BuildInfo.text = GetBuildInfo();

        // Listeners run in the order they were added, so the analytics call comes before the scene
        // load starts.
        BeginGameButton.onClick.AddListener(Analytics.BeginPressed);
        BeginGameButton.onClick.AddListener(() => StartCoroutine(BeginGame()));

        ContinuegameButton.onClick.AddListener(() => StartCoroutine(BeginGame()));

        OptionsButton.onClick.AddListener(() => SettingsScreen.IsShowing = !SettingsScreen.IsShowing);

        CreditsButton.onClick.AddListener(() => CreditsScreen.SetActive(!CreditsScreen.activeSelf));

        SkipTutorialButton.onClick.AddListener(() => {
            Analytics.SkipTutorialPressed();
            // The tutorial is marked complete before loading, so LevelManager.Initialize then
            // picks the main island.
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            StartCoroutine(BeginGame());
        });

        RestartFromBeginningButton.onClick.AddListener(() => { RestartDisclaimer.SetActive(true); });

        // Setup quit button
        ExitButton.onClick.AddListener(() => QuitConfirmPanel.SetActive(true));
    }

    public static string GetBuildInfo() {
        var str = new StringBuilder();
        str.Clear();
        // When the cloud build manifest exists in Resources, its JSON is re-indented for display.
        // Otherwise a fixed notice is shown.
        var manifest = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
        if (manifest) {
            var formatted = JToken.Parse(manifest.text).ToString(Newtonsoft.Json.Formatting.Indented);
            str.AppendLine(formatted);
        } else {
            str.AppendLine("\n\n   No Build Info! This build was made out of process  \n\n");
        }

        return str.ToString();
    }

    /// <summary>
    /// Button visibility is updated only while this flag is set.
    /// </summary>
    public bool DoUpdate;

    private void UpdateButtonVisibility() {
        if (!DoUpdate) {
            return;
        }

        // For example, NotPassedFirstLesson shows only Begin. CompletedAll in demo mode shows
        // Continue and Restart but hides Skip.
        var state = CommonSaveData.GetTutorialState();
        var hasSaveData = state != TutorialStates.NotPassedFirstLesson;
        var isChapter1 = state != TutorialStates.CompletedAll;
        var isDemo = EditorPrefUtils.IsDemoMode;

        BeginGameButton.gameObject.SetActive(!hasSaveData);
        ContinuegameButton.gameObject.SetActive(hasSaveData);
        RestartFromBeginningButton.gameObject.SetActive(hasSaveData && isDemo);
        SkipTutorialButton.gameObject.SetActive(isChapter1 && isDemo);
        SkipTutorialButton.gameObject.SetActive(isChapter1 && isDemo);
    }

    private void Update() {
        // This flag latches. Once the disclaimer has been active it stays true, so the automatic
        // display below happens only once.
        HasShownDemoDisclaimer |= DemoDisclaimer.activeSelf;

        UpdateButtonVisibility();
        // Any audio override is cancelled every frame while this screen is running.
        var audio = AudioManager.Instance?.Override;
        if (audio != null) {
            AudioManager.CancelOverride(audio);
        }

        var state = AnimoSystem.SystemState;
        InstallConsent.SetActive(state == AnimoSystemStates.Uninstalled);

        var installFinished = state == AnimoSystemStates.Complete;
        if (!HasShownDemoDisclaimer && installFinished && EditorPrefUtils.IsDemoMode) {
            DemoDisclaimer.SetActive(true);
        }

        Animator.TrySetBool(Anim_IsInstallFinished, installFinished);

        BadDatabaseNotice.SetActive(state == AnimoSystemStates.BadDatabase);
        InstallErrorNotice.SetActive(state == AnimoSystemStates.FailedInitialization);

        // The message depends on the state. A null message hides the installation text.
        string message =
            state switch {
                AnimoSystemStates.Uninstalled          => null,
                AnimoSystemStates.Installing           => RuntimeTrainerInstaller.Phase switch {
                    SetupPhase.Failed     => "Installation Failed",
                    SetupPhase.None       => "Install Not Started",
                    SetupPhase.Installing => RuntimeTrainerInstaller.LastInstallerOutput,
                    SetupPhase.Done       => "Installation Complete",
                    _                     => throw new ArgumentOutOfRangeException(),
                },
                AnimoSystemStates.InitializingAnalytics => "Initializing Analytics",
                _                                      => null,
            };

        InstallationText.text = message;
        InstallationText.gameObject.SetActive(message != null);
        InstallationBar.gameObject.SetActive(state == AnimoSystemStates.Installing);
        InstallationBar.value = RuntimeTrainerInstaller.GetProgress();

        // Consent counts as given for any state other than the enum's default value and
        // Uninstalled.
        Animator.TrySetBool(Anim_HasConsent, state != default && state != AnimoSystemStates.Uninstalled);
    }

    private void LateUpdate() {
        DemoButton.gameObject.SetActive(EditorPrefUtils.IsDemoMode);
        UpdateButtonVisibility();
    }

    public void OnRestartGame() {
        Analytics.RestartGamePressed();
        AnimoSystem.ClearSaveData();
        StartCoroutine(BeginGame());
    }

    private IEnumerator BeginGame() {
        // Interaction is disabled during the delay so repeated presses cannot start extra loads.
        UICanvasGroup.interactable = false;
        Animator.TrySetBool(Anim_DidBegin, true);
        yield return new WaitForSeconds(LoadSceneDelay);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        UICanvasGroup.interactable = true;
    }

    public void OnConsentProvided() {
        // Starts installation. Update then shows its progress through SystemState.
        AnimoSystem.Instance.Install();
    }
}
