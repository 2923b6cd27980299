namespace Zalvedor.Core.Diagnostics
{
    /// <summary>
    /// Message texts. GeoOperation takes the projection type as {0}.
    /// </summary>
    internal static class ErrorMessages
    {
        public const string GeoOperation = "No geographic projector exists for projection type {0}.";
    }
}
