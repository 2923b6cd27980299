using System.ComponentModel;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Named by GeoPoint's TypeConverter attribute; nothing converts through it.
    /// </summary>
    public class GeoPointTypeConverter : TypeConverter
    {
    }
}
