/*
 * Enumerates four projection scaling choices, including one named NoScaling.
 */
namespace Zalvedor.Core.Geo.GeoPix
{
    public enum ProjectionScaling
    {
        Centred,
        Equatorial,
        Compound,
        NoScaling
    }
}
