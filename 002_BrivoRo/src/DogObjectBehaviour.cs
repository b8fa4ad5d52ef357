/*
 * Presents a dog simulation object as an actor and forwards each step's result to its
 * DogAnimation. It mirrors the simulated state every frame so the state can be inspected. Dropping
 * the dog off moves its home cell, and selection is ignored.
 */
using BrivoRo.Animo.Objects.Dog;
using UnityEngine;

public class DogObjectBehaviour : ActorBehaviour
{
    [ReadOnly]
    [SerializeField]
    DogObject.States State;

    public DogAnimation Animation;

    public override System.Type SimulationType => typeof(DogObject);
    public DogObject Dog => (DogObject)GridObject;

    public override ActorAnimation ActorAnimation => Animation;

    public override void OnDroppedOff()
    {
        // The dog's home becomes the cell it was dropped on.
        Dog.HomeCell = Dog.Cell;
        base.OnDroppedOff();
    }

    public override void SetIsSelected(bool isSelected)
    {
    }

    public override Transform ItemAnchor => Animation.ItemAnchor;
    public override bool ReadyToSwapHeldItem => Animation.CanDrop;

    protected override void Update()
    {
        base.Update();
        State = Dog.State;

        var currentWorldPos = transform.position;
        // Draws the dog's debug path as a chain of red segments, starting from its current world
        // position and passing through each path cell in turn; nothing is drawn without a level.
        if (Dog.DebugPath is not null && Level)
        {
            foreach (var cell in Dog.DebugPath)
            {
                var nextWorldPos = Level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor);
                Debug.DrawLine(currentWorldPos, nextWorldPos, Color.red);
                currentWorldPos = nextWorldPos;
            }
        }
    }

    public override void AfterStep() => Animation.AfterStep();
}
