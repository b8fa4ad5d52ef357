/*
 * Quest settings: the large snowballs the quest uses and how many snowpals must be built, three by
 * default.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.LargeSnowball;
using UnityEngine;

public class BuildSnowpalQuest : QuestAsset<BuildSnowpalQuestBehaviour>
{
    public GridObjectReferenceList<LargeSnowballObject> SelectedLargeSnowBalls =
        new GridObjectReferenceList<LargeSnowballObject>();

    public int RequiredToBuild = 3;
}
