/*
 * Design-time description of one character: its identity, names, unlock dialogues, unlock rules
 * and the id of its husk prefab, which is used to look up the icon and sprite in the
 * PrefabLibrary. Unlock state and, in play mode, the displayed name come from save data rather
 * than from the asset.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterAsset : ScriptableObject
{
    public int Id;
    [Tooltip("The Name of the Item shown to the user.")]
    public string AutonimoName;
    [FormerlySerializedAs("DisplayName")]
    public string ImogenName;

    public int HuskId;
    public Sprite VisionSprite;

    [Header("Unlocking Info")]
    public Dialogue PreUnlockDialogue;
    public Dialogue AskForNameDialogue;
    public Dialogue PostUnlockDialogue;
    public Dialogue PreUnlockDialogueRepeat;
    [FormerlySerializedAs("StoryState")]
    public StoryState RequiredStoryState;
    public bool UnlockAutomatically;
    public ItemVariantId UnlockItemOnHuskClick;
    public CharacterNetwork CharacterNetwork = new ();

    public bool UsableInDemo;

    public CharacterAnimation HuskPrefab => PrefabLibrary.Instance.GetHuskPrefab(HuskId);
    /// <summary>
    /// Both sprites are null when no husk prefab exists for HuskId.
    /// </summary>
    public Sprite Icon => HuskPrefab ? HuskPrefab.Icon : null;
    public Sprite HuskSprite => HuskPrefab ? HuskPrefab.HuskSprite : null;
    
    // game (save data) version
    public bool IsUnlocked => CommonSaveData.IsCharacterUnlocked(Id);

    /// <summary>
    /// In the editor this returns the asset's ImogenName; while playing it returns the saved name,
    /// which CreateDefaultData seeds from AutonimoName.
    /// </summary>
    public (string, Sprite) GetInfo()
    {
        var displayName = Application.isPlaying
            ? CommonSaveData.GetCharacterName(Id)
            : ImogenName;
        return (displayName, Icon);
    }
}
