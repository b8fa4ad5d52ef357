/*
 * Hooks a garden island's locked character to a flower-gift quest by passing the base controller
 * the character, the quest and a getter for the quest behaviour's autonimo, at initialization and
 * again every frame.
 */
using System.Collections.Generic;
using Quest.Quests;
using BrivoRo.Animo.Objects.Character;

public class GardenIslandQuestController : QuestIslandController
{
    public GiftFlowerToAutonimoQuest GiftFlowerToAutonimoQuest;

    public CharacterAsset CharacterToUnlock;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        InitializedLockedAutonimo(CharacterToUnlock, GiftFlowerToAutonimoQuest, AutonimoGetter);
    }

    private void Update()
    {
        UpdateCharacterTransition(CharacterToUnlock, GiftFlowerToAutonimoQuest, AutonimoGetter);
    }

    /// <summary>
    /// Gives null when the behaviour is null or of any other type.
    /// </summary>
    private static CharacterObject AutonimoGetter(QuestBehaviour it)
    {
        return (it as GiftFlowerToAutonimoQuestBehaviour)?.ActualAutonimo;
    }
}
