using System;
using System.Linq;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// The display scales a view may take (1 : n), from the most zoomed-out down.
    /// </summary>
    internal static class DisplayScales
    {
        public enum ZoomDirection
        {
            Up,
            Down,
            ZoomOut = Up
        }

        static readonly int[] levels =
        {
            100_000_000, 50_000_000, 20_000_000, 10_000_000, 5_000_000, 2_000_000, 1_000_000,
            500_000, 200_000, 100_000, 50_000, 20_000, 10_000, 5_000, 2_000, 1_000
        };

        /// <summary>
        /// Up gives the smallest level above scale, Down the largest level at or below it. Past the
        /// end of the range the last level that way is kept.
        /// </summary>
        public static int NextAllowedScale(int scale, ZoomDirection direction)
        {
            if (direction == ZoomDirection.Up)
                return levels.Where(l => l > scale).DefaultIfEmpty(levels.First()).Min();
            return levels.Where(l => l <= scale).DefaultIfEmpty(levels.Last()).Max();
        }

        /// <summary>
        /// Zooming out lists the levels from the most zoomed-out; Down lists them the other way.
        /// </summary>
        public static int[] LevelsInRange(ZoomDirection direction)
        {
            return direction == ZoomDirection.Down ? levels.Reverse().ToArray() : levels.ToArray();
        }
    }
}
