/*
 * Counts how often characters successfully pet one chosen dog and completes at the required
 * number. On initialization, the behaviour resolves the dog on the live grid. On reset, it zeroes
 * the count and rebuilds the dog from the island's original grid. After each step, every
 * character's caused pet intent is checked against that exact dog. A reset is requested when all
 * characters are helpless or the dog is missing.
 */
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must pet a dog a certain number of times.
/// </summary>
[Preserve]
public class PetDogQuest : QuestAsset<PetDogQuestBehaviour>
{
    #region Serialized Fields
    
    public int NumPetsRequired;
    public GridObjectReference<DogObject> SelectedDog;
    
    #endregion
}

/// <summary>
/// Data class that accumulates information about the Pet Dog quest for the current episode.
/// </summary>
public class PetDogQuestBehaviour : QuestBehaviour<PetDogQuest>
{
    #region Public Properties & Fields

    public DogObject ActualDog { get; private set; }
    /// <summary>
    /// Rises by at most one per character per step, because only one caused pet intent is fetched
    /// for each character.
    /// </summary>
    public int NumPetsExecuted { get; private set; }
    #endregion

    #region QuestBehaviour Methods

    /// <inheritdoc />
    protected override float CalculateProgress()
    {
        // With 3 pets required, 2 successful pets gives about 0.67.
        return NumPetsExecuted / (float)QuestAsset.NumPetsRequired;
    }

    /// <inheritdoc />
    public override void OnInitialize()
    {
        base.OnInitialize();
        ActualDog = QuestAsset.SelectedDog.GetObject(Grid);
    }
    
    /// <inheritdoc />
    public override void OnReset()
    {
        // The counter is zeroed together with the dog's recreation, so pets of the previous dog
        // never carry over.
        NumPetsExecuted = 0;
        if (ActualDog is { WasDestroyedOrTransformed: false })
            ActualDog.DestroyImmediate();
        ActualDog = null;
        var origDog = QuestAsset.SelectedDog.GetObject(Island.OriginalGrid);
        var dog = new DogObject
        {
            VariantId = origDog.VariantId,
        };

        // If placement fails even after fixing overlaps, ActualDog stays null, and
        // RequiresQuestReset then asks for another reset.
        if (Grid.PlaceOnImmediate(dog, origDog.Transform) ||
            TryFixOverlaps(dog, origDog.Cell) &&
            Grid.PlaceOnImmediate(dog, origDog.Transform))
            ActualDog = dog;
    }

    /// <inheritdoc />
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        
        // We are done, so stop early.
        if (State != QuestStates.InProgress)
            return;
        
        CharacterBehaviour mainCharacter = null;
        foreach (var character in Characters)
        {
            if (character == null)
                continue;
            var characterObj = character.Character;
            var grid = characterObj.Grid;
            if(grid != null)
            {
                var petDogIntent = characterObj.FindCausedIntent<PetDogIntent>(grid);
                // Reference equality limits counting to the current dog instance, so pets of other
                // dogs or a replaced dog are ignored.
                if (petDogIntent is {DidSucceed:true} && ReferenceEquals(petDogIntent.Source, ActualDog))
                {
                    NumPetsExecuted++;
                    mainCharacter = character;
                }
            }
        }
        
        // Completion is credited to the last character that petted the dog in this step, or to
        // none if no pet occurred this step.
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
            Complete(mainCharacter);
    }

    /// <inheritdoc />
    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true })) return true;
        // A destroyed, transformed or unplaced dog makes further pets impossible, so the episode
        // must be reset.
        if (ActualDog is null or { WasDestroyedOrTransformed: true }) return true;
        
        return false;
    }

    #endregion
}
