/*
 * Maps shape records to features lazily, converting each through AsFeature with a given transform
 * or with WGS84 by default.
 */
using Zalvedor.Core.Geo;
using System.Collections.Generic;
using System.Linq;

namespace Zalvedor.Core.Shp
{
    public static class ShapeFeatureExtensions
    {
        /// <summary>
        /// WGS84 reads coordinates as radians and clamps them to the latitude and longitude limits.
        /// </summary>
        public static IEnumerable<ShapeFeature> AsFeatures(this IEnumerable<ShapeRecord> shpRecords) 
            => shpRecords.AsFeatures(ShapeCoordinateTransform.WGS84);

        public static IEnumerable<ShapeFeature> AsFeatures(this IEnumerable<ShapeRecord> shpRecords, ShapeCoordinateTransform transform) 
            => from shr in shpRecords select shr.AsFeature(transform);

    }
}
