/*
 * Kinds of latitude; Geodetic is the one member declared.
 */
namespace Zalvedor.Core.Geo
{
    public enum LatitudeType
    {
        Geodetic
    }
}
