/*
 * Quest asset naming obstacles, tools and crystals plus a crystal leeway, used by
 * CollectCrystalsWithObstaclesQuestBehaviour.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;

public class CollectCrystalsWithObstaclesQuest : QuestAsset<CollectCrystalsWithObstaclesQuestBehaviour>
{
	public GridObjectReferenceList<GridObject> SelectedObstacles = new();
	public GridObjectReferenceList<GridObject> SelectedTools = new();
	public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
	public int LeewayCrystals = 0;
}
