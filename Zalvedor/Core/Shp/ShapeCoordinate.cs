/*
 * Immutable X/Y pair whose equality requires both components to be exactly equal doubles.
 */
using System;

namespace Zalvedor.Core.Shp
{
    public struct ShapeCoordinate : IEquatable<ShapeCoordinate>
    {
        public readonly double X;
        public readonly double Y;

        public ShapeCoordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(ShapeCoordinate other) => this == other;

        /// <summary>
        /// Gives false for null or for any boxed value that is not a ShapeCoordinate.
        /// </summary>
        public override bool Equals(object obj) => obj is ShapeCoordinate ? this == (ShapeCoordinate)obj : false;
        public override int GetHashCode() => X.GetHashCode()*4 + Y.GetHashCode();

        /// <summary>
        /// Uses plain double comparison, so a coordinate holding NaN never equals itself.
        /// </summary>
        public static bool operator ==(ShapeCoordinate lhs, ShapeCoordinate rhs) => lhs.X == rhs.X && lhs.Y == rhs.Y;

        public static bool operator !=(ShapeCoordinate lhs, ShapeCoordinate rhs) => !(lhs == rhs);
    }
}
