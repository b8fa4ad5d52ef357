/*
 * Defines a crystal-collection quest asset and the behaviour that tracks it. The behaviour
 * resolves the selected crystals from the live grid on initialize, counts after each step every
 * CollectCrystalIntent whose source is one of them, and completes once the count reaches
 * NumCollectible minus LeewayCrystals. RequiresQuestReset flags when too few crystals remain to
 * hit that target, and OnReset zeroes the count and rebuilds the crystals from
 * Island.OriginalGrid.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class CollectCrystalsQuest : QuestAsset<CrystalQuestBehaviour>
{
	public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
	/// <summary>
	/// Number of selected crystals that may go uncollected; with 5 selected and leeway 2,
	/// collecting 3 completes the quest.
	/// </summary>
	public int LeewayCrystals = 0;
	public bool DeleteCrystalsUponFail;
}

public class CrystalQuestBehaviour : QuestBehaviour<CollectCrystalsQuest>
{
	//Config
	public readonly List<CrystalObject> ActualCrystals = new();

	//State
	public int CurrentlyCollected { get; private set; }
	public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;

	protected override float CalculateProgress()
	{
		// The target excludes the leeway: 2 collected of 5 with leeway 1 gives 2 / 4 = 0.5.
		return (float)CurrentlyCollected / (NumCollectible - QuestAsset.LeewayCrystals);
	}

	public override void OnInitialize()
	{
		base.OnInitialize();

		QuestAsset.SelectedCrystals.GetObjects(Grid, ActualCrystals);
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
			// Crystals that fail both placement attempts are dropped, leaving ActualCrystals short
			// so RequiresQuestReset returns true.
			if (Grid.PlaceOnImmediate(newCrystal, originalCrystal.Transform) ||
			    TryFixOverlaps(newCrystal, originalCrystal.Cell) &&
			    Grid.PlaceOnImmediate(newCrystal, originalCrystal.Transform))
			{
				ActualCrystals.Add(newCrystal);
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

			// Cleared per character so intents from an earlier character aren't counted again.
			collectCrystalIntents.Clear();
			actor.FindCausedIntents(actor.Grid, false, collectCrystalIntents);

			//Find crystals matching our list
			foreach (var collectCrystalIntent in collectCrystalIntents)
			{
				// Each matching intent adds one, so completedBy ends as the last character that
				// collected a tracked crystal this step.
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

		// Beyond this, a reset is needed when live crystals plus collected fall below the target:
		// 5 selected, leeway 1, 2 collected and 1 still standing gives 3 < 4.
		if (ActualCrystals.Count < NumCollectible)
		{
			return true;
		}

		//Make sure the player didn't destroy the crystals too early
		return ActualCrystals.CountNonAlloc(it => it is {WasDestroyedOrTransformed: false}) + CurrentlyCollected <
		       NumCollectible - QuestAsset.LeewayCrystals;
	}

	public override void OnQuestFail()
	{
		base.OnQuestFail();

		// Crystals stay in place on failure unless DeleteCrystalsUponFail is set.
		if (QuestAsset.DeleteCrystalsUponFail == false)
		{
			return;
		}

		foreach (var crystal in ActualCrystals)
		{
			if (crystal is {WasDestroyedOrTransformed: false})
			{
				crystal.DestroyImmediate();
			}
		}
	}
}
