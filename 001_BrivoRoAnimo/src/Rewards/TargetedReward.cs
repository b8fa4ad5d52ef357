using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;


namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// A Reward that can have any number of possible Targets.
    /// </summary>
    public abstract class TargetedReward : Reward
    {
        public abstract RewardTargetTypes[] Targets { get; }

        /// <summary>
        /// Sealed to true, so every subclass counts as targeted and the sealed overrides below
        /// always expect a target.
        /// </summary>
        public override sealed bool HasTarget => true;
        /// <summary>
        /// If false, do not allow this reward's targets to be set to 'Self'.
        /// </summary>
        public virtual bool CanUserTargetSelf => true;

        /// <summary>
        /// Returns false if <paramref name="obj"/> is blacklisted from use as the target of this reward.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual bool TargetObjectTypeFilter(ObjectInfo obj) => true;

        /// <summary>
        /// Returns false if <paramref name="groundMat"/> is blacklisted from use as the target of this reward.
        /// </summary>
        /// <param name="groundMat"></param>
        /// <returns></returns>
        public virtual bool TargetGroundMaterialFilter(GroundMaterials groundMat) => true;

        /// <summary>
        /// Returns false if is not a valid height for this reward to use as a target.
        /// </summary>
        public virtual bool TargetHeightsFilter(int height) => true;
		
		/// <summary>
		/// One comparer per reward instance, reused by setting Position before each sort. Rewards
		/// are shared static instances, so concurrent calls would share this state.
		/// </summary>
		private DistanceToPositionComparer _comparer = new DistanceToPositionComparer();

        protected TargetedReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public virtual bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
        {
            return false;
        }

        /// <summary>
        /// Unwraps the nullable target and forwards it. A null target makes Value throw
        /// InvalidOperationException, so callers must always pass one.
        /// </summary>
        public sealed override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target)
        {
            return EvaluateAfterStep(character, target.Value);
        }

        public virtual bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            return false;
        }

        /// <summary>
        /// Same unwrapping as the after-step overload: a null target throws before any subclass
        /// logic runs.
        /// </summary>
        public sealed override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            return EvaluateOnIntentExecute(character, intentCausedByCharacter, target.Value);
        }

        /// <summary>
        /// Checks one grid position against the target. States and Fail cannot be judged from a
        /// position alone and throw, so callers must handle those types before calling.
        /// </summary>
        protected static bool CheckTarget(VoxelGrid grid, Vec3Int position, RewardTarget target)
        {
            switch (target.Type)
            {
                case RewardTargetTypes.Anything:
                    // Anything and Nothing are exact opposites: some object at this column and
                    // height, or none.
                    return grid.GetObjectAt(position.XZ, yPosition: position.Y) != null;
                case RewardTargetTypes.ObjectType:
                    return grid.GetObjectAt(position.XZ, target.ObjectTypeTarget, position.Y) != null;
                case RewardTargetTypes.GroundTargets:
                    // Ground and Block checks use only the XZ column and ignore the Y of position.
                    return grid.GetGroundMaterialAt(position.XZ) == target.GroundTarget;
                case RewardTargetTypes.Characters:
                    var character = grid.GetObjectAt<CharacterObject>(position.XZ, null, position.Y);
                    return CheckTargetCharacter(character, target);
                case RewardTargetTypes.Block:
                    return grid.HasFloorAt(position.XZ);
                case RewardTargetTypes.States:
                    throw new Exception("Check for states manually");
                case RewardTargetTypes.Heights:
                    return position.Y == target.HeightTarget;
                case RewardTargetTypes.Nothing:
                    return grid.GetObjectAt(position.XZ, yPosition: position.Y) == null;
                case RewardTargetTypes.Fail:
                    throw new Exception("Check for fails manually");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only Anything, ObjectType, Characters and Nothing are valid here; the position-based
        /// types throw. A null obj passes Nothing and fails every other check.
        /// </summary>
        protected static bool CheckTarget(GridObject obj, RewardTarget target)
        {
            switch (target.Type)
            {
                case RewardTargetTypes.Anything:
                    return obj != null;
                case RewardTargetTypes.ObjectType:
                    // The null-conditional makes a null object compare unequal instead of
                    // throwing.
                    return obj?.TypeId == target.ObjectTypeTarget;
                case RewardTargetTypes.GroundTargets:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.Characters:
                    return CheckTargetCharacter(obj, target);
                case RewardTargetTypes.Block:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.States:
                    throw new Exception("Check for states manually");
                case RewardTargetTypes.Heights:
                    throw new Exception("Checking object against non-object reward targets");
                case RewardTargetTypes.Nothing:
                    return obj == null;
                case RewardTargetTypes.Fail:
                    throw new Exception("Checking object against non-object reward targets");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the closest object to the cell in the given rewardTarget
        /// </summary>
        /// <param name="character">The character beiing compared from</param>
        /// <param name="cell">The cell being compared from</param>
        /// <param name="biasDir">When comparing, prioritize objects in this direction</param>
        /// <param name="rewardTarget"></param>
        /// <param name="gridObjectToIgnore"> Ignore this object</param>
        /// <returns></returns>
        public GridObject GetTargetGridObjectClosestToCell(CharacterObject character, Vec2Int cell, Vec2Int biasDir, RewardTarget rewardTarget, GridObject gridObjectToIgnore = null)
        {
            GridObject closestObject = null;
            // Only ObjectType and Characters can be searched; any other target type throws.
            switch (rewardTarget.Type)
            {
                case RewardTargetTypes.ObjectType:
                    // The held object is always excluded, so a character never counts what it
                    // carries as its closest target.
                    closestObject = character.Grid.FindClosestAt<GridObject>(cell, typeId: rewardTarget.ObjectTypeTarget, ignored: gridObjectToIgnore, ignored2: character.HeldObject, biasDir: biasDir);
                    break;
                case RewardTargetTypes.Characters:
                    using (
                        var characters =
                            character.Grid.Characters.GetPooledCopy<int, CharacterObject>())
                    {
                        // Sorting by distance to the cell one step along biasDir breaks ties
                        // toward that side. For example, cell (2,2) with bias (1,0) sorts by
                        // distance to (3,2).
                        _comparer.Position = (cell + biasDir);
                        // The sort runs on a pooled copy, which leaves the grid's own list in its
                        // original order. The copy goes back to the pool when the using block
                        // ends.
                        characters.List.Sort(_comparer);
                        foreach (var ch in characters.List)
                        {
                            // The acting character is passed as the one to ignore, so it never
                            // becomes its own closest target.
                            var objToCheck = FilterCharacterByTarget(ch, rewardTarget, character);
                            if (objToCheck == null)
                            {
                                continue;
                            }
                            closestObject = objToCheck;
                            break;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return closestObject;
        }

        /// <summary>
        /// Returns true if <paramref name="cell"/> is surrounded by a tile that satisfies the <paramref name="target"/>.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="cell"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool CheckBesideTarget(VoxelGrid grid, Vec2Int cell, RewardTarget target)
        {
            foreach (var otherCell in Vec2Int.AdjacentDirections)
            {
                var checkedCell = cell + otherCell;
                // Cells outside the grid are skipped rather than queried, and the first adjacent
                // match returns true.
                if (grid.IsInRange(checkedCell) &&
                    CheckTarget(grid, checkedCell.ToSurface(grid), target))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if <paramref name="gridObject"/> is a valid character and the character's CharacterId corresponds to <paramref name="target"/>.
        /// </summary>
        /// <param name="gridObject"></param>
        /// <param name="target"></param>
        /// <param name="characterObjectToIgnore">Never return TRUE if this is the character that is being checked against</param>
        /// <returns></returns>
        public static bool CheckTargetCharacter(GridObject gridObject, RewardTarget target, 
            CharacterObject characterObjectToIgnore = null)
        {
            return FilterCharacterByTarget(gridObject, target, characterObjectToIgnore) != null;
        }


        /// <summary>
        /// Returns <paramref name="gridObject"/> as a character if it is a character that satisfies the character target of <paramref name="target"/>.
        ///						If it does not, it returns null
        /// </summary>
        /// <param name="gridObject"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        /// <param name="characterObjectToIgnore">Never return this character</param>
        public static CharacterObject FilterCharacterByTarget(GridObject gridObject, RewardTarget target, 
            CharacterObject characterObjectToIgnore = null)
        {
            // A CharacterTarget of 0 matches any character. A positive value matches that exact
            // CharacterId, and a negative value matches any character with a negative id.
            switch (target.CharacterTarget)
            {
                case 0:
	                var character = gridObject as CharacterObject;
		            return character == null || character == characterObjectToIgnore ? null : character;
                case int specificId when specificId > 0:
	                var character2 = gridObject as CharacterObject;
	                return character2 == null || 
	                       character2 == characterObjectToIgnore ||
	                       character2.CharacterId != target.CharacterTarget ? null : character2;
                case int negativeId when negativeId < 0:
                    if (gridObject is CharacterObject character3 && character3.CharacterId < 0 &&
                        character3 != characterObjectToIgnore)
                    {
	                    return character3;
                    }
                    else
                    {
	                    return null;
                    }
            }
            throw new Exception("Could not filter apply character filter to gridObject");
        }
    }
}
