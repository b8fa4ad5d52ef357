/*
 * Runs a two-team painting contest on the voxel grid: the asset names a water gun, a red and a
 * blue paint brush, the two team markers and an inclusive XZ rectangle to paint. OnInitialize
 * lists the rectangle's cells that can take paint, and OnReset finds the character on each team
 * marker, destroys all paint, respawns the brushes and the gun from the original grid and lifts
 * the markers off the grid. Progress is the share of listed cells covered by red plus blue paint;
 * once it reaches 1, OnAfterStep fails the quest if the smaller share is under
 * LosingTeamPercentageRequired and otherwise completes it for the larger share's character. Update
 * restores the markers while the quest is not in progress.
 */
using UnityEngine;

using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Objects.WaterGun;

namespace Quest.Quests
{
	public class PaintQuest : QuestAsset<PaintQuestBehaviour>
	{
		/// <summary>
		/// Each reference is read against Island.OriginalGrid when OnReset respawns the item, and
		/// against the live grid for the initial Actual values in OnInitialize.
		/// </summary>
		public GridObjectReference<WaterGunObject> SelectedWaterGun;
		public GridObjectReference<RedPaintBrushObject> SelectedRedPaintBrush;
        public GridObjectReference<BluePaintBrushObject> SelectedBluePaintBrush;

        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;
        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;

        /// <summary>
        /// Inclusive in the area bounds
        /// </summary>
        [GridPosition]
        public Vector3Int BottomLeftPaintAreaPos;

        /// <summary>
        /// Inclusive in the area bounds
        /// </summary>
        [GridPosition]
        public Vector3Int TopRightPaintAreaPos;

		/// <summary>
		/// Compared with the smaller of the two shares once the area is fully painted: with 10
		/// cells, a 6–4 split passes and a 7–3 split fails.
		/// </summary>
		public float LosingTeamPercentageRequired = .40f; // 0-1
	}

	public class PaintQuestBehaviour : QuestBehaviour<PaintQuest>
	{
		public WaterGunObject ActualWaterGun { get; private set; }
		public CharacterObject ActualBlueTeamCharacter { get; private set; }
		public CharacterObject ActualRedTeamCharacter { get; private set; }
		public BluePaintBrushObject ActualBluePaintBrush { get; private set; }
		public RedPaintBrushObject ActualRedPaintBrush { get; private set; }

		/// <summary>
		/// Filled by OnInitialize; OnReset removes these markers from the grid and Update places
		/// the same objects back.
		/// </summary>
		public readonly List<QuestMarkerObject> QuestMarkerObjects = new List<QuestMarkerObject>();
		/// <summary>
		/// Cells of the paint rectangle that accepted blue paint when OnInitialize ran; its count
		/// is the denominator for both percentages.
		/// </summary>
		public readonly List<Vec2Int> PaintAreaPositions = new List<Vec2Int>();

		/// <summary>
		/// Retrieves the percentage of area filled with blue paint
		/// </summary>
		/// <returns>The percentage of area filled in with blue paint 0-1</returns>
		public float BlueTeamAreaPercentage
		{
			get
			{
				// Counts listed cells holding blue paint, so 3 blue cells of 12 gives 0.25; paint
				// outside PaintAreaPositions is ignored.
				int num = 0;
				foreach (Vec2Int paintAreaPosition in PaintAreaPositions)
				{
					if (Grid.GetObjectAt(paintAreaPosition, TypeIds.BluePaint) != null)
					{
						num++;
					}
				}
				return (float) num / (float) TotalArea;
			}
		}

		/// <summary>
		/// Retrieves the percentage of area filled with red paint
		/// </summary>
		/// <returns>The percentage of area filled in with red paint 0-1</returns>
		public float RedTeamAreaPercentage
		{
			get
			{
				// Same count as the blue share, for red paint.
				int num = 0;
				foreach (Vec2Int paintAreaPosition in PaintAreaPositions)
				{
					if (Grid.GetObjectAt(paintAreaPosition, TypeIds.RedPaint) != null)
					{
						num++;
					}
				}
				return (float) num / (float) TotalArea;
			}
		}

		public int TotalArea => PaintAreaPositions.Count;

		public float LosingTeamPercentage => System.Math.Min(BlueTeamAreaPercentage, RedTeamAreaPercentage);
        public float WinningTeamPercentage => System.Math.Max(BlueTeamAreaPercentage, RedTeamAreaPercentage);

        protected override float CalculateProgress()
		{
			// Sum of both shares, which is the fraction of the area painted in either colour: with
			// 10 cells, 5 blue and 3 red give 0.8, and Clamp01 keeps the result within 0-1.
			return MathHelpers.Clamp01(LosingTeamPercentage + WinningTeamPercentage);
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			// Collect Area Positions
			int xMin = QuestAsset.BottomLeftPaintAreaPos.x;
			int xMax = QuestAsset.TopRightPaintAreaPos.x;

            int zMin = QuestAsset.BottomLeftPaintAreaPos.z;
			int zMax = QuestAsset.TopRightPaintAreaPos.z;

            PaintAreaPositions.Clear();
			for (int x = xMin; x <= xMax; x++)
			{
				for (int z = zMin; z <= zMax; z++)
				{
					Vec2Int cell = new Vec2Int(x, z);
					// Cells where blue paint cannot be placed are left out of the area and never
					// count toward either share.
					if (Grid.CanPlace(TypeIds.BluePaint, cell))
					{
						PaintAreaPositions.Add(cell);
					}
				}
			}

			// Collect Objects
			QuestAsset.QuestMarkers.GetObjects(Grid, QuestMarkerObjects);
			ActualWaterGun = QuestAsset.SelectedWaterGun.GetObject(Grid);
			ActualRedPaintBrush = QuestAsset.SelectedRedPaintBrush.GetObject(Grid);
			ActualBluePaintBrush = QuestAsset.SelectedBluePaintBrush.GetObject(Grid);
		}

		public override void OnReset()
		{
			// Set the Characters
			QuestMarkerObject blueQuestMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);
			QuestMarkerObject redQuestMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);

			// Team membership is decided by position: the characters standing on each marker cell
			// when the reset runs.
			ActualBlueTeamCharacter = Grid.GetObjectAt<CharacterObject>(blueQuestMarker.Cell);
			ActualRedTeamCharacter = Grid.GetObjectAt<CharacterObject>(redQuestMarker.Cell);

			// Remove all paint from the grid
			PooledList<PaintObject> paintObjects = Grid.LeaseObjectsOfType<PaintObject>();
			// Walks the leased list from the end, destroying each paint object that is still
			// alive.
			for (int index = paintObjects.List.Count - 1; index >= 0; --index)
			{
                var paint = paintObjects.List[index];
				if (paint != null && !paint.WasDestroyedOrTransformed) 
					paint.DestroyImmediate();
			}

            // Reset red paint brush
            var existingRedPaintBrushObject = ActualRedPaintBrush;
			// The old brush is destroyed only if it still exists; a new one is built at the
			// original grid's transform with one TryFixOverlaps retry, and the field changes only
			// on success, so a failed placement leaves a destroyed brush that RequiresQuestReset
			// then reports.
			if (existingRedPaintBrushObject != null && !existingRedPaintBrushObject.WasDestroyedOrTransformed)
			{
				ActualRedPaintBrush.DestroyImmediate();
			}

            var redBrushObj = QuestAsset.SelectedRedPaintBrush.GetObject(Island.OriginalGrid);
            var redBrush = new RedPaintBrushObject();
            if (Grid.PlaceOnImmediate(redBrush, redBrushObj.Transform) || (TryFixOverlaps(redBrush, redBrushObj.Cell) && Grid.PlaceOnImmediate(redBrush, redBrushObj.Transform)))
            {
                ActualRedPaintBrush = redBrush;
            }

            // Reset blue paint brush
            var existingBluePaintBrushObject = ActualBluePaintBrush;
            // Same destroy-and-respawn sequence as the red brush.
            if (existingBluePaintBrushObject != null && !existingBluePaintBrushObject.WasDestroyedOrTransformed)
			{
				ActualBluePaintBrush.DestroyImmediate();
			}

			var blueBrushObj = QuestAsset.SelectedBluePaintBrush.GetObject(Island.OriginalGrid);
			var blueBrush = new BluePaintBrushObject();
            if (Grid.PlaceOnImmediate(blueBrush, blueBrushObj.Transform) || (TryFixOverlaps(blueBrush, blueBrushObj.Cell) && Grid.PlaceOnImmediate(blueBrush, blueBrushObj.Transform)))
            {
                ActualBluePaintBrush = blueBrush;
            }

            // Reset water gun
            var existingWaterGun = ActualWaterGun;
            // Same destroy-and-respawn sequence for the water gun.
            if (existingWaterGun != null && !existingWaterGun.WasDestroyedOrTransformed)
            {
                ActualWaterGun.DestroyImmediate();
            }

            var gunObj = QuestAsset.SelectedWaterGun.GetObject(Island.OriginalGrid);
            var gun = new WaterGunObject();
            if (Grid.PlaceOnImmediate(gun, gunObj.Transform) || (TryFixOverlaps(gun, gunObj.Cell) && Grid.PlaceOnImmediate(gun, gunObj.Transform)))
            {
                ActualWaterGun = gun;
            }

            // Remove all quest markers from the grid
            foreach (var questMarkerObject in QuestMarkerObjects)
			{
				// Markers stay off the grid during play; Update re-adds them once the quest leaves
				// InProgress.
				if (questMarkerObject.IsOnGrid)
				{
					var questMarkerBehaviour = Level.Controller.GetItemBehaviour(questMarkerObject);
					Level.Controller.RemoveObjectFromGridAndLevel(questMarkerBehaviour, false, false);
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

			// Nothing is decided until the listed area is fully painted.
			if (!MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1))
			{ 
				return; 
			}

			// Check to see if losing team didn't paint enough
			if (LosingTeamPercentage < QuestAsset.LosingTeamPercentageRequired)
			{
				FailQuest(false);
				return;
			}

			// Complete the Quest
			CharacterBehaviour winningCharacter = BlueTeamAreaPercentage >= RedTeamAreaPercentage 
				? Level.Controller.GetCharacterBehaviour(ActualBlueTeamCharacter) 
				: Level.Controller.GetCharacterBehaviour(ActualRedTeamCharacter);

			// Ties go to blue because the choice above uses >=; 5 blue and 5 red cells complete
			// the quest for the blue character.
			Complete(winningCharacter);
		}

        public override void Update()
        {
            base.Update();
            // Markers come back only outside InProgress, after any other object on their cell is
            // removed and the floor is set back to their stored Y.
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
                    if (floorHeight != transform.Position.Y)
                    {
                        Level.Controller.TrySetFloorHeight(transform.Cell, transform.Position.Y);
                    }
                    Level.Controller.TryAddItemToGridAndLevel(qMarker, transform, false);
                }
            }
        }

        public override bool RequiresQuestReset()
		{
			// Reset the state if a characters became helpless
			if (Characters.TrueForAll(it => it?.Character?.IsHelpless == true))
			{
				return true;
			}

			// Reset the state if a paint brush was destroyed/changed type
			if (ActualBluePaintBrush == null || ActualBluePaintBrush.WasDestroyedOrTransformed)
			{ 
				return true; 
			}

			if (ActualRedPaintBrush == null || ActualRedPaintBrush.WasDestroyedOrTransformed)
			{ 
				return true; 
			}

			// Reset the state if the water gun was destroyed/changed type
			if (ActualWaterGun == null || ActualWaterGun.WasDestroyedOrTransformed)
			{ 
				return true; 
			}

			return false;
		}
	}
}
