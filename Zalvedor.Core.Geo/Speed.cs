namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// A speed held in metres per second.
    /// </summary>
    public readonly struct Speed
    {
        public enum Units
        {
            Knots
        }

        public double MetresPerSec { get; }

        /// <summary>
        /// A knot is one nautical mile (1852 m) an hour.
        /// </summary>
        public double Value(Units u) => MetresPerSec * 3600.0 / 1852.0;
    }
}
