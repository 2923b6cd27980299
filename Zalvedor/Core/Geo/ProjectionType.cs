/*
 * Names three projections: cylindrical and Mercator on WGS84, and spherical Mercator.
 */
using Zalvedor.Core.Geo.GeoPix;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo
{
    public enum ProjectionType
    {
        CylindricalWGS84,
        MercatorWGS84,
        MercatorSphere
    }
}
