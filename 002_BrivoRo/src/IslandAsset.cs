/*
 * Defines the editor asset for an island: display text, grid data, prefabs, dialogue, audio,
 * unlock story state, spawn points, husk states, variants, quests, and data for scripted animation
 * tests. GetOrCreateLevel returns the island's saved level from the database by SaveId. When none
 * exists or an overwrite is requested, it builds a fresh level from a copy of the original grid
 * and hands it to the database. OnValidate ties SaveId to the asset name and migrates character
 * test entries from name strings to numeric ids.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.SnowPal;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Animo/Island")]
public class IslandAsset : ScriptableObject
{
    /// <summary>
    /// FormerlySerializedAs lets values saved under the old field name still load into this one.
    /// </summary>
    [FormerlySerializedAs("LevelType")]
    public IslandTypes IslandType = IslandTypes.QuestIsland;

    [Header("Settings")]
    public string DisplayName;
    public string DescriptionBlurb;

    [SerializeField] public Sprite DisplaySprite;

    /// <summary>
    /// OnValidate overwrites this with the asset name, so renaming the asset changes which saved
    /// level it maps to.
    /// </summary>
    [ReadOnly] public string SaveId;

    public bool ShowInInfoPanel = true;

    public JsonGridData JsonGridData;

    public int AnimationId;

    public bool UsableInDemo;

    [Header("Asset References")]
    [FormerlySerializedAs("EnvironmentController")]
    public IslandController EnvironmentPrefab;
    public Material SharedBlockMaterial;
    public Dialogue IntroDialogue;
    public Dialogue EndDiscoveryDialogue;

    public FmodEventParam AmbianceParameter;

    [Header("Audio")]
    public bool HasAmbiance = true;
    public bool HasMusic = true;
    public FMODUnity.EventReference Music;

    [Header("Unlock")]
    public StoryState UnlockStoryState;

    /// <summary>
    /// GetOrCreateLevel stores a Copy() of this grid in new levels rather than this instance.
    /// </summary>
    public VoxelGrid OriginalGrid => JsonGridData.Grid;

    [GridPosition]
    public Vector3Int AnimoSpawnPosition;
    [GridPosition]
    public List<Vector3Int> ItemSpawnPositions = new();

    public AnimationTestData AnimationTest = new();

    public List<CharacterHuskState> HuskStates = new();

    public GridObjectReferenceList<GridObject> PreferredKeyItems = new();

    public List<VariantUnlockInfo> UnlockableVariants = new();

    public QuestAsset[] QuestAssets = {};
    
    public FolderReference QuestFolder;
    
    public LevelData GetOrCreateLevel(bool forceOverwrite = false)
    {
        var database = AnimoSystem.Database;

        var level = database.Levels.Get(SaveId);

        // An existing save is returned unless forceOverwrite is true, in which case it is replaced
        // by a fresh one.
        if (level is not null && !forceOverwrite)
            return level;

        // New levels start with no character requirement and no step limit.
        level = new LevelData
        {
            Id = SaveId,
            SavedGrid = OriginalGrid.Copy(),
            EndConditions =
            {
                NeedsCharacters = false,
                StepLimit = null
            }
        };

        database.Levels.Update(level);

        return level;
    }

    void OnValidate()
    {
        SaveId = name;
        // Only character tests are migrated here; dog and snowpal tests identify their objects
        // through GridObjectReference.
        foreach (var animo in AnimationTest.AnimoTests)
        {
            animo.UpdateId();
        }
    }
}

[System.Serializable]
public class AnimationTestData
{
    /// <summary>
    /// Range limits the inspector value to 1–99 turns.
    /// </summary>
    [Tooltip("The turn after which the test will loop."), Range(1, 99)]
    public int Duration = 1;

    [Tooltip("List of Animo to test in the level.")]
    public List<CharacterTestInstruction> AnimoTests = new();
    public List<DogTestInstruction> DogTests = new();
    public List<SnowpalTestInstruction> SnowpalTests = new();
}

[System.Serializable]
public class CharacterTestInstruction
{
    [SerializeField]
    public int Id;
    [SerializeField, HideInInspector]
    string Name;

    /// <summary>
    /// Converts a legacy name into a numeric id once. A set Id or a blank name returns Id
    /// unchanged. Otherwise the text after the first nine characters is parsed and the name is
    /// cleared, e.g. "Character12" gives 12. The prefix itself is not checked, and int.Parse throws
    /// on a non-numeric remainder.
    /// </summary>
    public int UpdateId()
    {
        if (Id != 0 || string.IsNullOrWhiteSpace(Name))
            return Id;
        
        Id = int.Parse(Name[ "Character".Length..]);
        Name = null;

        return Id;
    }

    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will repeatedly wait.")]
    public List<CharacterObject.Actions> Commands = new();
}

[System.Serializable]
public class DogTestInstruction : ItemTestInstruction<DogObject>
{
    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will revert to its regular behaviour.")]
    public List<DecisionPair> Commands = new();

    [System.Serializable]
    public struct DecisionPair
    {
        [Tooltip("If this is checked, the regular dog AI will be used instead of these commands.")]
        public bool Enabled;
        public DogObject.Actions First;
        public DogObject.Actions Second;
    }
}

[System.Serializable]
public class SnowpalTestInstruction : ItemTestInstruction<SnowPalObject>
{
    [Tooltip("List of commands for it to execute when the test is run. If it runs out of commands, it will revert to its regular behaviour.")]
    public List<Command> Commands = new();

    [System.Serializable]
    public struct Command
    {
        [Tooltip("If this is checked, the regular snowpal AI will be used instead of these commands.")]
        public bool Enabled;
        public SnowPalObject.Actions Actions;
    }
}

[System.Serializable]
public abstract class ItemTestInstruction<T> where T : GridObject
{
    [Tooltip("Which Item is it?")]
    public GridObjectReference<T> Id;
}

[System.Serializable]
public class CharacterHuskState
{
    [SerializeField]
    public int Id;

    [SerializeField, HideInInspector]
    string CharacterId;
    public bool IsInHuskMode;
    public bool CanBeUnlocked;

    /// <summary>
    /// Applies the same one-time migration as CharacterTestInstruction.UpdateId, reading from
    /// CharacterId instead of Name.
    /// </summary>
    public int UpdateId()
    {
        if (Id != 0 || string.IsNullOrWhiteSpace(CharacterId))
            return Id;

        Id = int.Parse(CharacterId[ "Character".Length..]);
        CharacterId = null;

        return Id;
    }
}
