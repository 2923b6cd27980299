/*
 * Turns a latitude and longitude in degrees into text.
 */
using System;

namespace Zalvedor.Core.Geo.Formatting
{
    public interface IPositionFormat
    {
        string Format(double latitude, double longitude, IFormatProvider provider);
    }
}
