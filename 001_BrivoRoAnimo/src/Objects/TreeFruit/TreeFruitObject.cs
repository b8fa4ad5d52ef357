/*
 * Holdable fruit whose held use either feeds or plants. It checks the fruit's front cell for any
 * object whose info accepts Feed and returns a FeedIntent if one is found, otherwise a PlantIntent
 * for a tree sprout.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.TreeFruit;

public class TreeFruitObject : HoldableObject
{
    public const int TreeFruitsToSpawnMin = 1;
    public const int TreeFruitsToSpawnMax = 2;
    public bool WasPlanted;

    protected override void OnPrepareForStep()
    {
        base.OnPrepareForStep();

        // Cleared at the start of every step, so WasPlanted only holds within the step in which it
        // was set.
        WasPlanted = false;
    }

    public override UseIntent GetUseIntentHeld(Actor user)
    {
        Vec2Int targetCell = Transform.FrontCell;
        GridObject targetObject = Grid.GetObjectAt(targetCell, obj => obj.Info.CanReceiveEffect(Effects.Feed));
        if (targetObject != null)
        {
            //Feed action
            return LeaseIntent<FeedIntent>(user);
        }
        
        //Empty ground, so we'll try planting 
        var intent = LeaseIntent<PlantIntent>(user);
        intent.TargetPlantType = TypeIds.TreeSprout;
        return intent;
    }
}
