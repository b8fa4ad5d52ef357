using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Tools;

public class CollectCrystalsAvoidFlowersQuestBehaviour : QuestBehaviour<CollectCrystalsAvoidFlowersQuest>
{
	//Config
	public readonly List<CrystalObject> ActualCrystals = new();
	public readonly List<FlowerObject> ActualFlowers = new();

	//State
	public int CurrentlyCollected { get; private set; }
	public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;

	protected override float CalculateProgress()
	{
		// Leeway lowers the target, e.g. 5 crystals with leeway 1 completes at 4. Leeway equal to
		// the crystal count divides by zero.
		return (float)CurrentlyCollected / (NumCollectible - QuestAsset.LeewayCrystals);
	}

	public override void OnInitialize()
	{
		base.OnInitialize();

		// Uses Level.Grid rather than Grid, unlike the other quests.
		QuestAsset.SelectedCrystals.GetObjects(Level.Grid, ActualCrystals);
		QuestAsset.SelectedFlowers.GetObjects(Level.Grid, ActualFlowers);
	}

	public override void OnReset()
	{
		CurrentlyCollected = 0;

		//Destroy any straggling crystals if the character didn't complete the task
		foreach (var crystal in ActualCrystals)
		{
			if (crystal is {WasDestroyedOrTransformed: false})
			{
				crystal.DestroyImmediate();
			}
		}

		ActualCrystals.Clear();

		//Recreate the crystals from the original level
		using var _ = PooledList<CrystalObject>.Acquire(out var originalCrystals);
		QuestAsset.SelectedCrystals.GetObjects(Island.OriginalGrid, originalCrystals);

		foreach (var originalCrystal in originalCrystals)
		{
			var newCrystal = new CrystalObject
			{
				VariantId = originalCrystal.VariantId
			};
			if (Grid.PlaceOnImmediate(newCrystal, originalCrystal.Transform) ||
			    TryFixOverlaps(newCrystal, originalCrystal.Cell) &&
			    Grid.PlaceOnImmediate(newCrystal, originalCrystal.Transform))
			{
				ActualCrystals.Add(newCrystal);
			}
		}
		
		//Destroy any straggling flowers if the flower was eaten or the crystals participation culminated into a blown-up flower
		foreach (var flower in ActualFlowers)
		{
			// A transformed flower leaves its replacement on the grid, so that replacement is
			// removed instead.
			if (flower is {WasDestroyedOrTransformed: true})
			{
				if (flower.TransformedInto is {WasDestroyedOrTransformed: false})
				{
					flower.TransformedInto.DestroyImmediate();
				}
			}
			else if (flower is {WasDestroyedOrTransformed: false})
			{
				flower.DestroyImmediate();
			}
		}

		ActualFlowers.Clear();

		//Recreate the flowers from the original level
		using var __ = PooledList<FlowerObject>.Acquire(out var originalFlowers);
		QuestAsset.SelectedFlowers.GetObjects(Island.OriginalGrid, originalFlowers);

		foreach (var originalFlower in originalFlowers)
		{
			var newFlower = new FlowerObject
			{
				VariantId = originalFlower.VariantId
			};
			// A flower that cannot be placed even after clearing overlaps stays out of the list,
			// which keeps reset being requested.
			if (Grid.PlaceOnImmediate(newFlower, originalFlower.Transform) ||
			    TryFixOverlaps(newFlower, originalFlower.Cell) &&
			    Grid.PlaceOnImmediate(newFlower, originalFlower.Transform))
			{
				ActualFlowers.Add(newFlower);
			}
		}
	}

	public override void OnAfterStep()
	{
		base.OnAfterStep();
		if (State != QuestStates.InProgress)
		{
			return;
		}

		CharacterBehaviour completedBy = null;

		//Keep track of crystals collected
		using var _ = PooledList<CollectCrystalIntent>.Acquire(out var collectCrystalIntents);
		foreach (var character in Characters)
		{
			if (character == null)
			{
				continue;
			}

			var actor = character.Character;
			if (actor.Grid == null)
				continue;

			collectCrystalIntents.Clear();
			actor.FindCausedIntents(actor.Grid, false, collectCrystalIntents);

			//Find crystals matching our list
			foreach (var collectCrystalIntent in collectCrystalIntents)
			{
				// Only crystals from this quest's list count; each matching intent adds one, and
				// the last collector is credited.
				if (ActualCrystals.Contains(collectCrystalIntent.Source))
				{
					CurrentlyCollected++;
					completedBy = character;
				}
			}
		}

		//Complete the quest if the crystal tracking exceeded limits
		if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1))
		{
			Complete(completedBy);
		}
	}

	public override bool RequiresQuestReset()
	{
		if (Characters.TrueForAll(it => it?.Character is {IsHelpless: true}))
		{
			return true;
		}

		if (ActualCrystals.Count < NumCollectible)
		{
			return true;
		}

		//Make sure the player didn't destroy the crystals too early
		if (ActualCrystals.CountNonAlloc(it => it is {WasDestroyedOrTransformed: false}) + CurrentlyCollected <
		    NumCollectible - QuestAsset.LeewayCrystals)
		{
			return true;
		}

		//Make sure the player didn't use up flowers too early
		if (ActualFlowers.Count < QuestAsset.SelectedFlowers.List.Count)
		{
			return true;
		}
		
		// Any flower destroyed or transformed fails the avoid rule, so a reset is needed.
		if (!ActualFlowers.TrueForAll(it => it is {WasDestroyedOrTransformed: false}))
		{
			return true;
		}

		return false;
	}
}
