/*
 * Keeps the player's progress between sessions in one lazily created object, saved with
 * Newtonsoft.Json to CommonData.json under Unity's persistent data path. It holds unlocked
 * characters, item variants and cosmetics, names, dialogue, cinematics, islands, quests and
 * tutorial state. Static methods reach the data through the Instance property, which loads the
 * file on first use or creates and writes a fresh one. Mutators change the in-memory collections
 * and call Save. While the game is playing, Save only marks the data dirty until
 * WriteToDiskIfNecessary runs; after Close, each Save writes at once. Story progress is not stored
 * here but derived from the ordered StoryStates list in PrefabLibrary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// With OptIn only members marked JsonProperty are written and read, so the private properties
/// below are saved while the dirty and closed flags stay out of the file.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CommonSaveData
{
    /// <summary>
    /// New data starts with the current version string; loading a file replaces it with the stored
    /// one, which LoadVersion reads back.
    /// </summary>
    [JsonProperty] public string Version { get; set; } = CurrentVersion.ToString();
    [JsonProperty] private Dictionary<int, string> CharacterNames { get; set; } = new Dictionary<int, string>();
    [JsonProperty] private HashSet<int> UnlockedCharacters { get; set; } = new HashSet<int>();
    [JsonProperty] private Dictionary<int, CharacterCosmeticData> CosmeticsByCharacter { get; set; } = new Dictionary<int, CharacterCosmeticData>();
    [JsonProperty] private HashSet<string> SaidDialogues { get; set; } = new HashSet<string>();
    [JsonProperty] private HashSet<ItemVariantId> UnlockedItemVariants { get; set; } = new HashSet<ItemVariantId>();
    /// <summary>
    /// A null entry marks an empty bar slot; SetItemUnlocked puts a newly unlocked variant into the
    /// first one it finds.
    /// </summary>
    [JsonProperty] private List<ItemVariantId?> ItemBarItems { get; set; } = new List<ItemVariantId?>();
    [JsonProperty] private HashSet<string> UnlockedCosmetics { get; set; } = new HashSet<string>();
    [JsonProperty] private HashSet<string> WatchedCinematics { get; set; } = new HashSet<string>();
    /// <summary>
    /// Maps an item type to the variant index chosen through SetTitularItemVariant;
    /// GetTitularItemVariant prefers it over any search.
    /// </summary>
    [JsonProperty] private Dictionary<TypeIds, int> LastSetVariant { get; set; } = new Dictionary<TypeIds, int>();
    [JsonProperty] public HashSet<string> VisitedIslandSet { get; set; } = new HashSet<string>();
    [JsonProperty] private Dictionary<string, int> QuestAttempts { get; set; } = new Dictionary<string, int>();
    /// <summary>
    /// Maps a quest id to the ids of characters that completed it; having a key at all counts as
    /// the quest being completed.
    /// </summary>
    [JsonProperty] private Dictionary<string, List<int>> AnimoCompletedQuests { get; set; } = new Dictionary<string, List<int>>();
    [JsonProperty] private HashSet<string> ManualConditionUnlocks { get; set; } = new HashSet<string>();
    [JsonProperty] private HashSet<string> SeenInfoPanels { get; set; } = new HashSet<string>();

    /// <summary>
    /// Set by every Save and cleared only after a successful write, so several changes in a row
    /// produce one write.
    /// </summary>
    bool _isDirty;
    /// <summary>
    /// Set by Close; from then on each Save writes straight to disk.
    /// </summary>
    bool _isClosed;
    /// <summary>
    /// Static and not serialized, so reset timers last only for the running session; values are
    /// Time.time deadlines.
    /// </summary>
    static Dictionary<int,float> CharacterResetTimes { get; set; } = new Dictionary<int,float>();

    static Version CurrentVersion => new Version(1, 0, 0);
    static string FilePath => Path.Combine(Application.persistentDataPath, "CommonData.json");

    /// <summary>
    /// Setter only: a true value in the JSON sets TutorialState to CompletedAll, and a false value
    /// leaves it unchanged.
    /// </summary>
    [JsonProperty]
    [Obsolete]
    bool IsTutorialOver { set { if (value) { TutorialState = TutorialStates.CompletedAll; } } }

    [JsonProperty] private TutorialStates TutorialState { get; set; }

    /// <summary>
    /// Static and not saved; updated only when SetItemUnlocked actually adds a variant.
    /// </summary>
    public static ItemVariantId? LastUnlockedItem { get; set; }
    public static string LastUnlockedCosmetic { get; set; }



    static CommonSaveData _Instance = null;

    static CommonSaveData Instance
    {
        get
        {
            if (_Instance != null)
            {
                return _Instance;
            }

            // The file, when present, is deserialized as a whole into _Instance by Load.
            if (File.Exists(FilePath))
            {
                Load();
            }
            else
            {
                // _Instance must be set before Save, because Save reads Instance again; without it
                // the getter would recurse.
                _Instance = new CommonSaveData();
                Save();
            }

            return _Instance;
        }
    }

    private static void Save()
    {
        Instance._isDirty = true;
        // Outside play mode there is no frame to batch in, so the write happens now; otherwise the
        // flag waits for WriteToDiskIfNecessary.
        if (Instance._isClosed || !Application.isPlaying) {
            WriteToDiskIfNecessary();
        }
    }

    public static void WriteToDiskIfNecessary()
    {
        // We batch saves in one frame to do them all together
        if (!Instance._isDirty) {
            return;
        }

        // The whole object is serialized and the file is overwritten, not patched.
        var json = JsonConvert.SerializeObject(Instance);
        File.WriteAllText(FilePath, json);
        Instance._isDirty = false;
    }

    private static void Load()
    {
        _Instance = JsonConvert.DeserializeObject<CommonSaveData>(File.ReadAllText(FilePath));
    }

    /// <summary>
    /// Reports the version stored on disk. It returns CurrentVersion when no file exists yet, and
    /// null when the Version field is missing or empty or when reading or parsing throws.
    /// </summary>
    public static Version LoadVersion()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return CurrentVersion;
            }

            var json = File.ReadAllText(FilePath);
            // VersionData declares only Version, so the rest of the file is ignored during this
            // check.
            var data = JsonConvert.DeserializeObject<VersionData>(json);
            if (string.IsNullOrEmpty(data?.Version))
            {
                return null;
            }

            return new Version(data.Version);
        }
        catch
        {
            return null;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    class VersionData
    {
        [JsonProperty] public string Version { get; set; }
    }


    public static int UnlockedCharacterCount
    {
        get
        {
            // In demo mode only ids whose character asset is usable in the demo count; ids with no
            // asset are skipped.
            if (EditorPrefUtils.IsDemoMode)
            {
                int count = 0;

                foreach (int id in Instance.UnlockedCharacters)
                {
                    if (PrefabLibrary.Instance.GetCharacterAsset(id)?.UsableInDemo ?? false)
                    {
                        count++;
                    }
                }

                return count;
            }

            return Instance.UnlockedCharacters.Count;
        }
    }

    /// <summary>
    /// version must not be null. Majors must match and the saved minor may not exceed the current
    /// one; the build is ignored. With current 1.0.0, saved 1.0.7 passes and 1.1.0 or 2.0.0 fail.
    /// </summary>
    public static bool IsValidVersion(Version version)
    {
        return CurrentVersion.Major == version.Major &&
               CurrentVersion.Minor >= version.Minor;
    }

    /// <summary>
    /// Drops the file and the cached object, so the next access builds fresh data and writes it.
    /// </summary>
    public static void Clear()
    {
        if (File.Exists(FilePath))
        {
            File.Delete(FilePath);
        }

        _Instance = null;
    }

    public static bool IsCharacterUnlocked(int id)
    {
        // In demo mode a character not usable in the demo reads as locked even if its id is
        // stored.
        if (EditorPrefUtils.IsDemoMode)
        {
            if (PrefabLibrary.Instance.GetCharacterAsset(id)?.UsableInDemo != true)
            {
                return false;
            }
        }

        return Instance.UnlockedCharacters.Contains(id);
    }

    public static bool SetCharacterUnlocked(int id, bool isUnlocked)
    {
        // Compares against the demo-aware view; it returns false and skips Save only when that
        // view already matches isUnlocked.
        if (IsCharacterUnlocked(id) == isUnlocked)
        {
            return false;
        }

        if (isUnlocked)
        {
            Instance.UnlockedCharacters.Add(id);
        }
        else
        {
            Instance.UnlockedCharacters.Remove(id);
        }

        Save();
        return true;
    }

    /// <summary>
    /// ClearSeenInfoPanels also calls Save, which only sets the dirty flag again.
    /// </summary>
    public static void ClearQuestProgress()
    {
        Instance.QuestAttempts.Clear();
        Instance.AnimoCompletedQuests.Clear();
        ClearSeenInfoPanels();
        Save();
    }

    public static TutorialStates GetTutorialState() {
        return Instance.TutorialState;
    }
    public static void SetTutorialState(TutorialStates state) {
        Instance.TutorialState = state;
        Save();
    }

    public static bool HasSaidDialogue(string dialogueId)
    {
        return Instance.SaidDialogues.Contains(dialogueId);
    }

    public static void SetSaidDialogue(string dialogueId, bool didSay)
    {
        bool changed = didSay ? Instance.SaidDialogues.Add(dialogueId) : Instance.SaidDialogues.Remove(dialogueId);

        if (changed) {
            Save();
        }
    }

    public static void ClearSaidDialogues()
    {
        Instance.SaidDialogues.Clear();
        Save();
    }

    public static void ClearUnlockedCharacters()
    {
        Instance.UnlockedCharacters.Clear();
        Save();
    }

    public static void UnlockAllCharacters()
    {
        foreach (var character in PrefabLibrary.Instance.Characters)
        {
            Instance.UnlockedCharacters.Add(character.Id);
        }

        Save();
    }

    public static void UnlockAllItems()
    {
        foreach(var item in PrefabLibrary.Instance.Items) {
            foreach (var variant in item.Variants) {
                // doDialogue is false, so bulk unlocking triggers no unlock dialogue but still
                // fills free bar slots.
                SetItemUnlocked(variant.Id, true, false);
            }
        }
    }
    /// <summary>
    /// Returns the live list, not a copy; callers that edit it must pass it back through
    /// SetItemBarItems to mark it for saving.
    /// </summary>
    public static List<ItemVariantId?> GetItemBarItems() {
        return Instance.ItemBarItems;
    }
    /// <summary>
    /// count defaults to 10 and is applied to the stored list through SetSize after copying.
    /// </summary>
    public static void SetItemBarItems(List<ItemVariantId?> itemList, int count = 10) {

        // The input is copied into a pooled list first because it may be ItemBarItems itself, as
        // in SetItemUnlocked; clearing before copying would empty it.
        using (var tempList = PooledList<ItemVariantId?>.Acquire()) {
            tempList.List.AddRange(itemList);
            Instance.ItemBarItems.Clear();
            Instance.ItemBarItems.AddRange(tempList.List);

            Instance.ItemBarItems.SetSize(count);
            Save();
        }
    }
    public static void Close() {
        // Flushes any pending change and makes later Saves write immediately.
        Instance._isClosed = true;
        WriteToDiskIfNecessary();
    }

    public static CharacterCosmeticData GetCosmeticData(int? characterId) {
        // A missing id or id 0 has no cosmetic data.
        if (characterId is not { } validCharacterId || validCharacterId == 0)
        {
            return null;
        }

        // A missing or null entry is replaced by a new one stored through SetCosmeticData, so
        // reading can mark the save dirty.
        if (Instance.CosmeticsByCharacter.TryGetValue(validCharacterId, out var data) && data != null) return data;

        var newData = new CharacterCosmeticData
        {
            CharacterId = validCharacterId
        };
        SetCosmeticData(newData);

        return newData;
    }

    public static void SetCosmeticData(CharacterCosmeticData data) {
        // Id 0 is rejected here, matching the check in GetCosmeticData.
        if (data == null || data.CharacterId == 0) {
            throw new System.ArgumentException("data or character id Null");
        }
        Instance.CosmeticsByCharacter[data.CharacterId] = data;
        Save();
    }

    public static string GetCharacterName(int? characterId) 
    {
        if (characterId == null) {
            return null;
        }

        // A null id or an id never named both give null.
        if(!Instance.CharacterNames.TryGetValue(characterId.Value, out var name)) {
            return null;
        }

        return name;
    }

    public static void SetCharacterName(int id, string name) {
        Instance.CharacterNames[id] = name;
        Save();
    }

    // Assume all LevelSaveID have unique names
    public static void SetVisitedIsland(string islandSaveId, bool isVisited) {
        // Keyed only by save id, so two islands sharing an id would share one visited flag; Save
        // runs only when the set changes.
        bool changed = isVisited ? Instance.VisitedIslandSet.Add(islandSaveId) : Instance.VisitedIslandSet.Remove(islandSaveId);
        if (changed) {
            Save();
        }
    }

    public static void VisitAllIslands()
    {
        foreach (IslandAsset island in PrefabLibrary.Instance.QuestIslands)
        {
            SetVisitedIsland(island.SaveId, true);
        }
        Save();
    }

    public static bool HasVisitedIsland(string islandSaveId) {
        return Instance.VisitedIslandSet.Contains(islandSaveId);
    }

    public static void SetCharacterResetting(int charId) {
        // Marks the character as resetting for three seconds: called at Time.time 10, it stays
        // resetting until Time.time passes 13.
        CharacterResetTimes[charId] = Time.time + 3;
    }
    public static bool IsCharacterResetting(int? charId) {
        if (charId == null) {
            return false;
        }
        if(!CharacterResetTimes.TryGetValue(charId.Value, out float resetTime)) {
            return false;
        }
        return resetTime > Time.time;
    }

    /// <summary>
    /// A type counts as unlocked when any of its variants is unlocked; in demo mode variants not
    /// usable in the demo are ignored, and an unknown type gives false.
    /// </summary>
    public static bool IsItemUnlocked(TypeIds? item) {
        var asset = PrefabLibrary.Instance.GetItemAsset(item);

        if (asset == null) {
            return false;
        }

        foreach(var variant in asset.Variants) {
            if (EditorPrefUtils.IsDemoMode && !variant.UsableInDemo) {
                continue;
            }
            if (Instance.UnlockedItemVariants.Contains(variant.Id)) {
                return true;
            }
        }
        return false;
    }
    public static bool IsItemUnlocked(ItemVariantId? itemVariant) {
        if (itemVariant == null) {
            return false;
        }

        if (EditorPrefUtils.IsDemoMode)
        {
            // In demo mode a variant that is not usable there, or not found, reads as locked.
            if (PrefabLibrary.Instance.GetItemVariant(itemVariant)?.UsableInDemo != true)
            {
                return false;
            }
        }

        return Instance.UnlockedItemVariants.Contains(itemVariant.Value);
    }

    public static void SetItemUnlocked(ItemVariantId itemVariant, bool isUnlocked, bool doDialogue)
    {
        // HashSet Add and Remove report whether anything changed; when nothing did, no dialogue,
        // bar change or save happens.
        bool changed = isUnlocked ? Instance.UnlockedItemVariants.Add(itemVariant) : Instance.UnlockedItemVariants.Remove(itemVariant);

        if (!changed) {
            return;
        }

        if (isUnlocked)
        {
            LastUnlockedItem = itemVariant;
            var itemVariantAsset = PrefabLibrary.Instance.GetItemVariant(itemVariant);
            // The dialogue runs only when the caller asks for it and the variant asset has an
            // unlock dialogue set.
            if (doDialogue && itemVariantAsset != null && itemVariantAsset.UnlockDialogue)
            {
                DialogueManager.Instance.TriggerDialogue(itemVariantAsset.UnlockDialogue);
            }

            //Assign the first unassigned bar slot
            var list = GetItemBarItems();
            // Only the first free slot is filled; if the bar has no null slot, the new variant is
            // not placed on it.
            var firstIndex = list.IndexOf(null);
            if (firstIndex >= 0)
            {
                list[firstIndex] = itemVariant;
                SetItemBarItems(list);
            }
        }
        if (!isUnlocked) {
            var list = GetItemBarItems();
            // Remove deletes only the first match and shifts later entries left before
            // SetItemBarItems applies the size again.
            if (list.Remove(itemVariant)) {
                SetItemBarItems(list);
            }
        }

        Save();
    }
    public static ItemVariantId GetTitularItemVariant(TypeIds typeId) {
        // A stored index is returned even if that variant is not unlocked.
        if (Instance.LastSetVariant.TryGetValue(typeId, out var variantIndex)) {
            // We have a cached variant index, use that
            return new ItemVariantId(typeId, variantIndex);
        }

        var asset = PrefabLibrary.Instance.GetItemAsset(typeId);
        if (asset != null) {
            // Otherwise the first variant shown in the library that is unlocked (demo rules
            // included) is chosen, in asset order.
            foreach (var variant in asset.Variants) {
                if (!variant.IsShownInLibrary ) {
                    continue;
                }
                if (IsItemUnlocked(variant.Id)) {
                    return variant.Id;
                }
            }
        }

        // With no asset or no qualifying variant, index 0 of the type is the fallback.
        return new ItemVariantId(typeId, 0);
    }
    public static void SetTitularItemVariant(TypeIds typeId, int variantIndex) {
        Instance.LastSetVariant[typeId] = variantIndex;
        Save();
    }

    public static void ClearUnlockedItems() {
        Instance.UnlockedItemVariants.Clear();
        Save();
    }

    public static bool IsCosmeticUnlocked(string cosmeticId) {
        if (cosmeticId == null) {
            return false;
        }
        return Instance.UnlockedCosmetics.Contains(cosmeticId);
    }
    public static void SetCosmeticUnlocked(string cosmeticId, bool isUnlocked) {
        // Null or empty ids are logged and ignored, so they never reach the set.
        if (string.IsNullOrEmpty(cosmeticId)) {
            Debug.LogError("Unlocked Invalid Cosmetic");
            return;
        }
        bool changed = isUnlocked ? Instance.UnlockedCosmetics.Add(cosmeticId) : Instance.UnlockedCosmetics.Remove(cosmeticId);
        if (!changed) {
            return;
        }

        if (isUnlocked)
        {
            // Records only real unlocks, not repeated ones.
            LastUnlockedCosmetic = cosmeticId;
        }

        Save();
    }

    public static void ClearUnlockedCosmetics()
    {
        Instance.UnlockedCosmetics.Clear();
        Save();
    }

    public static void UnlockAllCosmetics()
    {
        foreach (var slot in PrefabLibrary.Instance.CosmeticSlotPrefabs)
        {
            foreach (var cosmetic in slot.Cosmetics)
            {
                SetCosmeticUnlocked(cosmetic.CosmeticId, true);
            }
        }
    }

    public static bool HasCinematicBeenWatched(string cinematicId) {
        // A null id counts as not watched and is never looked up.
        return cinematicId != null && Instance.WatchedCinematics.Contains(cinematicId);
    }

    public static void SetCinematicWatched(string cinematicId, bool wasWatched) {
        bool changed = wasWatched ? Instance.WatchedCinematics.Add(cinematicId) : Instance.WatchedCinematics.Remove(cinematicId);

        if (changed) {
            Save();
        }
    }
    
    public static void ClearWatchedCinematics() {
        Instance.WatchedCinematics.Clear();
        Save();
    }

    public static void WatchAllCinematics()
    {
        foreach (var cinematic in PrefabLibrary.Instance.Cinematics)
        {
            SetCinematicWatched(cinematic.CinematicId, true);
        }
        Save();
    }

    public static bool HasInfoPanelBeenSeen(string infoPanelId) {
        return infoPanelId != null && Instance.SeenInfoPanels.Contains(infoPanelId);
    }
    public static void SetInfoPanelSeen(string infoPanelId, bool wasSeen) {
        bool changed = wasSeen ? Instance.SeenInfoPanels.Add(infoPanelId) : Instance.SeenInfoPanels.Remove(infoPanelId);

        if (changed) {
            Save();
        }
    }
    public static void ClearSeenInfoPanels() {
        Instance.SeenInfoPanels.Clear();
        Save();
    }

    /// <summary>
    /// Counts quests with an entry, however many characters completed each one.
    /// </summary>
    public static int QuestCompletedCount => Instance.AnimoCompletedQuests.Count;

    public static void SetQuestCompleted(string questId, bool isCompleted) {
        var questsSet = Instance.AnimoCompletedQuests;
        bool changed = false;
        // Un-completing removes the whole entry, including any per-character ids.
        if (!isCompleted) {
            changed = questsSet.Remove(questId);
        }
        else if(!questsSet.ContainsKey(questId)) {
            // A new entry holds the single value 1; an existing entry is left as it is.
            questsSet.Add(questId, new List<int>() { 1 });
            changed = true;
        }

        if (changed) {
            Save();
        }
    }

    /// <summary>
    /// Sets quest completion for specific characters.
    /// </summary>
    /// <param name="questId">String of the quest</param>
    /// <param name="characters">Characters to complete</param>
    /// <param name="isCompleted">Completion state</param>
    public static void SetQuestCompleted(string questId, List<CharacterBehaviour> characters, bool isCompleted)
    {
        var questsDict = Instance.AnimoCompletedQuests;
        questsDict.TryGetValue(questId, out var charactersCompletedSoFar);
        bool changed = false;

        if (isCompleted)
        {
            // A missing list is created and stored in the dictionary in the same step, so
            // additions below land in the saved data.
            charactersCompletedSoFar ??= questsDict[questId] = new List<int>();
            
            foreach (var characterBehaviour in characters)
            {
                if (characterBehaviour == null)
                {
                    continue;
                }
                
                var characterId = characterBehaviour.Character.CharacterId;
                // Ids already present are not added twice, and null behaviours are skipped.
                if (!charactersCompletedSoFar.Contains(characterId))
                {
                    charactersCompletedSoFar.Add(characterId);
                    changed = true;
                }
            }
        }
        else if(charactersCompletedSoFar != null)
        {            
            foreach (var characterBehaviour in characters)
            {
                if (characterBehaviour == null)
                {
                    continue;
                }
                
                var characterId = characterBehaviour.Character.CharacterId;
                if (charactersCompletedSoFar.Remove(characterId))
                {
                    changed = true;
                }
            }

            // Once the last character is removed, the quest has no entry and
            // HasQuestBeenCompleted(questId) turns false.
            if (changed && charactersCompletedSoFar.Count == 0) // if no characters have completed, remove the quest
            {                    
                questsDict.Remove(questId);
            }
        }

        if (changed) {
            Save();
        }
    }

    public static int GetQuestAttempts(string questId)
    {
        // Quests never attempted report 0.
        return Instance.QuestAttempts.TryGetValue(questId, out var count) ? count : 0;
    }

    public static bool HasQuestBeenCompleted(string questId) {
        return Instance.AnimoCompletedQuests.ContainsKey(questId);
    }
    public static bool HasQuestBeenCompleted(string questId, int characterId) {
        return Instance.AnimoCompletedQuests.TryGetValue(questId, out var charactersThatCompleted) &&
               charactersThatCompleted.Contains(characterId);
    }

    public static void SetQuestAttempts(string questId, int newAttempts) {
        var currentAttempts = Instance.QuestAttempts.TryGetValue(questId, out var attempts) ? attempts : 0;

        // Absent quests count as 0, so setting 0 on one stores nothing and skips Save.
        if (currentAttempts == newAttempts) {
            return;
        }

        Instance.QuestAttempts[questId] = newAttempts;
        Save();
    }
    /// <summary>
    /// Always writes and saves; delta may be negative, and a missing quest starts from 0.
    /// </summary>
    public static void IncrementQuestAttempts(string questId, int delta = 1) {
        var currentAttempts = Instance.QuestAttempts.TryGetValue(questId, out var attempts) ? attempts : 0;

        Instance.QuestAttempts[questId] = currentAttempts + delta;
        Save();
    }

    public static bool GetManualUnlockClear(string unlockConditionId) {
        // A null id counts as not cleared.
        return unlockConditionId != null && Instance.ManualConditionUnlocks.Contains(unlockConditionId);
    }
    public static void SetManualUnlockClear(string questId, bool isUnlocked) {
        bool changed = isUnlocked ? Instance.ManualConditionUnlocks.Add(questId) : Instance.ManualConditionUnlocks.Remove(questId);
        if (changed) {
            Save();
        }
    }
    public static void ClearManualUnlocks() {
        Instance.ManualConditionUnlocks.Clear();
    }

    public static bool IsStoryStateMet(StoryState storyState) {
        // A null storyState counts as already met.
        if(!storyState) {
            return true;
        }

        var storyStates = PrefabLibrary.Instance.StoryStates;
        // A state outside the library is judged only by its own conditions, after an error is
        // logged.
        if(!storyStates.Contains(storyState)) {
            Debug.LogError("State not in prefab library: " + storyState.name);
            return storyState.AreConditionsMet();
        }

        // Every state up to and including storyState must meet its conditions. With states A, B
        // and C where B is not met, checking C returns false even if C's own conditions hold.
        foreach(var state in storyStates) {
            if(!state.AreConditionsMet()) {
                return false;
            }

            if (state == storyState) {
                return true;
            }
        }
        return false;
    }

    public static StoryState GetCurrentStoryState() {
        var storyStates = PrefabLibrary.Instance.StoryStates;
        StoryState storyState = null;

        // The current state is the last one in the unbroken run of met states from the start; it
        // is null if the first state is unmet.
        foreach(var state in storyStates) {
            if(!state.AreConditionsMet()) {
                break;
            }
            storyState = state;
        }

        return storyState;
    }
    public static StoryState GetPreviousStoryState() {
        var storyStates = PrefabLibrary.Instance.StoryStates;
        StoryState last = null;
        StoryState secondLast = null;

        // Tracks the state before the last met one, so the result is null when fewer than two
        // leading states are met.
        foreach(var state in storyStates) {
            if(!state.AreConditionsMet()) {
                break;
            }
            secondLast = last;
            last = state;
        }

        return secondLast;
    }

    public static void ResetStoryState(StoryState newStoryState) {
        var storyStates = PrefabLibrary.Instance.StoryStates;
        // A null target clears every state.
        if(!newStoryState) {
            foreach(var state in storyStates) {
                state.ForceConditionsMet(false);
            }
            return;
        }

        var newStateIndex = storyStates.IndexOf(newStoryState);
        // A state outside the list becomes the only one forced met.
        if(newStateIndex < 0) {
            foreach (var state in storyStates) {
                state.ForceConditionsMet(false);
            }
            newStoryState.ForceConditionsMet(true);
            return;
        }

        for (int i = 0; i < storyStates.Count; i++) {
            // States up to the target's index are forced met and the rest unmet: a target at index
            // 1 of A, B, C leaves A and B met and C unmet.
            storyStates[i].ForceConditionsMet(i <= newStateIndex);
        }
    }
}
