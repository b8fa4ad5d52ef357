/// <summary>
/// What a dialogue phrase triggers when it starts; None triggers nothing. DialogueManager routes
/// by numeric band: 201-206 panel actions, 301-310 quest island actions, 601-605 item spawns (the
/// spawn index is the offset from SpawnItem_SpawnItemFromDialogue1).
/// </summary>
public enum PhraseActions
{
    None = 0,
    LookAtBillboard = 1,

    Tutorial_ActivateVision = 101,
    Tutorial_DeactivateVision = 102,
    Tutorial_EnableNameBox = 103,
    Tutorial_EnableRewardPanel = 104,
    Tutorial_PutAnimoToSleep = 105,
    Tutorial_SelectAnimo = 106,
    Tutorial_SetCloudSpeed1x = 107,
    Tutorial_SetCloudSpeed2x = 108,
    Tutorial_SetCloudSpeed4x = 109,

    AnimoPanel_Min = 201,
    AnimoPanel_OpenActions = 202,
    AnimoPanel_OpenNetwork = 203,
    AnimoPanel_OpenCosmetics = 204,
    AnimoPanel_SetNameToImogenName = 205,
    AnimoPanel_ClosePanel = 206,

    QuestIsland_Min = 301,
    QuestIsland_FocusQuest2 = 302,
    QuestIsland_FocusQuest3 = 303,
    QuestIsland_FocusQuest4 = 304,
    QuestIsland_FocusQuest5 = 305,
    QuestIsland_SpawnAnimo = 306,

    Dense_ExpandCloud = 401,
    Dense_PlaceCrystals = 402,
    Dense_PlayCloud = 403,

    Glitch_Small = 501,
    Glitch_Medium = 502,
    Glitch_Large = 503,

    SpawnItem_SpawnItemFromDialogue1 = 601,
    SpawnItem_SpawnItemFromDialogue2 = 602,
    SpawnItem_SpawnItemFromDialogue3 = 603,
    SpawnItem_SpawnItemFromDialogue4 = 604,
    SpawnItem_SpawnItemFromDialogue5 = 605
}
