using System;
using System.Collections.Generic;
using System.Linq;
using Zalvedor.Core.Geo.GeoPix.Linq;
using System.Text;

namespace Zalvedor.Core.Geo.GeoPix
{
  /// <summary>
  /// A collection of points forming a polygon or polylin in pixel space
  /// </summary>
  /// <remarks>
  /// This is like <see cref="PolyAreaD"/>. It can be a polygon, and or contain polygon holes, or contain multiple polylines, or a mix of the two.
  /// 
  /// It is stored as a single list of points, with a 2nd lixt of runLengths describing how to interpret the points. The RunLength list is optional
  /// </remarks>
  [Obsolete( "Don't use this in new code" )]
  public struct PolyAreaF
  {

    internal List<PixelPoint> pointList;
    internal List<int> ringLengths; // can be null

    internal PolyAreaF( List<PixelPoint> pointList, List<int> runLengthList )
    {
      this.pointList = pointList;
      ringLengths = runLengthList;
    }

    internal void AddRing( PixelRect r )
    {
      var pts = r.Corners;
      addRun( pts );
    }

    internal void AddRing( List<PixelPoint> pts )
    {
      addRun( pts );
    }

    // converts PixelPointF to PixelPoint
    internal void AddRing( List<PixelPointF> pts )
    {
      var pts2 = new List<PixelPoint>( pts.Count );

      foreach ( var p in pts )
      {
        // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        var p2 = new PixelPoint( (int) Math.Round( p.X ), (int) Math.Round( p.Y ) );

        // we've truncated from float down to int, so there's a chance consecutive values are the same. Drop them
        if (pts2.Any() && pts2.Last().Equals(p2) )
          continue;

        pts2.Add( p2 );
      }
      // Duplicates are dropped before the 10-point check, so a ring can fall below it here and be
      // skipped.
      addRun( pts2 );
    }

    private void addRun( List<PixelPoint> pts )
    {
      // an area with 10 points is the smallest possible - 9 points to make 4 sides, and one to close it off
      if ( pts.Count >= 10 )
      {
        // The first kept list is stored itself, not copied, so later changes the caller makes to
        // that list show up in this shape.
        if ( pointList == null ) // save some memory allocations, common to be that there's only a single run
        {
          pointList = pts;
          ringLengths = new List<int>() { pts.Count };
        }
        else
        {
          ringLengths ??= new List<int>() { pointList.Count };
          pointList.AddRange( pts );
          ringLengths.Add( pts.Count );
        }
      }
    }

    /// <summary>
    /// The points of the polygon
    /// </summary>
    public IList<PixelPoint> Points { get { return pointList; } }

    /// <summary>
    /// The lengths of each polygon (or polyline) run - an item may be a polygon hole
    /// </summary>
    [Obsolete( "Use Rings instead; this property will be made internal soon" )]
    public IList<int> RunLengths { get { return ringLengths; } }

    /// <summary>
    /// Returns the rings of the polygon or polyline
    /// </summary>
    /// <value>An array of runs (list of points)</value>
    public IEnumerable<IList<PixelPoint>> Rings
    {
      get
      {
        // A shape with no ring added yields no rings.
        if ( pointList == null )
          yield break;

        var firstIndexInRun = 0;

        // Each ring is a view over pointList starting where the previous one ended; lengths {10,
        // 12} give segments at 0 and 10. This relies on the lengths summing to pointList.Count.
        // With no run-length list the points are one ring.
        foreach ( var runLength in ringLengths ?? new List<int>() { pointList.Count } )
        {
          yield return new ListSegment<PixelPoint>( pointList, firstIndexInRun, runLength );

          firstIndexInRun += runLength;
        }
      }
    }

    /// <summary>
    /// Returns true if the polygon is empty
    /// </summary>
    /// <value>Whether the polygon area is empty</value>
    public bool IsEmpty { get { return pointList == null || pointList.Count == 0; } }

    /// <summary>
    /// Returns a debug view of the polygon
    /// </summary>
    /// <returns>A string containing all the points in the polygon</returns>
    public override string ToString()
    {
      // The rings are listed first so their count can head the text.
      var rings = Rings.ToList();

      var result = new StringBuilder();
      result.AppendLine( $"{rings.Count} Rings" );

      var runIndex = 0;

      foreach ( var run in rings )
      {
        result.AppendLine( $"{runIndex++} PixelPoint Run" );

        foreach ( var p in run )
          result.AppendLine( p.ToString() );
      }

      return result.ToString();
    }
  }
}
