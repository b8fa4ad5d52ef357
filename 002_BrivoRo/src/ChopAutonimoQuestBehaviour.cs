/*
 * Runs a quest where a character must land a successful slash on one chosen autonimo character.
 * OnInitialize resolves the configured autonimo and tools from the live grid into ActualAutonimo
 * and ActualTools. After each step, OnAfterStep checks every character's slash intent and
 * completes the quest when one hits ActualAutonimo; OnComplete then defeats that autonimo.
 * RequiresQuestReset reports when the setup can no longer be finished, and OnReset rebuilds the
 * tools and a fresh autonimo from Island.OriginalGrid.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class ChopAutonimoQuestBehaviour : QuestBehaviour<ChopAutonimoQuest>
{
	//Config
	public readonly List<GridObject> ActualTools = new List<GridObject>();

	//State
	public CharacterObject ActualAutonimo { get; set; }

	/// <summary>
	/// Only the first character counts: progress is 0 when there is none, it is null or it holds no
	/// AxeObject, and a fixed 0.5 otherwise.
	/// </summary>
	protected override float CalculateProgress()
	{
		if (Characters.Count == 0)
		{
			return 0;
		}

		var character = Characters[0];
		if (character == null)
		{
			return 0;
		}

		if (character.Character.HeldObject is not AxeObject)
		{
			return 0;
		}

		return 0.5f;
	}

	public override void OnInitialize()
	{
		base.OnInitialize();
		ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
		QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
	}

	public override void OnComplete()
	{
		base.OnComplete();
		var characterBehaviour = Level.Controller.GetCharacterBehaviour(ActualAutonimo, false);
		characterBehaviour?.Defeat();
	}

	public override void OnReset()
	{
		//Destroy any leftover tools
		foreach (var tool in ActualTools)
		{
			// Tools already destroyed or transformed are skipped, so only ones still present are
			// removed.
			if (tool is {WasDestroyedOrTransformed: false})
			{
				tool.DestroyImmediate();
			}
		}

		ActualTools.Clear();

		//Recreate the tools from the original level
		using var _ = PooledList<GridObject>.Acquire(out var originalTools);
		QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, originalTools);

		foreach (var originalTool in originalTools)
		{
			var newTool = originalTool.Info.CreateObject();
			newTool.VariantId = originalTool.VariantId;
			// Placement at the original transform is tried first; if it fails, overlaps at the
			// original cell are fixed and placement retried. Tools that fail both are left out, so
			// RequiresQuestReset sees too few tools.
			if (Grid.PlaceOnImmediate(newTool, originalTool.Transform) ||
			    TryFixOverlaps(newTool, originalTool.Cell) &&
			    Grid.PlaceOnImmediate(newTool, originalTool.Transform))
			{
				ActualTools.Add(newTool);
			}
		}

		//We did not care if the autonimo is moved by an earlier quest

		//Re-create autonimo new
		if (ActualAutonimo is
		    {
			    WasDestroyedOrTransformed: false
		    })
		{
			ActualAutonimo.DestroyImmediate();
		}

		ActualAutonimo = null;

		//make sure that even if the autonimo reached the goal state, we can repair the level
		var originalAutonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
		var autonimo = new CharacterObject(originalAutonimo.CharacterId, originalAutonimo.VariantId)
		{
			ForceHeuristicBehaviour = originalAutonimo.ForceHeuristicBehaviour,
			HeuristicBehaviour = originalAutonimo.HeuristicBehaviour
		};
		var place = QuestAsset.FreeAutonimoPos.ToAnimo();
		// FreeAutonimoPos is tried first, the original cell and transform only as fallback; if
		// both fail ActualAutonimo stays null and RequiresQuestReset returns true.
		if (Grid.PlaceOnImmediate(autonimo, place.XZ) ||
		    TryFixOverlaps(autonimo, originalAutonimo.Cell) &&
		    Grid.PlaceOnImmediate(autonimo, originalAutonimo.Transform))
		{
			ActualAutonimo = autonimo;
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

		//Find tool kills
		foreach (var character in Characters)
		{
			if (character == null)
			{
				continue;
			}

			var actor = character.Character;
			if (actor.Grid == null)
				continue;

			// A match needs DidSucceed and ActualAutonimo as target; when several characters
			// match, the last one in Characters is credited.
			var intent = actor.FindCausedIntent<SlashIntent>(actor.Grid);
			if (intent is
			    {
				    DidSucceed: true
			    } &&
			    intent.UseTarget == ActualAutonimo)
			{
				completedBy = character;
			}
		}

		if (completedBy != null)
		{
			Complete(completedBy);
		}
	}

	public override bool RequiresQuestReset()
	{
		// TrueForAll on an empty list is true, so having no characters also asks for a reset,
		// while a null entry prevents this check from passing.
		if (Characters.TrueForAll(it => it?.Character is {IsHelpless: true}))
		{
			return true;
		}

		if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
		{
			return true;
		}

		if (ActualAutonimo == null)
		{
			return true;
		}

		//Make sure the player didn't use up all the tools
		if (ActualTools.TrueForAll(it => it is {WasDestroyedOrTransformed: true}))
		{
			return true;
		}

		return false;
	}
}
