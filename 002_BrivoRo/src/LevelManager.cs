/*
 * Switches the scene between the overworld island, the training clouds and the world map, and
 * tracks which one is active. The Open methods only record a pending target in the _target fields,
 * set Animator parameters and start a camera blend. The matching Anim_On*Enter method then closes
 * the old mode through CloseCurrent, opens the new one, commits Mode and clears the pending
 * target. Because of this, a repeated Open call made while a switch is already pending is ignored.
 * The class also finds, removes and resets characters across the live island grid, the cloud
 * levels and the saved levels in the database.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class LevelManager : MonoBehaviour {
    /// <summary>
    /// Cached singleton. It is set in Awake and cleared in OnDestroy.
    /// </summary>
    private static LevelManager _Instance;

    public static LevelManager Instance {
        get {
            // When the cache is empty, the scene is searched only while playing. In edit mode the
            // getter returns whatever is cached, which may be null.
            if (!_Instance && Application.isPlaying) {
                return _Instance = FindObjectOfType<LevelManager>();
            }

            return _Instance;
        }
    }

    [Header("SceneRefs")] [SerializeField] private CameraController CameraController = default;
    public Animator Animator = default;

    public LevelEditor Editor = default;

    public LevelManagerModes Mode { get; private set; }
    [Header("Modes")] public Overworld Overworld;

    [CanBeNull]
    public Level Level {
        // MultiCloud and WorldMap have no single level, so they yield null. TrainingCloud reads
        // its level from the currently open cloud.
        get =>
            Mode switch {
                LevelManagerModes.Overworld       => Overworld.Level,
                LevelManagerModes.TrainingCloud   => TrainingCloud.CurrentCloud.Level,
                LevelManagerModes.MultiCloud      => null,
                LevelManagerModes.WorldMap        => null,
                _                                 => throw new ArgumentOutOfRangeException(),
            };
    }

    public TrainingCloud TrainingCloud;
    public WorldMap WorldMap;

    [Header("Animation")] [AnimatorParameter] public int Anim_Mode;
    [AnimatorParameter] public int Anim_CloudIndex;
    public float FadeoutAmount;

    /// <summary>
    /// These fields hold the pending transition. Each Open method sets them, and the matching
    /// Anim_On*Enter method clears them.
    /// </summary>
    private LevelManagerModes? _targetMode = null;
    private IslandAsset _targetIslandAsset = null;
    private int? _targetCloudIndex = null;

    private void Awake() => _Instance = this;
    private void OnDestroy() {
        // Clears the cache only if it still points at this object, so destroying a second instance
        // leaves the live one registered.
        if (Instance == this) {
            _Instance = null;
        }
    }

    public void Anim_OnMapEnter() {
        // CloseCurrent runs before Mode is changed, so it still sees the mode that is being left.
        CloseCurrent(LevelManagerModes.WorldMap);
        WorldMap.Open();
        Mode = LevelManagerModes.WorldMap;
        _targetMode = null;
        CameraController.IsInTrainingView = false;
    }

    public void Anim_OnCloudEnter() {
        // A null target index means the multi-cloud view, and any index means one training cloud.
        // For example, OpenCloud(null) lands in MultiCloud.
        var trainingMode = _targetCloudIndex == null ? LevelManagerModes.MultiCloud : LevelManagerModes.TrainingCloud;
        // The target index is passed so that a direct MultiCloud to TrainingCloud switch can tell
        // TrainingCloud.Close which cloud it is heading to.
        CloseCurrent(trainingMode, _targetCloudIndex);
        TrainingCloud.CurrentIndex = _targetCloudIndex;
        TrainingCloud.Open();
        Mode = trainingMode;
        _targetMode = null;
        _targetCloudIndex = null;
        CameraController.IsInTrainingView = true;
    }

    public void Anim_OnOverworldEnter() {
        CloseCurrent(LevelManagerModes.Overworld);
        // The island is reloaded only when it differs from the loaded one. Re-entering the same
        // island keeps its current in-memory state.
        if (_targetIslandAsset != Overworld.CurrentIslandAsset) {
            Overworld.LoadIsland(_targetIslandAsset);
        }

        Overworld.Open();
        Mode = LevelManagerModes.Overworld;
        _targetIslandAsset = null;
        _targetMode = null;

        CameraController.IsInTrainingView = false;
    }

    public void Initialize() {
        InitializeCamera();
        var isPastTutorial = CommonSaveData.GetTutorialState() == TutorialStates.CompletedAll;

        // Tutorial progress decides the first island. Anim_OnOverworldEnter is then called
        // directly, so the first island opens at once without waiting on the Animator.
        OpenOverworld(isPastTutorial ? PrefabLibrary.Instance.MainIsland : PrefabLibrary.Instance.TutorialIsland);
        Anim_OnOverworldEnter();
    }

    private void InitializeCamera() {
        // EventSystem.current is captured once. The handlers below toggle that same instance.
        var eventSystem = EventSystem.current;
        // Disable the UI while we are blending the camera
        CameraController.BlendStarted += () => eventSystem.enabled = false;
        // Re-enable the UI when we complete it
        CameraController.BlendCompleted += () => eventSystem.enabled = true;
    }

    public void ReopenOverworld() => OpenOverworld(Overworld.CurrentIslandAsset);

    public void OpenOverworld(IslandAsset islandAsset) {
        // The first guard skips the call if this island is already showing. The second skips it if
        // a switch to this island is already pending.
        if (Mode == LevelManagerModes.Overworld && Overworld.CurrentIslandAsset == islandAsset) {
            return;
        }

        if (_targetMode == LevelManagerModes.Overworld && _targetIslandAsset == islandAsset) {
            return;
        }

        _targetIslandAsset = islandAsset;
        _targetMode = LevelManagerModes.Overworld;
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode);
        // Only the target is recorded here. Mode and the loaded island change later, in
        // Anim_OnOverworldEnter.
        CameraController.BlendTo(Overworld.transform.position);
    }

    public void ReopenCloud() => OpenCloud(TrainingCloud.CurrentIndex);

    public void OpenCloud(int? index) {
        // For example, OpenCloud(2) returns at once if cloud 2 is already open or already pending.
        if (Mode == LevelManagerModes.TrainingCloud && TrainingCloud.CurrentIndex == index) {
            return;
        }

        if (_targetMode == LevelManagerModes.TrainingCloud && _targetCloudIndex == index) {
            return;
        }

        _targetCloudIndex = index;
        _targetMode = LevelManagerModes.TrainingCloud;

        // A null index is sent to the Animator as -1.
        Animator.TrySetInteger(Anim_CloudIndex, index ?? -1);
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode);

        // Moving between clouds skips the Animator round trip and commits at once. This relies on
        // _targetCloudIndex being set above, because Anim_OnCloudEnter reads it.
        if (Mode is LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud) {
            Anim_OnCloudEnter();
        }

        // The camera blends to the chosen cloud's target, or to the shared pivot when no single
        // cloud is chosen.
        var position = index != null
                           ? TrainingCloud.CloudLevels[index.Value].CameraTarget.position
                           : TrainingCloud.CameraPivotTarget.position;
        CameraController.BlendTo(position);
    }

    public void OpenWorldMap() {
        if (Mode == LevelManagerModes.WorldMap) {
            return;
        }

        if (_targetMode == LevelManagerModes.WorldMap) {
            return;
        }

        CameraController.BlendTo(WorldMap.CameraPivotTarget.position);

        _targetMode = LevelManagerModes.WorldMap;
        Animator.TrySetInteger(Anim_Mode, (int)_targetMode);
    }

    /// <summary>
    /// Closes the active mode unless newMode equals it. A null newMode never matches Mode, so it
    /// always closes whatever is open.
    /// </summary>
    public void CloseCurrent(LevelManagerModes? newMode = null, int? newCloudIndex = null) {
        if (newMode == Mode) {
            return;
        }

        switch (Mode) {
            case LevelManagerModes.Overworld:
                Overworld.Close();
                break;
            case LevelManagerModes.MultiCloud:
                // Between the MultiCloud and TrainingCloud views, Close is passed true and the
                // cloud index involved. Every other exit from a cloud passes false and null.
                if (newMode == LevelManagerModes.TrainingCloud) {
                    TrainingCloud.Close(true, newCloudIndex);
                } else {
                    TrainingCloud.Close(false, null);
                }
                break;
            case LevelManagerModes.TrainingCloud:
                if (newMode == LevelManagerModes.MultiCloud) {
                    TrainingCloud.Close(true, TrainingCloud.CurrentCloud?.CloudIndex);
                } else {
                    TrainingCloud.Close(false, null);
                }
                break;
            case LevelManagerModes.WorldMap:
                WorldMap.Close();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <returns>island save id and cloud index. If not found in a cloud, returns null for the second item</returns>
    public (string, int?) GetAgentLocation(int? charId) {
        // A null id returns (null, null). Otherwise the island and the cloud are looked up
        // independently, so both parts can be non-null.
        if (charId is not { } id) {
            return (null, null);
        }

        var islandLoc = GetAgentIslandLocation(id);
        return (islandLoc, GetAgentCloudLocation(id));
    }

    private int? GetAgentCloudLocation(int charId) {
        // The live grid is checked only for the open cloud, and every cloud's saved grid is
        // checked too. The first matching index is returned.
        for (var i = 0; i < TrainingCloud.CloudLevels.Count; i++) {
            var cloud = TrainingCloud.CloudLevels[i];
            var isOpen = TrainingCloud.CurrentCloud == cloud;
            if (isOpen && cloud.Level.Grid.GetCharacter(charId) != null) {
                return i;
            }

            if (cloud.LevelData?.SavedGrid.GetCharacter(charId) != null) {
                return i;
            }
        }

        return null;
    }

    private string GetAgentIslandLocation(int charId) {
        // The live island grid is checked first, and only in overworld mode. After that, the saved
        // levels of each quest island in the database are scanned, and the first match is
        // returned.
        if (Mode == LevelManagerModes.Overworld &&
            Level != null &&
            Level.Grid.GetCharacter(charId) != null) {
            return Overworld.CurrentIslandAsset.SaveId;
        }

        foreach (var island in PrefabLibrary.Instance.QuestIslands) {
            var id = island.SaveId;
            var level = AnimoSystem.Database.Levels.Get(id);
            if (level?.SavedGrid.GetCharacter(charId) != null) {
                return id;
            }
        }

        return null;
    }

    /// <summary>
    /// This ignores missing islands and will throw if grid isn't found
    /// </summary>
    public void RemoveAgentFromIsland(int characterId) {
        var islandId = GetAgentLocation(characterId).Item1;
        if (islandId == null) {
            return;
        }

        // The character is destroyed in the saved level, which is written back to the database. It
        // is also removed from the live grid when that island is currently loaded.
        var level = AnimoSystem.Database.Levels.Get(islandId);
        level.SavedGrid.GetCharacter(characterId).DestroyImmediate();
        AnimoSystem.Database.Levels.Update(level);
        if (Overworld.CurrentIslandAsset.SaveId == islandId) {
            Overworld.Level.Grid.GetCharacter(characterId)?.DestroyImmediate();
        }
    }

    public void RemoveAgentFromCloud(int characterId) {
        // Removes the character from the saved grid of every cloud that holds it, not just the
        // first one.
        for (var i = 0; i < TrainingCloud.CloudLevels.Count; i++) {
            var character = TrainingCloud.CloudLevels[i].LevelData?.SavedGrid.GetCharacter(characterId);
            if (character == null) {
                continue;
            }

            character.DestroyImmediate();
        }
    }

    public void WakeUpCharacter(int charId) {
        var manager = Instance;
        if (manager == null) {
            return;
        }

        // Only the cloud part of the location is used. Without a cloud, nothing happens.
        var cloudIndex = manager.GetAgentLocation(charId).Item2;
        if (cloudIndex == null) {
            return;
        }

        // Any training session on that cloud is stopped before the level is paused and reset. The
        // saved grid without the character is then persisted.
        TrainingSessionManager.Instance.GetSessionOnCloud(cloudIndex.Value)?.Stop();

        var cloud = manager.TrainingCloud.CloudLevels[cloudIndex.Value];
        cloud.Level.Pause();
        var chara = cloud.LevelData.SavedGrid.GetCharacter(charId);
        chara?.DestroyImmediate();

        cloud.PerformReset();
        AnimoSystem.Database.Levels.Update(cloud.LevelData);
    }

    /// <summary>
    /// Returns true only while playing, with a manager present and Mode set to Overworld.
    /// </summary>
    public static bool IsInOverworld() {
        if (!Application.isPlaying) {
            return false;
        }

        if (Instance == null) {
            return false;
        }

        if (Instance.Mode != LevelManagerModes.Overworld) {
            return false;
        }

        return true;
    }

    [CanBeNull]
    public static Overworld GetOverworld() {
        if (!IsInOverworld()) {
            return null;
        }

        return Instance.Overworld;
    }

    /// <summary>
    /// Returns the island controller's own list, not a copy. It is null outside the overworld.
    /// </summary>
    [CanBeNull]
    public static List<QuestBehaviour> GetCurrentQuestBehaviours() {
        if (!IsInOverworld()) {
            return null;
        }

        return Instance.Overworld.IslandController.QuestBehaviours;
    }

    #region Dialogue

    public DialogueManager DialogueManager;

    #endregion
}
