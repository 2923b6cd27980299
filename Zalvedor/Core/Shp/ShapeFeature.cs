/*
 * Builds a feature from a parsed shape record, copying its record number and type and passing
 * every coordinate of every part through the given transform. The record's own box, when present,
 * is transformed to give the bounding box; without one, the box is built from the first point
 * alone.
 */
using System;
using System.Linq;

using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Shp
{
    public class ShapeFeature : ISpatialObject, IEquatable<ShapeFeature>
    {
        private readonly CylRect _bbox;
        private int _recordNumber;
        private readonly GeoPoint[][] _coords;
        private readonly ShapeType _type;

        public ShapeFeature(ShapeRecord sr, ShapeCoordinateTransform sct)
        {
            RecordNumber = sr.RecordNumber;
            _type = sr.Type;

            // Gives one inner array for each coordinate list in the record, in the same order.
            _coords = (from clist in sr.Coordinates
                      select (from c in clist
                              select sct.Transform(c)).ToArray()).ToArray();

            // With no record box, the first part must hold a point, or the indexing throws.
            if (sr.BoundingBox != null)
                _bbox = sct.Transform(sr.BoundingBox);
            else
                _bbox = new CylRect(_coords[0][0]); //bounding box of the first point if the record has none

        }

        public CylRect BoundingBox { get => _bbox;}

        public ShapeType Type { get => _type;}
        /// <summary>
        /// Returns the stored array itself rather than a copy.
        /// </summary>
        public GeoPoint[][] Coordinates { get => _coords;}
        public int RecordNumber { get => _recordNumber; private set => _recordNumber = value; }

        public bool Equals(ShapeFeature other)
        {
            //only references are compared for this type
            return other is null ? false : object.ReferenceEquals(other,this);
        }
    }
}
