/*
 * Turns objects and terrain cells into small float features for the learning sensors. An object
 * type is encoded in one of four ways: a one-hot slot per type id, a 17-slot table of property
 * flags, or the type id written as binary or as shifted ternary digits.
 * GetObjectTypeObservationLength gives the span size each encoding needs, and
 * AddObjectTypeObservation fills that span. A terrain cell becomes 12 values: blocking and water
 * flags, three occupier-height flags, a one-hot height bin and a scaled height, all relative to
 * the character. Each flag helper returns 0 or 1.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Constants.GroundMaterials;

namespace BrivoRo.Animo.Learning.Sensors.Encoders
{
    public static class ObservationEncoder
    {
        /// <summary>
        /// Must match the number of values AddTerrainPropertiesObservation writes.
        /// </summary>
        public const int NumTerrainProperties = 12;
        /// <summary>
        /// Must match the number of slots AddObjectPropertiesObservation fills.
        /// </summary>
        public const int ObjectPropertiesLength = 17;
        /// <summary>
        /// Bound on type ids: the one-hot width, and the range for which the binary and ternary
        /// sizes are computed.
        /// </summary>
        private const int NumPerceivable = 255;
        
        /// <summary>
        /// Each slot keeps the larger of its current value and the flag, so the flags are OR-ed
        /// into what the span already holds; the caller clears the span first. The slot order here
        /// defines the encoding, so reordering changes what a learned model sees.
        /// </summary>
        public static void AddObjectPropertiesObservation(ObjectInfo objectInfo, Span<float> values)
        {
            var i = 0;
            values[i] = Math.Max(CanBeSlashed(objectInfo), values[i]);             i++;
            values[i] = Math.Max(IsHoldable(objectInfo), values[i]);               i++;
            values[i] = Math.Max(IsDroppedWhenUsed(objectInfo), values[i]);        i++;
            values[i] = Math.Max(UsableOnGrid(objectInfo), values[i]);             i++;
            values[i] = Math.Max(MakesStuff(objectInfo), values[i]);               i++;
            values[i] = Math.Max(IsNPC(objectInfo), values[i]);                    i++;
            values[i] = Math.Max(TreeLike(objectInfo), values[i]);                 i++;
            values[i] = Math.Max(FlowerLike(objectInfo), values[i]);               i++;
            values[i] = Math.Max(MakesFire(objectInfo), values[i]);                i++;
            values[i] = Math.Max(MovesStuff(objectInfo), values[i]);               i++;
            values[i] = Math.Max(DoesDamage(objectInfo), values[i]);               i++;
            values[i] = Math.Max(IsCharacter(objectInfo), values[i]);              i++;
            values[i] = Math.Max(IsCollectible(objectInfo), values[i]);            i++;
            values[i] = Math.Max(IsOccupier(objectInfo), values[i]);               i++;
            values[i] = Math.Max(IsPaint(objectInfo), values[i]);                  i++;
            values[i] = Math.Max(IsPaintColourRed(objectInfo), values[i]);         i++;
            values[i] = Math.Max(IsFood(objectInfo), values[i]);                   i++;
        }
        
        public static int CanBeSlashed(ObjectInfo objectInfo) 
        {
            // Destructible objects count as slashable, with fire excluded.
            return objectInfo.IsDestructible && objectInfo.TypeId != TypeIds.Fire ? 1 : 0;
        }

        public static int IsHoldable(ObjectInfo objectInfo)
        {
            return objectInfo.IsGrabbable ? 1 : 0;
        }

        public static int IsDroppedWhenUsed(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                // Use
                TypeIds.FlowerSeed or // FlowerSeed: Drop FlowerSprout
                TypeIds.TreeFruit or
                TypeIds.SmallSnowball or // Snowball: Drop rest of SnowPal
                TypeIds.Flower or // Flower: Extract FlowerSeed from it
                TypeIds.WiltedFlower or // Flower: Extract FlowerSeed from it
                TypeIds.Ball => 1,// Ball: Drop Ball in other NPCs inventory
                // Manipulate
                _ => 0
            };
        }
        
        public static int UsableOnGrid(ObjectInfo objectInfo)
        {
            return objectInfo.IsUsableOnGrid ? 1 : 0;
        }

        public static int MakesStuff(ObjectInfo objectInfo)
        {
            // A null CreatesObjects makes the lifted comparison false, so 1 comes only from a
            // non-empty list or from BlockMaker.
            return objectInfo.CreatesObjects?.Length > 0 || objectInfo.TypeId == TypeIds.BlockMaker ? 1 : 0;
        }

        public static int IsNPC(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                // Use
                TypeIds.Salamander or // Can extract Ball
                TypeIds.Dog or // Can extract Ball
                TypeIds.SnowPal => 1, //..........Can extract SmallSnowBall
                // Manipulate
                _ => 0
            };
        }

        public static int TreeLike(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            { 
                // Use
                TypeIds.TreeFruit or // TreeFruit: Drop
                TypeIds.TreeWithFruits or // TreeWithFruits: Drop TreeWithFruits variation
                TypeIds.TreeSprout or // TreeSprout: Drop Tree 
                TypeIds.Tree => 1, // Tree: Drop TreeFruit
                // Manipulate
                _ => 0
            };
        }

        public static int FlowerLike(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                // Use
                TypeIds.FlowerSeed or // FlowerSeed: Drop FlowerSprout
                TypeIds.FlowerSprout or // FlowerSprout: Drop Flower
                TypeIds.Flower or // Flower: Extract FlowerSeed from it
                TypeIds.WiltedFlower => 1,// Flower: Extract FlowerSeed from it
                // Manipulate
                _ => 0
            };
        }

        public static int MakesFire(ObjectInfo objectInfo)
        {
            // Looks for fire in the created-objects list first, then falls back to a fixed list of
            // fire sources; a null list goes straight to the switch.
            return objectInfo.CreatesObjects is not null && Array.IndexOf(objectInfo.CreatesObjects, TypeIds.Fire) >= 0 ? 1 :
                objectInfo.TypeId switch
                {
                    TypeIds.Flamethrower => 1,
                    TypeIds.Torch => 1,
                    TypeIds.Fire => 1,
                    _ => 0
                };
        }

        public static int MovesStuff(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                // Manipulate
                TypeIds.BlockMaker or // Makes Blocks
                TypeIds.Bat or // Hits things
                TypeIds.Shovel => 1, // Makes Tunnels
                _ => 0
            };
        }

        public static int DoesDamage(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                // Use & Manipulate
                TypeIds.Bat => 1,// Hits things
                TypeIds.SmallSnowball => 1,// Hits things
                TypeIds.Axe => 1,// Damages Trees
                TypeIds.Flamethrower => 1,// Damages flowers
                // Manipulate
                TypeIds.Fire => 1,// Burns things
                TypeIds.SnowPal => 1,// Damages other NPCs
                _ => 0
            };
        }

        public static int IsCharacter(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                TypeIds.Character => 1,
                TypeIds.FakeAgent => 1,
                _ => 0
            };
        }

        public static int IsCollectible(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId == TypeIds.Crystal ? 1 : 0; 
        }

        public static int IsOccupier(ObjectInfo objectInfo)
        {
            // Occupying types other than InvalidCell count, and so does QuestMarker whatever its
            // IsOccupier flag says.
            return objectInfo is { IsOccupier: true, TypeId: not TypeIds.InvalidCell } or { TypeId: TypeIds.QuestMarker } ? 1 : 0;
        }

        public static int IsPaint(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                TypeIds.BluePaint => 1,
                TypeIds.RedPaint => 1,
                _ => 0
            };
        }

        public static int IsPaintColourRed(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                TypeIds.RedPaint => 1,
                TypeIds.RedPaintBrush => 1,
                _ => 0
            };
        }

        public static int IsFood(ObjectInfo objectInfo)
        {
            return objectInfo.TypeId switch
            {
                TypeIds.TreeFruit => 1,
                TypeIds.FlowerSeed => 1,
                _ => 0
            };
        }

        public static void AddObjectTypeObservation(GridObject observedObject, ObjectObservationEncodings objectObservationEncoding, Span<float> outTargetSpan)
        {
            // The type's enum value serves as the slot index for OneHot and as the number for the
            // digit encodings.
            var typeId = (int)observedObject.TypeId;
            switch (objectObservationEncoding)
            {
                case ObjectObservationEncodings.OneHot:
                    // Writes only one slot and relies on a pre-cleared span; a type id at or above
                    // the span length throws IndexOutOfRangeException.
                    outTargetSpan[typeId] = 1;
                    break;
                case ObjectObservationEncodings.Properties:
                    // Properties come from the object's Info, not from its id.
                    AddObjectPropertiesObservation(observedObject.Info, outTargetSpan);
                    break;
                case ObjectObservationEncodings.Binary:
                    AddBinaryNumberObservation(typeId, outTargetSpan);
                    break;
                case ObjectObservationEncodings.Ternary:
                    AddTernaryNumberObservation(typeId, outTargetSpan);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(objectObservationEncoding), objectObservationEncoding, null);
            }
        }

        /// <summary>
        /// The binary and ternary sizes come from MathHelpers.NarySize applied to NumPerceivable in
        /// base 2 and base 3.
        /// </summary>
        public static int GetObjectTypeObservationLength(ObjectObservationEncodings observationEncoding)
        {
            return observationEncoding switch
            {
                ObjectObservationEncodings.OneHot => NumPerceivable,
                ObjectObservationEncodings.Properties => ObjectPropertiesLength,
                ObjectObservationEncodings.Binary => MathHelpers.NarySize(NumPerceivable, 2),
                ObjectObservationEncodings.Ternary => MathHelpers.NarySize(NumPerceivable, 3),
                _ => throw new ArgumentOutOfRangeException(nameof(observationEncoding), observationEncoding, null)
            };
        }
        
        /// <summary>
        /// Writes the number as 0/1 digits, most significant first, one digit per span slot.
        /// </summary>
        public static void AddBinaryNumberObservation(int number, Span<float> outTargetSpan)
        {
            // Largest value the span can hold; e.g. 8 slots hold up to 255.
            var maxNumber = (1 << outTargetSpan.Length) - 1;
            var pow = 1 << (outTargetSpan.Length - 1);
            if (number > maxNumber) throw new Exception("Attempting to encode a too big of a number into binary");
            
            var number_ = number;
            for (var i = 0; i < outTargetSpan.Length; i++)
            {
                // Each digit is the quotient by the current power of two; e.g. 5 in 4 slots uses
                // powers 8, 4, 2, 1 and gives 0, 1, 0, 1.
                outTargetSpan[i] = number_ / pow;
                number_ %= pow;
                pow >>= 1;
            }
        }
        
        /// <summary>
        /// Writes the number as base-3 digits, most significant first, each shifted by -1 so every
        /// slot holds -1, 0 or 1.
        /// </summary>
        public static void AddTernaryNumberObservation(int number, Span<float> outTargetSpan)
        {
            // E.g. 3 slots hold up to 26.
            var maxNumber = (int)(Math.Pow(3, outTargetSpan.Length) - 1);
            var pow = (int)Math.Pow(3, outTargetSpan.Length - 1);
            if (number > maxNumber)
            {
                throw new Exception("Attempting to encode a too big of a number into binary");
            }
            
            var number_ = number;
            for (var i = 0; i < outTargetSpan.Length; i++)
            {
                // E.g. 5 in 3 slots: power 9 gives digit 0, written as -1, remainder 5; power 3
                // gives 1, written as 0, remainder 2; power 1 gives 2, written as 1. The result is
                // -1, 0, 1.
                outTargetSpan[i] = number_ / pow - 1; // -1, 0, 1
                number_ %= pow;
                pow /= 3;
            }
        }
        
        /// <summary>
        /// Fills NumTerrainProperties slots in a fixed order, so the span must hold at least that
        /// many.
        /// </summary>
        public static void AddTerrainPropertiesObservation(CharacterObject character, Vec2Int absoluteCell, Span<float> values)
        {
            var grid = character.Grid;
            var cellHeight = grid.GetSurfaceHeight(absoluteCell);
            // Positive when the cell's surface is above the character's Y position; e.g. a surface
            // of 4 with the character at 6 gives -2.
            var heightDifference = cellHeight - character.Position.Y;

            var i = 0;
            values[i++] = IsForbiddenCell(absoluteCell, grid);
            values[i++] = IsDeepWater(absoluteCell, grid);
            values[i++] = IsShallowWater(absoluteCell, grid);
            (values[i++], values[i++], values[i++]) = HasOccupier(absoluteCell, grid);
            // For any integer difference exactly one of these five bins is 1; e.g. -3 sets only
            // the first bin, and the last slot gets -0.6.
            values[i++] = IsTwoOrMoreBelow(heightDifference);
            values[i++] = IsOneBelow(heightDifference);
            values[i++] = IsSameHeight(heightDifference);
            values[i++] = IsOneAbove(heightDifference);
            values[i++] = IsTwoOrMoreAbove(heightDifference);
            values[i++] = NormalizedRelativeHeight(heightDifference);
        }

        public static int IsForbiddenCell(Vec2Int absoluteCell, VoxelGrid grid)
        {
            // An out-of-range cell short-circuits the check, so objects are looked up only for
            // cells inside the grid.
            return !grid.IsInRange(absoluteCell) || grid.GetObjectsAt(absoluteCell).Exists(obj => obj.TypeId == TypeIds.Obstacle) ? 1 : 0;
        }

        public static int IsDeepWater(Vec2Int absoluteCell, VoxelGrid grid)
        {
            return grid.GetGroundMaterialAt(absoluteCell) == GroundMaterials.DeepWater ? 1 : 0;
        }
        
        public static int IsShallowWater(Vec2Int absoluteCell, VoxelGrid grid)
        {
            return grid.GetGroundMaterialAt(absoluteCell) == GroundMaterials.ShallowWater ? 1 : 0;
        }
        
        public static (int, int, int) HasOccupier(Vec2Int absoluteCell, VoxelGrid grid)
        {
            // Out-of-range cells and cells with no occupier give all zeros. Otherwise the first
            // flag marks an occupier and the other two encode its height: 1 gives (1,0,0), 2 gives
            // (1,1,0), 3 gives (1,0,1), and any other height gives (1,1,1).
            return grid.IsInRange(absoluteCell) ? grid.GetObjectAt(absoluteCell, obj => obj.Info.IsOccupier)?.Height switch
            {
                null => (0, 0, 0),
                1 => (1, 0, 0),
                2 => (1, 1, 0),
                3 => (1, 0, 1),
                _ => (1, 1, 1)
            } : (0, 0, 0);
        }
        
        public static int IsTwoOrMoreBelow(int relativeHeight)
        {
            return relativeHeight <= -2 ? 1 : 0;
        }

        public static int IsOneBelow(int relativeHeight)
        {
            return relativeHeight == -1 ? 1 : 0;
        }


        public static int IsSameHeight(int relativeHeight)
        {
            return relativeHeight == 0 ? 1 : 0;
        }
        
        public static int IsOneAbove(int relativeHeight)
        {
            return relativeHeight == 1 ? 1 : 0;
        }


        public static int IsTwoOrMoreAbove(int relativeHeight)
        {
            return relativeHeight >= 2 ? 1 : 0;
        }

        public static float NormalizedRelativeHeight(int relativeHeight)
        {
            // Same scaling as the object sensor's height slot: -3 gives -0.6, and differences
            // beyond 5 either way clamp to ±1.
            return MathHelpers.Clamp(relativeHeight / 5f, -1f, 1f);
        }
    }
}
