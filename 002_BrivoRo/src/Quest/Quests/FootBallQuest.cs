/*
 * Runs a two-team ball game on the voxel grid: the asset names the ball, the red and blue team
 * markers and the goal targets, and the behaviour scores throws and decides the outcome. OnReset
 * finds the character standing on each team marker, respawns the ball from the original grid and
 * lifts the markers off the grid, and Update puts them back whenever the quest is not in progress.
 * After every step, OnAfterStep reads each character's projectile intent for the ball, asks
 * GetGoals which painted area its path entered, and adjusts NumRedGoals and NumBlueGoals. Once the
 * leading team reaches WinningTeamGoalsRequired, the quest fails if the trailing team is below
 * LosingTeamGoalsRequired and otherwise completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Quest.Quests
{
	public class FootBallQuest : QuestAsset<FootBallQuestBehaviour>
	{
		/// <summary>
		/// Looked up in Island.OriginalGrid by ResetBall to get the spawn transform and variant
		/// each time the ball is respawned, and in the live grid by OnInitialize.
		/// </summary>
		public GridObjectReference<BallObject> SelectedBall;

        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;
        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;

        /// <summary>
        /// Checked only once the leader reaches WinningTeamGoalsRequired; with the defaults 1 and
        /// 3, a 3–0 result fails and a 3–1 result completes.
        /// </summary>
        public int LosingTeamGoalsRequired = 1;
        public int WinningTeamGoalsRequired = 3;
    }

    public class FootBallQuestBehaviour : QuestBehaviour<FootBallQuest>
	{
		/// <summary>
		/// Ball in play; ResetBall replaces it only after the new ball is placed, so if both
		/// placement attempts fail this still refers to the removed ball.
		/// </summary>
		public BallObject ActualBall;

		public CharacterObject ActualBlueTeamCharacter { get; private set; }
		public CharacterObject ActualRedTeamCharacter { get; private set; }

        public List<QuestMarkerObject> QuestMarkerObjects { get; private set; } = new List<QuestMarkerObject>();

		/// <summary>
		/// Derived from the two counters on each read, so 2 red and 3 blue goals give losing 2 and
		/// winning 3.
		/// </summary>
		public int LosingTeamGoals => System.Math.Min(NumBlueGoals, NumRedGoals);
        public int WinningTeamGoals => System.Math.Max(NumBlueGoals, NumRedGoals);

		public int NumBlueGoals = 0;
        public int NumRedGoals = 0;


		protected override float CalculateProgress()
		{
			// Copied into a float first so the division is not integer division: 2 goals of 3
			// gives about 0.667, where int division would give 0.
			float winningTeamGoals = WinningTeamGoals;
			return MathHelpers.Clamp01(winningTeamGoals / QuestAsset.WinningTeamGoalsRequired);
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			// Reset Goals
			NumBlueGoals = 0;
			NumRedGoals = 0;

			// Collect Objects
			QuestAsset.QuestMarkers.GetObjects(Grid, QuestMarkerObjects);
			// Only the ball is bound here; the team characters are resolved later in OnReset.
			ActualBall = QuestAsset.SelectedBall.GetObject(Grid);

        }	

		public override void OnReset()
		{
			// Reset Goals
			NumBlueGoals = 0;
			NumRedGoals = 0;

			var blueQuestMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);
			var redQuestMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);

			// Team membership is decided by position: whichever character stands on each marker's
			// cell when the reset runs.
			ActualBlueTeamCharacter = Grid.GetObjectAt<CharacterObject>(blueQuestMarker.Cell);
			ActualRedTeamCharacter = Grid.GetObjectAt<CharacterObject>(redQuestMarker.Cell);

			// Reset Ball
			ResetBall();

            // Remove all quest markers from the grid
            foreach (var questMarkerObject in QuestMarkerObjects)
			{
				// Only markers still placed are removed; Update puts them back when the quest
				// leaves InProgress.
				if (questMarkerObject.IsOnGrid)
				{
					var questMarkerBehaviour = Level.Controller.GetItemBehaviour(questMarkerObject);
					Level.Controller.RemoveObjectFromGridAndLevel(questMarkerBehaviour, false, false);
				}
            }
        }

        public override void OnAfterStep()
        {
            // Check to see if a character has thrown the ball
            base.OnAfterStep();
            if (State != QuestStates.InProgress)
			{ 
				return; 
			}

			// Last character in this step whose throw earned a goal; it is handed to Complete and
			// stays null if no throw scored during this step.
			CharacterBehaviour characterWithMainPoints = null;

			foreach (var characterBehaviour in Characters)
			{
				if (characterBehaviour == null)
				{
					continue;
				}

				// Find thrown intent
				ProjectileIntent projectileIntent = characterBehaviour.Character.FindCausedIntent<ProjectileIntent>(Grid);
				// Only throws of the current ball count; characters with no projectile or throwing
				// something else are skipped.
				if (projectileIntent == null || projectileIntent.Source != ActualBall)
				{
					continue;
				}

				// A character on neither marker is neither red nor blue, so any goal its throw
				// makes falls into the decrement branches.
				bool isRedCharacter = characterBehaviour.GridObject == ActualRedTeamCharacter;
				bool isBlueCharacter = characterBehaviour.GridObject == ActualBlueTeamCharacter;

				(bool redTeam, bool blueTeam) = GetGoals(Grid, projectileIntent);

				// Handle Red Team Goals
				if (blueTeam)
				{
					// Ball entering blue paint gives red a goal when the red character threw it;
					// from anyone else it costs blue a goal instead.
					if (isRedCharacter)
					{
						NumRedGoals++;
						characterWithMainPoints = characterBehaviour;
					}
					else
					{
						NumBlueGoals--;
					}
				}

				// Handle Blue Team Goals
				if (redTeam)
				{
					// Mirror of the branch above: entering red paint scores for blue only when the
					// blue character threw it.
					if (isBlueCharacter)
					{
						NumBlueGoals++;
						characterWithMainPoints = characterBehaviour;
					}
					else
					{
						NumRedGoals--;
					}
                }

                // Clamping after each character keeps decrements from going below zero, so 0 goals
                // minus one stays 0.
                NumRedGoals = Mathf.Clamp(NumRedGoals, 0, 99);
                NumBlueGoals = Mathf.Clamp(NumBlueGoals, 0, 99);

                // Ball was either intercepted or missed - reset it
                if (redTeam || blueTeam)
				{
					// Any path that reached either team's paint respawns the ball at its original
					// spot.
					ResetBall();
				}
			}

			// Progress reaches 1 only when the leader has WinningTeamGoalsRequired goals; until
			// then the step ends here.
			if (!MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1))
			{ 
				return; 
			}

			// Check to see if losing team has too few goals
			if (LosingTeamGoals < QuestAsset.LosingTeamGoalsRequired)
			{
				FailQuest(false);
				return;
			}

			// Complete the Quest
			Complete(characterWithMainPoints);
		}

        public override void Update()
		{
			base.Update();
			// Markers are restored only outside InProgress, the reverse of OnReset, which removes
			// them.
			if (State == QuestStates.InProgress)
			{
				return;
			}

			// Reset Quest Markers
			foreach (var qMarker in QuestMarkerObjects)
			{
				if (!qMarker.IsOnGrid)
				{
					// Make sure nothing is on this spot on the grid
					var obj = Grid.GetObjectAt(qMarker.Cell, it => it.Info.TypeId != TypeIds.QuestMarker);

					// Any non-marker object occupying the marker's cell is removed first so the
					// marker can be placed back there.
					if (obj != null)
					{
						var objBehaviour = Level.Controller.GetItemBehaviour(obj);

						if (objBehaviour != null)
						{
							Level.Controller.RemoveObjectFromGridAndLevel(objBehaviour, true, false);
						}
					}
					
					// Fix the y position of the q marker if necessary before placing it back
					var transform = qMarker.Transform;

					var floorHeight = Grid.GetFloorHeight(transform.Cell);
					// If the floor under the cell now has a different height, it is set back to
					// the marker's stored Y before re-adding it.
					if (floorHeight != transform.Position.Y)
					{
						Level.Controller.TrySetFloorHeight(transform.Cell, transform.Position.Y);
					}
					Level.Controller.TryAddItemToGridAndLevel(qMarker, transform, false);
				}
			}
		}

		/// <summary>
		/// Respawns the ball at its place in Island.OriginalGrid; if the first placement fails,
		/// TryFixOverlaps is run on that cell and placement is tried once more, and ActualBall
		/// changes only on success.
		/// </summary>
		private void ResetBall()
		{
			// Remove ball from grid
			if (ActualBall != null && !ActualBall.WasDestroyedOrTransformed)
			{
				Level.Controller.RemoveObjectFromGridAndLevel(ActualBall, true, false);
			}

			// Setup a new ball on the grid
			var originalBall = QuestAsset.SelectedBall.GetObject(Island.OriginalGrid);
			// Just copy the info instead of calling Copy() since we don't
			// want to change the VariantId that is already on the placement
			var ball = new BallObject()
			{
				VariantId = originalBall.VariantId
			};

			if (Grid.PlaceOnImmediate(ball, originalBall.Transform) || (TryFixOverlaps(ball, originalBall.Cell) && Grid.PlaceOnImmediate(ball, originalBall.Transform)))
			{
				ActualBall = ball;
			}
		}

		public override bool RequiresQuestReset()
		{
			// True only when every entry is non-null and helpless; one null entry makes it false,
			// while an empty list makes it true.
			return Characters.TrueForAll(it => it?.Character?.IsHelpless == true);
		}

		/// <summary>
		/// Walks the path in order, reading the paint at each point's XZ cell. A point on red paint
		/// sets the red result only if some earlier point was not on red paint (blue, other or
		/// none), and blue works the same way; so none, none, red gives (true, false), and a path
		/// lying wholly on red gives (false, false). The tuple is red first, blue second.
		/// </summary>
		public static (bool RedTeam, bool BlueTeam) GetGoals(VoxelGrid grid, ProjectileIntent pi)
		{
			bool BlueScored = false;
			bool RedScored = false;
			bool AtLeast1BluePoint = false;
            bool AtLeast1RedPoint = false;

			foreach (ProjectileIntent.PathPoint projectileIntentPathPoint in pi.Path)
			{
				Vec3Int position = projectileIntentPathPoint.Position;
				PaintObject paintAtPoint = grid.GetObjectAt<PaintObject>(position.XZ);
				TypeIds? typeIds = paintAtPoint?.TypeId;
				if (typeIds != null) {
					switch (typeIds.GetValueOrDefault())
					{
						case TypeIds.RedPaint:
							RedScored |= AtLeast1BluePoint;
							AtLeast1RedPoint = true;
							break;

						case TypeIds.BluePaint:
							BlueScored |= AtLeast1RedPoint;
							AtLeast1BluePoint = true;
							break;

						default:
							AtLeast1BluePoint = true;
							AtLeast1RedPoint = true;
							break;
					}
				}
				else
				{
					AtLeast1BluePoint = true;
					AtLeast1RedPoint = true;
				}
			}

			return (RedScored, BlueScored);
		}
	}
}
