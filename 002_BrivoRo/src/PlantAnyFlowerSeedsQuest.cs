using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must plant any number of flower seeds
/// </summary>
[Preserve]
public class PlantAnyFlowerSeedsQuest : QuestAsset<PlantAnyFlowerSeedsQuestBehaviour>
{
    #region Serialized Fields

    // Don't verbalize who this is as part of the goal.
    public GridObjectReferenceList<FlowerSeedObject> SelectedFlowerSeeds = new();
    
    /// <summary>
    /// The number of flower seeds that must be planted.
    /// </summary>
    public int NumFlowerSeedsToPlant = 3;
    
    #endregion
}
