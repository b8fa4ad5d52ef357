using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// Base for thrown objects; it records the path and which objects were hit at each point.
    /// </summary>
    public abstract class ProjectileIntent : Intent
    {
        /// <summary>
        /// Both counts scan the whole path each time they are read, so they always reflect the
        /// latest points.
        /// </summary>
        public int RicochetCount => Path.CountNonAlloc(it => it.PathPointType == PathPointTypes.Ricochet);

        public int BounceCount => Path.CountNonAlloc(it => it.PathPointType == PathPointTypes.Bounce);

        public List<PathPoint> Path { get; } = new List<PathPoint>();

        /// <summary>
        /// Each hit is tied to a path point by its index, which allows several objects per point
        /// and points with none.
        /// </summary>
        public readonly List<(int PathPointIndex, GridObject GridObject)> RicochetedGridObjects = new List<(int, GridObject)>();

        public readonly List<(int PathPointIndex, GridObject GridObject)> BouncedGridObjects = new List<(int, GridObject)>();

        protected void AddPathPoint(PathPoint pathPoint)
        {
            // The index is assigned from the list length, so after OnRecycle clears the path it
            // starts again at 0. Hits are matched against these indices.
            pathPoint.Index = Path.Count;
            Path.Add(pathPoint);
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            // The path and both hit lists are cleared together, so no hit keeps an index into an
            // old path.
            Path.Clear();
            RicochetedGridObjects.Clear();
            BouncedGridObjects.Clear();
        }

        /// <summary>
        /// Stores a copy of its index, so a point edited outside the list does not change the one
        /// stored.
        /// </summary>
        public struct PathPoint
        {
            public int Index { get; set; }

            public Vec3Int Position { get; }

            public PathPointTypes PathPointType { get; }

            public PathPoint(Vec3Int position, PathPointTypes pathPointType) : this()
            {
                Position = position;
                PathPointType = pathPointType;
            }

            /// <summary>
            /// Gets the bounced or ricocheted objects during this pathpoint and assigns them to the outGridObjectList.
            /// </summary>
            /// <param name="projectileIntent">Associated projectile intent.</param>
            /// <param name="outGridObjects">Destination list of the gridobjects, if null nothing is added, but the count is still returned.</param>
            /// <returns>How many objects were bounced or ricocheted for this pathpoint.</returns>
            public int GetObjects(ProjectileIntent projectileIntent, List<GridObject> outGridObjects = null)
            {
                // None, Descent and Path points never carry hits; any other enum value throws.
                List<(int PathPointIndex, GridObject GridObject)> gridObjectsFromPathList;
                switch (PathPointType)
                {
                    case PathPointTypes.None:
                    case PathPointTypes.Descent:
                    case PathPointTypes.Path:
                        return 0;
                    case PathPointTypes.Ricochet:
                        gridObjectsFromPathList = projectileIntent.RicochetedGridObjects;
                        break;
                    case PathPointTypes.Bounce:
                        gridObjectsFromPathList = projectileIntent.BouncedGridObjects;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var count = 0;
                // A linear scan of the matching list. For hits at indices (0, a), (2, b), (2, c),
                // point 2 returns 2 and adds b and c.
                foreach (var (pathPointIndex, gridObject) in gridObjectsFromPathList)
                {
                    if (pathPointIndex != this.Index) continue;

                    count++;
                    // With a null list the objects are only counted.
                    outGridObjects?.Add(gridObject);
                }

                return count;
            }
        }

        public enum PathPointTypes
        {
            None,
            /// <summary>
            /// Temporary inform that the projectile ricocheted.
            /// </summary>
            Ricochet,
            /// <summary>
            /// Informs that the projectile was bounced.
            /// </summary>
            Bounce,
            /// <summary>
            /// Informs that the projectile landed on its final destination. NOT Currently used.
            /// </summary>
            Descent,
            /// <summary>
            /// Informs that the projectile flew over this position.
            /// </summary>
            Path
        }
    }
}
