using BrivoRo.Animo;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;

public class DogBallQuest : QuestAsset<DogBallQuestBehaviour>
{
    public GridObjectReference<BallObject> SelectedBall;
    public GridObjectReference<DogObject> SelectedDog;
    public int NumInteractionsRequired = 3;
}

/// <summary>
/// Counts successful throws or kicks of the tracked ball and completes at NumInteractionsRequired.
/// </summary>
public class DogBallQuestBehaviour : QuestBehaviour<DogBallQuest>
{
    public DogObject ActualDog { get; private set; }
    public BallObject ActualBall { get; private set; }

    public int NumInteractionsPerformed { get; private set; }

    protected override float CalculateProgress()
    {
        // Progress rises by one over the requirement per step in which an interaction happens,
        // e.g. 2 of 3 gives about 0.67.
        return NumInteractionsPerformed / (float)QuestAsset.NumInteractionsRequired;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        ActualDog = QuestAsset.SelectedDog.GetObject(Grid);
        ActualBall = QuestAsset.SelectedBall.GetObject(Grid);
    }

    public override void OnReset()
    {
        NumInteractionsPerformed = 0;

        if (ActualDog != null && !ActualDog.WasDestroyedOrTransformed)
        {
            ActualDog.DestroyImmediate();
        }

        // Cleared first so a failed placement leaves it null, which RequiresQuestReset then
        // reports.
        ActualDog = null;
        var originalAutonomousSpawn = QuestAsset.SelectedDog.GetObject(Island.OriginalGrid);
        var autonomousSpawn = new DogObject
        {
            VariantId = originalAutonomousSpawn.VariantId
        };
        
        if (Grid.PlaceOnImmediate(autonomousSpawn, originalAutonomousSpawn.Transform) || TryFixOverlaps(autonomousSpawn, originalAutonomousSpawn.Cell) && Grid.PlaceOnImmediate(autonomousSpawn, originalAutonomousSpawn.Transform))
        {
            ActualDog = autonomousSpawn;
        }
        
        if (ActualBall != null && !ActualBall.WasDestroyedOrTransformed)
        {
            ActualBall.DestroyImmediate();
        }

        ActualBall = null;
        var originalAutonomousSpawn2 = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);
        var autonomousSpawn2 = new BallObject
        {
            VariantId = originalAutonomousSpawn2.VariantId
        };
        
        if (Grid.PlaceOnImmediate(autonomousSpawn2, originalAutonomousSpawn2.Transform) || TryFixOverlaps(autonomousSpawn2, originalAutonomousSpawn2.Cell) && Grid.PlaceOnImmediate(autonomousSpawn2, originalAutonomousSpawn2.Transform))
        {
            ActualBall = autonomousSpawn2;
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress)
        {
            return;
        }

        CharacterBehaviour completeCharacter = null;
        foreach (var characterBehaviour in Characters)
        {
            if (characterBehaviour == null)
            {
                continue;
            }

            var character = characterBehaviour.Character;
            var grid = character.Grid;
                
            if (grid == null)
            {
                continue;
            }
            
            var throwBall = character.FindCausedIntent<ThrowBallIntent>(grid);
            var kickBall = character.FindCausedIntent<KickBallIntent>(grid);
            
            // Each character adds at most one interaction per step, even if it both threw and
            // kicked the ball.
            if (throwBall is { DidSucceed: true } && throwBall.Source == ActualBall ||
                kickBall is { DidSucceed: true } && kickBall.Source == ActualBall)
            {
                NumInteractionsPerformed++;
                completeCharacter = characterBehaviour;
            }
        }

        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
        {
            Complete(completeCharacter);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        
        // The quest cannot progress without both dog and ball, so losing either requires a reset.
        if (ActualDog == null || ActualDog.WasDestroyedOrTransformed)
        {
            return true;
        }
        
        if (ActualBall == null || ActualBall.WasDestroyedOrTransformed)
        {
            return true;
        }
        
        return false;
    }
}
