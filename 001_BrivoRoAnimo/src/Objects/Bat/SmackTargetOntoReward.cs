/*
 * Rewards knocking something onto a chosen object type or ground target. It reacts to a PushIntent
 * whose Result is Push and checks what lies at the cell of the push intent's source.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Bat
{
    public class SmackTargetOntoReward : TargetedReward
    {
        /// <summary>
        /// Only object types that do not occupy their cell can be chosen as targets.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.ObjectType, RewardTargetTypes.GroundTargets
        };

        public SmackTargetOntoReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is PushIntent pushIntent && pushIntent.Result == PushIntent.Results.Push))
                return false;

            switch (target.Type)
            {
                case RewardTargetTypes.ObjectType:
                    // One matching object in that cell is enough to return true; an empty cell
                    // gives false.
                    using (var objects = characterObject.Grid.GetObjectsAt(pushIntent.Source.Cell).GetPooledCopy())
                        foreach (var pushedOverObject in objects.List)
                        {
                            if (CheckTarget(pushedOverObject, target))
                                return true;
                        }
                    return false;
                case RewardTargetTypes.GroundTargets:
                    // Ground targets are checked on the grid at the source's full position, not
                    // only its cell.
                    return CheckTarget(characterObject.Grid, pushIntent.Source.Position, target);
                default:
                    // Only the two target types listed in Targets are handled; any other type
                    // throws.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
