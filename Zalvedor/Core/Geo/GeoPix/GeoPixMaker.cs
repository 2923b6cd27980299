/*
 * Builds an IGeoPix for a projection type. The one-argument Make uses the whole world as the
 * rectangle. Cylindrical WGS84 gives a GeoPixViewport, while both Mercator types give a
 * ChartProjector with the matching projection.
 */
namespace Zalvedor.Core.Geo.GeoPix
{
    using System;
    using Annotations;
    using Zalvedor.Core.Diagnostics;
    using Zalvedor.Core.Geo;

    [Obsolete("Don't use this in new code")]
    public static class GeoPixMaker
    {
        public static IGeoPix Make(ProjectionType e)
        {
            return Make(e, CylRect.World());            
        }

        /// <summary>
        /// Any projection type that is not one of the three cases ends in the exception below.
        /// </summary>
        public static IGeoPix Make(ProjectionType e, CylRect cylRect)
        {
        	switch (e)
        	{
        		case ProjectionType.CylindricalWGS84:
                    return new GeoPixViewport(Projection.CylindricalWGS84, cylRect);
                
                case ProjectionType.MercatorWGS84:
                    return new ChartProjector(Projection.MercatorWGS84, cylRect);

                case ProjectionType.MercatorSphere:
                    return new ChartProjector(Projection.MercatorSphere, cylRect);
        	}
        	
        	// The message is built from an ErrorMessages format filled in with the rejected type.
        	throw new InvalidOperationException(String.Format(ErrorMessages.GeoOperation, e));
        }
    }
}
