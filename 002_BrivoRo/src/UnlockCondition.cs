/*
 * Serializable set of unlock requirements checked against save data. IsMet walks quests,
 * characters, cinematics and items, then the count thresholds and the minimum story state,
 * returning false at the first unmet one; null entries are skipped. A manual lock replaces all of
 * these with a saved flag keyed by id, which ClearManualLock and ResetManualLock set and clear.
 */
using System;
using BrivoRo.Animo.Constants;
using UnityEngine;

[Serializable]
public class UnlockCondition
{
    public bool ManuallyLocked;
    [HelpBox("ALL  of the following conditions must be met", HelpBoxMessageType.None)]
    public QuestAsset[] CompletedQuests = Array.Empty<QuestAsset>();
    public CharacterAsset[] UnlockedCharacters = Array.Empty<CharacterAsset>();
    public Cinematic[] WatchedCinematics = Array.Empty<Cinematic>();
    public ItemVariantId[] UnlockedItems = Array.Empty<ItemVariantId>();
    public int NumberOfCharactersUnlocked;
    public int NumberOfQuestsCompleted;
    public StoryState MinimumStoryState;

    public bool IsMet(string manualLockId = null) {
        // When ManuallyLocked is set, only the saved flag decides and every condition below is
        // ignored.
        if (ManuallyLocked) {
            return CommonSaveData.GetManualUnlockClear(manualLockId);
        }

        foreach (QuestAsset quest in CompletedQuests) {
            if (quest == null) {
                continue;
            }

            if (quest.HasBeenCompleted == false) {
                return false;
            }
        }

        foreach (CharacterAsset character in UnlockedCharacters) {
            if (character == null) {
                continue;
            }

            if (CommonSaveData.IsCharacterUnlocked(character.Id) == false) {
                return false;
            }
        }

        foreach (Cinematic cinematic in WatchedCinematics) {
            if (cinematic == null) {
                continue;
            }

            if (cinematic.HasBeenWatched == false) {
                return false;
            }
        }

        foreach (ItemVariantId itemVariant in UnlockedItems) {
            // Ignore none
            if (itemVariant.Item == 0) {
                continue;
            }

            if (CommonSaveData.IsItemUnlocked(itemVariant) == false) {
                return false;
            }
        }

        // Thresholds are minimums: requiring 3 characters with 2 unlocked fails, while 3 or more
        // passes.
        if (CommonSaveData.UnlockedCharacterCount < NumberOfCharactersUnlocked) {
            return false;
        }

        if (CommonSaveData.QuestCompletedCount < NumberOfQuestsCompleted) {
            return false;
        }

        // An unset story state imposes no requirement.
        if (MinimumStoryState != null && MinimumStoryState.IsMet() == false) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the flag that IsMet reads for a manually locked condition, so the same id must be
    /// passed to both.
    /// </summary>
    public void ClearManualLock(string manualLockId) {
        CommonSaveData.SetManualUnlockClear(manualLockId, true);
    }

    public void ResetManualLock(string manualLockId) {
        CommonSaveData.SetManualUnlockClear(manualLockId, false);
    }
}
