namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// A position that formatters can read, in degrees.
    /// </summary>
    public interface IFormattablePosition
    {
        double Latitude { get; }
        double Longitude { get; }
    }
}
