/*
 * Bootstraps the game's runtime services as one persistent Unity object. Awake claims the static
 * Instance, then InitializeInternal loads the saved version, opens the on-disk database, prunes
 * agents, seeds default save data, starts analytics and training sessions, and checks whether the
 * trainer runtime is installed. State records how far that got. Static accessors such as Database
 * read through Instance, so they need Awake to have run. While State is Complete, Update flushes
 * save data each frame. OnApplicationQuit shuts services down in a fixed order, and Install moves
 * an Uninstalled system to Complete by running the installer.
 */
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AnimoSystem : MonoBehaviour
{
    public static AnimoSystem Instance { get; private set; }
    private AnimoDatabase _database;
    /// <summary>
    /// Throws a NullReferenceException if read before any Awake has set Instance; SystemState is
    /// the null-tolerant way to check readiness.
    /// </summary>
    public static AnimoDatabase Database => Instance._database;
    public static PrefabLibrary Library => PrefabLibrary.Instance;

    public static AnimoSystemStates SystemState => Instance == null ? AnimoSystemStates.Uninitialized : Instance.State;
    public static AgentModelManager ModelManager { get; private set; }

    [SerializeField, ReadOnly]
    AnimoSystemStates State;
    private static string DatabasePath => System.IO.Path.Combine(Application.persistentDataPath, "Database");

    async public void Awake()
    {
        // A second copy, for example one placed in a later scene, destroys itself so the first
        // Instance and its state survive.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);
        Application.targetFrameRate = 60;
        try
        {
            State = AnimoSystemStates.Uninitialized;
            // Awake cannot be awaited, so other code must poll SystemState to learn when startup
            // finishes; any exception from the awaited steps lands in the catch below and becomes
            // FailedInitialization.
            State = await InitializeInternal();

            if (State == AnimoSystemStates.Uninstalled)
            {
                // Build index 0 is taken to be the loading scene that calls Install; starting from
                // any other scene without an install only logs an error.
                if (SceneManager.GetActiveScene().buildIndex != 0)
                    Debug.LogError("Runtime not installed! Play from the loading scene first!");
            }
        }
        catch (System.Exception ex)
        {
            State = AnimoSystemStates.FailedInitialization;
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Only valid from Uninstalled. An installer result other than Done sets FailedInitialization
    /// before throwing, so the state never stays at Installing.
    /// </summary>
    async public void Install()
    {
        if (State != AnimoSystemStates.Uninstalled)
            throw new System.Exception("System Not Ready For Install");

        State = AnimoSystemStates.Installing;

        var result = await RuntimeTrainerInstaller.Initialize();
        if (result != SetupPhase.Done)
        {
            State = AnimoSystemStates.FailedInitialization;
            throw new System.Exception("Failed To Install");
        }

        State = AnimoSystemStates.Complete;
    }

    /// <summary>
    /// Returns null instead of throwing when Initialize fails, so InitializeInternal can map a read
    /// error to BadDatabase.
    /// </summary>
    AnimoDatabase InitDatabase()
    {
        var database = new AnimoDatabase(DatabasePath);
        try
        {
            database.Initialize();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Could not initialize Database due to file read error.");
            Debug.LogException(e);
            return null;
        }

        return database;
    }

    /// <summary>
    /// Step order matters: PruneDatabase and CreateDefaultData read Database through Instance, and
    /// the checkpoint hook and ModelManager need the database open. A missing saved version or an
    /// unreadable database returns BadDatabase early, and a missing Library throws. Prune and
    /// analytics failures are only logged, and startup continues.
    /// </summary>
    async Task<AnimoSystemStates> InitializeInternal()
    {
        var savedVersion = CommonSaveData.LoadVersion();

        if (savedVersion == null)
        {
            State = AnimoSystemStates.BadDatabase;
            return State;
        }

        if (Library == null)
        {
            throw new System.Exception("Could not load Prefab Library");
        }

        _database = InitDatabase();
        if (_database == null)
        {
            State = AnimoSystemStates.BadDatabase;
            return State;
        }

        
        try { PruneDatabase(); }
        catch (System.Exception e) { Debug.LogWarning("Could Not Prune Database Due to error\n" + e); }

        CreateDefaultData();

        State = AnimoSystemStates.InitializingAnalytics;
        try { await AnalyticsManager.Initialize(); }
        catch (System.Exception e) { Debug.LogError("Analytics Failed to Initialize"); Debug.LogException(e); }

        CommonSaveData.WriteToDiskIfNecessary();

        TrainingSessionManager.Initialize(Library.CloudCount);

        // Subscribed only when startup gets this far; the handler forwards inserted checkpoints,
        // not updates or deletes, to analytics.
        Database.Checkpoints.TableModified += OnCheckpointModification;

        ModelManager = new AgentModelManager(Database);
        
        if (await RuntimeTrainerInstaller.IsInstalledAsync())
        {
            Debug.Log("Trainer Install: Already Installed");
            State = AnimoSystemStates.Complete;
        }
        else
            State = AnimoSystemStates.Uninstalled;

        return State;
    }

    void OnApplicationFocus(bool focus) => Analytics.ApplicationFocusChanged(focus);

    static void OnCheckpointModification(CheckpointData data, ModificationType modificationType)
    {
        if (modificationType == ModificationType.Insert)
            Analytics.CheckpointAdded(data);
    }

    /// <summary>
    /// Kills training sessions before wiping the database and save data, then reseeds the defaults
    /// that a fresh start would create.
    /// </summary>
    public static void ClearSaveData()
    {
        TrainingSessionManager.KillAll();
        Database.Clear();
        CommonSaveData.Clear();
        CreateDefaultData();
        Analytics.DataCleared();

    }

    /// <summary>
    /// Runs on every startup and after a clear. A character that already has a saved name keeps it;
    /// only unnamed characters get their AutonimoName.
    /// </summary>
    public static void CreateDefaultData()
    {
        var library = Library;

        foreach(var character in library.Characters)
        {
            var characterId = character.Id;
            
            // Name characters that have no name yet
            var imogenName = CommonSaveData.GetCharacterName(characterId);
            if (imogenName == null)
                CommonSaveData.SetCharacterName(characterId, character.AutonimoName);

            // Auto Unlock the basic bricks - as these are part of the tutorial - need to be available from the start
            CommonSaveData.SetItemUnlocked(new(TypeIds.Brick, 0), true, false);
            CommonSaveData.LastUnlockedItem = null;
        }

        var mainIslandState = library.MainIsland.GetOrCreateLevel(false);

        var tutorialIslandState = library.TutorialIsland.GetOrCreateLevel(true);

        CommonSaveData.SetCharacterUnlocked(library.IntroCharacter.Id, true);
    }

    private void Update()
    {
        if (State == AnimoSystemStates.Complete)
        {
            CommonSaveData.WriteToDiskIfNecessary();
            
        }

        // While the cheat flag is set, every unlock is reapplied on each frame.
        if (CheatCodes.UnlockEverything)
        {
            CommonSaveData.UnlockAllItems();
            CommonSaveData.UnlockAllCharacters();
            CommonSaveData.UnlockAllCosmetics();
            CommonSaveData.WatchAllCinematics();
            CommonSaveData.VisitAllIslands();
        }
    }

    /// <summary>
    /// Skips cleanup unless startup reached Complete. The order closes the open level and kills
    /// sessions before the save data is closed and the models are disposed.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (State != AnimoSystemStates.Complete)
            return;

        if (LevelManager.Instance != null)
            LevelManager.Instance.CloseCurrent();

        TrainingSessionManager.KillAll();
        
        CommonSaveData.Close();
        ModelManager.Dispose();
    }

    /// <summary>
    /// Runs each stored agent through Validate and writes it back with Update.
    /// </summary>
    public void PruneDatabase()
    {
        var database = Database;
        foreach (var agent in database.Agents)
        {
            database.Agents.Validate(agent);
            database.Agents.Update(agent);
        }
    }
}
