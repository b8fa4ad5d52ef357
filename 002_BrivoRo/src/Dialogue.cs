/*
 * Defines a dialogue asset: an ordered list of phrases plus data that decides where its localized
 * text lives and whether it may play more than once. The asset's name serves as its id, and the
 * save data records whether it has been said under that id. DialogueCategorization picks the
 * localization path, and DialoguePhrase holds each line's presentation and action.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Dialogue")]
public class Dialogue : ScriptableObject
{
    public DialogueCategorization Categorization = new DialogueCategorization();
    public bool OneTimeOnly = true;

    public List<ItemVariantId> SpawnableItems = new List<ItemVariantId>();

    public List<DialoguePhrase> Phrases = new List<DialoguePhrase>();

    public int OverrideAnimation;

    /// <summary>
    /// The asset name is the save key, so renaming the asset makes an already-said dialogue count
    /// as unsaid.
    /// </summary>
    public string DialogueId => name;

    public bool HasBeenSaid => CommonSaveData.HasSaidDialogue(DialogueId);

    /// <summary>
    /// Raises duplicate phrase Ids until each is unique. For Ids 3, 3, 4, the first phrase goes 3→4
    /// (clashes with the third)→5, and the others stay, giving 5, 3, 4.
    /// </summary>
    private void OnValidate()
    {
        foreach (DialoguePhrase phrase in Phrases)
        {
            while (Phrases.Exists(it => it != phrase && it.Id == phrase.Id))
            {
                phrase.Id += 1;
            }
        }
    }


    /// <summary>
    /// Builds the localization folder from Category, using only the matching associated asset; for
    /// example Tutorial gives "Tutorial/Dialogue/". An unlisted category gives null, and an
    /// exception while reading an associated asset is written to the console and also gives null.
    /// </summary>
    public string LocalizationPrefix
    {
        get
        {
            try
            {
                return Categorization.Category switch
                {
                    DialogueCategories.Island => string.Concat("Islands/", Categorization.AssociatedIsland.SaveId, "/Dialogue/"),
                    DialogueCategories.Quest => string.Concat("Islands/", Categorization.AssociatedIsland.SaveId, "/Quests/", Categorization.AssociatedQuest.QuestId, "/Dialogue/"),
                    DialogueCategories.Tutorial => "Tutorial/Dialogue/",
                    DialogueCategories.Cinematic => string.Concat("Cinematics/", Categorization.AssociatedCinematic.CinematicId, "/Dialogue/"),
                    DialogueCategories.Incidental => "Incidental/Dialogue/",
                    DialogueCategories.Unused => "Unused/Dialogue/",
                    DialogueCategories.StoryState => string.Concat("StoryState/", Categorization.AssociatedStoryState.name, "/Dialogue/"),
                    DialogueCategories.Items => $"Items/{Categorization.AssociatedItemVariantId.Item}/Variants/{Categorization.AssociatedItemVariantId.VariantIndex}/Dialogue/",
                    _ => null,
                };
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
                return null;
            }
        }
    }
}

[System.Serializable]
public class DialogueCategorization
{
    /// <summary>
    /// Only the field that matches Category is read by LocalizationPrefix; the others are ignored.
    /// </summary>
    public DialogueCategories Category;
    public IslandAsset AssociatedIsland;
    public QuestAsset AssociatedQuest;
    public Cinematic AssociatedCinematic;
    public StoryState AssociatedStoryState;
    public ItemVariantId AssociatedItemVariantId;
}

[System.Serializable]
public class DialoguePhrase
{
    /// <summary>
    /// Kept unique within a dialogue by Dialogue.OnValidate.
    /// </summary>
    public int Id;
    public ImogenEmotions Emotion;
    public ImogenPositions Position;
    public ImogenTabletStates TabletState;
    public PhraseActions Action;
    public I2.Loc.LocalizedString LocalizedText;

    public bool IsLastingEmotion = true;
    public bool IsLastingPosition = true;
    public bool IsLastingTabletState = true;

    [Space]
    public bool IsTalking = true;

    [TextArea(2, 4)]
    public string Text = "";
}
