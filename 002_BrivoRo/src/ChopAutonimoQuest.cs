using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;
using UnityEngine.Serialization;

public class ChopAutonimoQuest : QuestAsset<ChopAutonimoQuestBehaviour>
{
    /// <summary>
    /// The autonimo character this quest is about.
    /// </summary>
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    /// <summary>
    /// Position of a free cell next to where the autonimo will play its animation
    /// </summary>
    [GridPosition]
    public Vector3Int FreeAutonimoPos;
    
    /// <summary>
    /// Tool objects on the grid that belong to this quest.
    /// </summary>
    public GridObjectReferenceList<GridObject> SelectedTools = new GridObjectReferenceList<GridObject>();
}
