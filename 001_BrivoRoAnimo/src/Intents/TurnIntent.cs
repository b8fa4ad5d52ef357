/*
 * Turns an actor right, left or back relative to its current facing. Validation rejects any other
 * direction, including the Forward that OnRecycle sets, so each use must set one. Execution
 * converts the direction into a vector from the actor's transform and records whether the rotation
 * succeeded.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Intents
{
    public class TurnIntent : Intent
    {
        /// <summary>
        /// Hides the base Source behind an Actor cast, which throws InvalidCastException when the
        /// source is not an actor.
        /// </summary>
        public Actor Source => (Actor)base.Source;
        public enum Results
        {
            Fail, // turn failed.
            Turned  // turned.
        }

        public override float Priority => IntentPriorities.CharacterTurn;

        public Results Result { get; private set; }

        public Directions Direction { get; set; }

        protected override void OnValidate()
        {
            base.OnValidate();

            switch (Direction)
            {
                case Directions.Right:
                case Directions.Left:
                case Directions.Back:
                    break;
                default:
                    throw new InvalidIntentException(this, nameof(Direction));
            }
        }

        protected override void OnRecycle()
        {
            Result = Results.Fail;
            Direction = Directions.Forward;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Position.XZ);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            var directionVector = Source.Transform.GetDirectionVector(Direction);
            var tryRotate = Source.TryRotate(directionVector, outChildIntents);
            Result = tryRotate ? Results.Turned : Results.Fail;
        }
    }
}
