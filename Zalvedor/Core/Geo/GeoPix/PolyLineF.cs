using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvedor.Core.Geo.GeoPix.Linq;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// Struct with list fields: copies share the lists once created, but a copy made while they are
    /// null does not.
    /// </summary>
    [Obsolete("Don't use this in new code")]
    public struct PolyLineF
	{
		List<PixelPointF> _points;
		List<int> _runLengths;
		public PolyLineF(List<PixelPointF> points, List<int> runLengths)
		{
			_points = points;
			_runLengths = runLengths;
		}

		public IList<PixelPointF> Points { get { return _points; } }

		[Obsolete("Use the Lines property instead of iterating this yourself. This property will be made internal soon")]
		public IList<int> RunLengths { get { return _runLengths; } }

		//ftp://rtfm.mit.edu/pub/usenet/news.answers/graphics/diamond-rules:
		/* a line from P1 to P2 is defined as going from the center of P1
        to the center of P2, but not including the diamond at P2.  Thus
        the pixel footprint of a line forms a path that is simply
        connected and has no overlaps.  This path has some interesting
        properties: viewed as a polygon, when one side is turned either
        "on" or "off", so is the opposite side.  Another property
        is that each endpoint may be specified independently, which
        will make allow the implementation of sliding types of lines,
        and the ability to specifically turn off the endpoints of a
        line to prevent overlaps at line junctions.  There are two
        special cases to the no-footprint-at-the-end rule: degenerate
        lines (lines from a point to itself) and the first line of a
        line join. */

		internal void AddSegment(PixelPointF tl, PixelPointF br)
		{
			//add diamond ray line for cautiousness' sake
			if (_points == null)
			{
				_points = new List<PixelPointF>();
				_runLengths = new List<int>();
			}
			if (!_points.Any())
			{
				_points.Add(tl);
				_points.Add(br);
				_runLengths.Add(2);
				return;
			}
			// Does not start at the last point: overwrite a two-point run whose ends coincide, else
			// open a new run of two points.
			if (!sameCentre(_points.Last(), tl))
			{
				if (_runLengths.Last() == 2) //check if can rewrite the last, if it's got a length zero
				{
					if (sameCentre(_points[_points.Count - 2], _points.Last()))
					{
						_points[_points.Count - 2] = tl;
						_points[_points.Count - 1] = br;
						return;
					}
				}
				_points.Add(tl);
				_points.Add(br);
				_runLengths.Add(2);
				return;
			}

			// Starts at the last point: extend the current run; a segment of no length is dropped.
			if (!sameCentre(_points.Last(), br))
			{
				_points.Add(br);
				_runLengths[_runLengths.Count - 1]++;
				return;
			}
		}
		/// <summary>
		/// Matches when both axes differ by at most 0.5, e.g. (10.2, 4.0) and (10.7, 4.4).
		/// </summary>
		static bool sameCentre(PixelPointF pta, PixelPointF ptb)
		{
			var dx = pta._x - ptb._x;
			var dy = pta._y - ptb._y;
			if (Math.Abs(dx) > 0.5)
				return false;
			if (Math.Abs(dy) > 0.5)
				return false;
			return true;
		}
		/// <summary>
		/// Removes a trailing run of two points whose ends coincide, points and entry.
		/// </summary>
		internal void RemoveTrailingRun()
		{
			if (_runLengths != null)
				if (_runLengths.Any())
					if (_runLengths.Last() < 2 || (_runLengths.Last() == 2 && sameCentre(_points[_points.Count - 2], _points.Last())))
					{
						_points.RemoveRange(_points.Count - _runLengths.Last(), _runLengths.Last());
						_runLengths.RemoveAt(_runLengths.Count - 1);
					}
		}

		public bool IsEmpty { get { return _points == null || _points.Count == 0; } }

		/// <summary>
		/// Adds to the existing capacity rather than setting it.
		/// </summary>
		internal void EnsureCapacity(int capacity)
		{
			if (_points == null)
			{
				_points = new List<PixelPointF>(capacity);
				_runLengths = new List<int>();
			}
			else
				_points.Capacity += capacity;
		}

		/// <summary>
		/// returns a set of subsegments
		/// </summary>
		public IEnumerable<IList<PixelPointF>> Lines
		{
			get
			{
				if (IsEmpty)
					yield break;
				var offset = 0;
				// Runs lie end to end in _points; changing _runLengths during enumeration throws.
				foreach (var length in _runLengths)
				{
					yield return new ListSegment<PixelPointF>(_points, offset, length);
					offset += length;
				}
			}
		}

		public override string ToString()
		{
			var lines = Lines.ToList();

			var sb = new StringBuilder();
			sb.AppendLine(string.Format("{0} runs", lines.Count));
			var count = 0;
			foreach (var line in lines)
			{
				sb.AppendLine(string.Format("run {0}:", count++));
				foreach (var pix in line)
					sb.AppendLine(pix.ToString());
			}
			return sb.ToString();
		}
	}
}
