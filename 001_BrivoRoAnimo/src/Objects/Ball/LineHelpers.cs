/*
 * Collects the grid cells on a straight line between two cells and appends them to the caller's
 * list in order from origin to endPoint, both included. Each pass steps one cell along the longer
 * axis, and an integer error sum decides when the shorter axis advances.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Ball
{
    public static class LineHelpers
    {
        /// <summary>
        /// The list isn't cleared first. max(|dx|, |dz|) + 1 cells are appended, so equal points
        /// give one cell.
        /// </summary>
        public static void RasterizeLine(Vec2Int origin, Vec2Int endPoint, List<Vec2Int> outCells)
        {
            var dx = Math.Abs(endPoint.X - origin.X);
            var dz = Math.Abs(endPoint.Z - origin.Z);
            var x  = origin.X;
            var z  = origin.Z;
            var sx = 1;
            var sz = 1;
            if (endPoint.X < origin.X)
            {
                sx = -1;
            }
            if (endPoint.Z < origin.Z)
            {
                sz = -1;
            }
            var err = 0;

            // Ties go to the else branch, which steps along Z.
            if (dx > dz)
            {
                for (var i = 0; i <= dx; i++)
                {
                    outCells.Add(new Vec2Int(x, z));
                    err += dz;
                    // Example (0,0) to (4,2): z advances whenever twice the error reaches dx,
                    // giving the cells (0,0), (1,1), (2,1), (3,2), (4,2).
                    if (2 * err >= dx)
                    {
                        z += sz;
                        err -= dx;
                    }
                    x += sx;
                }
            }
            else
            {
                for (var i = 0; i <= dz; i++)
                {
                    outCells.Add(new Vec2Int(x, z));
                    err += dx;
                    if (2 * err >= dz)
                    {
                        x += sx;
                        err -= dz;
                    }
                    z += sz;
                }
            }
        }
    }
}
