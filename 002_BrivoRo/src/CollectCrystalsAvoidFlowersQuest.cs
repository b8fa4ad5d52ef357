/*
 * Quest asset selecting crystals to collect, flowers, and a crystal leeway for
 * CollectCrystalsAvoidFlowersQuestBehaviour.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Flower;

public class CollectCrystalsAvoidFlowersQuest : QuestAsset<CollectCrystalsAvoidFlowersQuestBehaviour>
{
	public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
	public GridObjectReferenceList<FlowerObject> SelectedFlowers = new();
	public int LeewayCrystals = 0;
}
