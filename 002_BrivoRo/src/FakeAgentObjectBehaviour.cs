/*
 * Stands a character in for the fake agent item. It builds a CharacterObject forced to run the
 * configured heuristic behaviour, in place of the fake agent type.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.FakeAgent;
using HeuristicBehaviours = BrivoRo.Animo.HeuristicAI.HeuristicBehaviours;

public class FakeAgentObjectBehaviour : GridObjectBehaviour
{
    public HeuristicBehaviours AutonimoBehaviour;
    public CharacterAnimation Husk;
    public override Type SimulationType => typeof(FakeAgentObject);

    public override GridObject CreateSimulationInstance(ItemVariant variant, VoxelGrid grid)
    {
        // Starting at 0 and taking the minimum puts the new id below every existing id and below
        // zero. With ids 2 and -3 present, the new id is -4; with no characters, it is -1.
        int lowestCharacterId = 0;
        foreach (var character in grid.Characters)
        {
            lowestCharacterId = Math.Min(lowestCharacterId, character.CharacterId);
        }

        return new CharacterObject(lowestCharacterId - 1, Husk.HuskId)
        {
            HeuristicBehaviour = AutonimoBehaviour,
            ForceHeuristicBehaviour = true
        };
    }
}
