namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Callers spell the same unit several ways; each spelling is an alias with the same value, so
    /// they compare equal.
    /// </summary>
    public enum AngleUnits
    {
        Degs,
        Degrees = Degs,
        DEGREES = Degs,
        Rads,
        Radians = Rads,
        RADIANS = Rads,
        /// <summary>Minutes of arc.</summary>
        Mins,
        /// <summary>Seconds of arc.</summary>
        Secs
    }
}
