/*
 * Keeps map navigation and the character's repeat dialogue in line with a list of retry dialogues.
 * While any of them is still unsaid, the island is marked unvisited and navigation is off unless
 * the character is unlocked.
 */
using System.Collections.Generic;
using Quest.Quests;
using BrivoRo.Animo.Objects.Character;

public class GraveyardQuestIslandController : QuestIslandController
{
    public CharacterAsset CharacterToUnlock;
    public List<Dialogue> UnlockRetryDialogues = new List<Dialogue>();
    public Dialogue PermanentRetryDialogue;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);

        // Any unsaid retry dialogue clears the island's visited flag as soon as the controller
        // starts.
        if (UnlockRetryDialogues.Exists(it => !it.HasBeenSaid))
        {
            CommonSaveData.SetVisitedIsland(controller.IslandAsset.SaveId, false);
        }
    }

    private void Update()
    {
        bool showPreUnlockRetryDialogue = false;
        // The first unsaid dialogue in list order becomes the repeat line. Once every one has been
        // said, the permanent dialogue replaces it.
        foreach (var dialogue in UnlockRetryDialogues)
        {
            if (!dialogue.HasBeenSaid)
            {
                CharacterToUnlock.PreUnlockDialogueRepeat = dialogue;
                showPreUnlockRetryDialogue = true;
                break;
            }
        }

        // Example: a locked character with one unsaid dialogue gives false, so the map is blocked.
        // Unlocking the character, or saying every dialogue, gives true.
        var allowNavigateWithMap = CharacterToUnlock.IsUnlocked || !showPreUnlockRetryDialogue;
        CommonSaveData.SetVisitedIsland(IslandController.IslandAsset.SaveId, allowNavigateWithMap);

        if (!showPreUnlockRetryDialogue)
        {
            CharacterToUnlock.PreUnlockDialogueRepeat = PermanentRetryDialogue;
        }

        UIState.Instance.IsNavigationEnabled = allowNavigateWithMap;
    }

}
