/*
 * Runs a two-team ball-passing quest that completes once the ball has crossed between the blue and
 * red characters a required number of times. OnInitialize picks a random serving side and records
 * the selected ball. OnReset clears the count, finds the characters standing on the two
 * quest-marker cells and calls ResetBall, which alternates the serve and places a fresh ball on
 * the serving team's paint. After each step, OnAfterStep looks for a launch of the current ball
 * that landed on the other team's paint or was caught by the other character, and completes the
 * quest when progress reaches 1.
 */
using UnityEngine;

using SyveNo.Extensions;

using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Tools;

namespace Quest.Quests
{
    public class VolleyBallQuestBehaviour : QuestBehaviour<VolleyBallQuest>
    {

        //Data

        public BrivoRo.Animo.Objects.Ball.BallObject ActualBall { get; private set; }

        public BrivoRo.Animo.Objects.Character.CharacterObject ActualBlueTeamCharacter { get; private set; }

        public BrivoRo.Animo.Objects.Character.CharacterObject ActualRedTeamCharacter { get; private set; }

        public int NumFlyOvers { get; private set; }

        public bool RedTeamServes { get; private set; }

        //Quest Interface

        protected override float CalculateProgress()
        {
            // With FlyOversRequired = 4 and three fly-overs counted, this is 0.75.
            return (float)NumFlyOvers / (float)QuestAsset.FlyOversRequired;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            NumFlyOvers = 0;

            // ResetBall inverts this value before its first serve, so the first serve goes to the
            // other side.
            RedTeamServes = (Grid.Random.NextDouble() < 0.5);

            ActualBall = QuestAsset.SelectedBall.GetObject(Grid);
        }

        public override void OnReset()
        {
            NumFlyOvers = 0;

            //Find the characters and reset them to the expected state.

            var blueTeamQuestMarker = QuestAsset.SelectedBlueQuestMarker.GetObject(Grid);

            var redTeamQuestMarker = QuestAsset.SelectedRedQuestMarker.GetObject(Grid);

            ActualBlueTeamCharacter = Grid.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(blueTeamQuestMarker.Cell);

            ActualRedTeamCharacter = Grid.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(redTeamQuestMarker.Cell);

            ResetBall();
        }

        public override void OnAfterStep()
        {
            base.OnAfterStep();

            // Throws made after the quest leaves InProgress are not counted.
            if(State != QuestStates.InProgress) {
                return;
            }

            CharacterBehaviour completer = null;

            //Check if the ball has been thrown. 

            foreach (var character in Characters) {
                if (!character)
                    continue;

                var actualCharacter = character.Character;

                if(actualCharacter.Grid == null) {
                    continue;
                }

                var grid = actualCharacter.Grid;

                var arcIntent = actualCharacter.FindCausedIntent<ArcLaunchIntent>(grid);

                if(arcIntent == null) {
                    continue;
                }


                //Check whether this was a preferred ball. 

                if(arcIntent.Source != ActualBall) {
                    continue;
                }
                //Check that it was a valid throw.
                else {

                    // Launches of other objects were skipped above. A blue throw counts if the
                    // ball lands on red paint or the red character catches it, and the red branch
                    // mirrors this.
                    if (character.GridObject == ActualBlueTeamCharacter) {

                        if(arcIntent.Result == ArcLaunchIntent.Results.Landed) {

                            // Landing is judged by the paint object on the ball's cell, and no
                            // paint or another colour scores nothing.
                            var terminal = Grid.GetObjectAt<BrivoRo.Animo.Objects.Paint.PaintObject>(arcIntent.Source.Cell);

                            if(terminal == null || terminal.TypeId != BrivoRo.Animo.Constants.TypeIds.RedPaint) {
                                continue;
                            }

                            completer = character;
                            NumFlyOvers++;

                            // Breaking here counts at most one fly-over per step, credited to the
                            // first qualifying character.
                            break;
                        }
                        else if(arcIntent.Result == ArcLaunchIntent.Results.Caught && arcIntent.Catcher == ActualRedTeamCharacter) {

                            completer = character;
                            NumFlyOvers++;

                            break;
                        }
                    }
                    else if(character.GridObject == ActualRedTeamCharacter) {

                        if(arcIntent.Result == ArcLaunchIntent.Results.Landed) {

                            var terminal = Grid.GetObjectAt<BrivoRo.Animo.Objects.Paint.PaintObject>(arcIntent.Source.Cell);

                            if(terminal != null && terminal.TypeId == BrivoRo.Animo.Constants.TypeIds.BluePaint) {

                                completer = character;
                                NumFlyOvers++;

                                break;
                            }
                        }
                        else if(arcIntent.Result == ArcLaunchIntent.Results.Caught && arcIntent.Catcher == ActualBlueTeamCharacter) {

                            completer = character;
                            NumFlyOvers++;

                            break;
                        }
                    }
                }
            }

            // The approximate comparison tolerates float rounding, and completer may be null if no
            // fly-over was counted this step.
            if(MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1.0f)) {
                Complete(completer);
            }
        }

        public void ResetBall()
        {
            var currentBall = ActualBall;

            // A ball that was destroyed or transformed is not removed again.
            if (currentBall != null && !currentBall.WasDestroyedOrTransformed) {
                Level.Controller.RemoveObjectFromGridAndLevel(ActualBall, false, false);
            }

            // The variant is read from Island.OriginalGrid, not from the live Grid.
            var ballVariantID = this.QuestAsset.SelectedBall.GetObject(Island.OriginalGrid).VariantId;

            var newBallObject = new BallObject() {
                VariantId = ballVariantID,
            };

            using (PooledList<Vec3Int>.Acquire(out var validCells)) {
                //Get all the available preferred paint locations. 

                RedTeamServes = (!RedTeamServes);

                if (RedTeamServes) {
                    QuestAsset.SelectedRedPaints.GetObjectPositions(Grid, validCells);
                }
                else {
                    QuestAsset.SelectedBluePaints.GetObjectPositions(Grid, validCells);
                }


                // Iterating backwards keeps RemoveAt from shifting cells not yet checked, and
                // cells where the ball cannot be placed are dropped.
                for(int i = validCells.Count - 1; i >= 0; i--) {

                    var validCell = validCells[i];

                    if(!Grid.CanPlace(ActualBall, validCell.XZ)) {
                        validCells.RemoveAt(i);
                    }
                }

                var chosenCell = validCells.Pick();

                Grid.PlaceOnImmediate(newBallObject, chosenCell.Value.XZ);

                // Later launches are checked against this new ball.
                ActualBall = newBallObject;
            }
        }

        public override bool RequiresQuestReset()
        {
            // Every entry must be helpless, and a null entry or one with no Character counts as
            // not helpless and blocks the reset.
            return Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false);
        }
    }
}
