/*
 * Defines a quest in which characters throw or kick a ball near a dog. The behaviour tracks one
 * dog and one ball. It counts each step in which a character successfully throws or kicks the
 * tracked ball, and completes the quest when the count reaches the required number. OnReset
 * rebuilds both objects from the island's original grid. A reset is requested when all characters
 * are helpless or either object is gone.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;

public class DogBallQuest : QuestAsset<DogBallQuestBehaviour>
{
    public GridObjectReference<BallObject> SelectedBall;
    public GridObjectReference<DogObject> SelectedDog;
    /// <summary>
    /// Successful throws or kicks needed; the default is 3.
    /// </summary>
    public int NumInteractionsRequired = 3;
}

public class DogBallQuestBehaviour : QuestBehaviour<DogBallQuest>
{
    public DogObject ActualDog { get; private set; }
    public BallObject ActualBall { get; private set; }

    public int NumInteractionsPerformed { get; private set; }

    protected override float CalculateProgress()
    {
        // With 3 required, 2 interactions give about 0.667.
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

        // Cleared first, so that a failed placement leaves it null and RequiresQuestReset asks for
        // another reset.
        ActualDog = null;
        var originalDog = QuestAsset.SelectedDog.GetObject(Island.OriginalGrid);
        var dog = new DogObject
        {
            VariantId = originalDog.VariantId
        };
        
        // Places at the original transform, or fixes overlaps at the original cell and retries.
        // The dog is tracked only on success.
        if (Grid.PlaceOnImmediate(dog, originalDog.Transform) || TryFixOverlaps(dog, originalDog.Cell) && Grid.PlaceOnImmediate(dog, originalDog.Transform))
        {
            ActualDog = dog;
        }
        
        if (ActualBall != null && !ActualBall.WasDestroyedOrTransformed)
        {
            ActualBall.DestroyImmediate();
        }

        ActualBall = null;
        var originalBall = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);
        var ball = new BallObject
        {
            VariantId = originalBall.VariantId
        };
        
        if (Grid.PlaceOnImmediate(ball, originalBall.Transform) || TryFixOverlaps(ball, originalBall.Cell) && Grid.PlaceOnImmediate(ball, originalBall.Transform))
        {
            ActualBall = ball;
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
            
            // Only one intent of each kind is looked up per character, so a throw and a kick in
            // the same step add just one interaction.
            var throwBall = character.FindCausedIntent<ThrowBallIntent>(grid);
            var kickBall = character.FindCausedIntent<KickBallIntent>(grid);
            
            // && binds tighter than ||: each intent must have succeeded and must come from this
            // ball.
            if (throwBall is { DidSucceed: true } && throwBall.Source == ActualBall ||
                kickBall is { DidSucceed: true } && kickBall.Source == ActualBall)
            {
                NumInteractionsPerformed++;
                completeCharacter = characterBehaviour;
            }
        }

        // The approximate comparison absorbs float error in the ratio.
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
        
        // A missing or changed dog cannot be undone without a reset.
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
